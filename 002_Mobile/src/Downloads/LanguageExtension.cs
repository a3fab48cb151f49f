/*
 * Adds language-level operations for dictionary resources: sizes, word counts, availability and
 * download. Every call uses the current publisher branding from the user profile. DownloadAndSave
 * combines them: it stores the language as a user language and downloads its resources only when
 * they are available.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.Model;
using MobileBackend.Common;
using MobileBackend.UserData;
using static MobileBackend.Common.MobileResourceDownload;

namespace Mobile.Downloads
{
	public static class LanguageExtension
	{
		public static Task<long> GetResourceSizeOnDevice(this Language language)
			=> DictionaryLanguage.GetResourceSizeOnDevice(UserProfile.publisherBranding, language.Type);

		public static Task<long> GetResourceSizeToDownload(this Language language) 
			=> DictionaryLanguage.GetResourceDownloadSize(UserProfile.publisherBranding, language.Type);

		/// <summary>
		/// English returns 0 at once without querying the resource store. Every other language asks
		/// DictionaryLanguage for its word count.
		/// </summary>
		public static Task<long> GetWordsCount(this Language language)
		{
			if (language.Type == SolvoVia.Dictionaries.Language.ENGLISH)
				return Task.FromResult(0L);

			return DictionaryLanguage.GetLanguageWordsCount(UserProfile.publisherBranding, language.Type);
		}
			

		public static Task<bool> IsResourceAvailable(this Language language) =>
			DictionaryLanguage.IsResourceAvailable(UserProfile.publisherBranding, language.Type);

		public static Task DownloadResources(this Language language, Action<long, long> update, Action<Exception> onError) =>
			DictionaryLanguage.DownloadResources(UserProfile.publisherBranding, language.Type, update, onError);

		/// <summary>
		/// Sets the user languages to English plus this language before the availability check, so
		/// they are saved even when no download happens.
		/// </summary>
		public static async Task DownloadAndSave(this Language language, Action<Exception> onError, Action<long, long> update=null)
		{
			UserProfile.SetUserLanguages(new [] { SolvoVia.Dictionaries.Language.ENGLISH, language.Type });

			if (await language.IsResourceAvailable())
				await language.DownloadResources((prog, total)=> 
				{
					// The progress callback is optional and is skipped when null.
					update?.Invoke(prog, total);
				}, onError);
		}
	}
}
