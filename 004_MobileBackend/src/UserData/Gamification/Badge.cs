/*
 * Holds the shared machinery for gamification badges. Each subclass keeps its own counter and
 * passes it to OnUpdateBadgeCurrentValue, which either raises level by one or just stores the user
 * profile. Level 0 means the badge is locked, and level 1 to 5 select a threshold from
 * levelsValues. That array is built as levelsRate times the subclass's first-level value.
 * Description and image properties are derived from the current level. The static
 * OnStartPracticeSession and OnFinishedPracticeSession fan session events out to the session-aware
 * badges.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.UserData.Gamification;

namespace MobileBackend.UserData.Gamification
{
    public abstract class Badge
    {
        /// <summary>
        /// Ranges from 0 (locked) up to levelsRate.Count(), which is 5. It is only raised, one step
        /// at a time, by OnNewBadgeLevel.
        /// </summary>
        public int level { get; protected set; }

        [SolvoVia.Common.Transient] private readonly string title_;
        public string title { get { return title_; } }

        /// <summary>
        /// Replaces "#value" with the threshold of the level already reached. For a Concentration
        /// badge with thresholds {3, 6, 12, 24, 48}, level 2 inserts 6. A locked badge gives an
        /// empty string.
        /// </summary>
        private string InsertBadgeValue(string descr)
        {
            if (level == 0)
                return "";
            return descr.ReplaceAll("#value", levelsValues[level - 1].ToString());
        }

        [SolvoVia.Common.Transient] private readonly string imagePattern;
        [SolvoVia.Common.Transient] private readonly string description_;
        /// <summary>
        /// Holds the counter value needed for each level, indexed by level minus one. Subclasses
        /// may overwrite the whole array, as ExtraMileBadge does, but five entries are expected to
        /// match levelsRate.
        /// </summary>
        [SolvoVia.Common.Transient] protected int[] levelsValues = new int[5];
        [SolvoVia.Common.Transient] private readonly string shortDescription_;
        [SolvoVia.Common.Transient] private readonly string generalDescription_;

        /// <summary>
        /// Optional callback, invoked after a level-up has been stored, with the badge that rose.
        /// </summary>
        public static Action<Badge> newBadgeHandler;

        protected static string DAILY_KP_INCREASE_BADGE_GENERIC_DESC = Localization.Translate(
            "This badge is awarded for a daily increase in Experience Points over a given number of days.");

        protected static string CONCENTRATION_BADGE_GENERIC_DESC = Localization.Translate(
            "This badge is awarded when you complete multiple practice sessions without stopping.");

        protected static string SNIPER_BADGE_GENERIC_DESC = Localization.Translate(
            "This badge is awarded for entering the correct word on your first attempt at least five times in a row.");

        protected static string ALL_DUE_ITEMS_PRACTICED_GENERIC_BADGE_DESC =
            Localization.Translate(
                "This badge is awarded for practising all the words in your practice queue.");

        protected static string EXTRA_MILE_BADGE_GENERIC_DESC = Localization.Translate(
            "This badge is awarded for practising words you have looked up in the dictionary.");

        protected static string DAYS_IN_A_ROW_BADGE_GENERIC_DESC = Localization.Translate(
            "This badge is awarded for completing at least one practice session a day over a given number of weeks."
            );

        protected static string DAILY_KP_INCREASE_BADGE_DESC = Localization.Translate(
            "This badge is awarded for a daily increase in Experience Points #value days in a row.");

        protected static string CONCENTRATION_BADGE_DESC = Localization.Translate(
            "This badge is awarded when you complete #value practice sessions without stopping.");

        protected static string SNIPER_BADGE_DESC = Localization.Translate(
            "This badge is awarded for entering the correct word on your first attempt #value times in a row.");

        protected static string ALL_DUE_ITEMS_PRACTICED_BADGE_DESC = Localization.Translate(
            "This badge is awarded for practising all the words in your practice queue.");

        protected static string EXTRA_MILE_BADGE_DESC = Localization.Translate(
            "This badge is awarded for looking up #value words in the dictionary, adding them to your word list and " +
            "practising them.");

        protected static string DAYS_IN_A_ROW_BADGE_DESC = Localization.Translate(
            "This badge is awarded for completing at least one practice session per day, five days in a row, " +
            "over a period of #value week(s).");

        protected static string DAILY_KP_INCREASE_BADGE_SHORT_DESC = Localization.Translate(
            "For a daily increase in Experience Points #value days in a row");

        protected static string CONCENTRATION_BADGE_SHORT_DESC = Localization.Translate(
            "For completing #value practice sessions without stopping");

        protected static string SNIPER_BADGE_SHORT_DESC = Localization.Translate(
            "For #value correct first attempts in a row");

        protected static string ALL_DUE_ITEMS_PRACTICED_BADGE_SHORT_DESC =
            Localization.Translate("For practising all due words");

        protected static string EXTRA_MILE_BADGE_SHORT_DESC = Localization.Translate(
            "For looking up #value words in the dictionary, adding them to your word list and practising them.");

        protected static string DAYS_IN_A_ROW_BADGE_SHORT_DESC = Localization.Translate(
            "For practising five days in a row over #value week(s)");

        /// <summary>
        /// Multipliers applied to each subclass's first-level value. A first-level value of 5 gives
        /// thresholds 5, 10, 20, 40 and 80.
        /// </summary>
        public static int[] levelsRate = new[] {1, 2, 4, 8, 16};

        protected Badge(string title, string imagePattern, string generalDescription, string description,
                        string shortDescription, int firstLevelValue)
        {
            title_ = title;
            this.imagePattern = imagePattern;
            generalDescription_ = generalDescription;
            description_ = description;
            shortDescription_ = shortDescription;

            // levelsValues already holds five slots from its field initializer, so this loop fills
            // them in place.
            for (var i = 0; i < levelsRate.Length; i++)
            {
                levelsValues[i] = levelsRate[i] * firstLevelValue;
            }
        }

        /// <summary>
        /// A locked badge shows the generic text, because the level-specific text needs a threshold
        /// to put in place of #value.
        /// </summary>
        public string description
        {
            get
            {
                if (level == 0)
                    return generalDescription_;

                return InsertBadgeValue(description_);
            }
        }

        public string shortDescription
        {
            get { return InsertBadgeValue(shortDescription_); }
        }

        /// <summary>
        /// For example, pattern "sniper" at level 3 gives "sniper03", and any locked badge gives
        /// "locked". smallImageName then adds "-small" to either.
        /// </summary>
        public string imageName
        {
            get { return level == 0 ? "locked" : imagePattern + "0" + level.ToString(); }
        }

        public string defaultImageName
        {
            get { return imagePattern + "01"; }
        }

        public string smallImageName
        {
            get { return imageName + "-small"; }
        }

        /// <summary>
        /// Also guards the levelsValues[level] lookup in OnUpdateBadgeCurrentValue, which would run
        /// past the five thresholds at level 5.
        /// </summary>
        protected bool isLastLevel
        {
            get { return level >= levelsRate.Count(); }
        }

        protected static TBadge GetBadge<TBadge>() where TBadge : Badge
        {
            return UserProfile.GetBadge<TBadge>();
        }

        /// <summary>
        /// Only the next threshold is checked, so one call raises the level by at most one step
        /// even if the value is past several thresholds. Example: at level 1 with thresholds {3, 6,
        /// 12}, a value of 6 moves to level 2. Without a level-up, the profile is still stored so
        /// the new counter is saved. Both paths store, since OnNewBadgeLevel stores too.
        /// </summary>
        protected void OnUpdateBadgeCurrentValue(int badgeCurrentValue)
        {
            if (!isLastLevel && badgeCurrentValue >= levelsValues[level])
                OnNewBadgeLevel();
            else
                UserProfile.Retrieve().Store();
        }

        /// <summary>
        /// The level is raised and lastBadge set before Store, so the handler runs only after the
        /// new state has been stored.
        /// </summary>
        protected void OnNewBadgeLevel()
        {
            ++level;
            var profile = UserProfile.Retrieve();
            profile.lastBadge = this;
            profile.Store();
            if (newBadgeHandler != null)
                newBadgeHandler(this);
        }

        /// <summary>
        /// Called when a session starts. It passes the event on to the badges that track sessions.
        /// </summary>
        public static void OnStartPracticeSession()
        {
            ConcentrationBadge.OnStartPracticeSession();
            DaysInRowBadge.OnStartPracticeSession();
        }

        /// <summary>
        /// Concentration is updated before the asynchronous due-count check that
        /// AllDueItemsPracticedBadge performs.
        /// </summary>
        public static async Task OnFinishedPracticeSession()
        {
            ConcentrationBadge.OnFinishedPracticeSession();
            await AllDueItemsPracticedBadge.OnFinishedPracticeSession().ConfigureAwait(false);
        }
    }
}
