/*
 * Extension methods for dictionary data: one fetches a sense's dictionary partner logo through a
 * file cache keyed by the partner value, and the other groups learning item ids under each
 * headword and part-of-speech pair of their senses to build English UI patterns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Content;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using SolvoVia.Nlp;
using MobileBackend.UserData;

namespace MobileBackend.DictionaryApi
{
	public static class DictionaryApiExt
	{
		public async static Task<string> GetDictionaryPartnerLogo(this MobileSense mobileSense, ImageResolution resolution)
		{
			// A sense without a dictionary partner has no logo, and no cache or service call is
			// made.
			if (mobileSense.dictionaryPartner == null)
				return null;
			return await Platform.resources.GetCachedFile("dictionaryPartner|"+mobileSense.dictionaryPartner.value, ()=>IDictionaryService.instance.GetDictionaryPartnerLogo(mobileSense.dictionaryPartner, resolution)).ConfigureAwait(false);
		}

		public static IEnumerable<UiPattern> ToUiPatterns(this IEnumerable<LearningItemId> learningItemIds)
		{
			var userProfile = UserProfile.Retrieve();
			// Keys are headword and part-of-speech pairs, so a sense with two headwords and two
			// parts of speech adds its id to four lists.
			var dict = new Dictionary<PosTaggedWord, List<LearningItemId>>();
			foreach (var lid in learningItemIds)
			{
				// A failure for one id is logged and that id skipped, so the remaining ids are
				// still grouped.
				try
				{
					var sense = MobileSense.ById(lid.senseId);
					foreach (var headword in sense.GetHeadwords(userProfile.GetEnglishDialect()))
						foreach (var pos in sense.pos)
							dict.GetOrAdd(new PosTaggedWord(headword.value, pos), ()=>new List<LearningItemId>()).Add(lid);
				}
				catch (Exception)
				{
					Logger.Error("Could not find sense by senseId");
				}
			}
			// One pattern per distinct headword and part-of-speech pair, carrying every id
			// collected for it.
			return dict.Select(p => new UiPattern(Language.ENGLISH, new TranslationString(p.Key.word.value), p.Key.pos, p.Value));
		}
	}
}
