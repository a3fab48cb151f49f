/*
 * Filters the user's active learning-item progresses down to those flagged as personal word-list
 * items, and builds counts, the nearest due date, a practice session and a sorted card list on top
 * of them. GetDueProgresses and GetAllActiveProgresses are the two filters every other method
 * uses, and PersonalUnit reads its cards and progress through them. For sorting, the profile's
 * sort setting picks an ordering. Every ordering except descending alphabetical first awaits the
 * practice cache, so each pattern can be keyed by the latest creation date or highest phase among
 * its items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Content;
using MobileBackend.DictionaryApi;
using MobileBackend.ExerciseContent;
using static MobileBackend.MobileFeedbackApi;
using Unit = MobileBackend.UserData.Unit;

namespace MobileBackend.UserData
{
  public class PersonalDictionary
  {
    private static async Task<IEnumerable<LearningItemProgress>> GetDueProgresses()
    {
      var dueProgresses = await LearningItemProgress.GetAllActiveDueItemProgresses().ConfigureAwait(false);
      // Where is lazy, so the flag filter runs each time a caller enumerates the result, which the
      // callers here do once.
      return dueProgresses.Where(p => p.isDictionaryMyWordListItem);
    }

    internal static async Task<IEnumerable<LearningItemProgress>> GetAllActiveProgresses()
    {
      var allProgresses = await LearningItemProgress.GetAllActiveItemProgresses().ConfigureAwait(false);
      return allProgresses.Where(p => p.isDictionaryMyWordListItem);
    }

    public static async Task<int> GetDueCardsCount()
    {
      var dueProgresses = await GetDueProgresses().ConfigureAwait(false);
      return dueProgresses.Count();
    }

    public static async Task<int> GetAllCardsCount()
    {
      var activeProgresses = await GetAllActiveProgresses().ConfigureAwait(false);
      return activeProgresses.Count();
    }

    public static async Task<DateTime> GetNearestDueDate()
    {
      var allProgresses = await GetAllActiveProgresses().ConfigureAwait(false);
      // ToArray materializes the filtered progresses because the nearest-due-date helper takes an
      // array.
      return LearningItemProgress.GetNearestDueDate(allProgresses.ToArray());
    }

    public static async Task<PracticeSession> StartPractice()
    {
      var dueProgresses = await GetDueProgresses().ConfigureAwait(false);
      // The practice size stays limited because the personal list has no extra cards, matching
      // PersonalUnit.hasExtraCards.
      return await PracticeSession.Create(dueProgresses.ToArray(), isUnlimitedPracticeSize: false).ConfigureAwait(false);
    }

    public static IReadOnlyList<IUnit> units = new List<IUnit>
    {
      new PersonalUnit()
    };

    public static async Task<List<UiPattern>> GetUiPatterns()
    {
      var sorting = UserProfile.Retrieve().learningItemSorting;
      var itemProgresses = await GetAllActiveProgresses().ConfigureAwait(false);
      // Progress ids become UI patterns, then are sorted by the profile's setting and materialized
      // into a list.
      return (await SortLearningItems(itemProgresses.Select(p => p.learningItemId).ToUiPatterns(), sorting).ConfigureAwait(false)).ToList();
    }

    public static async Task<IEnumerable<UiPattern>> SortLearningItems(IEnumerable<UiPattern> uiPatterns, LearningItemSorting sorting)
    {
      // This case is checked before the cache is awaited, so descending alphabetical sorting never
      // waits for the practice cache; translations compare ordinally, ignoring case.
      if (sorting.sortBy == LearningItemSortingType.ALPHABETICALLY && sorting.order == SortingOrder.DESCENDING)
        return uiPatterns.OrderByDescending(p => p.translation.value, StringComparer.OrdinalIgnoreCase);

      var practiceCache = await LearningItemProgress.PracticeCache.itemsInPracticeTask.ConfigureAwait(false);
      
      // Patterns with no cached progress get default(DateTime) as their key, so they sort first in
      // ascending order and last in descending order.
      if (sorting.sortBy == LearningItemSortingType.ADDED_DATE && sorting.order == SortingOrder.ASCENDING)
        return from p in uiPatterns
               orderby GetAddedToPracticeDate(practiceCache, p.learningItemIds)
               select p;

      if (sorting.sortBy == LearningItemSortingType.ADDED_DATE && sorting.order == SortingOrder.DESCENDING)
        return from p in uiPatterns
               orderby GetAddedToPracticeDate(practiceCache, p.learningItemIds) descending
               select p;

      // Patterns with no cached progress get phase 0, so they sort with the least advanced items.
      if (sorting.sortBy == LearningItemSortingType.LEARNING_PROGRESS && sorting.order == SortingOrder.ASCENDING)
        return from p in uiPatterns
               orderby GetPhase(practiceCache, p.learningItemIds)
               select p;

      if (sorting.sortBy == LearningItemSortingType.LEARNING_PROGRESS && sorting.order == SortingOrder.DESCENDING)
        return from p in uiPatterns
               orderby GetPhase(practiceCache, p.learningItemIds) descending
               select p;

      // Any other combination, including ascending alphabetical, falls back to ascending
      // case-insensitive ordering by translation.
      return uiPatterns.OrderBy(p => p.translation.value, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the latest creation date among the pattern's cached progresses. For example, items
    /// created on day 3 and day 5 give day 5, and an id set with no cached entries gives
    /// default(DateTime).
    /// </summary>
    public static DateTime GetAddedToPracticeDate(ConcurrentDictionary<LearningItemId, LearningItemProgress> practiceCache, HashSet<LearningItemId> learningItemIds)
    {
      DateTime date = default(DateTime);
      
      foreach (var learningItemId in learningItemIds)
      {
        var progress = practiceCache.GetOrDefault(learningItemId);
        // Ids missing from the cache come back as the default and are skipped.
        if (progress != default(LearningItemProgress) && date < progress.creationDate)
          date = progress.creationDate;
      }

      return date;
    }

    /// <summary>
    /// Returns the highest cached phase among the pattern's items. For example, phases 2 and 4 give
    /// 4; no cached entries give 0, and because the start value is 0 the result is never below 0.
    /// </summary>
    public static int GetPhase(ConcurrentDictionary<LearningItemId, LearningItemProgress> practiceCache, HashSet<LearningItemId> learningItemIds)
    {
      int phase = 0;

      foreach (var learningItemId in learningItemIds)
      {
        var progress = practiceCache.GetOrDefault(learningItemId);
        if (progress != default(LearningItemProgress) && phase < progress.phase)
          phase = progress.phase;
      }

      return phase;
    }
  }
}
