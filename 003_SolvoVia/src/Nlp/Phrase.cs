/*
 * Holds a multi-word string, optionally normalized for spacing, punctuation, quotes and dashes,
 * and exposes it split into Word items and SentenceWord items. Normalization runs in the (string,
 * bool) constructor, in Normalize(), and in the (string) constructor only while
 * Platform.isGeneratingResources is set. The JSON deserializer uses a private constructor, so
 * stored text is taken as is. Implicit conversions from string and Word go through the (string)
 * constructor, and ReplaceWord and Contains work over the split forms.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using SolvoVia.Common;
using static SolvoVia.TextDb;

namespace SolvoVia.Nlp
{
    /// <summary>
    /// Represents string that can contain several words.
    /// </summary>
    public class Phrase : StringHungarianBase<Phrase>, IIndexable
    {
	    [Transient]
	    readonly AlpLazy cache = new AlpLazy();

	    [Transient]
	    readonly AlpLazy _cache = new AlpLazy();


	    [UsedImplicitly]
        protected Phrase()
        {
        }


	    public Phrase(Word value) : this(value.value)
	    {
	    }


	    [JsonCustomDeserializer]
        static Phrase Deserialize(JToken jobj, Newtonsoft.Json.JsonSerializer ignored)
        {
            // Goes through the private constructor, so the JSON string is kept without
            // normalization.
            return new Phrase(jobj.Value<string>(), (object) null);
        }       


	    [JsonCustomSerializer]
        static void Serialize(Newtonsoft.Json.JsonWriter writer, Phrase value, Newtonsoft.Json.JsonSerializer serializer)
        {
            writer.WriteValue(value.value);
        }


	    /// <summary>
	    /// The object parameter only distinguishes this signature from the public (string)
	    /// constructor; no normalization happens here.
	    /// </summary>
	    Phrase(string value_, object ignored) : base(value_)
	    {
	    }


	    public Phrase(string value_) : base(Platform.isGeneratingResources ? Normalize(value_, true) : value_)
        {
        }


	    public Phrase(string value_, bool normalizeSpaces) : base(Normalize(value_, normalizeSpaces))
	    {
	    }


	    static readonly Regex quotesWithSpaces = new Regex("['\"] +| +['\"]");
        static readonly Regex isSingleWordRegex = new Regex("^\\w+$");
		static readonly Regex noWordCharactersRegex = new Regex(@"^\W+$");


		/// <summary>
		/// The word does not contain any spaces or other separators.
		/// </summary>
		public bool isSingleWord
        {
            get 
            { 
				// True for a run of word characters only, or for a non-empty run of non-word
				// characters only. For example, "hello" and "..." count, but "hello world" and
				// "don't" do not.
				return isSingleWordRegex.IsMatch(value) || (!string.IsNullOrEmpty(value) && noWordCharactersRegex.IsMatch(value));
            }
        }


        public static string Normalize(string text, bool addSpaces = true)
        {
            if (text == null)
                return null;
            // Maps bullets to 'x', soft hyphens to '-', several typographic quotes to '"',
            // non-breaking spaces to spaces and "..." to one ellipsis character. It also turns an
            // escaped \n into a newline and drops an escaped \r.
            text = text.Trim()
                .Replace('\u2022', 'x')
                .Replace('\u00AD', '-')
                .Replace('\u201E', '"')
                .Replace('\u00BB', '"')
                .Replace('\u203A', '"')
                .Replace('\u00A0', ' ')
                .Replace("...", "\u2026")
                .Replace('\u00AB', '"')
                .Replace("\\n", "\n")
                .Replace("\\r", "");
            text = Regex.Replace(text, @"\s\s+", @" ", RegexOptions.Singleline);
            text = Regex.Replace(text, @"\s+$", @"", RegexOptions.Singleline); // Removes symbols added by regex before.
            text = text.ReplaceAll(@"[\u201D\u201C]", @"""");
			text = text.ReplaceAll(@"[|]", @"");
            // Be careful about order, every replacement can make patterns for another replacement to not work.
            if (addSpaces)
            {
                // Puts a space after closing brackets and punctuation that run into a word. For
                // example, "Hello ,world" becomes "Hello , world" here and "Hello, world" after
                // the next steps. "3.5" also becomes "3. 5" here and is rejoined below.
                text = text.ReplaceAll(@"([\])},;?!.])\s*(\w)", "$1 $2");
            }
            text = text.ReplaceAll(@"  +", " ");
            text = text.ReplaceAll(@" ([.,);:!?])", "$1");
            text = text.ReplaceAll(@"([(]) ", "$1");
            // Rejoins digits split around '.' or ',', so "3. 5" becomes "3.5" again.
            text = text.ReplaceAll(@"(\d+)([.,])\s+(\d+)", "$1$2$3");
            if (addSpaces)
            {
                text = text.ReplaceAll(@"\s*(\()\s*", " $1");
            }
            // Hyphens touching a space, runs of hyphens and en dashes become a spaced em dash. For
            // example, "a - b" becomes "a —  b" here and "a — b" after the next step.
            text = text.ReplaceAll(@"( -+|-+ )", " — ");
            text = text.ReplaceAll(@"([.,])s*(--|-)s*", "$1— ");
            text = text.ReplaceAll(@"\s*(—|(?:--+)|–)\s*", " — ");
            text = text.ReplaceAll(@"([.,])\s+—\s*", "$1— ");
            text = text.ReplaceAll(@" '(ve|ll|s|t)(\W)", @"'$1$2");
            text = text.Replace('\u2018', '\'');
            text = text.Replace('\u2019', '\'');
            text = text.Trim();
            // Matching outer quotes are stripped only when no quote sits next to a space. For
            // example, 'word' becomes word, while "a" and "b" keeps its quotes.
            if (!quotesWithSpaces.IsMatch(text))
            {
                text = text.ReplaceAll("^(['\"])*(.*?)\\1$", "$2");
            }
            return text;
        }


        public Phrase Normalize()
        {
            // Always normalizes with spaces added, whatever isGeneratingResources says.
            return new Phrase(value, true);
        }


	    public static implicit operator Phrase(Word v)
		{
			return new Phrase(v.value);
		}


	    public static implicit operator string(Phrase v)
	    {
		    return v?.value;
	    }


	    public static implicit operator Phrase(string str)
        {
            return new Phrase(str);
        }


        public ImmutableArray<Word> words
        {
            get
            {
                return cache.Get(() => Word.GetWords(value, false));
            }
        }
        

        public SentenceWord[] separatedWords
        {
            get
            {
                return _cache.Get(() => Word.GetSentenceWords(value, false).ToArray());
            }
        }


		/// <summary>
		/// If phrase is single word, then the <see cref="Phrase"/> instance is <see cref="Word"/>.
		/// </summary>
		public Word ToWord()
		{
			var isSingleWord_ = isSingleWord;
			return new Word(value);
		}
		
		string[] IIndexable.ToIndexedString()
		{
			return new[] {value};
		}


		public bool Contains(PosTaggedWord word)
		{
			// Tries the exact word first, then any of the words in its dictionary lemmatized
			// forms.
			if (words.Contains(word))
				return true;
			if (words.Intersect(word.dictionaryLemmatized.Select(w => w.word)).Any())
				return true;
			return false;
		}


		public Phrase ReplaceWord(int index, Word newWord)
	    {
		    // Swaps the word at index but keeps that slot's metadata and separator, then rebuilds
		    // the phrase with metadata included.
		    return SentenceWord.BuildPhrase(separatedWords.ReplaceAt(index, w => new SentenceWord(newWord, w)));
	    }
    }
}
