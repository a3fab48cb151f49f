/*
 * Keeps dictionary headwords with their inflections. On first use of the type, a background thread
 * loads every form into a static set. IsDictionary blocks until loading ends, and IsLoaded checks
 * without waiting. Lemmatize instead searches the store's words index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Nlp;
using JetBrains.Annotations;
using Newtonsoft.Json;
using static SolvoVia.TextDb;

namespace SolvoVia.Dictionary
{
	/// <summary>Holds a headword of the mobile dictionary together with its inflections.</summary>
	public class MobileWordForm : TextDb.IQueryable
	{
		[JsonProperty("h")]
		[PrimaryKey]
		public readonly Word headword;

		[JsonProperty("i")]
		public readonly Word[] inflections;
		/// <summary>
		/// The headword and all its inflections form the index keys that Lemmatize searches.
		/// </summary>
		[Indexed(Indexed.ComparerType.CASE_SENSITIVE, TextDbFile.FileType.INDEXED_PROPERTY, TextDbFile.FileType.DOCUMENT)]
		IEnumerable<Word> words => inflections.Concat(headword);

		[UsedImplicitly]
		private MobileWordForm()
		{
		}

		/// <summary>
		/// Empty body; calling it forces the static constructor to run, which starts loading early.
		/// </summary>
		public static void Initialize()
		{
		}

		/// <summary>
		/// Set only after allWordForms is fully filled; all readers wait on it.
		/// </summary>
		static readonly System.Threading.ManualResetEvent loadComplete = new System.Threading.ManualResetEvent(initialState: false);
		static readonly HashSet<Word> allWordForms = new HashSet<Word>();

		static MobileWordForm()
		{
			Platform.StartThread("LoadDictionary", true, LoadSpellingDictionary);
		}

		private static void LoadSpellingDictionary()
		{
			var wordformsInFile = 0;

			foreach (var wordForm in GetAll())
			{
				// Counts a headword and each inflection even when the same form was already added,
				// so the logged total can exceed the set size.
				wordformsInFile++;

				allWordForms.Add(wordForm.headword);

				foreach (var inflection in wordForm.inflections)
				{
					wordformsInFile++;

					allWordForms.Add(inflection);
				}
			}

			Logger.Info("Mobile dictionary loaded, {0} words", wordformsInFile);

			loadComplete.Set();
		}

		public static bool IsDictionary(Word word)
		{
			// Blocks until the loader thread signals, so the set is never read while it is still
			// being filled.
			loadComplete.WaitOne();
			return allWordForms.Contains(word);
		}

		public static bool IsLoaded()
		{
			// A zero timeout tests the event without blocking.
			return loadComplete.WaitOne(0);
		}

		public static void WhaitTillLoaded()
		{
			loadComplete.WaitOne();
		}

		public static IEnumerable<Word> Lemmatize(Word word)
		{
			// Looks up the given form's indexed string in the words index and wraps each returned
			// string as a Word.
			return DocumentApi.Search(typeof(MobileWordForm), typeof(Word), word.ToIndexedString()).Select(w => new Word(w));
		}

		public MobileWordForm(Word headword, IEnumerable<Word> inflections)
		{
			this.headword = headword;
			this.inflections = inflections.ToArray();
		}

		public static IEnumerable<MobileWordForm> GetAll()
		{
			return DocumentApi.ReadAll<MobileWordForm>();
		}
	}

}
