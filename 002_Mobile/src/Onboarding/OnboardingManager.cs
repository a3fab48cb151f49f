/*
 * Shows onboarding tooltips one at a time and records the names of the ones already shown in the
 * user profile as a comma-separated list. A request is dropped when the user lacks experience
 * points or tooltips are locked (unless forced), when it was already shown and is not Multiple, or
 * when the page already showed a tooltip. If another tooltip is visible, the request waits in a
 * queue keyed by name. Each dismissal marks its item as shown and presents the next waiting item.
 * BaseOnboardingItem defines the fixed set of items grouped by screen, and subclasses must supply
 * Present.
 */
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Mobile.Tools;
using MobileBackend.UserData;
using SolvoVia.Common;
using SolvoVia.UserData.Gamification;
using static Mobile.Tools.Localized.Onboarding;

namespace Mobile.Onboarding
{
    public static class OnboardingManager
    {
        /// <summary>
        /// Experience Points needed to start the Onboarding process
        /// </summary>
        public static int XPMinValue = 150;
        /// <summary>
        /// Waiting tooltips keyed by Name, so a second request for a waiting name replaces the
        /// earlier entry. Dictionary enumeration order decides which one shows next.
        /// </summary>
        private static readonly Dictionary<string, BaseOnboardingItem> ItemsToShow = new Dictionary<string, BaseOnboardingItem>();

        static BaseOnboardingItem ShownItem;
        static bool IsPopupShown => ShownItem != null;
        public static bool PracticeSessionTooltipsLocked { get; set; }
        /// <summary>
        /// Once set, later requests are ignored until the page setter is called with false.
        /// </summary>
        static bool pageDidPresentATooltip;
        static bool force;
        /// <summary>
        /// Writing false also hard-dismisses the visible tooltip, while writing true only sets the
        /// flag.
        /// </summary>
        public static bool PageDidPresentATooltip
        {
            set
            {
                pageDidPresentATooltip = value;
                if (pageDidPresentATooltip == false)
                {
                    ShownItem?.HardDismiss?.Invoke();
                }
            }
        }

        public static void NeedToShowTutorialPopup(BaseOnboardingItem aItem)
        {
            if (lacksExperiencePoints)
            {
                return;
            }
            // && binds tighter than ||, so the request is dropped when the item is not Multiple
            // and either was shown before or optimized onboarding is off, or when the page flag is
            // set. A Multiple item passes the first check even if it was shown before.
            if (aItem != null && (aItem.WasPresented() || !Preferences.IsOptimizedOnboardingEnabled()) && !aItem.Multiple || pageDidPresentATooltip)
            {
                return;
            }
            // A repeat request for the visible tooltip refreshes it in place instead of queuing
            // it.
            if (ShownItem != null && ShownItem.Name.Equals(aItem.Name))
            {
                ShownItem.Update(aItem);
                return;
            }
            // On dismissal the item is stored as presented and removed from the queue. Then either
            // the next waiting item becomes ShownItem and is presented, or ShownItem is cleared.
            aItem.OnDismiss += (closedByUser) =>
            {
                aItem.SetPresented(true);
                ItemsToShow.Remove(aItem.Name);
                var enumerator = ItemsToShow.Values.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    ShownItem = enumerator.Current;
                    enumerator.Current.Present();

                }
                else
                {
                    ShownItem = null;
                }
            };
            // The page flag is set before queuing, so further requests from the same page are
            // dropped.
            PageDidPresentATooltip = true;
            if (IsPopupShown)
            {
                ItemsToShow[aItem.Name] = aItem;
                return;
            }
            ShownItem = aItem;
            aItem.Present();
        }

        /// <summary>
        /// For example, with 120 XP and the minimum of 150, tooltips are withheld. After
        /// ResetTutorial sets force, they appear whatever the XP or lock state.
        /// </summary>
        static bool lacksExperiencePoints =>
            (PracticeSessionTooltipsLocked ||
                UserProfile.Retrieve().experiencePoints.value < XPMinValue) && !force;

        public static void DismissItemIfNeeded()
        {
            // Runs the dismissal handlers as if the user closed the tooltip, which also advances
            // the queue.
            ShownItem?.OnDismiss?.Invoke(true);
        }

        /// <summary>
        /// Delay seconds are turned into whole milliseconds (1.5 becomes 1500), and the filters are
        /// checked only after the wait. Because the method is async void, the caller cannot await
        /// it or catch its errors.
        /// </summary>
        public async static void NeedToShowTutorialPopup(BaseOnboardingItem aItem, float delaySeconds)
        {
            await Task.Delay((int)(delaySeconds * 1000));
            NeedToShowTutorialPopup(aItem);
        }

        public static void OnLogout()
        {
            // Restores the experience-point and lock gating that ResetTutorial bypassed.
            force = false;
        }

        /// <summary>
        /// Clears the visible and waiting items and the stored shown list, then forces tooltips on
        /// until logout. The page flag is left unchanged.
        /// </summary>
        public static void ResetTutorial()
        {
            ShownItem = null;
            ItemsToShow.Clear();
            UserProfile.Retrieve().shownTutorialItems = "";
            UserProfile.Retrieve().Store();
            force = true;
        }
    }

    /// <summary>
    /// A single onboarding tooltip, identified by its enum name, which is both the queue key and
    /// the token stored in the shown list.
    /// </summary>
    public class BaseOnboardingItem
    {
        /// <summary>
        /// Value 15 is skipped and AddToPracticeToggle is 16. Names rather than numbers are stored,
        /// so renaming a member loses its shown state.
        /// </summary>
        public enum OnboardingEnum
        {
            DueCardsCountBadge = 1,
            FilterButton,
            AllInPracticeFilter,
            KeyWordsFilter,
            SelectLanguagesButton,
            AddToPracticeButton,
            UnitItemImage,
            UnitItemIndicator,
            EditButton,
            PracticeAllHints,
            PracticeHintPrice,
            GiveUp,
            InfoButton,
            RemoveButton,
            AddToPracticeToggle = 16,
            ChatForum,
            SensesPOSHint,
            TopicsButton,
            PracticeTab,
        }

        public readonly OnboardingEnum Value;
        public readonly string Name;
        public readonly string Description;
        public System.Action<bool> OnDismiss;
        /// <summary>
        /// When true, the item can be presented again after it has been marked as shown.
        /// </summary>
        public bool Multiple;
        public System.Action HardDismiss;

        protected BaseOnboardingItem(OnboardingEnum aValue, string aDescription)
        {
            Value = aValue;
            Name = aValue.ToString();
            Description = aDescription;
            // Names must not contain commas, because a comma separates entries in the stored list.
            SolvoVia.Common.AlpDebug.Assert(Name.Contains(",") == false, "");
        }

        /// <summary>
        /// The stored string is split on commas and Name must match one entry exactly.
        /// </summary>
        public virtual bool WasPresented()
        {
            var shownItems =
                UserProfile.Retrieve().shownTutorialItems;
            return shownItems != null
                && shownItems.Split(',').FindLastIndex(item => item == Name) != -1;
        }

        /// <summary>
        /// true adds Name to the list. false removes every occurrence of the text Name, and only if
        /// it was present. The result is then tidied by CorrectCommaSeparators and saved.
        /// </summary>
        public void SetPresented(bool setPresented)
        {
            var shownTutorialItems = UserProfile.Retrieve().shownTutorialItems;
            var scenarioExist = (shownTutorialItems?.Split(',') ?? new string[0]).FindLastIndex(scenario => scenario == Name) != -1;
            if (setPresented)
            {
                shownTutorialItems = shownTutorialItems.Append(",", Name);
            }
            else if (scenarioExist)
            {
                shownTutorialItems = shownTutorialItems.Replace(Name, "");
            }
            UserProfile.Retrieve().shownTutorialItems = CorrectCommaSeparators(shownTutorialItems);
            UserProfile.Retrieve().Store();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Subclasses must override this to show the tooltip.
        /// </summary>
        public virtual void Present()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Called instead of Present when an item with the same name is requested while it is
        /// visible. The default does nothing.
        /// </summary>
        public virtual void Update(BaseOnboardingItem obj)
        {

        }

        /// <summary>
        /// Removes one leading and one trailing comma and collapses double commas. For example,
        /// ",A,,B," becomes "A,B".
        /// </summary>
        static string CorrectCommaSeparators(string aString)
        {
            var newString = aString;
            if (string.IsNullOrEmpty(newString))
                return newString;
            if (newString[0] == ',')
                newString = newString.Remove(0, 1);
            if (newString.Length > 0 && newString[newString.Length - 1] == ',')
                newString = newString.Remove(newString.Length - 1, 1);
            newString = newString.Replace(",,", ",");
            return newString;
        }

        /// <summary>
        /// These are shared static instances, so Multiple, OnDismiss and HardDismiss set on them
        /// remain across requests.
        /// </summary>
        public static class Home
        {
            public static readonly BaseOnboardingItem DueCardsCountBadge = new BaseOnboardingItem(OnboardingEnum.DueCardsCountBadge, global::Mobile.Tools.Localized.Onboarding.Home.DueItemsCountBadge);
        }

        public static class Dictionary
        {
            public static readonly BaseOnboardingItem PracticeTab = new BaseOnboardingItem(OnboardingEnum.PracticeTab, global::Mobile.Tools.Localized.Onboarding.Dictionary.PracticeTab);
            public static readonly BaseOnboardingItem FilterButton = new BaseOnboardingItem(OnboardingEnum.FilterButton, global::Mobile.Tools.Localized.Onboarding.Dictionary.FilterButton);
            public static readonly BaseOnboardingItem TopicsButton = new BaseOnboardingItem(OnboardingEnum.TopicsButton, global::Mobile.Tools.Localized.Onboarding.Dictionary.TopicsButton);
            public static readonly BaseOnboardingItem AllInPracticeFilter = new BaseOnboardingItem(OnboardingEnum.AllInPracticeFilter, global::Mobile.Tools.Localized.Onboarding.Dictionary.AllInPracticeFilter);
            public static readonly BaseOnboardingItem KeyWordsFilter = new BaseOnboardingItem(OnboardingEnum.KeyWordsFilter, global::Mobile.Tools.Localized.Onboarding.Dictionary.KeyWordsFilter);
            public static readonly BaseOnboardingItem SelectLanguagesButton = new BaseOnboardingItem(OnboardingEnum.SelectLanguagesButton, global::Mobile.Tools.Localized.Onboarding.Dictionary.SelectLanguagesButton);
            public static readonly BaseOnboardingItem AddToPracticeButton = new BaseOnboardingItem(OnboardingEnum.AddToPracticeButton, global::Mobile.Tools.Localized.Onboarding.Dictionary.AddToPracticeButton);
            /// <summary>
            /// The stored name comes from the enum value, so this item is recorded as
            /// AddToPracticeToggle, and SensesPOSLabel below is recorded as SensesPOSHint.
            /// </summary>
            public static readonly BaseOnboardingItem TogglePracticeButton = new BaseOnboardingItem(OnboardingEnum.AddToPracticeToggle, global::Mobile.Tools.Localized.Onboarding.Dictionary.ToggleAddRemoveButton);
            public static readonly BaseOnboardingItem SensesPOSLabel = new BaseOnboardingItem(OnboardingEnum.SensesPOSHint, global::Mobile.Tools.Localized.Onboarding.Dictionary.SensesPOSLabel);
        }

        public static class Coursebook
        {
            public static readonly BaseOnboardingItem UnitItemImage = new BaseOnboardingItem(OnboardingEnum.UnitItemImage, global::Mobile.Tools.Localized.Onboarding.Coursebook.UnitItemImage);
            public static readonly BaseOnboardingItem UnitItemIndicator = new BaseOnboardingItem(OnboardingEnum.UnitItemIndicator, global::Mobile.Tools.Localized.Onboarding.Coursebook.UnitItemIndicator);
            public static readonly BaseOnboardingItem EditButton = new BaseOnboardingItem(OnboardingEnum.EditButton, global::Mobile.Tools.Localized.Onboarding.Coursebook.EditButton);
        }

        public static class Practice
        {
            public static readonly BaseOnboardingItem AllHints = new BaseOnboardingItem(OnboardingEnum.PracticeAllHints, global::Mobile.Tools.Localized.Onboarding.Practice.AllHints);
            public static readonly BaseOnboardingItem HintPrice = new BaseOnboardingItem(OnboardingEnum.PracticeHintPrice, global::Mobile.Tools.Localized.Onboarding.Practice.HintPrice);
            public static readonly BaseOnboardingItem GiveUp = new BaseOnboardingItem(OnboardingEnum.GiveUp, global::Mobile.Tools.Localized.Onboarding.Practice.GiveUp);
            public static readonly BaseOnboardingItem InfoButton = new BaseOnboardingItem(OnboardingEnum.InfoButton, global::Mobile.Tools.Localized.Onboarding.Practice.InfoButton);
            public static readonly BaseOnboardingItem RemoveButton = new BaseOnboardingItem(OnboardingEnum.RemoveButton, global::Mobile.Tools.Localized.Onboarding.Practice.RemoveButton);
        }
        public static class Chat
        {
            public static readonly BaseOnboardingItem ChatForum = new BaseOnboardingItem(OnboardingEnum.ChatForum, global::Mobile.Tools.Localized.Onboarding.Chat.ForumLink);
        }
    }
}
