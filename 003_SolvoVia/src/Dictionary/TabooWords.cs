/*
 * Checks phrases and words against two taboo word lists loaded once from text resources: a general
 * list, and a stricter list used for culturally sensitive users. The stricter set also receives
 * every general word, so it is a superset of the general one.
 */
using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.Nlp;

namespace SolvoVia.Dictionary
{
    public static class TabooWords
    {
        private const string TABBO_WORDS_FILE_NAME = "TabooWords.txt";
        private const string CALVOTEC_TABBO_WORDS_FILE_NAME = "TabooWordsCalvotec.txt";
        private static readonly HashSet<string> tabooWordsSet;
        private static readonly HashSet<string> calvotecTabooWordsSet;

        static TabooWords()
        {
            // The static constructor runs before first use. If reading either resource throws,
            // every later use of the class throws TypeInitializationException.
            tabooWordsSet = Platform.GetTextResourceReader((ResourceName)("Dictionaries/" + TABBO_WORDS_FILE_NAME)).ReadLines(false).ToHashSet();
            calvotecTabooWordsSet = Platform.GetTextResourceReader((ResourceName)("Dictionaries/" + CALVOTEC_TABBO_WORDS_FILE_NAME)).ReadLines(false).ToHashSet();
            calvotecTabooWordsSet.AddRange(tabooWordsSet);
        }

        public static bool IsTabooWord(this Phrase phrase)
        {
            return tabooWordsSet.Contains((string)phrase);
        }

        public static bool IsTabooWord(this Word word)
        {
            return tabooWordsSet.Contains(word.value);
        }

        public static bool IsTabooWord(this Phrase phrase, bool culturalSensitiveUser)
        {
            if (culturalSensitiveUser)
            {
                // Sensitive users are checked against the superset, while others are checked only
                // against the general list.
                return IsCalvotecTabooWord(phrase);
            }
            else
            {
                return IsTabooWord(phrase);
            }
        }

        public static bool IsCalvotecTabooWord(this Phrase phrase)
        {
            return calvotecTabooWordsSet.Contains((string)phrase);
        }
    }
}
