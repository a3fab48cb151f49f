/*
 * Wraps a phrase string whose words may carry inline metadata, such as a part-of-speech tag after
 * '#', as in "runs#v". The string is split into SentenceWord items by separatedWords, and text,
 * isSingleWord, Contains and posTaggedWords all read those items. The factory methods either build
 * a tagged string directly or append tags to the items of a phrase and rebuild a Pattern from
 * them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SolvoVia.Common;
using static SolvoVia.Dictionaries.Bnc;

namespace SolvoVia.Nlp
{
    public class Pattern : StringHungarianBase<Pattern>
    {
	    [Transient]
	    readonly AlpLazy _cache = new AlpLazy();

        public Pattern(string pattern) : base(pattern)
        {
        }



        public string text
        {
            get
            {
                return (string) SentenceWord.BuildSentence(separatedWords);
            }
        }


        /// <summary>
        /// Compares bare word text without metadata, accepting either the word's own value or any
        /// of its inflections.
        /// </summary>
        public bool Contains(Word word)
        {
	        var inflectionsSet = word.inflections.ToHashSet();
            return separatedWords.Any(w => w.text == word.value || inflectionsSet.Contains(w.text));
        }


        public bool isSingleWord
        {
            get
            {
                return separatedWords.Count() == 1;
            }
        }
  

        public SentenceWord[] separatedWords
        {
            get
            {
                return _cache.Get(() => Word.GetSentenceWords(value, false).ToArray());
            }
        }
		
		
		public IEnumerable<PosTaggedWord> posTaggedWords
		{
			get
			{
				foreach (var word in separatedWords)
				{
					// Reads only the single character after the first '#'. For example, metadata
					// "#v" gives Get("v"), while a word with no '#', or nothing after it, stays
					// UNKNOWN.
					var pos = Pos.UNKNOWN;
					var metadataPosStart = word.metadata.IndexOf('#');
					if (metadataPosStart != -1 && metadataPosStart + 1 < word.metadata.Length)
						pos = Pos.Get(word.metadata[metadataPosStart + 1].ToString());
					yield return new PosTaggedWord(word.text, pos);
				}
			}
		}


	    public static Pattern CreatePosTaggedPattern(PosTaggedWord word)
	    {
		    // For example, value "run" with tag "v" gives the pattern "run#v".
		    return new Pattern(word.value + "#" + word.pos.value);
	    }


	    public static Pattern CreatePosTaggedPattern(Phrase phrase, Word word, Pos pos)
        {
            var p = new Pattern((string) phrase);
            // Without a known tag or a non-empty word, the phrase comes back untagged.
            if (pos.isUnknown || word.value.IsNullOrEmpty())
                return p;
            var lemmatizedWord = new Lemmatized(word).value;
            // Each item whose text equals the word, or lemmatizes to the same value, gets "#" plus
            // the tag appended to its metadata. The edited items are then joined with metadata
            // kept.
            foreach (var w in p.separatedWords)
                if (w.text == word.value || new Lemmatized(w.text).value == lemmatizedWord)
                    w.metadata = w.metadata + "#" + pos.value;
            return SentenceWord.BuildPattern(p.separatedWords);
        }
    }
}
