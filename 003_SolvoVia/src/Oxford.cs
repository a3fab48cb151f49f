/*
 * Loads a word-family table from text resources and models dictionary senses and words that a
 * TextDb store indexes and queries. The Bnc type fills its static map from fourteen resource files
 * the first time it is touched, and Bnc.Lemmatized maps a word to the head of its family through
 * that map. Dictionary frames written with slash choices and bracketed optional parts are expanded
 * into plain phrases, both when a sense is built and when its indexed properties are read. An
 * OxfordSenseNew keeps its own data, but many of its read properties borrow from the senses listed
 * in equalOxfordSenseIds, each resolved through the static ById cache. OxfordWordNew links
 * inflected forms to headwords and backs the lemma and part-of-speech lookups, each through its
 * own static cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.Nlp;
using JetBrains.Annotations;
using Newtonsoft.Json;
using static SolvoVia.TextDb;


namespace SolvoVia {
	/// <summary>
	/// A container only: it has no fields or methods of its own, and every member is a nested type.
	/// </summary>
	public class Dictionaries {
		/// <summary>
		/// Word families grouped by head word. The static constructor reads the resource files
		/// before any member is used, so a malformed resource makes the first access to Bnc fail
		/// with a type initialization error.
		/// </summary>
		public static class Bnc {
			/// <summary>
			/// A Word that holds the head of its family rather than the word it was given. The
			/// public constructors look the word up in wordFamilies, and a word not found there is
			/// kept as it was given.
			/// </summary>
			public class Lemmatized :Word{
				[UsedImplicitly]
				public Lemmatized(string value) : base(Lemmatize(new Word(value))) { }
				public Lemmatized(Word value) : base(Lemmatize(value)){ }

				/// <summary>
				/// Skips the lookup. Lemmatize and the static constructor create Lemmatized values
				/// themselves; calling a public constructor there would call Lemmatize again, and
				/// during static construction the map is still being filled.
				/// </summary>
				internal Lemmatized(Word value, bool alreadyLemmatized) : base(value) { }
			}

			/// <summary>
			/// Maps each lower-cased word to its family head and the number of the file it came
			/// from, 1 to lastBncFileIndex. Keys are unique across all files, because Add rejects a
			/// second entry for the same word.
			/// </summary>
			internal static readonly Dictionary<Word, System.Tuple<Lemmatized, int>> wordFamilies = new Dictionary<Word, System.Tuple<Lemmatized, int>>();
			/// <summary>
			/// Files are read as basewrd1 up to and including basewrd14; the loop uses &lt;=, so
			/// this is the last index, not a count.
			/// </summary>
			private const int lastBncFileIndex = 14;
			/// <summary>
			/// Reads the files in order from 1 to lastBncFileIndex. The current family head carries
			/// over from line to line but is reset at the start of each file.
			/// </summary>
			static Bnc() {
				for (int i = 1; i <= lastBncFileIndex; ++i) {
					Lemmatized currentLemmatizedStringValue = null;
					foreach (var line in Platform.GetTextResourceReader($"Dictionaries/bnc/basewrd{i}.txt").ReadLines()) {
						// Extracts the word from the line with the Substring helper, then trims
						// and lower-cases it. The untrimmed line is still needed below to tell
						// heads from members.
						string value = line.Substring("", " ").Trim().ToLower();
						// Blank lines, and lines whose word part is empty, are skipped without
						// changing the current family head.
						if (value.Length == 0) {	
							continue;
						}
						// A line that starts in column one opens a new family, and the indented
						// lines after it belong to that family. The head itself is also added to
						// the map below, pointing to itself, so a head looks up as its own lemma.
						if (!char.IsWhiteSpace(line[0])) {
							currentLemmatizedStringValue = new Lemmatized((Word)value, true);
						}
						// A word that appears twice, in the same file or in another one, makes Add
						// throw, and that fails the whole static constructor.
						wordFamilies.Add((Word)value, new System.Tuple<Lemmatized, int>(currentLemmatizedStringValue, i));
					}
				}
			}

			/// <summary>
			/// Looks up the lower-cased text; on a miss the word itself, in its original case, is
			/// returned as the lemma. Only Item1 is read, so the default tuple's file number 0
			/// plays no part. Example: "Xyz", not in the table, gives a Lemmatized holding "Xyz",
			/// not "xyz".
			/// </summary>
			private static Lemmatized Lemmatize(Word word) {
				return wordFamilies.GetOrDefault((Word) word.value.ToLower(), new System.Tuple<Lemmatized, int>(new Lemmatized(word, true), 0)).Item1;
			}
		}

		public class Oxford {
			/// <summary>
			/// Matches one slash choice in a frame: either two tokens joined by a slash, such as
			/// word/word, or two bracketed groups joined by a slash, such as (in something)/(on
			/// somebody). Tokens may contain letters, digits, underscores, apostrophes and the
			/// ellipsis character, but not hyphens or spaces, so a choice that spans several words
			/// needs the bracketed form.
			/// </summary>
			private static readonly Regex SLASH_PATTERN_REGEX = new Regex(@"([\w'…]+/[\w'…]+|\([\w\s'…]+\)/\([\w\s'…]+\))");

			/// <summary>
			/// Frames that the regex would split wrongly, keyed by their text after ", etc." and
			/// "/etc." are removed. Some list choices that span several words or a hyphenated
			/// suffix. The others contain a slash that belongs to the term itself, such as 24/7,
			/// and must stay one phrase. A matching key returns the stored list as it is, without
			/// the ';' split or the bracket expansion.
			/// </summary>
			private static readonly Dictionary<string, List<Phrase>> phrasesLookUp = new Dictionary<string, List<Phrase>>() {
				{
					"as easy as anything/as pie/as ABC/as falling off a log",
					new List<Phrase>() {
						new Phrase("as easy as anything"),
						new Phrase("as easy as pie"),
						new Phrase("as easy as ABC"),
						new Phrase("as easy as falling off a log")
					}
				},
				{
					"what-d'you-call-him/-her/-it/-them",
					new List<Phrase>() {
						new Phrase("what-d'you-call-him"),
						new Phrase("what-d'you-call-her"),
						new Phrase("what-d'you-call-it"),
						new Phrase("what-d'you-call-them")
					}
				},
				{
					"what's-his/-her/-its/-their-name",
					new List<Phrase>() {
						new Phrase("what's-his-name"),
						new Phrase("what's-her-name"),
						new Phrase("what's-its-name"),
						new Phrase("what's-their-name")
					}
				},
				{
					"have/get/give somebody a head start (in something/on somebody/over somebody)",
					new List<Phrase>() {
						new Phrase("have a head start"),
						new Phrase("get a head start"),
						new Phrase("give somebody a head start"),
						new Phrase("have a head start in something"),
						new Phrase("get a head start in something"),
						new Phrase("give somebody a head start in something"),
						new Phrase("have a head start on somebody"),
						new Phrase("get a head start on somebody"),
						new Phrase("give somebody a head start on somebody"),
						new Phrase("have a head start over somebody"),
						new Phrase("get a head start over somebody"),
						new Phrase("give somebody a head start over somebody")
					}
				},
				{
					"the 80/20 principle",
					new List<Phrase>() {
						new Phrase("the 80/20 principle")
					}
				},
				{
					"the 80/20 rule",
					new List<Phrase>() {
						new Phrase("the 80/20 rule")
					}
				},
				{
					"7/7",
					new List<Phrase>() {
						new Phrase("7/7")
					}
				},
				{
					"24/7",
					new List<Phrase>() {
						new Phrase("24/7")
					}
				},
				{
					"9/11",
					new List<Phrase>() {
						new Phrase("9/11")
					}
				},
				{
					"n/a",
					new List<Phrase>() {
						new Phrase("n/a")
					}
				},
				{
					"o/b",
					new List<Phrase>() {
						new Phrase("o/b")
					}
				},
				{
					"o/d",
					new List<Phrase>() {
						new Phrase("o/d")
					}
				},
				{
					"t/a",
					new List<Phrase>() {
						new Phrase("t/a")
					}
				},
				{
					"u/m",
					new List<Phrase>() {
						new Phrase("u/m")
					}
				},
				{
					"c/o",
					new List<Phrase>() {
						new Phrase("c/o")
					}
				},
				{
					"a/c",
					new List<Phrase>() {
						new Phrase("a/c")
					}
				},
				{
					"b/w",
					new List<Phrase>() {
						new Phrase("b/w")
					}
				},
				{
					"w/c",
					new List<Phrase>() {
						new Phrase("w/c")
					}
				},
				{
					"c/d",
					new List<Phrase>() {
						new Phrase("c/d")
					}
				},
				{
					"c/f",
					new List<Phrase>() {
						new Phrase("c/f")
					}
				},
			};

			/// <summary>
			/// Expands a frame into every phrase it stands for. Example: "have a go; give it a
			/// go/try" splits at ';' and yields "have a go", "give it a go" and "give it a try";
			/// the leading space of the second part is trimmed by the bracket step.
			/// </summary>
			[NotNull]
			public static List<Phrase> SplitSlashAlternatives(string dictionaryFrame) {
				// Removes the etc. markers before the table lookup, so the table keys are written
				// without them. For example, "run/walk/etc." becomes "run/walk".
				string phraseAlternativeWithIgnorableEndPart = dictionaryFrame.Replace(", etc.", "");
				phraseAlternativeWithIgnorableEndPart = phraseAlternativeWithIgnorableEndPart.Replace("/etc.", "");
				// A table hit returns the stored list directly, so a key must match the frame text
				// exactly once the etc. markers are gone.
				if (phrasesLookUp.ContainsKey(phraseAlternativeWithIgnorableEndPart)) {
					return phrasesLookUp[phraseAlternativeWithIgnorableEndPart];
				}
				var result = new List<Phrase>();
				// Each ';'-separated part is expanded on its own and the results are appended in
				// order. Repeats across parts are kept, because only the output of
				// SplitSlashAlternativesImpl is made distinct.
				foreach (string part in phraseAlternativeWithIgnorableEndPart.Split(';')) {
					result.AddRange(SplitSlashAlternativesImpl(part));
				}
					return result;
			}

		    /// <summary>
		    /// Expands optional bracketed text. Without "(" the frame comes back as one phrase,
		    /// trimmed, with each run of whitespace turned into a single space. With brackets,
		    /// exactly two phrases come back: one with the bracket characters removed and their
		    /// content kept, and one with every bracketed group removed. Example: "give (somebody)
		    /// a hand" gives "give somebody a hand" and "give a hand", and the double space left by
		    /// the removal is collapsed. A frame with two groups still gives two phrases, not four.
		    /// </summary>
		    private static SolvoVia.Nlp.Phrase[] SplitBracketedOptional(string dictionaryFrame) {
		        if (!dictionaryFrame.Contains("(")) {
		            return new [] {new Phrase(Regex.Replace(dictionaryFrame.Trim(), @"\s+", " "))};
		        }

		        // In the second phrase the lazy pattern removes each group separately, so "a (b) c
		        // (d)" keeps the " c " between the groups and becomes "a c". A "(" with no later
		        // ")" is not removed in that phrase.
		        return new [] {new Phrase(Regex.Replace(dictionaryFrame.ReplaceAll(@"\(", "").ReplaceAll(@"\)", "").Trim(), @"\s+", " ")), new Phrase(Regex.Replace(dictionaryFrame.ReplaceAll(@"\(.*?\)", "").Trim(),@"\s+", " "))};
		    }

			/// <summary>
			/// Splits one ';'-free part on its slash choices. Each regex match gives two strings:
			/// the text before the match, then the left choice, then the text after it; and the
			/// same with the right choice. Any other slash choices in the frame stay in those
			/// strings for now.
			/// </summary>
			[NotNull]
			private static List<Phrase> SplitSlashAlternativesImpl(string dictionaryFrame) {
				var alternatives = new List<string>();
				var matched = SLASH_PATTERN_REGEX.Matches(dictionaryFrame);
				// With no choice at all, the part passes through unchanged, apart from the bracket
				// expansion below.
				if (matched.Count == 0) {
					alternatives.Add(dictionaryFrame);
				} else {
					foreach (Match match in matched) {
						var firstPart = dictionaryFrame.Substring(0, match.Index);
						var secondPart = dictionaryFrame.Substring((match.Index + match.Length), (dictionaryFrame.Length - (match.Index + match.Length)));

						var optionalPartString = match.Groups[1].Value;

						// The Substring helper picks the side before and the side after the "/" in
						// the matched text. For a bracketed match such as (in x)/(on y), each side
						// keeps its brackets, and SplitBracketedOptional then expands it into a
						// variant with the words and one without.
						alternatives.Add(firstPart + optionalPartString.Substring("", "/") + secondPart);
						alternatives.Add(firstPart + optionalPartString.Substring("/", "") + secondPart);
					}
				}
				// Strings that still hold a slash choice go back through SplitSlashAlternatives,
				// so several choices multiply out. Example: "a/b c/d" first gives "a c/d", "b
				// c/d", "a/b c" and "a/b d". The recursion turns these into "a c", "a d", "b c",
				// "b d", "a c", "b c", "a d", "b d", and Distinct after the bracket step removes
				// the repeats. Each pass takes one slash out of every string it produces, so the
				// recursion ends.
				return alternatives
					.Where(n => SLASH_PATTERN_REGEX.Matches(n).Count == 0)
					.Concat(alternatives.Where(n => SLASH_PATTERN_REGEX.Matches(n).Count != 0).SelectMany(n => SplitSlashAlternatives(n).Select(x => x.value)))
					.SelectMany(SplitBracketedOptional).Distinct().ToList();
			}

			/// <summary>
			/// Maps an "essential_" language code to a Language value. Unmatched codes fall back to
			/// ENGLISH, and so does null, because a switch on a string matches no case when the
			/// string is null. NULL and OTHER are never returned.
			/// </summary>
			public static Language ConvertLanguage(string essentialLanguage) {
				switch (essentialLanguage) {
					case "essential_english":
						return Language.ENGLISH;
					case "essential_arabic":
						return Language.ARABIC;
					case "essential_brazilian":
						return Language.BRAZILIAN;
					case "essential_polish":
						return Language.POLISH;
					case "essential_spanish":
						return Language.SPANISH;
					case "essential_turkish":
						return Language.TURKISH;
					case "essential_thai":
						return Language.THAI;
					case "essential_french":
						return Language.FRENCH;
					case "essential_german":
						return Language.GERMAN;
					case "essential_italian":
						return Language.ITALIAN;
					case "essential_russian":
						return Language.RUSSIAN;
					case "essential_catalan":
						return Language.CATALAN;
					case "essential_chinese_orth":
						return Language.ORTHODOX_CHINESE;
					case "essential_chinese_simp":
						return Language.SIMPLIFIED_CHINESE;
					case "essential_czech":
						return Language.CZECH;
					case "essential_hungarian":
						return Language.HUNGARIAN;
					case "essential_latamspanish":
						return Language.LATIN_AMERICAN_SPANISH;
					case "essential_portuguese":
						return Language.PORTUGUESE;
					case "essential_mexican":
						return Language.MEXICAN;
					case "essential_korean":
						return Language.KOREAN;
					case "essential_swahili":
						return Language.SWAHILI;
					case "essential_japanese":
						return Language.JAPANESE;
				}

				return Language.ENGLISH;
			}

			/// <summary>
			/// Regional or origin tags of a word form. Unknown is the enum default but has no code
			/// in the lookup below, so no code is ever turned into Unknown.
			/// </summary>
			public enum GeoInfo {
				Unknown,
				BritishEnglish,
				NorthAmericanEnglish,
				BritishAndNorthAmericanEnglish,
				AustralianEnglish,
				CanadianEnglish,
				FromChinese,
				Dialect,
				EastAfricanEnglish,
				FromFrench,
				FromGerman,
				IndianEnglish,
				IrishEnglish,
				FromItalian,
				FromJapanese,
				FromLatin,
				NorthernBritishEnglish,
				NewZealandEnglish,
				FromPortuguese,
				FromRussian,
				SouthAfricanEnglish,
				ScottishEnglish,
				SouthEastAsianEnglish,
				FromSpanish,
				FromSwedish,
				FromTurkish,
				UsEnglish,
				WestAfricanEnglish,
				WelshEnglish
			}

			/// <summary>
			/// Maps codes from the source data to GeoInfo values. The lookup is indexed directly,
			/// so an unlisted code throws KeyNotFoundException when a word carrying geo information
			/// is built.
			/// </summary>
			private static readonly Dictionary<string, GeoInfo> GEO_INFO_ENUM_LOOK_UP = new Dictionary<string, GeoInfo>() {
				{"br", GeoInfo.BritishEnglish},
				{"n_am", GeoInfo.NorthAmericanEnglish},
				{"br_and_n_am", GeoInfo.BritishAndNorthAmericanEnglish},
				{"aus", GeoInfo.AustralianEnglish},
				{"can", GeoInfo.CanadianEnglish},
				{"chinese", GeoInfo.FromChinese},
				{"dial", GeoInfo.Dialect},
				{"eafrican", GeoInfo.EastAfricanEnglish},
				{"fr", GeoInfo.FromFrench},
				{"ger", GeoInfo.FromGerman},
				{"indian", GeoInfo.IndianEnglish},
				{"irl", GeoInfo.IrishEnglish},
				{"ital", GeoInfo.FromItalian},
				{"jap", GeoInfo.FromJapanese},
				{"lat", GeoInfo.FromLatin},
				{"north", GeoInfo.NorthernBritishEnglish},
				{"nz", GeoInfo.NewZealandEnglish},
				{"port", GeoInfo.FromPortuguese},
				{"russ", GeoInfo.FromRussian},
				{"safrican", GeoInfo.SouthAfricanEnglish},
				{"scot", GeoInfo.ScottishEnglish},
				{"seasian", GeoInfo.SouthEastAsianEnglish},
				{"span", GeoInfo.FromSpanish},
				{"swedish", GeoInfo.FromSwedish},
				{"turkish", GeoInfo.FromTurkish},
				{"usa", GeoInfo.UsEnglish},
				{"wafrican", GeoInfo.WestAfricanEnglish},
				{"wel", GeoInfo.WelshEnglish}
			};

			/// <summary>
			/// Only the two accents that phonetics are filed under. Unknown, the value 0, is what
			/// an unrecognised or missing code turns into.
			/// </summary>
			public enum AudioGeoInfo {
				Unknown,
				BritishEnglish,
				NorthAmericanEnglish
			};

			/// <summary>
			/// A code outside these two leaves a phonetic with AudioGeoInfo.Unknown instead of
			/// failing.
			/// </summary>
			private static readonly Dictionary<string, AudioGeoInfo> AUDIO_GEO_INFO_ENUM_LOOK_UP = new Dictionary<string, AudioGeoInfo>() {
				{"br", AudioGeoInfo.BritishEnglish},
				{"n_am", AudioGeoInfo.NorthAmericanEnglish},
			};

			/// <summary>
			/// Usage labels of an example or of a sense. When read, the labels at sense level are
			/// joined with those of every equal sense.
			/// </summary>
			public enum RegisterLabel {
				Approving,
				Dial,
				Disapproving,
				Figurative,
				Formal,
				Frequent,
				Infrequent,
				Humorous,
				Informal,
				Ironic,
				Literary,
				NonStandard,
				Offensive,
				OldFashioned,
				OldUse,
				Saying,
				Slang,
				Specialist,
				Taboo,
				EspeciallyFormal,
				LessFrequent,
				UsuallyUsedInWrittenEnglish,
				OnlyUsedInWrittenEnglish,
				UsuallyUsedInSpokenEnglish,
				OnlyUsedInSpokenEnglish
			}

			/// <summary>
			/// Grammar labels of a sense, produced only from the codes in
			/// SENSE_GRAMMAR_LABEL_LOOK_UP.
			/// </summary>
			public enum SenseGrammarLabel {
				Uncountable,
				Countable,
				Singular,
				Plural,
				UsuallyBeforeNoun,
				NotBeforeNoun,
				OnlyBeforeNoun,
				Intransitive,
				Transitive,
				UsuallyPassive,
				UsuallySingular,
				UsuallyPlural,
				WithSingularOrPluralVerb,
				OftenPassive,
				NotUsuallyBeforeNoun,
				NoPassive,
				AfterNoun,
				NoPlural
			}

			/// <summary>
			/// One code can carry two labels; for example, "csingplv" adds Countable and
			/// WithSingularOrPluralVerb. A sense stores its labels in a HashSet, so the order
			/// within a list, as in "cu" against "uc", is not kept.
			/// </summary>
			private static readonly Dictionary<string, List<SenseGrammarLabel>> SENSE_GRAMMAR_LABEL_LOOK_UP =
				new Dictionary<string, List<SenseGrammarLabel>>() {
					{"cu", new List<SenseGrammarLabel>() {SenseGrammarLabel.Countable, SenseGrammarLabel.Uncountable}},
					{"uc", new List<SenseGrammarLabel>() {SenseGrammarLabel.Uncountable, SenseGrammarLabel.Countable}},
					{"singplv", new List<SenseGrammarLabel>() {SenseGrammarLabel.WithSingularOrPluralVerb}},
					{"csingplv", new List<SenseGrammarLabel>() {SenseGrammarLabel.Countable, SenseGrammarLabel.WithSingularOrPluralVerb}},
					{"usingplv", new List<SenseGrammarLabel>() {SenseGrammarLabel.Uncountable, SenseGrammarLabel.WithSingularOrPluralVerb}},
					{"u", new List<SenseGrammarLabel>() {SenseGrammarLabel.Uncountable}},
					{"c", new List<SenseGrammarLabel>() {SenseGrammarLabel.Countable}},
					{"sing", new List<SenseGrammarLabel>() {SenseGrammarLabel.Singular}},
					{"pl", new List<SenseGrammarLabel>() {SenseGrammarLabel.Plural}},
					{"ubn", new List<SenseGrammarLabel>() {SenseGrammarLabel.UsuallyBeforeNoun}},
					{"nbn", new List<SenseGrammarLabel>() {SenseGrammarLabel.NotBeforeNoun}},
					{"obn", new List<SenseGrammarLabel>() {SenseGrammarLabel.OnlyBeforeNoun}},
					{"i", new List<SenseGrammarLabel>() {SenseGrammarLabel.Intransitive}},
					{"t", new List<SenseGrammarLabel>() {SenseGrammarLabel.Transitive}},
					{"usupass", new List<SenseGrammarLabel>() {SenseGrammarLabel.UsuallyPassive}},
					{"ususing", new List<SenseGrammarLabel>() {SenseGrammarLabel.UsuallySingular}},
					{"usupl", new List<SenseGrammarLabel>() {SenseGrammarLabel.UsuallyPlural}},
					{"singspv", new List<SenseGrammarLabel>() {SenseGrammarLabel.Singular, SenseGrammarLabel.WithSingularOrPluralVerb}},
					{"uspv", new List<SenseGrammarLabel>() {SenseGrammarLabel.Uncountable, SenseGrammarLabel.WithSingularOrPluralVerb}},
					{"cspv", new List<SenseGrammarLabel>() {SenseGrammarLabel.Countable, SenseGrammarLabel.WithSingularOrPluralVerb}},
					{"oftpass", new List<SenseGrammarLabel>() {SenseGrammarLabel.OftenPassive}},
					{"singoplv", new List<SenseGrammarLabel>() {SenseGrammarLabel.Plural}},
					{"nubn", new List<SenseGrammarLabel>() {SenseGrammarLabel.NotUsuallyBeforeNoun}},
					{"nopass", new List<SenseGrammarLabel>() {SenseGrammarLabel.NoPassive}},
					{"aftern", new List<SenseGrammarLabel>() {SenseGrammarLabel.AfterNoun}},
					{"nopl", new List<SenseGrammarLabel>() {SenseGrammarLabel.NoPlural}}
				};

			/// <summary>
			/// Holds only the identifier of an audio recording. The identifier may be null or
			/// empty, and GetPhonetics checks for that before using it.
			/// </summary>
			public class AudioFile {
				public readonly string audioFileId;

				[UsedImplicitly]
				private AudioFile() { }

				public AudioFile(string fileid) {
					audioFileId = fileid;
				}
			}

			/// <summary>
			/// A sense identifier of the form "origin|paperSenseId", where origin is the
			/// lower-cased DictionaryName. dictionaryOrigin checks on every read that the value
			/// splits into exactly two parts.
			/// </summary>
			public class OxfordSenseId : BaseIndexableString {
				public OxfordSenseNew sense {
					get {
						// Every identifier with the TESTID: prefix resolves to the same fixed
						// sense instead of being looked up.
						if (value.StartsWith("TESTID:")) {
							return OxfordSenseNew.ById(new OxfordSenseId("essential|advice_sng_1"));
						}
						// The check requires a found sense only when the origin reports IsOxford;
						// for other origins a null sense is passed through.
						OxfordSenseNew result = OxfordSenseNew.ById(this);
						AlpDebug.Verify(!dictionaryOrigin.IsOxford() || result != null);
						return result;
					}
				}

				public DictionaryName dictionaryOrigin {
					get {
						// Splits on every '|'. The check requires exactly two parts, so a
						// paperSenseId must not contain '|'.
						var parts = value.Split('|');
						AlpDebug.Verify(parts.Length == 2, "Could not parse " + value);
						DictionaryName result = DictionaryName.ParseIgnoreCase(parts[0]);
						if (result == null) {
							AlpDebug.Verify(false, "Couldn't parse " + parts[0] + " from " + value);
						}
						return result;
					}
				}

				/// <summary>
				/// Builds the string form that dictionaryOrigin and ToMobileSenseId parse back.
				/// Example: a DictionaryName whose text is "Essential", with paper id
				/// "advice_sng_1", gives "essential|advice_sng_1".
				/// </summary>
				public static OxfordSenseId Create(DictionaryName dictionaryOrigin, string paperSenseId) {
					return new OxfordSenseId(dictionaryOrigin.ToString().ToLower() + "|" + paperSenseId);
				}

				public LearningItemId ToLearningItemId() {
					return new LearningItemId(this);
				}

				/// <summary>
				/// The origin is parsed again from the string, and the part after '|' becomes the
				/// paper id that was given to Create.
				/// </summary>
				public MobileSenseId ToMobileSenseId() {
					return new MobileSenseId(dictionaryOrigin, value.Split('|')[1]);
				}

				/// <summary>
				/// Lets an id be passed where a MobileSenseId is expected; each conversion parses
				/// the string again.
				/// </summary>
				public static implicit operator MobileSenseId(OxfordSenseId id) {
					return id.ToMobileSenseId();
				}

				public OxfordSenseId(string value) : base(value) { }
			}

			public class CollocationGroup {
				public readonly List<Phrase> collocations;

				public readonly List<Sentence> examples;

				public CollocationGroup(List<Phrase> collocations, List<Sentence> examples) {
					this.collocations = collocations;
					this.examples = examples;
				}
			}

			/// <summary>
			/// A cross-reference: the texts to show and the id of the sense they point to. oxSense
			/// resolves the id through ById on every read and can be null.
			/// </summary>
			public class SenseReference {
				public readonly List<Phrase> texts;

				private readonly OxfordSenseId senseId;

				[CanBeNull]
				public OxfordSenseNew oxSense {
					get { return senseId.sense; }
				}

				public SenseReference(List<Phrase> texts, OxfordSenseId senseId) {
					this.texts = texts;
					this.senseId = senseId;
				}
			}

			/// <summary>
			/// A pos-tagged word form together with the regions it is tagged with. The set of
			/// regions can grow after construction, when the geo information of an equal sense is
			/// merged in.
			/// </summary>
			public class PosTaggedWordWithGeoInfo : PosTaggedWord {
				public readonly HashSet<GeoInfo> geoInfo = new HashSet<GeoInfo>();

				[UsedImplicitly]
				protected PosTaggedWordWithGeoInfo() { }

				public PosTaggedWordWithGeoInfo(PosTaggedWord posTaggedWord, IEnumerable<string> geoInfo) : base(posTaggedWord) {
					// Replaces the empty set from the field initializer. Repeated codes collapse
					// into one GeoInfo value.
					this.geoInfo = (from n in geoInfo select GEO_INFO_ENUM_LOOK_UP[n]).ToHashSet();
				}

				#region C# Boilerplate

				[System.Diagnostics.DebuggerHidden]
				public bool Equals(PosTaggedWordWithGeoInfo other) {
					if (ReferenceEquals(null, other)) return false;
					if (ReferenceEquals(this, other)) return true;
					return word.Equals(other.word) && pos.Equals(other.pos) && geoInfo.OrderBy(t => t).SequenceEqual(other.geoInfo.OrderBy(t => t));
				}

				[System.Diagnostics.DebuggerHidden]
				public override bool Equals(object obj) {
					if (ReferenceEquals(null, obj)) return false;
					if (ReferenceEquals(this, obj)) return true;
					if (obj.GetType() != this.GetType()) return false;
					return Equals((PosTaggedWordWithGeoInfo) obj);
				}

				[System.Diagnostics.DebuggerHidden]
				public override int GetHashCode() {
					unchecked {
						return (word.GetHashCode()*397) ^ pos.GetHashCode();
					}
				}

				public static bool operator ==(PosTaggedWordWithGeoInfo left, PosTaggedWordWithGeoInfo right) {
					return Equals(left, right);
				}

				public static bool operator !=(PosTaggedWordWithGeoInfo left, PosTaggedWordWithGeoInfo right) {
					return !Equals(left, right);
				}

				#endregion
			}

			/// <summary>
			/// One pronunciation: its accent, its audio recording, the text it belongs to and its
			/// transcription.
			/// </summary>
			public class OxfordPhonetic : ReflectionEquatable<OxfordPhonetic> {
				public AudioGeoInfo geographicalInfo;
				public AudioFile audioFile;

				public string text;

				public string transcription;

				[UsedImplicitly]
				protected OxfordPhonetic() { }

				public OxfordPhonetic(string geographicalInfo, string audio, string text, string transcription) {
					// A null or unlisted code becomes default(AudioGeoInfo), which is Unknown. The
					// audio id is wrapped even when it is null.
					this.geographicalInfo = geographicalInfo != null && AUDIO_GEO_INFO_ENUM_LOOK_UP.ContainsKey(geographicalInfo) ? AUDIO_GEO_INFO_ENUM_LOOK_UP[geographicalInfo] : default(AudioGeoInfo);
					audioFile = new AudioFile(audio);
					this.text = text;
					this.transcription = transcription;
				}

				[CanBeNull]
				public static OxfordPhonetic FilterOxfordPhoneticByUserAudioConfig(List<OxfordPhonetic> phonetics, AudioGeoInfo userAudioProfileLanguage) {
					OxfordPhonetic britishPhonetic = phonetics.FirstOrDefault(ph => ph.geographicalInfo == AudioGeoInfo.BritishEnglish);
					OxfordPhonetic americanPhonetic = phonetics.FirstOrDefault(ph => ph.geographicalInfo == AudioGeoInfo.NorthAmericanEnglish);
					switch (userAudioProfileLanguage) {
						case AudioGeoInfo.BritishEnglish:
							return britishPhonetic;

						case AudioGeoInfo.NorthAmericanEnglish:
							return americanPhonetic;
					}
					return britishPhonetic ?? americanPhonetic;
				}
			}

			/// <summary>
			/// An example sentence together with its complement frames and register labels.
			/// </summary>
			public class OxfordExample : ReflectionEquatable<OxfordExample> {
				public List<string> complementFrames = new List<string>();

				public List<RegisterLabel> registerLabels = new List<RegisterLabel>();
				public Sentence text;

				[UsedImplicitly]
				protected OxfordExample() { }

				/// <summary>
				/// Gives each example new empty lists, so adding to one example's lists does not
				/// affect any other example.
				/// </summary>
				public static OxfordExample Create(Sentence text) {
					return new OxfordExample(text, new List<string>(), new List<RegisterLabel>());
				}

				public OxfordExample(Sentence text, List<string> complementFrames, List<RegisterLabel> registerLabels) {
					this.text = text;
					this.complementFrames = complementFrames;
					this.registerLabels = registerLabels;
				}
			}


			/// <summary>
			/// A topic path with two required levels and an optional third.
			/// </summary>
			public class Topic {
				[CanBeNull]
				public string l3;

				public string l1, l2;

				public Topic(string l1, string l2, string l3) {
					this.l1 = l1;
					this.l2 = l2;
					this.l3 = l3;
				}

				/// <summary>
				/// Groups topics by l1 and then by l2, and collects the distinct l3 values under
				/// each pair. A pair with at least one l3 yields one Topic per l3, and its entries
				/// without an l3 disappear. A pair with no l3 at all yields a single Topic whose l3
				/// is null. Example: (A,B,null), (A,B,C), (A,B,C) and (A,D,null) merge into (A,B,C)
				/// and (A,D,null). l1 and l2 must not be null, because they are used as dictionary
				/// keys.
				/// </summary>
				public static List<Topic> MergeTopics(IEnumerable<Topic> topics) {
					var merged = new Dictionary<string, Dictionary<string, HashSet<string>>>();

					foreach (var topic in topics) {
						if (!merged.ContainsKey(topic.l1)) {
							merged.Add(topic.l1, new Dictionary<string, HashSet<string>>());
						}
						if (!merged[topic.l1].ContainsKey(topic.l2)) {
							merged[topic.l1].Add(topic.l2, new HashSet<string>());
						}

						if (topic.l3 != null) {
							merged[topic.l1][topic.l2].Add(topic.l3);
						}
					}

					var result = new List<Topic>();
					foreach (var topicL1 in merged) {
						foreach (var topicL2 in topicL1.Value) {
							if (topicL2.Value.None()) {
								result.Add(new Topic(topicL1.Key, topicL2.Key, null));
							} else {
								result.AddRange(topicL2.Value.Select(topicL3 => new Topic(topicL1.Key, topicL2.Key, topicL3)));
							}
						}
					}
					return result;
				}
			}

			/// <summary>
			/// A dictionary sense as stored in TextDb. The constructor normalizes headwords,
			/// phrases, frames and examples once. Most read properties then combine the sense's own
			/// data with that of the senses in equalOxfordSenseIds, each resolved through ById, and
			/// several of them borrow only when the sense is not from DictionaryName.Oald. Equality
			/// depends on the origin, the paper id and the definition alone.
			/// </summary>
			[SkipValidateEquals]
			public class OxfordSenseNew : TextDb.IQueryable {
				/// <summary>
				/// Essential is the value that remains when the private constructor is used instead
				/// of the full one.
				/// </summary>
				public readonly DictionaryName dictionaryOrigin = DictionaryName.Essential;

				public readonly string paperSenseId;

				/// <summary>
				/// Headwords as given to the constructor; headwords returns them only when phrases
				/// is empty.
				/// </summary>
				[NotNull]
				private readonly List<Phrase> originalHeadwords = new List<Phrase>();

				/// <summary>
				/// Expanded phrases. When there are any, they take the place of the original
				/// headwords in headwords, patterns and langPattern, and
				/// wordInflectionsExceptBaseForm then returns nothing.
				/// </summary>
				[NotNull]
				public readonly HashSet<Phrase> phrases = new HashSet<Phrase>();

				[NotNull]
				public HashSet<Pos> pos = new HashSet<Pos>();

				[NotNull]
				public readonly HashSet<Phrase> complementFrames = new HashSet<Phrase>();

				public readonly string definition;

				public readonly bool isKeyWord;

				private readonly bool isKeySense, isInAcademicWordList;

				/// <summary>
				/// The North American counterpart, or null. GetExamples and ToMobileSense read it,
				/// and CreateAmericanSense sends only the parts that differ from this sense.
				/// </summary>
				public OxfordSenseNew americanSense;

				[NotNull]
				[JsonProperty("examples")]
				private readonly List<OxfordExample> examplesSentences = new List<OxfordExample>();

				[JsonProperty("words")]
				public readonly HashSet<PosTaggedWordWithGeoInfo> wordsWithGeoInfo = new HashSet<PosTaggedWordWithGeoInfo>();

				[NotNull]
				private readonly List<CollocationGroup> _collocationGroups = new List<CollocationGroup>();

				[NotNull]
				private readonly List<SenseReference> _synonyms = new List<SenseReference>();

				[NotNull]
				private readonly List<Phrase> _antonyms = new List<Phrase>();

				[NotNull]
				private readonly List<Topic> _topics = new List<Topic>();

				/// <summary>
				/// Holds the merged topic list for this instance only.
				/// </summary>
				[Transient]
				private readonly AlpLazy cache = new AlpLazy();

				[NotNull]
				public readonly HashSet<string> paperPos = new HashSet<string>();

				[NotNull]
				private readonly Dictionary<Language, HashSet<TranslationString>> essentialTranslations = new Dictionary<Language, HashSet<TranslationString>>();

				/// <summary>
				/// Ids of senses that count as the same meaning in other dictionaries. Several
				/// properties read data from them, and every access resolves each id through ById.
				/// </summary>
				[NotNull]
				public readonly HashSet<OxfordSenseId> equalOxfordSenseIds = new HashSet<OxfordSenseId>();

				[NotNull]
				private readonly HashSet<Phrase> _wordInflectionsExceptBaseForm = new HashSet<Phrase>();

				[NotNull]
				private readonly HashSet<OxfordPhonetic> _phonetics = new HashSet<OxfordPhonetic>();

				[NotNull]
				private readonly List<RegisterLabel> _registerLabels = new List<RegisterLabel>();

				[NotNull]
				private readonly string validImageFileName = "";

				private readonly bool culturalSensitiveImage;

				private readonly HashSet<SenseGrammarLabel> grammarLabels = new HashSet<SenseGrammarLabel>();

				[UsedImplicitly]
				private OxfordSenseNew() { }

				/// <summary>
				/// Only the origin, the paper id and the definition count. Two instances loaded for
				/// the same id therefore compare equal, and Distinct in GetSensesWithEqualSenses
				/// removes such repeats.
				/// </summary>
				protected bool Equals(OxfordSenseNew other) {
					return dictionaryOrigin == other.dictionaryOrigin && string.Equals(paperSenseId, other.paperSenseId) && string.Equals(definition, other.definition);
				}

				public override bool Equals(object obj) {
					if (ReferenceEquals(null, obj)) return false;
					if (ReferenceEquals(this, obj)) return true;
					if (obj.GetType() != this.GetType()) return false;
					return Equals((OxfordSenseNew) obj);
				}

				/// <summary>
				/// Combines the same three fields as Equals, so equal senses hash alike. A null
				/// string contributes 0, and unchecked lets the products wrap around.
				/// </summary>
				public override int GetHashCode() {
					unchecked {
						return (((dictionaryOrigin.GetHashCode()*397) ^ (paperSenseId != null ? paperSenseId.GetHashCode() : 0))*397) ^ (definition != null ? definition.GetHashCode() : 0);
					}
				}

				/// <summary>
				/// Copies only the phonetics of an equal sense into this one. Other data is left to
				/// the read properties that consult equal senses.
				/// </summary>
				public void UpdateSenseInformationFromEqualSense(OxfordSenseNew from) {
					_phonetics.AddRange(from._phonetics);
				}

				/// <summary>
				/// Takes over all phrases of an equal sense, and those of its word forms that fit
				/// this sense: forms whose lemmatized pos is among this sense's pos values, or
				/// whose value is one of the words in the other sense's phrases. A form already
				/// present with the same value and pos gets the new regions added. Any other form
				/// is added as it is, so both senses then hold the same object.
				/// </summary>
				public void UpdatePhrasesAndWordInflectionFromEqualSense(OxfordSenseNew from) {
					phrases.AddRange(from.phrases);

					foreach (var posTaggetWordWithGeoInfo in from.wordsWithGeoInfo.Where(n => pos.Contains(n.pos.lemmatized) || from.phrases.Any(x => x.words.Select(y => y.value).Contains(n.value)))) {
						if (wordsWithGeoInfo.Any(n => n.value == posTaggetWordWithGeoInfo.value && n.pos == posTaggetWordWithGeoInfo.pos)) {
							wordsWithGeoInfo.First(n => n.value == posTaggetWordWithGeoInfo.value && n.pos == posTaggetWordWithGeoInfo.pos).geoInfo.AddRange(posTaggetWordWithGeoInfo.geoInfo);
						} else{
							wordsWithGeoInfo.Add(posTaggetWordWithGeoInfo);
						}
					}
				}

				/// <summary>
				/// Builds a sense from parsed data. Slash and bracket frames in phrases and
				/// complement frames are expanded, examples are kept only when they share a
				/// dictionary-lemmatized word with a headword, and grammar codes are turned into
				/// labels. Collocation groups, synonyms, antonyms, phonetics, register labels and
				/// topics are stored as given, so the sense shares the caller's collections; the
				/// translations are copied into new sets.
				/// </summary>
				public OxfordSenseNew(DictionaryName dictionaryOrigin,
					string id,
					List<OxfordSenseId> equalSenseIds,
					HashSet<Pos> pos,
					HashSet<string> paperPos,
					List<string> headwords,
					Dictionary<PosTaggedWord, HashSet<string>> words,
					HashSet<Phrase> phrases,
					string definition,
					bool isKeyWord,
					bool isKeySense,
					bool isInAcademicWordList,
					List<CollocationGroup> collocationGroups,
					List<SenseReference> synonyms,
					List<Phrase> antonyms,
					Dictionary<Language, HashSet<TranslationString>> essentialTranslations,
					HashSet<OxfordPhonetic> phonetics,
					List<OxfordExample> examples,
					HashSet<string> grammaticalInfo,
					HashSet<Phrase> complementFrames,
					string validImageFileName,
					bool culturalSensitiveImage,
					List<Phrase> wordInflectionsExceptBaseForm,
					List<RegisterLabel> registerLabels,
					List<Topic> topics,
					OxfordSenseNew americanSense
					) {

					equalOxfordSenseIds.AddRange(equalSenseIds);

					// Empty headwords are dropped. Phrases are normalized here (normalizeSpaces: true),
					// unlike the ones built for lemmatizing below.
					this.originalHeadwords.AddRange(headwords.Where(n => !string.IsNullOrEmpty(n)).Select(n => new Phrase(n, normalizeSpaces: true)));
					this.dictionaryOrigin = dictionaryOrigin;
					this.paperSenseId = id;
					// Every geo code of every word must be in GEO_INFO_ENUM_LOOK_UP, or
					// construction throws.
					this.wordsWithGeoInfo = words.Select(n => new PosTaggedWordWithGeoInfo(n.Key, n.Value)).ToHashSet();
					// Example: the phrase "look/see into something" becomes "look into something"
					// and "see into something". Phrases that expand to an empty value are dropped.
					this.phrases.AddRange(phrases.SelectMany(p => SplitSlashAlternatives(p.value)).Where(x => !string.IsNullOrEmpty(x.value)));
					this.pos.AddRange(pos);
					this.paperPos.AddRange(paperPos);
					this.complementFrames.AddRange(complementFrames.SelectMany(p => SplitSlashAlternatives(p.value)).Where(n => !string.IsNullOrEmpty(n.value)));
					this.definition = definition;
					this.isKeyWord = isKeyWord;
					this.isKeySense = isKeySense;
					this.isInAcademicWordList = isInAcademicWordList;
					this._collocationGroups = collocationGroups;
					this._synonyms = synonyms;
					this._antonyms = antonyms;
					// Each set is copied, so later changes to the caller's dictionary or sets do
					// not reach this sense.
					this.essentialTranslations = essentialTranslations.ToDictionary(item => item.Key, item => item.Value.ToHashSet());
					this._phonetics = phonetics;
					this._registerLabels = registerLabels;
					// Uses the raw headwords rather than originalHeadwords, and gathers every
					// dictionary lemma of every word in them.
					var dictionaryLematizedHeadwords = headwords.SelectMany(n => new Phrase(n).words.SelectMany(w => w.dictionaryLemmatized)).ToList();
					// An example is kept only when some word in it has a dictionary lemma that is
					// also among the lemmas of the headwords. With no headwords, every example is
					// dropped.
					this.examplesSentences = examples.Where(n => n.text.words.Any(w => w.dictionaryLemmatized.Intersect(dictionaryLematizedHeadwords).Any())).ToList();
					// The check reports unknown codes, but the indexing on the next line still
					// throws KeyNotFoundException for any such code.
					AlpDebug.Verify(grammaticalInfo.All(n => SENSE_GRAMMAR_LABEL_LOOK_UP.ContainsKey(n)));
					this.grammarLabels.AddRange(grammaticalInfo.SelectMany(n => SENSE_GRAMMAR_LABEL_LOOK_UP[n]));
					this.validImageFileName = validImageFileName;
					this.culturalSensitiveImage = culturalSensitiveImage;
					this._wordInflectionsExceptBaseForm.AddRange(wordInflectionsExceptBaseForm);
					this._topics = topics;
					this.americanSense = americanSense;
				}

				/// <summary>
				/// Goes through the static senseIdCache, with a factory that queries TextDb by id
				/// and takes the first match, or null when there is none.
				/// </summary>
				[NotNull]
				public static OxfordSenseNew ById(OxfordSenseId senseId) {
					return senseIdCache.Get(senseId, () => Query<OxfordSenseNew>.With(senseId).Fetch().ToList().FirstOrDefault());
				}

				/// <summary>
				/// Enumerates every sense id held in the count index and compares each one, so the
				/// cost grows with the number of senses.
				/// </summary>
				public static bool SenseIdExist(OxfordSenseId senseId) {
					return CountApi.Search(typeof(OxfordSenseNew), typeof(OxfordSenseId)).Select(s => new OxfordSenseId(s.Key)).Contains(senseId);
				}

				/// <summary>
				/// Finds the senses indexed under all the given words, then adds their equal
				/// senses. The cache key is the distinct word values, sorted and joined by '|', so
				/// the order and any repeats of the arguments do not matter: (run, go, run) and
				/// (go, run) both use "go|run".
				/// </summary>
				[NotNull]
				// ReSharper disable once InconsistentNaming
				public static List<OxfordSenseNew> ByWords([ItemNotNull] params Word[] words) {
					// ReSharper disable once InconsistentNaming
					return byWordsCache.Get(string.Join("|", words.Select(n => n.value).Distinct().OrderBy(n => n)), () => {
						// Starts from an empty query and chains one And term for each word.
						var queryResult = new AndQuery<OxfordSenseNew>();
						foreach (var word in words) {
							queryResult = queryResult.And(new Word(word));
						}

						// Each hit's id is turned back into its sense through the id property and
						// the ById cache.
						return GetSensesWithEqualSenses(queryResult.Fetch().Select(n => n.id.sense));
					});
				}

				/// <summary>
				/// Removes repeated senses, appends every equal sense of each remaining sense
				/// (resolved through ById), then removes repeats again, so a sense reached both
				/// directly and as an equal sense appears once. The equal senses of the appended
				/// senses are not followed any further.
				/// </summary>
				private static List<OxfordSenseNew> GetSensesWithEqualSenses(IEnumerable<OxfordSenseNew> senses) {
					var result = senses.Distinct().ToList();
					var equalSenses = result.SelectMany(n => n.equalOxfordSenseIds.Select(x => x.sense));
					return result.Concat(equalSenses).Distinct().ToList();
				}

				/// <summary>
				/// Queries with a copy of the given pos-tagged word and adds the equal senses of
				/// the results.
				/// </summary>
				public static List<OxfordSenseNew> ByPosTaggedInflection(PosTaggedWord word) {
					return GetSensesWithEqualSenses(Query<OxfordSenseNew>.With(new PosTaggedWord(word)).Fetch());
				}

				[NotNull]
				public static List<OxfordSenseNew> ByLemmas(params Bnc.Lemmatized[] lemmas) {
					var queryResult = new AndQuery<OxfordSenseNew>();
					foreach (var word in lemmas) {
						queryResult = queryResult.And(word);
					}
					return GetSensesWithEqualSenses(queryResult.Fetch());
				}

				/// <summary>
				/// Looks senses up by a Phrase, the type that indexedPattern yields, and adds their
				/// equal senses.
				/// </summary>
				public static List<OxfordSenseNew> ByPhrase(Phrase pattern) {
					return GetSensesWithEqualSenses(Query<OxfordSenseNew>.With(pattern).Fetch());
				}

				public static IEnumerable<OxfordSenseNew> GetAll() {
					return Query<OxfordSenseNew>.GetAll();
				}

				/// <summary>
				/// The ids come from the keys of the count index; no sense is loaded to produce
				/// them.
				/// </summary>
				public static IEnumerable<OxfordSenseId> GetAllIds() {
					return CountApi.Search(typeof(OxfordSenseNew), typeof(OxfordSenseId)).Select(t => new OxfordSenseId(t.Key));
				}

				/// <summary>
				/// Rebuilt from the origin and the paper id on every read, and indexed
				/// case-sensitively.
				/// </summary>
				[NotNull]
				[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
				public OxfordSenseId id {
					get { return OxfordSenseId.Create(dictionaryOrigin, this.paperSenseId); }
				}

				public LearningItemId learningItemId {
					get { return new LearningItemId(id); }
				}

				public bool isEssential {
					get { return dictionaryOrigin == DictionaryName.Essential; }
				}

				public bool isOald {
					get { return dictionaryOrigin == DictionaryName.Oald; }
				}

				public bool isBusiness {
					get { return dictionaryOrigin == DictionaryName.Business; }
				}

				[NotNull]
				public List<string> paperSenseIds {
					get { return new List<string>() {paperSenseId}; }
				}

				/// <summary>
				/// True when some single-word original headword shares a dictionary lemma with the
				/// word, comparing both lower-cased. Headwords of more than one word are ignored.
				/// </summary>
				public bool IsOriginalHeadword(Word word) {
					return originalHeadwords.Where(p => p.isSingleWord).Select(p => p.words.First()).SelectMany(p => word.dictionaryLemmatized.Select(l => l.value.ToLower()).Intersect(p.dictionaryLemmatized.Select(l => l.value.ToLower()))).Any();
				}


				/// <summary>
				/// Phrases take precedence over the original headwords whenever there are any.
				/// patterns, translations and the exercise patterns all build on this choice.
				/// </summary>
				[NotNull]
				public List<Phrase> headwords {
					get { return phrases.Count > 0 ? phrases.ToList() : originalHeadwords; }
				}

				/// <summary>
				/// This sense's own flag, or the flag of any equal sense whose origin is not
				/// Business; each equal sense is resolved through ById.
				/// </summary>
				public bool IsKeySense {
					get { return isKeySense || equalOxfordSenseIds.Where(n => n.dictionaryOrigin != DictionaryName.Business).Select(equalOxfordSenseId => equalOxfordSenseId.sense).Any(n => n.isKeySense); }
				}

				/// <summary>
				/// Unlike IsKeySense, equal senses of every origin count here, Business included.
				/// </summary>
				public bool IsInAcademicWordList {
					get { return isInAcademicWordList || equalOxfordSenseIds.Select(equalOxfordSenseId => equalOxfordSenseId.sense).Any(n => n.isInAcademicWordList); }
				}

				/// <summary>
				/// Examples whose sentence text is null or empty are left out, and a new list is
				/// built on each read.
				/// </summary>
				public List<OxfordExample> examples {
					get {
                        return examplesSentences.Where(n => !string.IsNullOrEmpty(n.text.value)).ToList();
                    }
				}

				/// <summary>
				/// British gives this sense's own examples. American gives only the examples of
				/// americanSense, or an empty list when there is none. Any other dialect gives
				/// both, British first.
				/// </summary>
				public List<OxfordExample> GetExamples(EnglishDialect dialect) {
					if (dialect == EnglishDialect.British) {
						return examples;
					}
					if (dialect == EnglishDialect.American) {
						if (americanSense == null) {
							return new List<OxfordExample>();
						}
						return americanSense.examples;
					}
					return examples.Concat(americanSense == null ? new List<OxfordExample>() : americanSense.examples).ToList();
				} 
			
				/// <summary>
				/// Word forms without a value are dropped, and the rest are typed as PosTaggedWord
				/// for the case-sensitive index.
				/// </summary>
				[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
				[NotNull]
				public HashSet<PosTaggedWord> words {
					get { return wordsWithGeoInfo.Where(w => !w.value.IsNullOrEmpty()).Select(n => (PosTaggedWord) n).ToHashSet(); }
				}

				/// <summary>
				/// Every single word that appears in the headwords, the phrases or the word forms
				/// after slash expansion, without repeats or empty values; Word.GetWords does the
				/// split into words.
				/// </summary>
				[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
				[UsedImplicitly]
				public IEnumerable<Word> patternWords {
					get {
						HashSet<Word> result = new HashSet<Word>();
						result.AddRange(headwords.SelectMany(p => SplitSlashAlternatives(p.value)).SelectMany(p => Word.GetWords(p.value, false, false)));
						result.AddRange(phrases.SelectMany(p => SplitSlashAlternatives(p.value)).SelectMany(p => Word.GetWords(p.value, false, false)));
						result.AddRange(words.SelectMany(p => SplitSlashAlternatives(p.value)).SelectMany(p => Word.GetWords(p.value, false, false)));
						return result.Where(n => !string.IsNullOrEmpty(n.value));
					}
				}

				/// <summary>
				/// Lazily yields, in this order: the non-empty complement frames, the non-empty
				/// patterns, and then one pos-tagged pattern for every combination of original
				/// headword, pattern text and part of speech. Example: 2 original headwords, 3
				/// phrases and 2 pos values give 12 generated patterns after the frames and
				/// patterns. Nothing is cached, so every enumeration computes the sequence again.
				/// </summary>
				[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
				[NotNull]
				internal IEnumerable<Phrase> indexedPattern {
					get {
                        foreach (var phrase in complementFrames.Where(n => !string.IsNullOrEmpty(n.value))) {
                            yield return phrase;
                        }
						foreach (var pattern in patterns.Where(n => !string.IsNullOrEmpty(n.value))) {
							yield return pattern;
						}

                        // Makes the same choice as headwords: the phrases when there are any,
                        // otherwise the original headwords.
                        var langPattern = phrases.Count > 0 ? phrases.Select(n => n.value).ToList() : originalHeadwords.Select(n => n.value).ToList();
						foreach (var senseHeadword in originalHeadwords.Where(n => !string.IsNullOrEmpty(n.value))) {
							foreach (var pattern in langPattern.Where(n => !string.IsNullOrEmpty(n))) {
                                foreach (var pos in this.pos) {
                                    yield return (Phrase)Pattern.CreatePosTaggedPattern((Phrase) pattern, senseHeadword.ToWord(), pos).value;
                                }
							}
						}
					}
				}

				/// <summary>
				/// The phrases when there are any. Otherwise, the original headwords together with
				/// the value of each word form after slash expansion.
				/// </summary>
				[NotNull]
				public IEnumerable<Phrase> patterns {
					get {
						if (phrases.Count > 0) {
							return phrases;
						}

						var result = new HashSet<Phrase>(originalHeadwords);
						result.AddRange(words.SelectMany(w => SplitSlashAlternatives(w.value)));
						return result;

					}
				}


				/// <summary>
				/// Maps each pattern word to its family head through Bnc; a word that belongs to no
				/// family stands for itself.
				/// </summary>
				[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
				[UsedImplicitly]
				internal IEnumerable<Bnc.Lemmatized> lemmas {
					get {
						return patternWords.Select(patternWord => new Bnc.Lemmatized(patternWord));
					}
				}

				/// <summary>
				/// This sense's own groups if it has any. Otherwise, unless the sense is from Oald,
				/// the groups of every equal sense, in order. An Oald sense with no groups of its
				/// own yields nothing.
				/// </summary>
				[NotNull]
				public IEnumerable<CollocationGroup> collocationGroups {
					get {
						if (_collocationGroups.Any()) {
							foreach (var cg in _collocationGroups) {
								yield return cg;
							}
						} else if (dictionaryOrigin != DictionaryName.Oald) {
							// Reads the equal senses' own lists directly, so an equal sense's own
							// fallback to its equal senses is not followed.
							foreach (var cg in equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense._collocationGroups)) {
								yield return cg;
							}
						}
					}
				}

				/// <summary>
				/// Flattens the collocations of every group, skipping groups whose list is null and
				/// entries whose text is exactly "~".
				/// </summary>
				public IEnumerable<Phrase> GetStrongCollocations() {
					return (from cg in collocationGroups where cg.collocations != null from s in cg.collocations where (string) s != "~" select new Phrase((string) s));
				}

				/// <summary>
				/// Follows the same rule as collocationGroups: own synonyms first, otherwise, for a
				/// sense not from Oald, those of its equal senses.
				/// </summary>
				[NotNull]
				public IEnumerable<SenseReference> synonyms {
					get {
						if (_synonyms.Any()) {
							foreach (var synonym in _synonyms) {
								yield return synonym;
							}
						} else if (dictionaryOrigin != DictionaryName.Oald) {
							foreach (var synonym in equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense._synonyms)) {
								yield return synonym;
							}
						}
					}
				}

				/// <summary>
				/// Follows the same rule again, for antonyms.
				/// </summary>
				[NotNull]
				public IEnumerable<Phrase> antonyms {
					get {
						if (_antonyms.Any()) {
							foreach (var antonym in _antonyms) {
								yield return antonym;
							}
						} else if (dictionaryOrigin != DictionaryName.Oald) {
							foreach (var antonym in equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense._antonyms)) {
								yield return antonym;
							}
						}
					}
				}

				/// <summary>
				/// Merges this sense's own topics with those of every equal sense, of any origin,
				/// through MergeTopics; the result is stored through the per-instance cache.
				/// </summary>
				[NotNull]
				public IEnumerable<Topic> topics {
					get {
						return cache.Get(() => Topic.MergeTopics(_topics.Concat(equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense._topics))));
					}
				}

				/// <summary>
				/// Display names used when a sense has no paperPos. UNKNOWN maps to an empty
				/// string, and GetReadablePos reports any pos missing from this table.
				/// </summary>
				private static readonly Dictionary<Pos, string> posToUiDictionaryFeatureStringMapping = new Dictionary<Pos, string>() {
					{Pos.VERB_NON_INFLECTED, "verb"},
					{Pos.NOUN_NON_INFLECTED, "noun"},
					{Pos.ADJECTIVE, "adjective"},
					{Pos.ADVERB, "adverb"},
					{Pos.PREPOSITION, "preposition"},
					{Pos.DETERMINER, "determiner"},
					{Pos.PRONOUN, "pronoun"},
					{Pos.CONJUNCTION, "conjunction"},
					{Pos.ARTICLE, "article"},
					{Pos.ABBREVIATION, "abbreviation"},
					{Pos.COMBINING_FORM, "combining form"},
					{Pos.PREFIX, "prefix"},
					{Pos.SHORT_FORM, "short form"},
					{Pos.SUFFIX, "suffix"},
					{Pos.SYMBOL, "symbol"},
					{Pos.INFINITIVE_MARKER, "infinitive marker"},
					{Pos.NUMBER, "number"},
					{Pos.ORDINAL_NUMBER, "ordinal number"},
					{Pos.EXCLAMATION, "exclamation"},
					{Pos.UNKNOWN, ""},
				};

				/// <summary>
				/// Turns a part-of-speech label from the source data into a Pos. Null or blank text
				/// gives UNKNOWN. The trimmed text is first matched exactly against
				/// Pos.posToUiStringMapping, and the extra labels below apply only when nothing
				/// matches there; for example, "modal verb" gives VERB_NON_INFLECTED and "definite
				/// article" gives ARTICLE. Any other label is reported and also gives UNKNOWN.
				/// </summary>
				public static Pos ConvertPos(string pos) {
					if (String.IsNullOrWhiteSpace(pos)) {
						return Pos.UNKNOWN;
					}
					var posstr = pos.Trim();

					// A label found in posToUiStringMapping takes precedence over the switch
					// below, so a switch case applies only to text that mapping does not contain.
					Pos uiPos = Pos.posToUiStringMapping.Where(i => i.Value == posstr).Select(i => i.Key).FirstOrDefault();
					if (uiPos != null) {
						return uiPos;
					}
					switch (posstr) {
						case "verb, past participle":
							return Pos.VERB_NON_INFLECTED;
						case "linking verb":
						case "auxiliary verb":
						case "modal verb":
						case "phrasal verb":
						case "vt":
							return Pos.VERB_NON_INFLECTED;

						case "noun, plural":
							return Pos.NOUN_PLURAL;

						case "symbol":
							return Pos.NAME_CURRENCY;

						case "number":
						case "ordinal number":
							return Pos.ORDINAL_NUMBER;

						case "indefinite article":
						case "definite article":
							return Pos.ARTICLE;

						case "":
						case "abbreviation":
						case "infinitive marker":
						case "exclamation":
						case "prefix":
						case "suffix":
						case "short form":
						case "combining form":
						case "phrase":
						case "idiom":
						case "#N/A":
						case "*":
							return Pos.UNKNOWN;
					}

					AlpDebug.Verify(false, "Unknown sense " + pos);
					return Pos.UNKNOWN;
				}

				/// <summary>
				/// Gives the display name of a pos from the table above. A missing entry is
				/// reported unless one of the original headwords is "been"; when the check fails,
				/// an empty string is returned.
				/// </summary>
				private string GetReadablePos(Pos p) {
					var result = posToUiDictionaryFeatureStringMapping.GetOrDefault(p);
					if (!AlpDebug.Verify(result != null || this.originalHeadwords.Contains(new Phrase("been")))) {
						return "";
					}
					return result;
				}

				/// <summary>
				/// Returns paperPos when the source provided any, otherwise the display names of
				/// the pos set, with repeated names collapsed.
				/// </summary>
				public HashSet<string> GetPaperPos() {
					return paperPos.Any() ? paperPos : pos.Select(GetReadablePos).ToHashSet();
				}

				/// <summary>
				/// Produces the same combinations as the last part of indexedPattern, but over
				/// headwords without skipping empty values, and it returns the Pattern objects
				/// themselves.
				/// </summary>
				public IEnumerable<Pattern> dictionaryPatternsUsedForGeneratingAutomatedExercises {
					get {
						foreach (var headword in originalHeadwords) {
							foreach (var pattern in headwords.Select(n => n.value)) {
								foreach (var pos in this.pos) {
									yield return Pattern.CreatePosTaggedPattern((Phrase) pattern, headword.ToWord(), pos);
								}
							}
						}
					}
				}
				/// <summary>
				/// The English side of a translation is the sense's headwords.
				/// </summary>
				[NotNull]
				public List<Phrase> englishTranslation {
					get { return headwords; }
				}

				/// <summary>
				/// Returns only this sense's own translations, without borrowing from equal senses.
				/// </summary>
				public Dictionary<Language, HashSet<TranslationString>> TranslationsOfCurrentSenseOnlyForDictionaryCreation() {
					return essentialTranslations;
				}

				/// <summary>
				/// Returns this sense's own translations when it has any, and always does so for an
				/// Essential sense, even when they are empty. Any other sense without translations
				/// gathers those of all its equal senses, per language, with duplicates removed by
				/// the set. Every read builds new lists.
				/// </summary>
				[NotNull]
				public Dictionary<Language, List<TranslationString>> translations {
                    get {
                        if (essentialTranslations.Any() || dictionaryOrigin == DictionaryName.Essential) {
                            return essentialTranslations.ToDictionary(item => item.Key, item => item.Value.ToList());
                        }
                        var result = new Dictionary<Language, HashSet<TranslationString>>();
                        foreach (var languageTranslations in equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense.essentialTranslations)) {
                            if (!result.ContainsKey(languageTranslations.Key)) {
                                result[languageTranslations.Key] = new HashSet<TranslationString>();
                            }
                            result[languageTranslations.Key].AddRange(languageTranslations.Value);
                        }
                        return result.ToDictionary(item => item.Key, item => item.Value.ToList());
                    }
				}

				/// <summary>
				/// Inflected forms other than the base form. A sense with phrases has none. A sense
				/// not from Oald takes the word forms of its equal senses that are not among those
				/// senses' headwords, and adds its own stored list only when it has no equal
				/// senses. An Oald sense uses its own word forms minus its headwords. The result is
				/// sorted and then made distinct.
				/// </summary>
				[NotNull]
				public IEnumerable<Phrase> wordInflectionsExceptBaseForm {
					get {
						var result = new List<Phrase>();
						if (phrases.Count > 0) {
							return result;
						}
						if (dictionaryOrigin != DictionaryName.Oald) {
							foreach (
								OxfordSenseNew senseTmp in
									equalOxfordSenseIds.Select(equalOaldSenseId => equalOaldSenseId.sense)) {
								result.AddRange(
									senseTmp.words.Where(x => !senseTmp.headwords.Contains(new Phrase(x.value))).Select(x => new Phrase(x.value)));
							}

							//Sense it self
                            if (equalOxfordSenseIds.Count == 0) {
                                result.AddRange(_wordInflectionsExceptBaseForm);
                            }
						} else {
							//Like on OALD
							result.AddRange(words.Where(x => !headwords.Contains(new Phrase(x.value))).Select(x => new Phrase(x.value)));
						}
						result.Sort();
						return result.Distinct();
					}
				}


				/// <summary>
				/// This sense's own phonetics plus, for a sense not from Oald, those of every equal
				/// sense, collected in a set.
				/// </summary>
				[NotNull]
				public IEnumerable<OxfordPhonetic> phonetics {
					get {
						var result = new HashSet<OxfordPhonetic>(_phonetics);
						if (dictionaryOrigin != DictionaryName.Oald) {
							result.AddRange(equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense._phonetics));
						}
						return result.Distinct();
					}
				}

				/// <summary>
				/// Phonetics whose text equals the first headword exactly, comparing
				/// case-sensitively. A Business sense with no match looks senses up by its first
				/// headword under each of its pos values, and takes their phonetics whose text
				/// matches that headword ignoring case.
				/// </summary>
				public List<OxfordPhonetic> headwordsPhonetics {
					get {
						var headwordPhonetics = phonetics.Where(ph => ph.text == (string) headwords.First()).ToList();
						// That lookup goes through ByPosTaggedInflection, so the equal senses of
						// the senses it finds are searched as well.
						if (headwordPhonetics.None() && isBusiness) {
							headwordPhonetics = pos
								.SelectMany(n => ByPosTaggedInflection(new PosTaggedWord((Word) headwords.First().value, n))
									.SelectMany(w => w.phonetics)
									.Where(ph => string.Equals(ph.text, headwords.First().value, StringComparison.OrdinalIgnoreCase)))
								.ToList();
						}
						return headwordPhonetics;
					}
				}

				/// <summary>
				/// This sense's own register labels plus those of all its equal senses, whatever
				/// their origin; duplicates collapse.
				/// </summary>
				[NotNull]
				public IEnumerable<RegisterLabel> registerLabels {
					get {
						var result = new HashSet<RegisterLabel>(_registerLabels);
						result.AddRange(equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense._registerLabels));
						return result;
					}
				}

				/// <summary>
				/// Image file names for this sense and, unless it is from Oald, for its equal
				/// senses. An image flagged as culturally sensitive is skipped only when the user
				/// is culturally sensitive, and empty names are never yielded. Example: for a
				/// sensitive user, a flagged own image is skipped and only the equal senses'
				/// unflagged images are returned.
				/// </summary>
				[NotNull]
				public IEnumerable<string> GetImageFileNames(bool culturalSensitiveUser) {
					if (!culturalSensitiveUser || !this.culturalSensitiveImage) {
						if (!string.IsNullOrEmpty(validImageFileName)) {
							yield return validImageFileName;
						}
					}
					if (dictionaryOrigin != DictionaryName.Oald) {
						foreach (var sense in equalOxfordSenseIds.Select(senseId => senseId.sense)) {
							if (!culturalSensitiveUser || !sense.culturalSensitiveImage) {
								if (!string.IsNullOrEmpty(sense.validImageFileName)) {
									yield return sense.validImageFileName;
								}
							}
						}
					}
				}

				/// <summary>
				/// This sense's own grammar labels plus, for a sense not from Oald, those of its
				/// equal senses, without repeats.
				/// </summary>
				[NotNull]
				public IEnumerable<SenseGrammarLabel> getGrammaticalInfo {
					get {
						var result = new List<SenseGrammarLabel>(grammarLabels);

						if (dictionaryOrigin != DictionaryName.Oald) {
							result.AddRange(equalOxfordSenseIds.SelectMany(equalOaldSenseId => equalOaldSenseId.sense.grammarLabels));
						}

						return result.Distinct();
					}
				}

				/// <summary>
				/// One headword or translation row, tied to a specific sense and a display part of
				/// speech.
				/// </summary>
				public class SenseSpecificTranslation {
					public readonly Language language;

					public readonly string text;

					public readonly string pos;

					public readonly OxfordSenseId senseId;

					public SenseSpecificTranslation(Language language, string text, string pos, OxfordSenseId senseId) {
						this.language = language;
						this.text = text;
						this.pos = pos;
						this.senseId = senseId;
					}
				}

				/// <summary>
				/// The translations of one headword and part of speech that no sense-specific row
				/// already covers.
				/// </summary>
				public class NonSenseSpecificTranslations {
					public readonly string englishText;

					public readonly string pos;

					public readonly Dictionary<Language, List<string>> translations;

					public NonSenseSpecificTranslations(string englishText, string pos, Dictionary<Language, List<string>> translations) {
						this.englishText = englishText;
						this.pos = pos;
						this.translations = translations;
					}
				}

				/// <summary>
				/// Lazily scans every sense that has a non-blank definition and at least one
				/// translation. For each of its display parts of speech, it yields the English
				/// headwords first and then each translation, all tagged with the sense id.
				/// Example: 2 parts of speech, 1 headword and 3 translations give 8 rows.
				/// </summary>
				public static IEnumerable<SenseSpecificTranslation> GetSenseSpecificTranslations() {
					foreach (OxfordSenseNew sense in
						GetAll().Where(n => !string.IsNullOrWhiteSpace(n.definition) && n.translations.Any())) {
						foreach (string pos in sense.GetPaperPos()) {
							foreach (Phrase text in sense.headwords) {
								yield return new SenseSpecificTranslation(Language.ENGLISH, (string) text, pos, sense.id);
							}
							foreach (KeyValuePair<Language, List<TranslationString>> translation in sense.translations) {
								foreach (TranslationString text in translation.Value) {
									yield return new SenseSpecificTranslation(translation.Key, (string) text, pos, sense.id);
								}
							}
						}
					}
				}


				/// <summary>
				/// Covers the senses with a blank definition. For each part of speech and headword,
				/// a translation is kept only when no sense-specific row already has the same
				/// language, text and part of speech. Building the key set enumerates every sense
				/// once before the first result is returned.
				/// </summary>
				public static IEnumerable<NonSenseSpecificTranslations> GetNonSenseSpecificTransaltions() {
					// A key joins the language name, the text and the part of speech with
					// underscores; for example, text x in French as a noun gives FRENCH_x_noun.
					Func<Language, string, string, string> getKey =
						(language, text, pos) => { return language.ToString() + "_" + text + "_" + pos; };
					var senseSpecificTranslations =
						GetSenseSpecificTranslations().Select(n => getKey(n.language, n.text, n.pos)).ToHashSet();
					foreach (OxfordSenseNew sense in
						GetAll().Where(n => string.IsNullOrWhiteSpace(n.definition) && n.translations.Any())) {
						foreach (string pos in sense.GetPaperPos()) {
							foreach (Phrase headword in sense.headwords) {
								var result = new Dictionary<Language, List<string>>();
								foreach (KeyValuePair<Language, List<TranslationString>> translation in sense.translations) {
									foreach (TranslationString x in
										translation.Value.Where(
											t => !senseSpecificTranslations.Contains(getKey(translation.Key, (string) t, pos)))) {
										if (!result.ContainsKey(translation.Key)) {
											result.Add(translation.Key, new List<string>());
										}
										result[translation.Key].Add((string) x);
									}
								}
								// A headword whose translations are all covered already produces
								// no row.
								if (result.Any()) {
									yield return new NonSenseSpecificTranslations((string) headword, pos, result);
								}
							}
						}
					}
				}

			    /// <summary>
			    /// Finds a phonetic for a headword and an accent. For a sense not from Oald, the
			    /// headword phonetics of its Oald equal senses come first and its own follow, so an
			    /// Oald match is preferred. Among candidates with the right accent and a text
			    /// matching the headword ignoring case, one with both audio and a transcription is
			    /// taken first, then one with audio only. Otherwise the result is null.
			    /// </summary>
			    private MobilePhonetic GetPhonetics(Phrase headword, Dictionaries.Oxford.AudioGeoInfo geoInfo) {
                    var headwordPhonetics = this.headwordsPhonetics;
                    if (dictionaryOrigin != DictionaryName.Oald) {
                        headwordPhonetics =
                            equalOxfordSenseIds.Where(i => i.dictionaryOrigin == DictionaryName.Oald)
                                .Select(i => i.sense)
                                .SelectMany(s => s.headwordsPhonetics).ToList();
                        headwordPhonetics = headwordPhonetics.Concat(this.headwordsPhonetics).ToList();
                    }
                    var phonetic = headwordPhonetics.FirstOrDefault(ph => ph.geographicalInfo == geoInfo &&
                                                                          string.Compare(headword.value, ph.text, StringComparison.OrdinalIgnoreCase) == 0 &&
                                                                          !ph.audioFile.audioFileId.IsNullOrEmpty() &&
                                                                          !ph.transcription.IsNullOrEmpty()) ?? headwordPhonetics.FirstOrDefault(ph => ph.geographicalInfo == geoInfo &&
                                                                          string.Compare(headword.value, ph.text, StringComparison.OrdinalIgnoreCase) == 0 &&
                                                                          !ph.audioFile.audioFileId.IsNullOrEmpty());
                    if (phonetic != null) {
                        return new MobilePhonetic(phonetic.audioFile.audioFileId, phonetic.transcription);
                    }
                    return null;
			    }

			    /// <summary>
			    /// The first word form tagged NorthAmericanEnglish, as a Phrase; when there are
			    /// several, the set's iteration order decides which one.
			    /// </summary>
			    private Phrase GetAmericanHeadword() {
			        return (Phrase)this.wordsWithGeoInfo
			            .Where(w => w.geoInfo.Contains(GeoInfo.NorthAmericanEnglish))
			            .Select(w => w.word.value).FirstOrDefault();
			    }

                /// <summary>
                /// Builds the mobile form of the sense. The American part comes from americanSense
                /// when it is set. Otherwise an American part is created only when a North American
                /// phonetic is found, first for a word form tagged NorthAmericanEnglish and then
                /// for the sense's own first headword, and it holds just that headword. The British
                /// phonetic always uses the first headword.
                /// </summary>
                public MobileSense ToMobileSense() {
                    var americanSense = CreateAmericanSense();

                    var headwordPhonetic = GetPhonetics(this.headwords.FirstOrDefault(), AudioGeoInfo.BritishEnglish);
                    MobilePhonetic americanHeadwordPhonetic = null;
                    if (americanSense != null) {
                        americanHeadwordPhonetic = GetPhonetics(this.americanSense.headwords.FirstOrDefault(), AudioGeoInfo.NorthAmericanEnglish);
                    } else {
                        var americanHeadword = GetAmericanHeadword();
                        if (!americanHeadword.IsNullOrEmpty()) {
                            americanHeadwordPhonetic = GetPhonetics(americanHeadword, AudioGeoInfo.NorthAmericanEnglish);
                            if (americanHeadwordPhonetic != null) {
                                americanSense = new MobileSense(new HashSet<Phrase> {americanHeadword}, null, null, null);
                            }
                        }
                        if (americanHeadwordPhonetic == null) {
                            americanHeadwordPhonetic = GetPhonetics(this.headwords.FirstOrDefault(), AudioGeoInfo.NorthAmericanEnglish);
                            if (americanHeadwordPhonetic != null) {
                                americanSense = new MobileSense(new HashSet<Phrase> {this.headwords.FirstOrDefault()}, null, null, null);
                            }
                        }
                    }
                   
			        // Passing false counts every image, including those flagged as culturally
			        // sensitive.
			        bool hasImage = GetImageFileNames(false).Any();
			        var equalSenses = equalOxfordSenseIds.Select(n => n.ToMobileSenseId()).ToHashSet();
			        // Adds one more level of equal ids. For a Business sense, it adds the ids that
			        // are not Business listed by its equal senses; for any other sense, it adds
			        // the Business ids they list. Example: a sense equal to X, where X lists a
			        // Business id B, also reports B.
			        foreach (var equalSenseId in equalOxfordSenseIds) {
			            equalSenses.AddRange(equalSenseId.sense.equalOxfordSenseIds
			                .Where(e => isBusiness ? e.dictionaryOrigin != DictionaryName.Business : e.dictionaryOrigin == DictionaryName.Business)
			                .Select(e => e.ToMobileSenseId()));
			        }
				    return new MobileSense(new MobileSenseId(dictionaryOrigin, paperSenseId),
					    				 headwords: this.headwords.ToHashSet(),
					    				 pos: this.pos,
					    				 definition: (Phrase) this.definition,
					    				 wordInflectionsExceptBaseForm: this.wordInflectionsExceptBaseForm,
					    				 isKeySense: this.IsKeySense,
					    				 examples: examples.Select(n => new Phrase(n.text.value)).ToHashSet(),
                                         britishPhonetic: headwordPhonetic,
                                         americanPhonetic: americanHeadwordPhonetic,
					    				 hasImage: hasImage,
					    				 synonyms: synonyms.SelectMany(n => n.texts).Distinct().ToArray(),
					    				 equalSenseIds: equalSenses.ToArray(),
					    				 dictionaryPartner: null,
						                 americanSense: americanSense);
				}

			    /// <summary>
			    /// Returns null when there is no americanSense. Each field is null when it matches
			    /// this sense, so only the differences are sent: headwords and inflections are
			    /// compared as sets, the definition ignoring case, and examples as sets of example
			    /// objects.
			    /// </summary>
			    private MobileSense CreateAmericanSense() {
			        if (this.americanSense == null) {
			            return null;
			        }
			        var headwords = this.americanSense.headwords.ToHashSet().SetEquals(this.headwords.ToHashSet()) ? null : this.americanSense.headwords.ToHashSet();
			        var definition = string.Compare(this.americanSense.definition, this.definition,
			                            StringComparison.OrdinalIgnoreCase) == 0
			            ? null
			            : this.americanSense.definition;
			        var examples = this.americanSense.examples.ToHashSet()
			            .SetEquals(this.examples.ToHashSet())
			            ? null
			            : this.americanSense.examples.Select(e => new Phrase(e.text.value)).ToHashSet();
			        var wordInflectionsExceptBaseForm = this.americanSense.wordInflectionsExceptBaseForm.ToHashSet().SetEquals(this.wordInflectionsExceptBaseForm.ToHashSet()) ? null : this.americanSense.wordInflectionsExceptBaseForm.ToHashSet();
			        return new MobileSense(headwords, (Phrase) definition, wordInflectionsExceptBaseForm, examples);
			    }

			    /// <summary>
			    /// Static caches shared by all callers; one is keyed by sense id, the other by the
			    /// sorted word key that ByWords builds.
			    /// </summary>
			    private static readonly Cache<OxfordSenseId, OxfordSenseNew> senseIdCache = new Cache<OxfordSenseId, OxfordSenseNew>();
				private static readonly Cache<string, List<OxfordSenseNew>> byWordsCache = new Cache<string, List<OxfordSenseNew>>();
			}

			/// <summary>
			/// A dictionary entry for one pos-tagged headword, with its inflected forms and
			/// examples. Its indexed word forms let an inflection be traced back to the headwords
			/// that list it.
			/// </summary>
			public class OxfordWordNew : ReflectionEquatable<OxfordWordNew>, TextDb.IQueryable {
				[JsonProperty("headword")]
				private readonly PosTaggedWord headword_;

				public PosTaggedWord headword {
					get { return headword_; }
				}

				public readonly bool isKeyWord, isInAcademicWordList;

				public HashSet<Word> baseWords = new HashSet<Word>();

				[JsonProperty("wordForms")]
				public readonly HashSet<PosTaggedWordWithGeoInfo> wordFormsWithGeoInfo = new HashSet<PosTaggedWordWithGeoInfo>();

				/// <summary>
				/// An indexed view of the word forms that keeps the same objects; it is built again
				/// on every read.
				/// </summary>
				[Indexed(Indexed.ComparerType.CASE_SENSITIVE)]
				public HashSet<PosTaggedWord> wordForms {
					get { return wordFormsWithGeoInfo.Select(n => (PosTaggedWord) n).ToHashSet(); }
				}

				public List<OxfordExample> examples = new List<OxfordExample>();

				[UsedImplicitly]
				private OxfordWordNew() { }

				public OxfordWordNew(PosTaggedWord headword,
					HashSet<Word> baseWords,
					Dictionary<PosTaggedWord, HashSet<string>> wordForms,
					List<OxfordExample> examples,
					bool isKeyWord,
					bool isInAcademicWordList
					) {
					headword_ = headword;
					this.baseWords = baseWords;
					this.wordFormsWithGeoInfo = wordForms.Select(n => new PosTaggedWordWithGeoInfo(n.Key, n.Value)).ToHashSet();
					this.examples = examples;
					this.isKeyWord = isKeyWord;
					this.isInAcademicWordList = isInAcademicWordList;
				}

				/// <summary>
				/// Adds a word form after construction. The form's hash ignores its regions, so the
				/// set stays consistent if regions are added later.
				/// </summary>
				public void AddMissedWordFormOaldParserFix(PosTaggedWordWithGeoInfo word) {
					wordFormsWithGeoInfo.Add(word);
				}

				/// <summary>
				/// Returns the headword as one or two phrases, expanding optional brackets the same
				/// way frames are expanded.
				/// </summary>
				public Phrase[] text {
					get { return SplitBracketedOptional(headword.value); }
                }

				private static readonly Cache<PosTaggedWord, PosTaggedWord.Lemmatized[]> lemmaCache = new Cache<PosTaggedWord, PosTaggedWord.Lemmatized[]>();

				private static readonly Cache<Word, System.Collections.Immutable.ImmutableHashSet<Pos>> posCache = new Cache<Word, System.Collections.Immutable.ImmutableHashSet<Pos>>();
				private static readonly Cache<PosTaggedWord, bool> isDictionaryPosCache = new Cache<PosTaggedWord, bool>();
			    /// <summary>
			    /// Held through a weak reference so the garbage collector can drop the large word
			    /// set; GetAllDictionaryWords builds it again when that happens.
			    /// </summary>
			    private static readonly System.WeakReference<System.Collections.Immutable.ImmutableHashSet<string>> allDictionaryWords = new System.WeakReference<System.Collections.Immutable.ImmutableHashSet<string>>(null);

                public static IEnumerable<OxfordWordNew> GetAll() {
					return Query<OxfordWordNew>.GetAll();
				}

				/// <summary>
				/// Maps an inflected pos-tagged form to the headwords of every entry that lists it,
				/// each wrapped as already lemmatized; a form that no entry lists is its own lemma.
				/// Example: if the entry for "run" lists "ran" as a verb form, "ran" as a verb
				/// gives "run". Results are kept in lemmaCache under a copy of the word.
				/// </summary>
				public static PosTaggedWord.Lemmatized[] Lemmatize(PosTaggedWord word) {
					return lemmaCache.Get(new PosTaggedWord(word), () => {
						var r = ByPosTaggedInflection(word).ToList();

						if (r.Any()) {
							return r.Select(mc => new PosTaggedWord.Lemmatized(mc.headword, true)).ToArray();
						}
						return new[] {new PosTaggedWord.Lemmatized(word, true)};
					});
				}

				/// <summary>
				/// The parts of speech under which the word is indexed, read from the keys of the
				/// count index. An empty word gives an empty set. A non-empty word with no entry
				/// gives { UNKNOWN }, so callers such as ByWord still make one query.
				/// </summary>
				public static System.Collections.Immutable.ImmutableHashSet<Pos> PossiblePoses(Word ww) {
					Word word = new Word(ww);
					return posCache.Get(word, () => {
						if (string.IsNullOrEmpty(word.value)) {
							return System.Collections.Immutable.ImmutableHashSet<Pos>.Empty;
						}
						var queriedPoses = CountApi.Search(typeof(OxfordWordNew), typeof(PosTaggedWord), word).Select(w => PosTaggedWord.Parse(w.Key).pos).ToImmutableHashSet();
						if (queriedPoses.None()) {
							return new HashSet<Pos>() {Pos.UNKNOWN}.ToImmutableHashSet();
						}
						return queriedPoses;
					});
				}

				public static IEnumerable<OxfordWordNew> ByPosTaggedInflection(PosTaggedWord word) {
                    return Query<OxfordWordNew>.With(new PosTaggedWord(word)).Fetch();
				}

				/// <summary>
				/// Makes one query per possible pos, so an unknown word is queried with UNKNOWN.
				/// </summary>
				public static IEnumerable<OxfordWordNew> ByWord(Word word) {
					return PossiblePoses(word).SelectMany(possiblePos => ByPosTaggedInflection(new PosTaggedWord(word, possiblePos)));
				}

				/// <summary>
				/// True when the count index holds at least one entry for the form; an empty value
				/// gives false without a query. The answer is cached under a copy of the word.
				/// </summary>
				public static bool IsDictionaryPostaggedWord(PosTaggedWord word) {
					return isDictionaryPosCache.Get(new PosTaggedWord(word), () => !string.IsNullOrEmpty(word.value) && CountApi.Count(typeof(OxfordWordNew), typeof(PosTaggedWord), word) > 0);
				}

				/// <summary>
				/// Checks senses rather than word entries, using ByWords and its cache.
				/// </summary>
				public static bool IsDictionaryWord(Word word) {
					return OxfordSenseNew.ByWords(word).Any();
				}

				/// <summary>
				/// The values of every indexed word form, without repeats. The set is built again,
				/// by a full scan of the index, whenever the weak reference has no target,
				/// including on the first call.
				/// </summary>
				public static System.Collections.Immutable.ImmutableHashSet<string> GetAllDictionaryWords() {
					System.Collections.Immutable.ImmutableHashSet<string> result;
					if (allDictionaryWords.TryGetTarget(out result)) {
						return result;
					}
					result = CountApi.Search(typeof(OxfordWordNew), typeof(PosTaggedWord)).Select(s => PosTaggedWord.Parse(s.Key).value).ToImmutableHashSet();
					allDictionaryWords.SetTarget(result);
					return result;
				}
			}
		}

		/// <summary>
		/// NULL comes first, so it is the default value of a Language field.
		/// </summary>
		public enum Language {
			NULL,
			ENGLISH,
			ARABIC,
			BRAZILIAN,
			POLISH,
			SPANISH,
			TURKISH,
			THAI,
			FRENCH,
			GERMAN,
			ITALIAN,
			RUSSIAN,
			CATALAN,
			ORTHODOX_CHINESE,
			SIMPLIFIED_CHINESE,
			CZECH,
			HUNGARIAN,
			LATIN_AMERICAN_SPANISH,
			PORTUGUESE,
			MEXICAN,
			KOREAN,
			SWAHILI,
			OTHER,
			JAPANESE,
			BULGARIAN,
			CROATIAN,
			DANISH,
			GREEK,
			ESTONIAN,
			FINNISH,
			IRISH,
			LITHUANIAN,
			LATVIAN,
			MALTESE,
			DUTCH,
			ROMANIAN,
			SLOVAK,
			SLOVENE,
			SWEDISH,
			AFRIKAANS,
			ALBANIAN,
			AMHARIC,
			ARMENIAN,
			AZEERBAIJANI,
			BASQUE,
			BELARUSIAN,
			BENGALI,
			BOSNIAN,
			CEBUANO,
			CORSICAN,
			ESPERANTO,
			FRISIAN,
			GALICIAN,
			GEORGIAN,
			GUJARATI,
			HAITIAN_CREOLE,
			HAUSA,
			HAWAIIAN,
			HEBREW,
			HINDI,
			HMONG,
			ICELANDIC,
			IGBO,
			INDONESIAN,
			JAVANESE,
			KANNADA,
			KAZAKH,
			KHMER,
			KURDISH,
			KYRGYZ,
			LAO,
			LATIN,
			LUXEMBOURGISH,
			MACEDONIAN,
			MALAGASY,
			MALAY,
			MALAYALAM,
			MAORI,
			MARATHI,
			MONGOLIAN,
			MYANMAR_BURMESE,
			NEPALI,
			NORWEGIAN,
			NYANJA_CHICHEWA,
			PASHTO,
			FARSI,
			PUNJABI,
			SAMOAN,
			SCOTS_GAELIC,
			SERBIAN,
			SESOTHO,
			SHONA,
			SINDHI,
			SINHALA_SINHALESE,
			SOMALI,
			SUNDANESE,
			TAGALOG_FILIPINO,
			TAJIK,
			TAMIL,
			TELUGU,
			UKRAINIAN,
			URDU,
			UZBEK,
			VIETNAMESE,
			WELSH,
			XHOSA,
			YIDDISH,
			YORUBA,
			ZULU,
			KINYARWANDA,
			NORWEGIAN_BOKMAL,
			NORWEGIAN_NYNORSK,
			SERBIAN_LATIN
		}
	}
}
