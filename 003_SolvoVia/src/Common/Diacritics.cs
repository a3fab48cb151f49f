/*
 * Folds accented letters to plain ones and expands words into alternative spellings for matching.
 * A per-character table built once in the static constructor from diacriticsMap backs
 * RemoveDiacritics, which CompareIgnoreCaseAndDiacritics uses to compare two characters after
 * folding and lowering. Two string-to-string variant maps are also built at type load: one for
 * German and one used for every other language. SpellingVariants picks one of them by language and
 * hands it to GetSpellingVariants, which grows a set of strings by swapping each key and value in
 * both directions. All state is static and is only read after the static constructor has filled
 * it.
 */
using System;
using System.Collections.Generic;

namespace SolvoVia.Common {
    public static class Diacritics {

        /// <summary>
        ///     An array used to speed up removing of diacritics. For some reason it is much faster then NormalizeString
        /// </summary>
        private static readonly char[] diacriticsArray;

        /// <summary>
        /// Length of the lookup table and the cut-off for RemoveDiacritics, so only characters with
        /// a code below 1000 can be folded through it. A key of diacriticsMap at or above this
        /// value, such as 'ṣ' (7779), is never copied into the table, so RemoveDiacritics returns
        /// such a character as it is.
        /// </summary>
        private const int diacriticsSize = 1000;


        /// <summary>
        /// Filled in the static constructor: the hyphen-to-space pair plus the German umlaut and ß
        /// spellings, for example "ä" to "ae" and "ß" to "ss".
        /// </summary>
        public static readonly Dictionary<string, string> germanDiacriticsVariantsMap;
        /// <summary>
        /// Holds only the hyphen-to-space pair, because it is built for ENGLISH. SpellingVariants
        /// uses it for every language other than German.
        /// </summary>
        public static readonly Dictionary<string, string> generalDiacriticsVariantsMap;

        /// <summary>
        /// Single-character folds, mostly an accented letter to its base letter: 'é' to 'e', 'Ś' to
        /// 'S'. Case is kept, so 'Á' becomes 'A', not 'a'. The dictionary is public and can still
        /// be changed, but diacriticsArray is copied from it once at type load, so later changes do
        /// not reach RemoveDiacritics.
        /// </summary>
        public static readonly Dictionary<char, char> diacriticsMap = new Dictionary<char, char> {
                                                                                                    {'é', 'e'},
                                                                                                    {'â', 'a'},
                                                                                                    {'أ', 'ا'},
                                                                                                    {'إ', 'ا'},
                                                                                                    {'ؤ', 'و'},
                                                                                                    {'ئ', 'ي'},
                                                                                                    {'آ', 'ا'},
                                                                                                    {'ç', 'c'},
                                                                                                    {'ã', 'a'},
                                                                                                    {'á', 'a'},
                                                                                                    {'ó', 'o'},
                                                                                                    {'ú', 'u'},
                                                                                                    {'í', 'i'},
                                                                                                    {'ô', 'o'},
                                                                                                    {'à', 'a'},
                                                                                                    {'ê', 'e'},
                                                                                                    {'õ', 'o'},
                                                                                                    {'Á', 'A'},
                                                                                                    {'ö', 'o'},
                                                                                                    {'ę', 'e'},
                                                                                                    {'ż', 'z'},
                                                                                                    {'ą', 'a'},
                                                                                                    {'ć', 'c'},
                                                                                                    {'ś', 's'},
                                                                                                    {'ź', 'z'},
                                                                                                    {'ń', 'n'},
                                                                                                    {'Ś', 'S'},
                                                                                                    {'Ż', 'Z'},
                                                                                                    {'ñ', 'n'},
                                                                                                    {'ü', 'u'},
                                                                                                    {'ğ', 'g'},
                                                                                                    {'ş', 's'},
                                                                                                    {'î', 'i'},
                                                                                                    {'İ', 'I'},
                                                                                                    {'Ç', 'C'},
                                                                                                    {'Ö', 'O'},
                                                                                                    {'û', 'u'},
                                                                                                    {'Ş', 'S'},
                                                                                                    {'è', 'e'},
                                                                                                    {'ï', 'i'},
                                                                                                    {'ù', 'u'},
                                                                                                    {'ë', 'e'},
                                                                                                    {'É', 'E'},
                                                                                                    {'Â', 'A'},
                                                                                                    {'ä', 'a'},
                                                                                                    {'Ä', 'A'},
                                                                                                    {'Ü', 'U'},
                                                                                                    {'ì', 'i'},
                                                                                                    {'ò', 'o'},
                                                                                                    {'ё', 'е'},
                                                                                                    {'й', 'и'},
                                                                                                    {'Í', 'I'},
                                                                                                    {'À', 'A'},
                                                                                                    {'ž', 'z'},
                                                                                                    {'ř', 'r'},
                                                                                                    {'ě', 'e'},
                                                                                                    {'č', 'c'},
                                                                                                    {'ý', 'y'},
                                                                                                    {'š', 's'},
                                                                                                    {'ť', 't'},
                                                                                                    {'ů', 'u'},
                                                                                                    {'ň', 'n'},
                                                                                                    {'ď', 'd'},
                                                                                                    {'ő', 'o'},
                                                                                                    {'ű', 'u'},

                                                                                                    {'Ú', 'U'},
                                                                                                    {'Ő', 'O'},
                                                                                                    {'狀', '狀'},
                                                                                                    {'零', '零'},
                                                                                                    {'å', 'a'},
                                                                                                    {'Č', 'C'},
                                                                                                    {'Ó', 'O'},
                                                                                                    {'Å', 'A'},
                                                                                                    {'È', 'E'},
                                                                                                    {'ό', 'ο'},
                                                                                                    {'ί', 'ι'},
                                                                                                    {'Ź', 'Z'},
                                                                                                    {'Ć', 'C'},
                                                                                                    {'Ę', 'E'},
                                                                                                    {'Ą', 'A'},
                                                                                                    {'Ò', 'O'},
                                                                                                    {'Ù', 'U'},
                                                                                                    {'ά', 'α'},
                                                                                                    {'Ά', 'Α'},
                                                                                                    {'Î', 'I'},
                                                                                                    {'Ê', 'E'},
                                                                                                    {'ϊ', 'ι'},
                                                                                                    {'Ë', 'E'},
                                                                                                    {'ṣ', 's'},
                                                                                                    {'Ô', 'O'},
                                                                                                    {'ώ', 'ω'},
                                                                                                    {'Ã', 'A'},
                                                                                                };

        /// <summary>
        /// Static field initializers run before this body, so diacriticsMap is already filled when
        /// the table loop reads it. The variant maps do not depend on the table, so their order
        /// here does not matter.
        /// </summary>
        static Diacritics() {
            germanDiacriticsVariantsMap = CreateVariantsMap(Dictionaries.Language.GERMAN);
            generalDiacriticsVariantsMap = CreateVariantsMap(Dictionaries.Language.ENGLISH);

            diacriticsArray = new char[diacriticsSize];
            // Every slot holds its own character unless the map gives a replacement. For example,
            // slot 233 ('é') holds 'e', while slot 65 ('A') holds 'A'.
            for (var i = 0; i < diacriticsSize; i++) {
                if (diacriticsMap.ContainsKey((char)i)) {
                    diacriticsArray[i] = diacriticsMap[(char)i];
                } else {
                    diacriticsArray[i] = (char)i;
                }
            }
        }

        /// <summary>
        /// Extension on char that folds one character with a single array lookup. Values of 1000
        /// and up bypass the table, which also keeps the index inside the array, and come back
        /// unchanged. For 'ó' (243) the result is 'o'.
        /// </summary>
        public static char RemoveDiacritics(this char value) {
            return value >= diacriticsSize ? value : diacriticsArray[value];
        }





        /// <summary>
        /// Returns a negative, zero or positive number by character code, not by any linguistic
        /// order. Each character is folded first and lowered second, with char.ToLower following
        /// the current culture. Traces: 'É' becomes 'E' then 'e', and 'e' stays 'e', so the result
        /// is 0. 'Ç' against 'c' also gives 0.
        /// </summary>
        public static int CompareIgnoreCaseAndDiacritics(char x, char y) {
            return char.ToLower(x.RemoveDiacritics()).CompareTo(char.ToLower(y.RemoveDiacritics()));
        }

        /// <summary>
        /// Every map starts with the hyphen-to-space pair. Only GERMAN adds the umlaut and ß pairs,
        /// so the map built for ENGLISH, used as the general one, has just the hyphen.
        /// </summary>
        private static Dictionary<string, string> CreateVariantsMap(Dictionaries.Language language) {
            var diacriticsVariantsMap = new Dictionary<string, string> {
                                                                           {"-", " "},
                                                                       };

            if (language == Dictionaries.Language.GERMAN) {
                diacriticsVariantsMap.AddRange(new Dictionary<string, string> {
                                                                                  {"ä", "ae"},
                                                                                  {"ö", "oe"},
                                                                                  {"ü", "ue"},
                                                                                  {"Ä", "Ae"},
                                                                                  {"Ö", "Oe"},
                                                                                  {"Ü", "Ue"},
                                                                                  {"ß", "ss"},
                                                                              });
            }
            return diacriticsVariantsMap;
        }


        /// <summary>
        /// Iterator method: nothing runs until the result is enumerated, and each new enumeration
        /// calls GetSpellingVariants again on the chosen map. GERMAN selects the German map; any
        /// other language value uses the general map. The original value is always among the
        /// results.
        /// </summary>
        public static IEnumerable<string> SpellingVariants(Dictionaries.Language language, string value) {
            var variants = language == Dictionaries.Language.GERMAN
                               ? GetSpellingVariants(value, germanDiacriticsVariantsMap)
                               : GetSpellingVariants(value, generalDiacriticsVariantsMap);
            foreach (var variant in variants) {
                yield return variant;
            }
        }


        /// <summary>
        /// Starts from a set holding only value and applies each pair of variantsMap, in turn, to
        /// every string gathered so far, in both directions. Later pairs therefore also act on
        /// strings produced by earlier pairs, and combinations build up. Each Replace swaps every
        /// occurrence at once, not one at a time. Trace with the German map on "Grüße": the ü pair
        /// adds "Grueße" and the ß pair adds "Grüsse" and "Gruesse". The result is four strings in
        /// whichever order the pairs are visited, and the order of the returned set is not defined.
        /// </summary>
        private static IEnumerable<string> GetSpellingVariants(string value,
                                                               Dictionary<string, string> variantsMap) {
            // Default comparer, so matching is case-sensitive and duplicates reached by different
            // paths collapse into one entry.
            var variants = new HashSet<string>(new[] {value});

            foreach (var keyVal in variantsMap) {
                // New strings are collected apart and merged after the inner loop. Adding to
                // variants while it is being enumerated would throw InvalidOperationException.
                var additionalVariants = new HashSet<string>();
                foreach (var variant in variants) {
                    if (variant.Contains(keyVal.Key)) {
                        additionalVariants.Add(variant.Replace(keyVal.Key, keyVal.Value));
                    }
                    // The reverse direction fires on any text that merely contains the value.
                    // "Mauer" yields "Maür" through the "ue" pair. "a-b c" yields both "a b c" and
                    // "a-b-c", because every space also turns into a hyphen.
                    if (variant.Contains(keyVal.Value)) {
                        additionalVariants.Add(variant.Replace(keyVal.Value, keyVal.Key));
                    }
                }
                // Each existing string can add at most a forward and a reverse result, so the set
                // can grow up to threefold per pair.
                variants.AddRange(additionalVariants);
            }
            return variants;
        }
    }
}
