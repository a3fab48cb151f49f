/*
 * Adds extension methods to LearningItemId that find the units and subjects containing an item and
 * filter those units by activation state. Other methods forward practice-list queries and changes
 * to the item's LearningItemProgress record. The unit lookups build on each other, each narrowing
 * the previous method's result. The practice methods are asynchronous and retrieve the progress
 * record before acting on it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Content;
using MobileBackend.ExerciseContent;

namespace MobileBackend.UserData {

  public static class LearningItemIdExt {
    public static Task<LearningItemProgress> GetProgress(this LearningItemId learningItemId) {
      return LearningItemProgress.Retrieve(learningItemId);
    }

    /// <summary>
    /// Scans every unit of every subject. An item in several units returns each of them, in subject
    /// order.
    /// </summary>
    public static List<Unit> GetUnits(this LearningItemId learningItemId) {
      return
        (from s in Subject.ReadAll()
         from u in s.units
         where u.Contains(learningItemId)
         select u).ToList();
    }

    /// <summary>
    /// Keeps only units that are active and whose subject is also active.
    /// </summary>
    public static List<Unit> GetActiveUnits(this LearningItemId learningItemId) {
      return (from u in learningItemId.GetUnits() where u.isActive && u.subject.isActive select u).ToList();
    }

    /// <summary>
    /// Narrows the active units further to those that can be activated.
    /// </summary>
    public static List<Unit> GetActiveAndAvailableUnits(this LearningItemId learningItemId) {
      return (from u in learningItemId.GetActiveUnits() where u.canBeActivated select u).ToList();
    }

    /// <summary>
    /// Returns an empty list when the branding hides the "this word appears in" section. Otherwise
    /// it returns all units, active or not.
    /// </summary>
    public static List<Unit> GetUiWordAppearsInUnits(this LearningItemId learningItemId) {
      if (!UserProfile.publisherBranding.config.mobile.showThisWordAppearsInSection) {
        return new List<Unit>();
      }
      return learningItemId.GetUnits();
    }

    public static bool IsInActiveUnit(this LearningItemId learningItemId) {
      return learningItemId.GetActiveAndAvailableUnits().Any();
    }

    public static async Task<bool> IsInPractice(this LearningItemId learningItemId) {
      return await LearningItemProgress.IsItemInPractice(learningItemId).ConfigureAwait(false);
    }

    /// <summary>
    /// An item counts as manually added when its progress record is marked as a dictionary
    /// word-list item.
    /// </summary>
    public static async Task<bool> IsManuallyAdded(this LearningItemId learningItemId) {
      var learningItemProgress = await learningItemId.GetProgress().ConfigureAwait(false);
      return learningItemProgress.isDictionaryMyWordListItem;
    }

    public static async Task AddToPractice(this LearningItemId learningItem) {
      // The freemium permission check runs before the progress record is loaded and changed.
      AlpDebug.Verify(UserProfile.IsAddToPraticeAllowedByFreemium(learningItem), "Attempt to add to practice when it is not allowed by Freemium.");
      var learningItemProgress = await LearningItemProgress.Retrieve(learningItem).ConfigureAwait(false);
      await learningItemProgress.AddToPractice().ConfigureAwait(false);
    }

    public static async Task RemoveFromPractice(this LearningItemId learningItem) {
      var learningItemProgress = await LearningItemProgress.Retrieve(learningItem).ConfigureAwait(false);
      await learningItemProgress.RemoveFromPractice().ConfigureAwait(false);
    }

    public static IEnumerable<Subject> GetSubjects(this LearningItemId learningItemId) {
      return Subject.ByLearningItemId(learningItemId);
    }
  }
}
