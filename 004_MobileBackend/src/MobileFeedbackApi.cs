using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Content;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using JetBrains.Annotations;
using MobileBackend.Common;
using MobileBackend.UserData;
using MobileBackend.UserData.Gamification;

namespace MobileBackend
{
	public class MobileFeedbackApi
	{
		public class PracticeSession
		{
			/// <summary>
			/// The id is fixed per instance and passed to every exercise session created from it.
			/// </summary>
			private readonly string practiceSessionId = Guid.NewGuid().ToString();

			/// <summary>
			/// Allow user to receive several badges in one practice session if certain requirements are come true.
			/// </summary>
			public readonly List<Badge> receivedBadges = new List<Badge>();

			private Task<ExerciseSession> currentSession;
			private Task<ExerciseSession> nextSession;

			private int currentExerciseIndex;

			private int skippedExercises;
			public IntelligentHintStatistics intelligentHintStatistics;

			[NotNull] internal readonly List<LearningItemProgress> itemsToPractice;

			public ExperiencePoints totalExperiencePoints { private set; get; }

			/// <summary>
			/// Skipped cards stay in itemsToPractice but are left out of these counts. For example,
			/// with 10 items, 2 skipped and the index at 5, this shows exercise 3 of 8.
			/// </summary>
			public int currentExercise => currentExerciseIndex - skippedExercises;
			public int exercisesCount => itemsToPractice.Count - skippedExercises;
			public bool isComplete => currentExerciseIndex >= itemsToPractice.Count;

			private PracticeSession() {}

			private PracticeSession(IEnumerable<LearningItemProgress> itemsToPractice_)
			{
				totalExperiencePoints = new ExperiencePoints(0L);
				intelligentHintStatistics = new IntelligentHintStatistics();

				// Ensure that if user was editing inside previewing, all item are fresh enough.
				// So this is one might think that this is unneeded and the code should work without this fix, but in
				// fact it turned out I needed this to fix some bugs related to backtraces feature.
				itemsToPractice = new List<LearningItemProgress>();
				foreach (var item in itemsToPractice_)
				{
					var storeUpdatedItem = itemsToPractice.FirstOrDefault(i => i.learningItemId == item.learningItemId);
					if (storeUpdatedItem != null)
						itemsToPractice.Add(storeUpdatedItem);
					else
						itemsToPractice.Add(item);
				}
			}

			public static async Task<PracticeSession> Create(LearningItemProgress[] allItemsToPractice = null, bool isUnlimitedPracticeSize = false)
			{
				var allDueItems = allItemsToPractice ?? (await LearningItemProgress.GetAllActiveDueItemProgresses()).ToArray();

				// This takes the most recent maxCardsInPracticeSession * 5 items and reverses
				// them. For example, a limit of 20 sends up to 100 ids.
				var learningItemIds =
					(await LearningItemProgress.GetLastPracticedItems())
						.Take(UserProfile.Retrieve().maxCardsInPracticeSession * 5)
						.Reverse()
						.Select(i => i.learningItemId)
						.ToArray();
				var sessionItems =
					await IJallatiaServer.instance
						.CreatePracticeSession(new PracticeSessionCreationInfo
											   (
													userProfile_: UserProfile.Retrieve(),
													isUnitSpecificPractice_: isUnlimitedPracticeSize,
													lastPracticedItems_: learningItemIds,
													dueItems_: allDueItems
											   ))
						.ConfigureAwait(false);

				// The server items are cloned, so changes made during the session do not touch the
				// objects the server returned.
				var itemsToPractice = sessionItems.Select(i => i.CloneAs<LearningItemProgress>()).ToArray();

				for (var i = 0; i < itemsToPractice.Length; i++)
				{
					var item = itemsToPractice[i];

					// Every item the server returns is expected to be among the due items passed
					// to it.
					var dbItem = allDueItems.VerifySingleOrDefault(i_ => i_.learningItemId == item.learningItemId);

					if (AlpDebug.Verify(dbItem != null))
					{
						// When the items are equal, the local instance is used in place of the
						// clone.
						if (dbItem != item) // If the items differ, the item received from the server is newer.
							SqliteDatabase.Store(item);
						else
							itemsToPractice[i] = dbItem;
					}
				}

				var result = new PracticeSession(itemsToPractice);

				// Reset the experience points counter in the user profile to start counting anew.
				var userProfile = UserProfile.Retrieve();
				// The session counter is cleared before any answer is applied. ApplyExerciseResult
				// adds to it per card.
				userProfile.lastExperiencePoints = new ExperiencePoints(0L);
				userProfile.Store();

				// Assign badge callback to the current instance of practice session so that it can retrieves all badges receives in a practice session.
				Badge.newBadgeHandler = result.OnReceiveNewBadge;

				// Invoke local badge callback
				Badge.OnStartPracticeSession();

				return result;
			}

			private async Task OnExerciseCompleted(ExerciseSession session)
			{
			}

			public async Task ApplyExerciseResult(ExerciseSession session)
			{
				await ApplyExerciseResult(session, session.exerciseSessionResult);
			}

			public async Task ApplyExerciseResult(ExerciseSession session, ExerciseSessionResult exerciseSessionResult)
			{
				var progress = itemsToPractice[currentExerciseIndex - 1];

				AlpDebug.Verify(session.learningItemId == progress.learningItemId);

				// Update the UI to reflect changes as soon as possible.
				totalExperiencePoints = totalExperiencePoints + session.experiencePointsFromFilledStars;

				var thisIntelligentHints   = session.intelligentHintCounts.GetIntelligentHintStatistics();
				intelligentHintStatistics += thisIntelligentHints;

				await ApplyExerciseResult(progress, exerciseSessionResult == ExerciseSessionResult.USER_KNEW_LEARNING_ITEM, session.experiencePointsFromFilledStars, thisIntelligentHints)
					.ConfigureAwait(false);
			}

			internal static async Task ApplyExerciseResult(LearningItemProgress progress, bool increasePhase, ExperiencePoints experiencePoints,
				IntelligentHintStatistics intelligentHintStatistics)
			{
				// Cards that are not due leave the phase, experience points and statistics
				// unchanged.
				if (!progress.isDue)
					return;

				ExtraMileBadge.OnBeforePracticingCard(progress);
				AllDueItemsPracticedBadge.OnBeforePracticingCard(progress);

				// The maximum phase is captured before the phase changes, because
				// UpdateCardsCounts needs both the old and the new value.
				var oldMaxPhase = progress.maxPhase;

				if (increasePhase)
				{
					progress.IncrementPhaseAndStore();
					DailyKpIncreaseBadge.OnReceiveKnowledgePoints(experiencePoints);
				}
				else
				{
					progress.DecrementPhaseAndStore();
				}

				// The profile is stored first, so the daily statistics copy the already-increased
				// total.
				var userProfile            = UserProfile.Retrieve();
				userProfile.lastExperiencePoints += experiencePoints;
				userProfile.experiencePoints     += experiencePoints;
				userProfile.Store();

				var dailyStatistics = await DailyStatistics.RetrieveTodaysStatistics().ConfigureAwait(false);
				dailyStatistics.dailyExperiencePoints += experiencePoints;
				dailyStatistics.experiencePoints       = userProfile.experiencePoints;
				// A day stored before any answer holds no hint statistics yet (the field can be null).
				dailyStatistics.intelligentHintStatistics = (dailyStatistics.intelligentHintStatistics ?? new IntelligentHintStatistics()) + intelligentHintStatistics;

				await dailyStatistics.UpdateCardsCounts(progress.learningItemId, oldMaxPhase, progress.maxPhase).ConfigureAwait(false);

				SqliteDatabase.Store(dailyStatistics);
			}

			/// <summary>
			/// Summary. Leaving eventual practice session early.
			/// This function will be always called when practice activity is going to finish.
			/// </summary>
			public async Task OnPracticeSessionCompleted()
			{
				// If current practice item situation (isFinished == false) and the exercise is answered correctly, processing it here.
				if (currentSession != null && currentSession.Result.userAnswers.Count > 0)
				{
					AlpDebug.Verify(currentSession.Status == TaskStatus.RanToCompletion);

					await OnExerciseCompleted(currentSession.Result).ConfigureAwait(false);
				}


				// Badges are finished only when the list is exhausted and either no exercise ran
				// or the last answer was correct.
				if (isComplete)
				{
					// If the exercise list is completed or no valid exercises, call badges to handle the completion condition of exercises.
					// isFinished_ == false -> The exercise list is skipped, not invoke the badges.
					if (currentSession == null
						|| (currentSession.Result.userAnswers.Count > 0 && currentSession.Result.isLastUserAnswerCorrect))
						await Badge.OnFinishedPracticeSession()
							.ConfigureAwait(false);
				}

				// The handler is cleared so that badges earned after this session are not added to
				// it.
				Badge.newBadgeHandler = null;
			}

			public Task OnPracticeSessionCanceled()
			{
				// Pending loads are abandoned before completion runs, so completion only looks at
				// a session that has finished.
				CancelExerciseSession(ref currentSession);
				CancelExerciseSession(ref nextSession);
				return OnPracticeSessionCompleted();
			}

			public void CancelExerciseSession(ref Task<ExerciseSession> session)
			{
				// Completed sessions are kept so their results remain readable. Pending ones are
				// dropped, with their exceptions suppressed so a later failure stays unobserved.
				if (session != null && session.Status != TaskStatus.RanToCompletion)
				{
					session.SuppressUnhandledExceptions();
					session = null;
					Logger.Info("Abandoning exercise session initialization because user have canceled it.");
				}
			}

			public async Task<ExerciseSession> CreateExerciseSession(LearningItemProgress progress)
			{
				var info        = await ExerciseSessionMobileExt.Create(practiceSessionId, progress).ConfigureAwait(false);
				return await IJallatiaServer.instance.CreateExerciseSessionNew(info).ConfigureAwait(false);
			}

			public async Task<ExerciseSession> PreloadNextExerciseSession()
			{
				CancelExerciseSession(ref nextSession);
				try
				{
					// Past the last item there is nothing to preload. Any failure below also
					// yields null rather than interrupting the current exercise.
					if (itemsToPractice.Count <= currentExerciseIndex)
						return null;

					var progress = itemsToPractice[currentExerciseIndex];

					// If the result of user answer to the immediately previous exercise indicate the current progress does not need to
					// increase phase, the new exercise will be created based on the current progress.
					if (currentExerciseIndex > 0 && progress.learningItemId == itemsToPractice[currentExerciseIndex - 1].learningItemId)
					{
						// Promote the progress item for the new exercise session only.
						progress = CloningVat.Clone(progress);
						progress.IncrementPhase();
					}

					nextSession = CreateExerciseSession(progress);


					var exerciseSession = await nextSession.ConfigureAwait(false);

					PreloadExercise(exerciseSession.exercise, exerciseSession.exerciseType);

					return exerciseSession;
				}
				catch (Exception)
				{
					return null;
				}
			}

			public void PreloadExercise(Exercise exercise, UiExerciseType exerciseType)
			{
				var pictureExercise = exercise as PictureMultipleChoiceExercise;
				if (pictureExercise != null)
				{
					MobileResourceDownload.GetPicture(pictureExercise.correctAnswerTitledImage.imageFileName);
					foreach (var im in pictureExercise.GetDistractors())
					{
						MobileResourceDownload.GetPicture(im.imageFileName);
					}
				}

				var senseCardExercise = exercise as SenseCardExercise;
				if (senseCardExercise != null)
				{ 
					// Sense pictures are fetched only for recognition exercises.
					if (exerciseType == UiExerciseType.SENSE_CARD_PRESENTATION)
					{
						MobileResourceDownload.GetSensePicture(senseCardExercise.learningItemId.sense);
					}
				}
			}

			public void Skip(LearningItemId learningItemId)
			{
				// The loop walks backwards so that RemoveAt does not shift items that have not
				// been checked yet. Items before currentExerciseIndex, already started, are never
				// removed.
				for (var i = itemsToPractice.Count - 1; i >= currentExerciseIndex; i--)
				{
					if (itemsToPractice[i].learningItemId == learningItemId)
						itemsToPractice.RemoveAt(i);
				}

				// The loop also drops the current exercise, so the next StartNextExerciseSession
				// does not run completion for it.
				currentSession = null;
			}

			public async Task RemoveFromPractice(LearningItemId learningItemId)
			{
				Skip(learningItemId);
				await learningItemId.RemoveFromPractice().ConfigureAwait(false);
			}

			/// <summary>
			/// Summary. Loading the next exercise from current practice session.
			/// </summary>
			/// <returns>loaded exercise</returns>
			[NotNull]
			[ItemCanBeNull]
			public async Task<ExerciseSession> StartNextExerciseSession()
			{
				if (currentSession != null)
				{
					AlpDebug.Verify(currentSession.IsCompleted);
					var session = await currentSession.ConfigureAwait(false);
					await OnExerciseCompleted(session).ConfigureAwait(false);
				}

				if (isComplete)
					return null;

				// The index is advanced before the exercise loads, so while an exercise is shown
				// currentExerciseIndex points one past its item. ApplyExerciseResult relies on
				// this by reading index - 1.
				var progress = itemsToPractice[currentExerciseIndex++];

				// NOTE: If we skip session preloading when practicing single item, we do not need to check this anymore here.
				if (nextSession != null && nextSession.Status == TaskStatus.RanToCompletion && nextSession.Result != null &&
					progress.learningItemId == nextSession.Result.learningItemId)
					currentSession = nextSession;
				else
					currentSession = CreateExerciseSession(progress);

				var loadedSession = await currentSession.ConfigureAwait(false);

				// A null session counts as skipped and its card is removed from practice. The
				// recursive call then moves on to the next card, and it stops once isComplete
				// returns null.
				if (loadedSession == null)
				{
					currentSession = null;
					skippedExercises++;
					await progress.RemoveFromPractice().ConfigureAwait(false);
					return await StartNextExerciseSession().ConfigureAwait(false);
				}

				// This variable is now the next not the current.
				nextSession = PreloadNextExerciseSession();

				return loadedSession;
			}

			public void OnReceiveNewBadge(Badge badge)
			{
				// Note available new badges may contains in receivedBadges as overwriting a badge can perform the OnReceiveNewBadge function again.
				// So removes dispensable notification badge from receivedBadges if a badge in receivedBadges has same type of the new badge.
				if (receivedBadges.Any(b => b.GetType() == badge.GetType()))
					return;

				receivedBadges.Add(badge);
			}
		}
	}
}
