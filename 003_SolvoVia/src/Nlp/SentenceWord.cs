/*
 * Splits text into words that keep inline metadata and their following separator, and joins such
 * words back into a string. Each item holds the word text, a metadata suffix starting at the first
 * '#', '+' or '*', and the separator. BuildSentence joins only text and separators, while
 * BuildPattern and BuildPhrase also keep the metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.Nlp
{
    public class SentenceWord
    {
        const string METADATA_CHARACTERS = "#+*";
        static readonly char[] METADATA_CHARACTER_SYMBOLS = METADATA_CHARACTERS.ToCharArray();

        public readonly string text;
        [DefaultValue(" ")]
        public readonly string separator = " ";
        [DefaultValue("")]
        public string metadata = "";

        /// <summary>
        /// Each match is a run of word characters that may include '#', '+' and '*', followed by a
        /// run of non-letter characters used as the separator.
        /// </summary>
        internal static readonly Regex wordRegex = new Regex(
            $"([0-9\\p{{L}}-'{String.Join(String.Empty, METADATA_CHARACTERS.Select(c => Regex.Escape(c.ToString())))}]*)([^\\p{{L}}]*)");


		[UsedImplicitly]
        SentenceWord()
        {
        }


        public static Boolean HasMetadataCharacters(String value)
        {
	        return value.IndexOfAny(METADATA_CHARACTER_SYMBOLS) != -1;
        }


        public SentenceWord(Word text, String separator)
        {
	        // For example, "run#v" splits into text "run" and metadata "#v"; with no metadata
	        // character, the whole value becomes the text.
	        var i = text.value.IndexOfAny(METADATA_CHARACTER_SYMBOLS);
	        if (i == -1)
	        {
		        // Empty texts are potentially wall words used only as suffixes in Pattern, so they
		        // just retrieve their separator.
		        this.text = text.isWall ? "" : text.value;
	        }
	        else
	        {
		        this.text = text.value.Substring(0, i);
		        metadata = text.value.Substring(i, text.value.Length - i);
	        }

	        this.separator = separator;
        }


        public SentenceWord(Word newText, SentenceWord originalWord)
        {
	        // The new text is taken whole and not split on metadata characters. Metadata and
	        // separator come from the replaced word, so its tag and spacing survive.
	        text = newText.value;
	        metadata = originalWord.metadata;
	        separator = originalWord.separator;
        }


		public override string ToString()
        {
            return text + metadata + separator;
        }


		static String BuildString(IEnumerable<SentenceWord> separatedWords, bool includeMetadata)
        {
            var result = new StringBuilder();

            foreach (var word in separatedWords)
            {
                result.Append(word.text);
				if (includeMetadata)
				    result.Append(word.metadata);
                result.Append(word.separator);
            }
            return result.ToString();
        }


        public static Sentence BuildSentence(IEnumerable<SentenceWord> separatedWords)
        {
            return Sentence.Create(BuildString(separatedWords, false));
        }


        public static Pattern BuildPattern(IEnumerable<SentenceWord> separatedWords)
        {
            return new Pattern(BuildString(separatedWords, true));
        }


		public static Phrase BuildPhrase(IEnumerable<SentenceWord> separatedWords)
        {
			return new Phrase(BuildString(separatedWords, true));
        }
    }
}
