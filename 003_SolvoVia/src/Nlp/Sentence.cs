using System.Collections.Immutable;
using SolvoVia.Common;
using JetBrains.Annotations;
using System;

namespace SolvoVia.Nlp
{
	/// <summary>
	/// A sentence is a phrase (includes punctuation) that is "normalized" (rather normalized). A Sentence object is
	/// a string that has been normalized to look like a sentence - ending with a single punctuation mark (dot, question
	/// mark or exclaimation mark), single quotation marks being turned into double quotation marks for American
	/// English and so on.
	/// </summary>
	public class Sentence : StringHungarianBase<Sentence>
	{
		/// <summary>
		/// Transient, so derived values such as the word list are rebuilt after deserialization
		/// instead of being stored.
		/// </summary>
		[Transient] private readonly AlpLazy cache = new AlpLazy();

		[UsedImplicitly] private Sentence() // reserved for JSON deserialization
		{
		}

		private Sentence(string text) : base(text)
		{
		}

		/// <summary>
		/// Use normalize when you are given a string that may or may not be a properly normalized sentence.
		/// </summary>
		public static Sentence Normalize(string text) => new Sentence(Phrase.Normalize(text, true));

		/// <summary>
		/// Use Create() when you know it's a well-formed sentence already, for foundation sentences and other already
		/// well-formed sentences of that kind.
		/// </summary>
		public static Sentence Create(string text) => new Sentence(text);

		[EqualityTest.RandomProviderMethod, UsedImplicitly]
		private static Sentence CreateRandom()
		{
			var bytes = new byte[1024];
			Platform.random.NextBytes(bytes);
			// This goes through the implicit conversion, which normalizes, so the random sentence
			// gets the same treatment as real input.
			return (Sentence) ("A" + bytes.ToHexadecimalString(false) + "!");
		}

		/// <summary>
		/// Every implicit conversion from string normalizes; to skip normalization, call Create.
		/// </summary>
		public static implicit operator Sentence(string str) => Normalize(str);

		/// <summary>
		/// The words are split once per instance and kept in the lazy cache under the key "words".
		/// </summary>
		public ImmutableArray<Word> words => cache.Get(() => Word.GetWords(value, true), "words");

		public static implicit operator string(Sentence v) => v != null ? v.value : null;
	}
}
