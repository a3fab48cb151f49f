/*
 * Pairs a Word with a Pos and gives the pair value equality, ordering, a 'word|pos' text form and
 * dictionary lookups. Equality and hashing use both parts, and comparison orders by word, then by
 * pos. Lemmas come from OxfordWordNew.Lemmatize and are memoized in a shared static cache. An
 * unknown pos expands to every pos the word can take. Lemmatized holds the first lemma unless it
 * is told the word is already lemmatized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using SolvoVia.Common;
using static SolvoVia.Dictionaries.Oxford;
using static SolvoVia.TextDb;
using JetBrains.Annotations;

namespace SolvoVia.Nlp
{
	/// <summary>
	/// A word with a specific POS. If the POS is not specified, it's equal to new PosTaggedWord(word, Pos.UNKNOWN)
	/// </summary>
	public class PosTaggedWord : IComparable<PosTaggedWord>, IEquatable<PosTaggedWord>, IIndexable
	{
		private static readonly Cache<PosTaggedWord, List<Lemmatized>> lemmaCache = new Cache<PosTaggedWord, List<Lemmatized>>();

		public class Lemmatized : PosTaggedWord
		{
			[UsedImplicitly] private Lemmatized()
			{
			}
			/// <summary>
			/// When no lemma exists, First() throws InvalidOperationException.
			/// </summary>
			public Lemmatized(PosTaggedWord word, bool alreadyLemmatized) : base(alreadyLemmatized ? word : word.dictionaryLemmatized.First())
			{
			}
			public Lemmatized(PosTaggedWord word) : this(word,false)
			{
			}
			[UsedImplicitly] public Lemmatized(Word word, Pos pos) : this(new PosTaggedWord(word, pos))
			{
			}
		}

		[JsonProperty("pos")]
		public readonly Pos pos;
		[JsonProperty("value")]
		public readonly Word word;
		public bool Equals(PosTaggedWord other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return word.Equals(other.word) && pos.Equals(other.pos);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj,  null)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// A Word argument is handed to Word.Equals, so the result follows Word's rules rather
			// than this type's.
			if (obj.GetType() == typeof(Word)) return obj.Equals(this);
			if (obj.GetType() != GetType()) return false;
			return Equals((PosTaggedWord) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Multiplying by 397 mixes the word hash before the XOR with the pos hash, and
				// unchecked lets the product wrap on overflow.
				return (word.GetHashCode() * 397) ^ pos.GetHashCode();
			}
		}

		public static bool operator ==(PosTaggedWord left, PosTaggedWord right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(PosTaggedWord left, PosTaggedWord right)
		{
			return !Equals(left, right);
		}

		protected PosTaggedWord()
		{
			word = new Word(null);
		}

		public PosTaggedWord(PosTaggedWord other) : this(other.word, other.pos)
		{
		}

		public PosTaggedWord(Word word_, Pos pos_)
		{
			word = word_;
			pos = pos_;
		}

		public string value => word.value;

		public static implicit operator Word(PosTaggedWord w) => w.word;

		public bool isDictionary => !pos.isUnknown ? OxfordWordNew.IsDictionaryPostaggedWord(this) : word.isDictionary;

		public HashSet<PosTaggedWord> wordForms => OxfordWordNew.ByPosTaggedInflection(this).SelectMany(wg => wg.wordForms).Concat(new[] {this}).ToHashSet();

		public List<Lemmatized> dictionaryLemmatized
		{
			get
			{
			    // With an unknown pos, the lemmas of every possible pos are concatenated, so
			    // entries can repeat. With no possible poses, it falls back to the word's own
			    // lookup.
			    return pos.isUnknown && word.possiblePosTaggedWords.Any()
					? word.possiblePosTaggedWords.SelectMany(w => w.dictionaryLemmatizedImpl).ToList<Lemmatized>()
					: dictionaryLemmatizedImpl;
			}
		}

		public bool EqualLemmatized(PosTaggedWord posTaggedWord) => dictionaryLemmatized.Intersect(posTaggedWord.dictionaryLemmatized).Any();
		public bool EqualLemmatized(Word word_) => dictionaryLemmatized.Intersect(word_.dictionaryLemmatized).Any();

		/// <summary>
		/// The cache key is a plain PosTaggedWord copy. Equals(object) requires identical runtime
		/// types, so keying on the copy lets a Lemmatized instance hit the same entry as a plain
		/// word.
		/// </summary>
		private List<Lemmatized> dictionaryLemmatizedImpl => lemmaCache.Get(new PosTaggedWord(this), () => OxfordWordNew.Lemmatize(this).ToList<Lemmatized>());

		public override string ToString() => $"{word}|{pos}";

		public string[] ToIndexedString() => word.ToIndexedString().Concat(pos.ToIndexedString()).ToArray();

		public static PosTaggedWord Parse(string str)
		{
			var strs = str.Split('|');
			// Expects the 'word|pos' form. Input without '|' throws IndexOutOfRangeException, and
			// parts after a second '|' are ignored.
			return new PosTaggedWord(strs[0], Pos.Get(strs[1]));
		}

		public int CompareTo(PosTaggedWord other)
		{
			var result = word.CompareTo(other.word);
			if (result == 0)
				result = pos.CompareTo(other.pos);
			return result;
		}
	}
}
