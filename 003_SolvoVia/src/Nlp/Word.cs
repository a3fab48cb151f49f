using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using JetBrains.Annotations;

using SolvoVia.Common;
using static SolvoVia.Dictionaries.Oxford;
using SolvoVia.Dictionary;

namespace SolvoVia.Nlp
{
	public class Word : StringHungarianBase<Word>, IEquatable<Word>
	{
		#region Static fields
		/// <summary>
		/// Only ASCII letters and hyphens pass, matching what the on-screen keyboard can type.
		/// </summary>
		private static readonly Regex keyboardLettersRegex = new Regex(@"^[a-zA-Z-]+$");
		private static readonly char[] punctuationSymbols = { ',', '.', '!', '?', ':', ';', '(', ')', '—', '…' };
		private static readonly char[] quotationMarkSymbols = { '\'', '"' };
		private static readonly string[] measurementUnits = { "%", "mb", "m", "kg", "g", "km", "pm", "cm", "s", "mph", "¢" };
		private static readonly string[] currencies = { "$", "£", "€" };
		private static readonly Cache<Word, ImmutableList<Word>> inflectionCache = new Cache<Word, ImmutableList<Word>>();
		#endregion
		#region Constructors
		public Word(Word value) : this(value.value)
		{
		}

		public bool isUiKeyboardCompatible => keyboardLettersRegex.IsMatch(value);

		public override bool Equals(object obj) => base.Equals(obj);

		public override int GetHashCode() => base.GetHashCode();

		public static bool operator ==(Word word, string str) => Equals(word?.value, str);
		public static bool operator !=(Word word, string str) => !(word == str);

		/// <summary>
		/// Removes everything from and including the first opening bracket to the end of the string
		/// e.g. ["computer"] to "computer"
		///      ["thing"]DT  to "thing"
		/// NOTE: This may need to be changed when dealing with POS-tagging and such stuff
		/// </summary>
		private static string CleanupBrackets(string word)
		{
			if (word == null)
				return null;
			var i = word.IndexOf('[');
			if (i == -1)
				return word;
			// A leading bracket keeps its contents, e.g. "[thing]DT" gives "thing"; an unclosed
			// "[abc" gives "abc".
			if (i == 0)
			{
				var j = word.IndexOf(']');
				if (j == -1) j = word.Length;
				return word.Substring(i + 1, j - i - 1);
			}
			return word.Substring(0, i);
		}

		public Word(string value) : base(CleanupBrackets(value))
		{
		}

		#endregion

		public enum GarbageStatus
		{
			// for some languages, the question of whether a word is in the dictionary is not a yes/no question, but rather three-state:
			// "probably" the word exists in the language dictionary, but we cannot be sure from our dictionary.
			OK,
			// i.e it passed consistency checks
			NOT_IN_DICTIONARY,
			// it did not pass consistency checks
			GARBAGE // garbage does not even make sense
		}

		public GarbageStatus garbageStatus
		{
			get
			{
				// Known-good categories are checked first, so names and dictionary words never
				// reach the stricter checks below.
				if (isWall || isDictionary || isPunctuation || isName)
					return GarbageStatus.OK;
				if (value.Contains(" ") || string.IsNullOrEmpty(value))
					return GarbageStatus.GARBAGE;
				var apostrophesIndex = value.LastIndexOf('\'');
				if (apostrophesIndex > -1)
				{
					var part1 = new Word(value.Substring(0, apostrophesIndex));
					var part2 = value.Substring(apostrophesIndex + 1);
					if (part1.isDictionary || part1.isName)
					    return GarbageStatus.OK;
					// A bare contraction tail with nothing before the apostrophe, such as "'ll",
					// passes if it is all lowercase.
					if (string.IsNullOrEmpty(part1.value) &&
					    part2.ToEnumerable().All(char.IsLower))
					    return GarbageStatus.OK;
				}
				// Capitalized non-names pass only as all-caps acronyms.
				if (char.IsUpper(value[0]))
				{
					return value.ToEnumerable().All(char.IsUpper) ?
						GarbageStatus.OK :
						GarbageStatus.GARBAGE;
				}
				var punctination = false; // punctuation symbols cannot follow punctuation symbols
				var afterLetter = false; // digits cannot follow letters
				var allPunctinations = true;
				for (var index = 0; index < value.Length; index++)
				{
					var c = value[index];
					var newPunctination = char.IsPunctuation(c);
					if (newPunctination && punctination)
						return GarbageStatus.GARBAGE; // punctuation symbols cannot follow punctuation symbols
					if (newPunctination && c != '-' && index != value.Length - 1)
						return GarbageStatus.GARBAGE; // punctuation symbols may only be in the end of a word, except for '-'
					if (char.IsDigit(c))
					{
						if (afterLetter) return GarbageStatus.GARBAGE;
					}
					else if (char.IsLetter(c))
					{
						allPunctinations = false;
						// This sets the afterLetter flag after a letter, so a digit that follows a
						// letter makes the word garbage.
						afterLetter = true;
						if (char.IsUpper(c))
							return GarbageStatus.GARBAGE;
					}
					punctination = newPunctination;
				}
				// A word made only of digits and punctuation passes; any letter without a
				// dictionary match leaves it NOT_IN_DICTIONARY.
				return allPunctinations ? GarbageStatus.OK : GarbageStatus.NOT_IN_DICTIONARY;
			}
		}

		public bool isName
		{
			get
			{
				if (string.IsNullOrEmpty(value) || !char.IsUpper(value[0]))
					return false;
				var charArray = value.ToCharArray();
				// An uppercase start, lowercase in between, and a lowercase letter or '.' at the
				// end, e.g. "Anna" or "Mr."; a single capital letter fails, because its last
				// character is uppercase.
				return charArray.Skip(1).Take(charArray.Length - 2).All(char.IsLower) && (charArray.Last() == '.' || char.IsLower(charArray.Last()));
			}
		}

		public bool isDictionary => MobileWordForm.IsDictionary(this);
		public bool isEssential => MobileTranslation.GetAllEssentialWords().Contains(value);

		public static implicit operator Word(string str) => str == null ? null : new Word(str);
		public bool isWall => value.EndsWith("-WALL");
		public bool isLeftWall => value == "LEFT-WALL";
		public bool isRightWall => value == "RIGHT-WALL";
		/// <summary>
		/// A single punctuation character, or the multi-character forms "--" and "...".
		/// </summary>
		public bool isPunctuation => (value.Length == 1 && punctuationSymbols.Contains(value[0])) || value == "--" || value == "...";
		public bool isQuotationMark => value.Length == 1 && quotationMarkSymbols.Contains(value[0]);
		public bool isRealWord => value.Length != 0 && !isPunctuation && !isWall && !value.Contains("/") && !value.Contains(" ");
		public bool isMeasurementUnit => measurementUnits.Contains(value.ToLower());
		public bool isCurrency => currencies.Contains(value);

		public static string GetSeparatorBetweenWords(Word word1, Word word2, ref bool insideQuotationMark)
		{
			if (word1.isRightWall && word2.isLeftWall)
				return " "; // empty phrase. we insert a space anyway

			// Walls and empty tokens join with no space; the order matters, because the checks
			// below index value[0].
			if (word1.isWall || word1.value == "" || word2.isWall || word2.value == "")
				return "";

			if (word1.isCurrency && word2.value.Length > 0 && char.IsDigit(word2.value[0]))
				return "";

			if (char.IsDigit(word1.value[0]) && word2.isMeasurementUnit)
				return "";

			if (word2.value == "—")
				return " ";

			if (word1.value.EndsWith("("))
				return "";
			if (word2.isPunctuation)
				return "";

			// An opening quotation mark sticks to the next word and flips the flag, so the
			// matching mark is treated as closing.
			if (word1.isQuotationMark && !insideQuotationMark)
			{
				insideQuotationMark = true;
				return "";
			}
			if (word1.value == "/" || word2.value == "/")
				return "";
			// Non-short-circuit & has the same result as && here, because both sides are plain
			// bools.
			if (word1.isQuotationMark & insideQuotationMark)
				insideQuotationMark = false;
			if (word2.isQuotationMark & insideQuotationMark)
				return "";
			if (word2.value.StartsWith("'") && word2.value.Length > 1)
				return "";

			return " ";
		}

		public virtual HashSet<PosTaggedWord.Lemmatized> dictionaryLemmatized => possiblePosTaggedWords.SelectMany(w => w.dictionaryLemmatized).ToHashSet();

		public bool EqualLemmatized(Word word) => dictionaryLemmatized.Intersect(word.dictionaryLemmatized).Any();

		/// <summary>
		/// If a word is intermixed with other words on the beginning of
		/// a phrase, e.g. "we" or "the", then a decision to replace it con-
		/// cludes to discover if it exists in the dictionary in lower case.
		/// <returns>The new sentenceWord with the capitalized parch</returns>
		/// </summary>
		public Word FixCapitalLetterOfFirstWord()
		{
			// "I" and acronyms of two or more capitals keep their case; other words are lowercased
			// only if that form is in the dictionary.
			if (this =="I" || (value.Length >= 2 && value.ToCharArray().All(char.IsUpper)))
				return new Word(value);
			var found = new Word(value.ToLower());
			return found.isDictionary ? found : this;
		}

		/// <summary>
		/// itemCount 1 keeps the word; anything else, including 0, appends the translated "s".
		/// </summary>
		public Word Pluralize(int itemCount) => itemCount == 1 ? this : value + "s".Translate();

		public ImmutableHashSet<Pos> possiblePoses => OxfordWordNew.PossiblePoses(this);

		public IEnumerable<PosTaggedWord> possiblePosTaggedWords => possiblePoses.Select(p => new PosTaggedWord(value, p));

		/// <summary>
		/// Gets a definite POS only when the dictionary allows exactly one; otherwise UNKNOWN.
		/// </summary>
		public PosTaggedWord posTaggedWord => possiblePosTaggedWords.Count() == 1 ? possiblePosTaggedWords.First() : new PosTaggedWord(value, Pos.UNKNOWN);

		public IEnumerable<Word> inflections => inflectionCache.Get(new Word(this),
			() => OxfordWordNew.ByWord(this).SelectMany(w => w.wordForms.Select(wf => wf.word)).Distinct().ToImmutableList());

		private static readonly Regex wordBoundaryRegex = new Regex(@"\b");

		public static ImmutableArray<SentenceWord> GetSentenceWords(string phrase, bool fixCapitalLetter,
			bool skipEmptyWords = false)
		{
			var matches = SentenceWord.wordRegex.Matches(phrase).Cast<Match>();
			var sentenceWords = new List<SentenceWord>();
			foreach (var match in matches)
			{
				var word = match.Groups[1].Value;
				var spaceAfter = match.Groups[2].Value;
				// Only the first word is fixed, checked before any word is added.
				if (fixCapitalLetter && sentenceWords.None()) // only the first letter may be "unintentionally" capitalized
					word = new Word(word).FixCapitalLetterOfFirstWord().value; // if first capital letter may be ignored, then do so
				if (match.Value == "")
					continue;
				// Contractions are split at each apostrophe, e.g. "we'll" becomes "we" and "'ll";
				// only the last piece keeps the original trailing space.
				if (word.Contains("'") && apostrophedWords.Any(word.EndsWith))
				{
					var splitWords = word.Split('\'');
					for (var i = 0; i < splitWords.Length; i++)
					{
						var splitWord = splitWords[i];
						if (i == 0)
							sentenceWords.Add(new SentenceWord(splitWord, ""));
						else if (i == splitWords.Length - 1)
							sentenceWords.Add(new SentenceWord("'" + splitWord, spaceAfter));
						else
							sentenceWords.Add(new SentenceWord("'" + splitWord, ""));
					}
				}
				else
					sentenceWords.Add(new SentenceWord(word, spaceAfter));
			}

			// Rejoining the pieces must give back the input exactly, ignoring case when capitals
			// were changed.
			AlpDebug.Verify(!fixCapitalLetter &&
								  phrase == SentenceWord.BuildPattern(sentenceWords).value ||
								  fixCapitalLetter &&
								  phrase.ToLower() == SentenceWord.BuildPattern(sentenceWords).value.ToLower(),
				$"Splitting the phrase \"{phrase}\" and then combining it back didn't yield the original text");

			// Filtering runs after the round-trip check, which needs every piece including the
			// empty ones.
			if (skipEmptyWords)
				sentenceWords = sentenceWords.Where(w => !string.IsNullOrWhiteSpace(w.text)).ToList();

			return sentenceWords.ToImmutableArray();
		}

		private static readonly string[] apostrophedWords = "'ve 'd 'll 's 'm 're '".Split(' ');

		public static ImmutableArray<Word> GetWords(string sentence, bool fixCapitalLetter,
			bool skipEmptyWords = false) =>
			GetSentenceWords(sentence, fixCapitalLetter, skipEmptyWords).Select<SentenceWord, Word>(w => new Word(w.text)).ToImmutableArray();

		[ThreadStatic] private static bool debugDisableParserValidation;
	}
}
