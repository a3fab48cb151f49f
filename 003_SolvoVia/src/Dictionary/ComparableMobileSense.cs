/*
 * Reduces a set of dictionary senses to the ones worth showing and orders them for display.
 * FilterAndSortSenses chains three stages: it keeps one sense from each group of senses marked
 * equal, drops senses whose translations an already kept sense covers, and sorts what remains.
 * Subclasses supply the data through the abstract getters. A dictionary's rank is its index in a
 * DictionaryName array, with a lower index ranking first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia.Dictionary
{
    public abstract class ComparableMobileSense
    {
        public abstract MobileSenseId GetId();
        public abstract Dictionary<Dictionaries.Language, List<TranslationString>> GetTranslations();
        public abstract string GetDefinition();
        public abstract bool HasImage();
        public abstract bool IsPracticed();
        /// <summary>
        /// SortSenses takes Max over this array, so it must hold at least one entry, because Max
        /// over an empty sequence throws.
        /// </summary>
        public abstract string[] GetPosses();

        public static IEnumerable<TSense> FilterAndSortSenses<TSense>(IEnumerable<TSense> uiSenses, Dictionaries.Language[] translationLanguages, DictionaryName[] dictionaryEqualSensesPriority, DictionaryName[] dictionarySortingPriority) where TSense : ComparableMobileSense
        {
            // The two filtering stages rank by dictionaryEqualSensesPriority, and only the sort
            // uses dictionarySortingPriority. The 'as' cast gets back the same TSense objects that
            // came in.
            return SortSenses(FilterDuplicatedTranslations(SkipEqualSenses(uiSenses, dictionaryEqualSensesPriority), dictionaryEqualSensesPriority), translationLanguages, dictionarySortingPriority).Select(s => s as TSense);
        }

        private static IEnumerable<MobileSenseId> SkipEqualSenses(IEnumerable<MobileSenseId> senseIds, DictionaryName[] dictionaryPriority)
        {
            var sensesIdsList = senseIds.ToList();
            var sensesToBeSkipped = new HashSet<MobileSenseId>();
            foreach (var id in sensesIdsList.OrderBy(id => dictionaryPriority.IndexOf(id.dictionary, 100)))
            {
                if (!sensesToBeSkipped.Contains(id))
                {
                    var equalSensesIds = MobileSense.ById(id).equalSenseIds.Where(id1 => sensesIdsList.Contains(id1)).ToHashSet();
                    if (equalSensesIds.Any())
                    {
                        equalSensesIds.Add(id);
                        var orderedEqualSensesIds = equalSensesIds.OrderBy(s => dictionaryPriority.IndexOf(s.dictionary, 100));
                        // Ids are visited best dictionary first. Each id not yet skipped forms a
                        // group with those of its equal senses present in the input, and all but
                        // the best-ranked of that group are skipped. Example: with priority
                        // [Essential, Oald], an Essential id b that lists Oald id a as equal
                        // causes a to be skipped.
                        sensesToBeSkipped.AddRange(orderedEqualSensesIds.Skip(1));
                    }
                }
            }
            return sensesIdsList.Where(id => !sensesToBeSkipped.Contains(id));
        }

        private static IEnumerable<ComparableMobileSense> SkipEqualSenses(IEnumerable<ComparableMobileSense> uiSenses, DictionaryName[] dictionaryPriority)
        {
            var uiSensesList = uiSenses.ToList();
            var filteredEqualSenses = SkipEqualSenses(uiSensesList.Select(s => s.GetId()), dictionaryPriority);
            // Keeps the senses whose id survived, in the order of the surviving ids, which is the
            // input order.
            return uiSensesList.Where(s => filteredEqualSenses.Contains(s.GetId())).OrderBy(s => filteredEqualSenses.IndexOf(s.GetId(), -1)).ToList();
        }

        private static bool ContainsAllTranslations(List<ComparableMobileSense> senses, Dictionary<Dictionaries.Language, List<TranslationString>> translations)
        {
            foreach (var sense in senses)
            {
                // True when one sense has every given language and all of the given strings for
                // it, so Except leaves nothing. An empty senses list gives false.
                if (translations.All(t => sense.GetTranslations().ContainsKey(t.Key) && !t.Value.Except(sense.GetTranslations()[t.Key]).Any()))
                    return true;
            }
            return false;
        }

        private static IEnumerable<ComparableMobileSense> FilterDuplicatedTranslations(IEnumerable<ComparableMobileSense> senses, DictionaryName[] dictionaryEqualTranslationsPrioryty)
        {
            var sortedSenses = senses.OrderBy(s => dictionaryEqualTranslationsPrioryty.IndexOf(s.GetId().dictionary, 100));
            var result = new List<ComparableMobileSense>();
            foreach (var sense in sortedSenses)
            {
                // Input runs best dictionary first. A sense with no translations, a definition,
                // practice or an image is always kept. Any other sense is left out if one earlier
                // kept sense covers all its translations; for example, a kept en {car, auto}
                // leaves out a later en {car}.
                if (!sense.GetTranslations().Any() || !sense.GetDefinition().IsNullOrEmpty() || sense.IsPracticed() || sense.HasImage() || !ContainsAllTranslations(result, sense.GetTranslations()))
                {
                    result.Add(sense);
                }
            }
            return result;
        }

        private static IEnumerable<ComparableMobileSense> SortSenses(IEnumerable<ComparableMobileSense> apiSenses, Dictionaries.Language[] translationLanguages, DictionaryName[] dictionarySortingPriority)
        {
            var sensesList = apiSenses.ToList();
            var posesPriority = GetPosesPriorityMap(sensesList);
            // Sort keys: best pos weight descending, then dictionary rank, then the count of
            // translations in the leading run of languages within translationLanguages (TakeWhile
            // stops at the first other language), then dictionaryNumber.
            return sensesList.OrderByDescending(s => s.GetPosses().Max(p => posesPriority[p]))
                .ThenBy(s => dictionarySortingPriority.IndexOf(s.GetId().dictionary, 100))
                .ThenByDescending(s => s.GetTranslations().TakeWhile(t => translationLanguages.Contains(t.Key)).Sum(t => t.Value.Count))
                .ThenBy(s => s.GetId().dictionaryNumber);
        }

        private static Dictionary<string, int> GetPosesPriorityMap(List<ComparableMobileSense> sensesList)
        {
            var poses = new Dictionary<string, List<ComparableMobileSense>>();
            foreach (var sense in sensesList)
            {
                foreach (var p in sense.GetPosses())
                {
                    poses.GetOrAdd(p, () => new List<ComparableMobileSense>()).Add(sense);
                }
            }
            Dictionary<string, int> posesPriority = new Dictionary<string, int>();
            foreach (var p in poses)
            {
                // A pos used by any Essential sense weighs 1000 plus its sense count, the empty
                // pos weighs 0, and any other pos weighs its count. Example: a noun in three
                // senses including one Essential gives 1003, and a verb in two other senses gives
                // 2.
                if (p.Value.Any(s => s.GetId().dictionary == DictionaryName.Essential))
                {
                    posesPriority.Add(p.Key, 1000 + p.Value.Count);
                }
                else
                    if (p.Key.IsNullOrEmpty())
                {
                    posesPriority.Add(p.Key, 0);
                }
                else
                {
                    posesPriority.Add(p.Key, p.Value.Count);
                }
            }
            return posesPriority;
        }

    }
}
