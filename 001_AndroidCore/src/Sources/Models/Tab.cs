/*
 * Holds the app's bottom-tab definitions as static instances, each pairing a drawable, a title and
 * the fragment type shown for it, plus one shared static list of the active tabs. SetupTabs must
 * run before any position lookup: it replaces the list and numbers the tabs by argument order, and
 * the lookups then find a tab by that number or return null.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Core.Sources.Screens;
using Android.Core.Sources.Screens.Settings;
using Android.Core.Sources.Screens.Wizard;
using Mobile.Core.Tools;
using Mobile.Tools;
using static Mobile.Tools.Localized;

namespace Android.Core.Sources.Models
{
    /// <summary>
    /// Represents <see cref="Android.Support.Design.Widget.TabLayout"/> object
    /// </summary>
    public class Tab
    {
        /// <summary>
        /// Shared by every caller and rewritten on each SetupTabs call.
        /// </summary>
        public static readonly List<Tab> mTabs = new List<Tab>();

        public static readonly Tab HOME_SCREEN = new Tab(Resource.Drawable.home, "", typeof(HomeFrg));
        public static readonly Tab DICTIONARY = new Tab(Resource.Drawable.dictionary, CommonResources.Title.Dictionary, typeof(DictWordsListFrg));
        public static readonly Tab STATISTICS = new Tab(Resource.Drawable.statistics, Mobile.Tools.Localized.Statistics.ScreenTitle, typeof(StatisticsFrg));
        public static readonly Tab SETTINGS = new Tab(Resource.Drawable.settings, Settings.ScreenTitle, typeof(SettingsFrg));
        public static readonly Tab CONTENT = new Tab(Resource.Drawable.content, Settings.ScreenTitle, typeof(MyCoursebooksFragment));
        public static readonly Tab CHAT = new Tab(Resource.Drawable.chat, German.Chat.ScreenTitle, typeof(ChatMainFrg));

        /// <summary>
        /// Both this and FindTabByPosition return the first listed tab with a matching Position, or
        /// null, e.g. position 4 after three tabs were set up.
        /// </summary>
        public static Tab GetByPos(int pos) => mTabs.FirstOrDefault(tab => tab.Position == pos);

        public static void SetupTabs(params Tab[] items)
        {
            mTabs.Clear();

            for (int i = 0; i < items.Length; i++)
            {
                var tab = items[i];
                // Position is written onto the shared static instance, so a repeated tab keeps
                // only its later index, e.g. SetupTabs(A, B, A) gives A position 2 and a lookup of
                // 0 returns null.
                tab.Position = i;
                mTabs.Add(tab);
            }
        }

        public static Tab FindTabByPosition(int pos) => mTabs.FirstOrDefault(item => item.Position == pos);

        private Tab(int iconResId, string titleRes, System.Type fragmentType)
        {
            Title = titleRes;
            IconResId = iconResId;
            FragmentType = fragmentType;
        }

        public int IconResId { get; private set; }
        public System.Type FragmentType { get; private set; }
        public string Title { get; set; }
        public int Position { get; set; }
    }
}
