/*
 * Builds the end-of-session summary from a finished or cancelled PracticeSession. The constructor
 * computes every figure once (petal counts, earned experience, level progress, whether a new level
 * was reached), and the output properties only format those figures or re-read the profile. It
 * also keeps what was being practised (a unit, a book, or neither) and uses that same order to
 * decide whether another session has due cards and to build the next PracticeViewModel, passing
 * the home navigation settings along.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using MobileBackend.UserData.Gamification;
using SolvoVia.Common;
using SolvoVia.UserData;
using SolvoVia.UserData.Gamification;
using MobileBackend.UserData;
using MobileBackend.ExerciseContent;
using static MobileBackend.MobileFeedbackApi;
using MobileBackend.DictionaryApi;
using Mobile.Core.ViewModel.Home;
using Mobile.Core.ViewModel.Statistics;

namespace Mobile.Core.ViewModel.Practice
{
	public class SummaryViewModel
	{
		//For petals
		public int SpellingPetals;
		public int GrammarPetals;
		public int FluencyPetals;
		public int SemanticsPetals;

		public string SummaryMessage;
		int ExercisesCount;
		public float EarnedExperiencePoints;
		float EarnedLevelProgress;
		bool NextLevelUnlocked;
		bool MaxLevel;

		PracticeSession PracticeSession{get; set;}

		#region Initialization

		public SummaryViewModel (PracticeSession practiceSession, Unit currentUnit, BookViewModel currentSubject)
		{
			PracticingUnit = currentUnit;
			PracticingBookViewModel = currentSubject;
			PracticeSession = practiceSession;

			SpellingPetals = GetPetalNumber(PracticeSession.intelligentHintStatistics.spellingPercent);
			GrammarPetals = GetPetalNumber(PracticeSession.intelligentHintStatistics.grammarPercent);
			FluencyPetals = GetPetalNumber(PracticeSession.intelligentHintStatistics.fluencyPercent);
			SemanticsPetals = GetPetalNumber(PracticeSession.intelligentHintStatistics.semanticPercent);

			EarnedExperiencePoints = PracticeSession.totalExperiencePoints.value;
			// Progress is the earned points as a share of the span from the current level's
			// starting points to the next level's threshold, e.g. 30 earned with 100 and 300 gives
			// 30 / 200 * 100 = 15.
			EarnedLevelProgress = CalculateLevelProgress((int)PracticeSession.totalExperiencePoints.value ,(int)UserProfile.Retrieve().userLevel.levelPoints.value ,(int)UserProfile.Retrieve().nextLevelExperiencePoints.value);

			// Subtracting this session's points from the profile total gives the level the user
			// had before the session; any difference from the current level means a new level was
			// reached during the session.
			int levelBeforeSession = UserLevel.Get(UserProfile.Retrieve().experiencePoints - PracticeSession.totalExperiencePoints).value;
			NextLevelUnlocked = !(levelBeforeSession == UserProfile.Retrieve().userLevel.value) ? true : false;
			// If there is no next user level, the user is already at the top level.
			MaxLevel = UserProfile.Retrieve().userLevel.GetNextUserLevel() == null;

			ExercisesCount = PracticeSession.currentExercise;
			// An unfinished session still points at the exercise in progress, which is not
			// counted, e.g. currentExercise 5 with isComplete false gives 4.
			if(PracticeSession.isComplete == false)
			{
				ExercisesCount--;
			}

			// Zero, and any count above one, use the plural wording; exactly one uses the
			// singular.
			if(ExercisesCount > 1 || ExercisesCount == 0)
				SummaryMessage = Localization.Translate("Completed {0} exercises",ExercisesCount);
			else
				SummaryMessage = Localization.Translate("Completed {0} exercise",ExercisesCount);
			
		}

		#endregion

		#region Output

		public string BadgesNames
		{
			get
            {
                var stringBuilder = new StringBuilder();

            	var badgesCount = PracticeSession.receivedBadges.Count;

                for(int i = 0, len = badgesCount; i < len; i++)
                {
                	Badge badge = PracticeSession.receivedBadges[i];
                	// Each title is wrapped in guillemets and the titles are separated by commas,
                	// e.g. two badges A and B give «A», «B» followed by the translated plural word
                	// and "achieved"; with no badges the result is an empty string.
                	stringBuilder.Append("«").Append(badge.title).Append("»");
					if(i!=badgesCount-1)
					{
						stringBuilder.Append(", ");
					}
                }
                if(badgesCount > 0)
                {
					var badgeStr = badgesCount > 1 ? Localization.Translate("badges") : Localization.Translate("badge");
					stringBuilder.AppendFormat(" {0} {1}", badgeStr, Localization.Translate("achieved"));	
	            }
				return stringBuilder.ToString();
            }
		}

		public string UserLevelText
		{
			get 
			{
				return string.Format("{0} {1}", Localization.Translate("LEVEL"), UserProfile.Retrieve().userLevel.value);
			}
		}

		public string UserLevelSubText
		{
			get 
			{
				return Localization.Translate("ACCOUNT");
			}
		}

		public string EarnedExperienceSubText
		{
			get 
			{
				return Localization.Translate("EXPERIENCE");
			}
		}

		public string TotalExperiencePointsText
		{
			get 
			{
				return string.Format("{0} {1}", UserProfile.Retrieve().experiencePoints.value, Localization.Translate("XP"));
			}
		}

		public string EarnedExperiencePointsText
		{
			get 
			{
				return string.Format("+{0} {1}", EarnedExperiencePoints, Localization.Translate("XP"));
			}
		}

		public string EarnedLevelPercentsText
		{
			get 
			{
				var levelProgressText =  string.Format("+{0:0.##} %", EarnedLevelProgress);
				// Reaching a new level takes precedence over the max-level notice; only when
				// neither applies is the percentage shown, with up to two decimals, e.g. 12.5 as
				// "+12.5 %".
				if(NextLevelUnlocked)
					return Localization.Translate("Unlocked!");
				else if(MaxLevel)
					return Localization.Translate("Max level");
				else
					return levelProgressText;
			}
		}

		string LevelText(Badge badge)
		{
			return BadgeViewModel.GetLevelTitle(badge.level);
		}

		float CalculateLevelProgress(int earned, int minOnCurrentLevel, int maxOnCurrentLevel)
		{
			int diff = maxOnCurrentLevel - minOnCurrentLevel;
			float percentageInCurrentLevel = 0;
			// A zero span yields 0 instead of dividing by zero.
			if(diff!=0)
			{
				percentageInCurrentLevel = (float)earned / (diff) * 100f;
			}
			return percentageInCurrentLevel;
		}

		int GetPetalNumber(float percent)
		{
			// Below 26 gives 1 petal, 26 up to (but not including) 76 gives 2, and 76 or more
			// gives 3; e.g. 50 gives 2.
			if(percent<26) //percent is >= 0 && < 26 then show 1 petal
			{
				return 1;
			}
			else if(percent < 76)
			{
				return 2;
			}
			else// >= 76 then show 3 petals
			{
				return 3;
			}
		}

		#endregion

		#region Core logic

		public bool ShouldNavigateHome{get; set;}
		public Action NavigateHome{get; set;}
		public Unit PracticingUnit { get; private set; }
		public BookViewModel PracticingBookViewModel { get; private set; }

		public async Task<bool> NextSessionEnabled()
		{
			var isEnabled = false;

			// Checks the narrowest context first: the unit's subject, then the book view model
			// after refreshing its count, then all due progress items.
			if(PracticingUnit != null)
			{
				var subject = PracticingUnit.subject;
				// A unit without a subject, or without due card info, counts as having nothing
				// due.
				var dueCardInfo = subject != null ? await subject.GetDueCardInfo() : null;

				isEnabled = dueCardInfo != null && dueCardInfo.dueCardsCount > 0;
			}
			else if(PracticingBookViewModel != null)
			{
				await PracticingBookViewModel.FetchAsync();
				isEnabled = PracticingBookViewModel.DueCardsCount > 0;
			}
			else
			{
				isEnabled = await LearningItemProgress.GetDueProgressesCount() > 0;
			}
			return isEnabled;
		}

		public bool PracticeSessionWasCancelled {get;set;}

		public PracticeViewModel GetNextPracticeViewModel()
		{
			PracticeViewModel practiceViewModel;
			if(PracticingUnit != null)
			{
				practiceViewModel = new PracticeViewModel(PracticingUnit);
			} 
			else if(PracticingBookViewModel != null)
			{
				practiceViewModel = new PracticeViewModel(PracticingBookViewModel);
			}
			else
			{
				practiceViewModel = new PracticeViewModel();
			}

			// The navigation settings are copied now, so later changes to this summary do not
			// reach the new practice view model.
			practiceViewModel.NavigateHome = NavigateHome;
			practiceViewModel.ShouldNavigateHome = ShouldNavigateHome;
			return practiceViewModel;
		}

		#endregion
	}
}
