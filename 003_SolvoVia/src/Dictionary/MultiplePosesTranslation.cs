/*
 * Turns translation search results into display items, each carrying one translation string with
 * every part of speech it was found under. Search runs MobileTranslation.Search and wraps each hit
 * with FromTranslation. CombineMultiplePoses then merges runs of adjacent hits sharing the same
 * text into one item per language, adding the merged poses to the first item of each language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolvoVia.Common;
using SolvoVia.Nlp;
using JetBrains.Annotations;

namespace SolvoVia.Dictionary
{
    public class  MultiplePosesTranslation
    {
        public readonly HashSet<Pos> poses = new HashSet<Pos>();
        public readonly Dictionaries.Language language;
        public readonly TranslationString translation;

        public MultiplePosesTranslation(Dictionaries.Language language, TranslationString translation, Pos pos)
        {
            this.language = language;
            this.translation = translation;
            this.poses.Add(pos);
        }
         
        /// <summary>
        /// Adds the other item's poses into this item's set.
        /// </summary>
        public void CombinePoses([NotNull] MultiplePosesTranslation other)
        {
            poses.AddRange(other.poses);
        }

        public static MultiplePosesTranslation FromTranslation(MobileTranslation translation)
        {
            return new MultiplePosesTranslation(
                 translation.language, translation.translation, translation.pos);
        }

        public static IEnumerable<MultiplePosesTranslation> Search(
            string userInput, MobileTranslation.TranslationsOrigins translationsOrigins, int suggestionsResultLimit, CancellationToken cancel)
        {
            // Null or empty input returns an empty sequence without searching.
            if (userInput.IsNullOrEmpty())
            {
                return Enumerable.Empty<MultiplePosesTranslation>();
            }

            return CombineMultiplePoses(MobileTranslation.Search(userInput, translationsOrigins, suggestionsResultLimit, cancel).Select(FromTranslation));            
        }

        private static IEnumerable<MultiplePosesTranslation> CombineMultiplePoses(IEnumerable<MultiplePosesTranslation> uiPatterns)
        {
            Dictionary<Dictionaries.Language, MultiplePosesTranslation> equalItems = new Dictionary<Dictionaries.Language, MultiplePosesTranslation>();
            foreach (var uiPattern in uiPatterns)
            {                
                // A group holds adjacent items whose translation text matches its first item,
                // ignoring case, and a differing text flushes the group as one item per language.
                // Example: Haus de noun, haus de verb, Haus nl noun, Maus de noun yields de Haus
                // {noun, verb}, nl Haus, then de Maus. Only adjacent runs merge.
                if ((equalItems.Count > 0) && (string.Compare((string)equalItems.First().Value.translation, (string)uiPattern.translation, StringComparison.OrdinalIgnoreCase) != 0))
                {
                    foreach (var pattern in equalItems)
                    {
                        yield return pattern.Value;
                    }
                    equalItems.Clear();
                }
                // Items with an empty translation are not added, but their differing text has
                // already ended the current group above.
                if (uiPattern != null && !uiPattern.translation.value.IsNullOrEmpty())
                {
                    Dictionaries.Language key = uiPattern.language;
                    if (!equalItems.ContainsKey(key))
                    {
                        equalItems.Add(key, uiPattern);
                    }
                    else
                    {
                        equalItems[key].CombinePoses(uiPattern);
                    }
                }
            }
            foreach (var pattern in equalItems)
            {
                yield return pattern.Value;
            }
            equalItems.Clear();
        }       
    }
}
