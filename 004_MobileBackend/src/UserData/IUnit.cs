/*
 * Describes a learning unit's title, active and availability flags, and async queries for counts
 * and UI patterns of normal and extra cards, learn and review progress, practice status, and a
 * three-state UI progress status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using MobileBackend.DictionaryApi;

namespace MobileBackend.UserData
{
	public enum UiProgressStatus
	{
		NOT_IN_PRACTICE = 0,
		IN_LEARNING = 1,
		IN_REVIEW = 2,
	}

	public interface IUnit
	{
		string title { get; }
		bool isActive { get; }

		bool hasExtraCards { get; }

		bool IsAvailable();

		Task<int> GetCardsCount();

		Task<int> GetExtraCardsCount();

		Task<List<UiPattern>> GetCardsUiPatterns();
		Task<List<UiPattern>> GetExtraCardsUiPatterns();

		Task<double> GetLearnProgress();
		Task<double> GetReviewProgress();

		Task<Unit.PracticeStatus> GetPracticeStatus();

		Task<UiProgressStatus> GetUiProgressStatus();
	}
}
