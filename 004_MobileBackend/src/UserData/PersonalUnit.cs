/*
 * Presents the personal dictionary as one unit that is always active and always available and has
 * no extra cards. Its cards come from PersonalDictionary's sorted UI patterns, and its progress
 * values come from the dictionary's active word-list progresses. Learn and review progress are
 * plain averages over those progresses. The UI status turns to review as soon as that average is
 * above zero.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using MobileBackend.DictionaryApi;
using Unit = MobileBackend.UserData.Unit;

namespace MobileBackend.UserData
{
  public class PersonalUnit : IUnit
  {
    public string title { get { return "Personal dictionary".Translate(); } }

    public bool isActive { get { return true; } }

    public bool hasExtraCards { get { return false; } }

    public bool IsAvailable() => true;

    public async Task<List<UiPattern>> GetCardsUiPatterns()
    {
      return await PersonalDictionary.GetUiPatterns().ConfigureAwait(false);
    }

    public async Task<int> GetCardsCount()
    {
      var items = await GetCardsUiPatterns().ConfigureAwait(false);
      // The count comes from building and sorting the full pattern list, so it costs as much as
      // fetching the cards.
      return items.Count;
    }
    public Task<List<UiPattern>> GetExtraCardsUiPatterns()
    {
      return Task.FromResult(new List<UiPattern>());
    }

    public Task<int> GetExtraCardsCount()
    {
      return Task.FromResult(0);
    }

    public async Task<double> GetLearnProgress()
    {
      var progresses = await GetProgresses().ConfigureAwait(false);
      // DefaultIfEmpty(0) keeps Average from throwing on an empty list and yields 0; for example,
      // values 0.5 and 1.0 average to 0.75.
      return progresses.Select(p => p.GetLearnProgress()).DefaultIfEmpty(0).Average();
    }

    public async Task<double> GetReviewProgress()
    {
      var progresses = await GetProgresses().ConfigureAwait(false);
      return progresses.Select(p => p.GetReviewProgress()).DefaultIfEmpty(0).Average();
    }

    public async Task<Unit.PracticeStatus> GetPracticeStatus()
    {
      return Unit.PracticeStatus.Practice;
    }

    public async Task<UiProgressStatus> GetUiProgressStatus()
    {
      var reviewProgres = await GetReviewProgress().ConfigureAwait(false);
      // With no progresses the average is 0, so an empty dictionary reports IN_LEARNING.
      if (reviewProgres > 0)
        return UiProgressStatus.IN_REVIEW;

      return UiProgressStatus.IN_LEARNING;
    }

    private async Task<IEnumerable<LearningItemProgress>> GetProgresses()
    {
      return await PersonalDictionary.GetAllActiveProgresses().ConfigureAwait(false);
    }
  }
}
