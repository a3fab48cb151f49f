/*
 * Shows a dictionary word search, or, in card-list mode, a unit's card list with mode tabs,
 * sorting and a practice button, and can switch to a one-word header mode or a gt translation
 * panel. Typing goes through QueryTextListener to RefreshDictionaryList, and the adapter's
 * search-complete event drives SearchPortionLoadingComplete, which rebinds the list, sizes it and
 * toggles the no-results panel. Row taps go to ClickOnWord, which either translates through
 * TranslateByGoogle or fetches the word and opens a senses screen. mCardListMode, fixed in
 * OnCreateView, gates most branches, and mDictModel is the adapter's data set. Receivers are
 * registered in OnStart and removed in OnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using SolvoVia.Common;

using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using Mobile.Core.Model;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel.Home;
using Mobile.Home;
using Mobile.Onboarding;
using Mobile.Tools;

using static Mobile.Core.ViewModel.Dictionary.DictionaryViewModel;

using SearchView = Android.Support.V7.Widget.SearchView;

namespace Android.Core.Sources.Screens
{
    public class DictWordsListFrg : Base.FragmentDisp, View.IOnFocusChangeListener, Sources.Screens.Dictionary.IDictPagesProvider
    {
        /// <summary>
        /// Header panel for Beolingus mode. Init looks it up and shows it, and ExitBeolingusMode
        /// hides it, so Init has to have run before ExitBeolingusMode is called.
        /// </summary>
        private ViewGroup mBeolingusPanel;
        /// <summary>
        /// Search panel found in OnCreateView. ChangeSearchPanelVisibility writes to it, so
        /// OnCreateView must have run before Init, InitCardListMode or ExitBeolingusMode.
        /// </summary>
        private ViewGroup mSearchPanel;
        /// <summary>
        /// Created on the first sort click and kept, so its OkClicked handler is attached once and
        /// the same dialog is shown again on later clicks.
        /// </summary>
        private Dictionary.PersonalDictionarySortDialog personalDictionarySortDialog;

        /// <summary>
        /// Units-adapter row reused as the card-list header. It is null until PrepareCardlistHeader
        /// builds it, and UpdatePracticeButtonVisibility returns early while it is null.
        /// </summary>
        protected Home.UnitsAdapter.UnitViewHolderBase holder;
        /// <summary>
        /// True while the list holds one bilingual word's data instead of the search results.
        /// HandleSearchQueryFromOutside leaves this mode before it handles a new query.
        /// </summary>
        public bool IsBeolingusMode { get; set; }
        /// <summary>
        /// Passes the fragment's own View as the root, so this works only after OnCreateView has
        /// returned a view.
        /// </summary>
        private async Task InitBeolingusMode(WordViewModel wordModel)
        {
            await Init(wordModel, (ViewGroup)View);
        }

        /// <summary>
        /// Replaces the search panel with a header for one word, then binds the adapter to a new
        /// DictionaryViewModel built from that word's model. mDictModel is left untouched, which is
        /// what lets ExitBeolingusMode restore the search results. The caller, ShowBeolingusScreen,
        /// hides the progress bar once this returns.
        /// </summary>
        private async Task Init(WordViewModel wordModel, ViewGroup rootView)
        {
            ChangeSearchPanelVisibility(false);
            mBeolingusPanel = rootView.FindViewById<ViewGroup>(Resource.Id.beolingus_header);
            mBeolingusPanel.Visibility = ViewStates.Visible;

            var flagImg = rootView.FindViewById<ImageView>(Resource.Id.flag);
            var word = rootView.FindViewById<TextView>(Resource.Id.word);
            var pos = rootView.FindViewById<TextView>(Resource.Id.part_of_speech);

            Utils.FontsUtil.applyCustomFont(word, Utils.FontsUtil.TimesNewRoman);
            Utils.FontsUtil.applyCustomFont(pos, Utils.FontsUtil.TimesNewRomanItalic);

            var player = rootView.FindViewById<Widgets.AudioPlaybackBtn>(Resource.Id.audio_btn);
            // The keyword marker is Gone rather than Invisible, so it takes no space for ordinary
            // words.
            rootView.FindViewById<ImageView>(Resource.Id.word_is_keyword).Visibility = wordModel.IsKeyword ? ViewStates.Visible : ViewStates.Gone;

            word.Text = wordModel.WordText;
            pos.Text = wordModel.POSText;
            Utils.FontsUtil.applyCustomFont(pos, Utils.FontsUtil.TimesNewRomanItalic);

            flagImg.SetImageDrawable(Utils.ImageUtils.GetFlagDrawableByFilePathName(wordModel.FlagImageFile.Path, Activity));

            // The audio button stays hidden in this mode whatever the word model holds.
            player.Visibility = ViewStates.Gone;

            // This model is local to the call. Only the adapter keeps a reference to it, and
            // ExitBeolingusMode replaces it there with mDictModel.
            var dictModel = new Mobile.Core.ViewModel.Dictionary.DictionaryViewModel(wordModel.Model);
            await dictModel.FetchAsync();
            mAdapter.SetNewDataSet(dictModel, true);
            IsBeolingusMode = true;

            // A title that fits on one line is reset to the full dimension size. This undoes any
            // shrinking left over from an earlier word shown in the same view.
            if (word.LineCount <= 1)
            {
                int fontSize = rootView.Context.Resources.GetDimensionPixelSize(Resource.Dimension.sense_word_title);
                word.SetTextSize(ComplexUnitType.Px, fontSize);
            }

            // Shrinks the title by ten percent per step until it fits on one line. The short delay
            // gives layout a chance to recompute LineCount between steps. Example: 40px goes to
            // 36, then 32.4, and stops at the first size that wraps to a single line.
            while (word.LineCount > 1)
            {
                word.SetTextSize(ComplexUnitType.Px, word.TextSize * 0.9f);
                await Task.Delay(5);
            }
        }

        /// <summary>
        /// Reverses Init: it hides the header, brings the search panel back, rebinds the adapter to
        /// mDictModel and clears the mode flag.
        /// </summary>
        public void ExitBeolingusMode()
        {
            mBeolingusPanel.Visibility = ViewStates.Gone;
            ChangeSearchPanelVisibility(true);
            mAdapter.SetNewDataSet(mDictModel, true);
            IsBeolingusMode = false;
        }

        /// <summary>
        /// Clears the query when the search view's close control is used. Returning true tells
        /// SearchView that the listener handled the close, so its default close behaviour is
        /// skipped.
        /// </summary>
        public class OnCloseListener : Java.Lang.Object, SearchView.IOnCloseListener
        {
            private SearchView searchView;

            public OnCloseListener(SearchView searchView)
            {
                this.searchView = searchView;
            }

            public bool OnClose()
            {
                // Submit is false, so no submit callback fires. The query-text listener still sees
                // the new empty text and refreshes the list through OnQueryTextChange.
                searchView.SetQuery(string.Empty, false);
                return true;
            }
        }

        /// <summary>
        /// Read from the app config on every access. When true, the header's main action starts
        /// practice instead of toggling the unit's activation.
        /// </summary>
        private bool IsLearningMode => Mobile.Tools.Application.Current.GetTarget.config.practiceWorkflow.isUnitSpecificPracticeAvailable;

        /// <summary>
        /// Card-list mode is entered when the target fragment is a units overview or a card list
        /// was given. The cast on the next lines assumes GetCardListMode already checked this.
        /// </summary>
        protected virtual async Task InitCardListMode(View rootView)
        {
            // The card-list panel takes the place of the search panel. The two are never shown
            // together in this mode.
            var cardListHeaderRoot = rootView.FindViewById<ViewGroup>(Resource.Id.dict_cardlist_panel);
            cardListHeaderRoot.Visibility = ViewStates.Visible;
            ChangeSearchPanelVisibility(false);

            // A card list passed to GetInstance wins over the unit of the target units overview.
            var unitModel = cardListModel?.UnitViewModel ?? ((Home.UnitsOverviewFrg)TargetFragment).GetUnitViewModel();
            if (unitModel == null) return;
            // The card model is rebuilt from the unit, so a card list passed in keeps only its
            // unit. Any other state it held is replaced.
            cardListModel = new Mobile.Core.ViewModel.Home.CardListViewModel(unitModel);
            if (cardListModel.LearningTabsEnabled) ShowPracticeTabTooltip();
            // tabMode carries the chosen mode across reloads. LoadCardList writes it back into the
            // model and the adapter.
            tabMode = cardListModel.CurrentMode;

            PrepareCardlistHeader(cardListHeaderRoot, unitModel);

            // Loading happens before the bar, buttons and banner are updated, so UpdateButtons
            // reads the mode of the freshly fetched model.
            await LoadCardList(cardListModel);
            SetNavigationBarHidden(false);
            SetNavigationBarTitle(string.Empty);

            UpdateButtons();

            TabsTopSeparatop.Visibility = unitModel == null ? ViewStates.Gone : ViewStates.Visible;
            UpdateBanner();

            // Tab and sort handlers are attached only on this path, so in search mode those
            // buttons have no click handlers.
            AssignTabsEvents();
        }

        /// <summary>
        /// Queues the practice tab onboarding popup anchored on the practice tab button.
        /// OnboardingManager decides whether it actually appears.
        /// </summary>
        protected virtual void ShowPracticeTabTooltip()
        {
            OnboardingManager.NeedToShowTutorialPopup(new Onboarding.AndroidOnboardingItem(BaseOnboardingItem.Dictionary.PracticeTab, ListPracticeTabButton));
        }

        /// <summary>
        /// Refresh path used by OnResume. Unlike InitCardListMode, it keeps the existing card model
        /// and header, refetches the data, reloads the list and updates the header's progress. The
        /// 'as' cast makes it return quietly when no unit can be found.
        /// </summary>
        protected virtual async Task UpdateCardListMode()
        {
            var unitModel = cardListModel?.UnitViewModel ?? (TargetFragment as Home.UnitsOverviewFrg)?.GetUnitViewModel();
            if (unitModel == null) return;
            if (cardListModel == null)
            {
                cardListModel = new Mobile.Core.ViewModel.Home.CardListViewModel(unitModel);
            }

            await cardListModel.FetchAsync();
            await LoadCardList(cardListModel);
            holder?.UpdateProgress(unitModel);
        }

        /// <summary>
        /// The header is built only for a non-null unit. Otherwise holder keeps whatever value it
        /// had before.
        /// </summary>
        protected void PrepareCardlistHeader(ViewGroup cardListHeaderRoot, Mobile.Core.ViewModel.Home.UnitViewModel model)
        {
            if (model != null)
            {
                // A units-adapter row serves as the header. It is created against the panel and
                // then added into it as a child.
                holder = Home.UnitsAdapter.CreateViewHolder(cardListHeaderRoot, null);

                cardListHeaderRoot.AddView(holder.ItemView);
                UpdateCardListHeader(holder, model);
            }
        }

        /// <summary>
        /// Fetches the sort options, reuses or creates the sort dialog, and shows it. The analytics
        /// event is logged on every click that reaches the end of the method.
        /// </summary>
        protected virtual async void OnSortClicked(object sender, EventArgs eventArgs)
        {
            var unitModel = cardListModel?.UnitViewModel ?? ((Home.UnitsOverviewFrg)TargetFragment).GetUnitViewModel();
            if (unitModel == null) return;

            if (personalDictionaryViewModel == null)
            {
                personalDictionaryViewModel = new PersonalDictionarySortViewModel();
            }
            await personalDictionaryViewModel.FetchAsync();

            if (personalDictionarySortDialog == null)
            {
                personalDictionarySortDialog = new Dictionary.PersonalDictionarySortDialog();

                // Because this handler is attached only once, the unitModel it captures is the one
                // from the first sort click. On OK it refetches the card list and the unit, then
                // rebinds and redraws the adapter on the UI thread.
                personalDictionarySortDialog.OkClicked += async () =>
                {
                    await cardListModel?.FetchAsync();
                    await unitModel.FetchData();
                    Activity?.RunOnUiThread(() =>
                    {
                        if (cardListModel != null)
                        {
                            mAdapter.SetNewDataSet(cardListModel, true);
                        }
                        mAdapter.NotifyDataSetChanged();
                    });
                };
            }

            personalDictionarySortDialog.ViewModel = personalDictionaryViewModel;

            // The IsAdded check stops a fast second tap from showing the same dialog instance
            // twice.
            if (!personalDictionarySortDialog.IsAdded) personalDictionarySortDialog.Show(FragmentManager, null);

            Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictLList_Sort);
        }

        /// <summary>
        /// Each tab button maps to one list mode. The chosen mode is copied into tabMode and the
        /// adapter, and the whole list is redrawn because every row binds according to the mode. A
        /// sender that matches no button leaves the mode as it was but still refreshes everything.
        /// </summary>
        protected virtual void OnTabClicked(object sender, EventArgs eventArgs)
        {
            if (sender == ListReverseTabButton)
            {
                Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictionaryReversePracticeTabTapped);
                cardListModel.CurrentMode = CardListViewModel.DictionaryListMode.ReversePractice;
            }

            if (sender == ListExpandedTabButton)
            {
                Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictionaryExpandedTabTapped);
                cardListModel.CurrentMode = CardListViewModel.DictionaryListMode.ExpandedList;
            }

            if (sender == ListPracticeTabButton)
            {
                Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictionaryPracticeTabTapped);
                cardListModel.CurrentMode = CardListViewModel.DictionaryListMode.Practice;
            }

            tabMode = cardListModel.CurrentMode;
            mAdapter.CurrentMode = cardListModel.CurrentMode;
            mAdapter.NotifyDataSetChanged();

            UpdateButtons();
            UpdateBanner();
        }

        /// <summary>
        /// The button for the current mode is drawn selected and the other two are drawn
        /// unselected.
        /// </summary>
        protected virtual void UpdateButtons()
        {
            SetButtonMode(ListReverseTabButton, cardListModel.CurrentMode == CardListViewModel.DictionaryListMode.ReversePractice);
            SetButtonMode(ListExpandedTabButton, cardListModel.CurrentMode == CardListViewModel.DictionaryListMode.ExpandedList);
            SetButtonMode(ListPracticeTabButton, cardListModel.CurrentMode == CardListViewModel.DictionaryListMode.Practice);
        }

        /// <summary>
        /// Adapter callback raised when a row's active state changes. Here it only re-checks
        /// whether the header's practice button should be shown.
        /// </summary>
        protected virtual void OnWordActiveChanged()
        {
            var unitModel = cardListModel?.UnitViewModel ?? (TargetFragment as Home.UnitsOverviewFrg)?.GetUnitViewModel();
            if (unitModel == null) return;
            UpdatePracticeButtonVisibility(unitModel);
        }

        /// <summary>
        /// Wires the header row: its main action runs through h.UpdateCardListHeader, and its
        /// practice button gets a click handler.
        /// </summary>
        private void UpdateCardListHeader(Home.UnitsAdapter.UnitViewHolderBase h, Mobile.Core.ViewModel.Home.UnitViewModel model)
        {
            // In learning mode the main action starts practice and opens the practice screen.
            // Otherwise it toggles the unit between active and inactive and then refreshes the
            // list, the other screens and the header row.
            h.UpdateCardListHeader(model, async () =>
            {
                var unit = model.Model as MobileBackend.UserData.Unit;
                if (IsLearningMode)
                {
                    // A model that is not a Unit skips the backend call but still opens the
                    // practice screen.
                    if (unit != null) await unit.StartPractice();
                    MainActivityInstance?.StartPracticeActivity();
                    return;
                }

                if (model.IsActive)
                {
                    if (unit != null) await unit.Deactivate();
                }
                else
                {
                    if (unit != null) await unit.Activate();
                }

                // Setting this to -1 makes RefreshAdapter redraw the whole list instead of a
                // single row.
                mPendingUpdateItem = -1;
                RefreshAdapter(false);
                // Other registered receivers hear about the change. While started, this fragment's
                // own ActivationChangeReceiver is registered for this action too.
                Activity?.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));
                Activity?.RunOnUiThread(() =>
                {
                    // Row views have to be touched on the UI thread, and the awaited backend calls
                    // above may resume on another thread.
                    h.UpdateModelDependentInRow(model, true);
                });
            });

            UpdatePracticeButtonVisibility(model);
            // Practice needs a network connection. A Unit model is handed over as the pending
            // unit, and any other model as a new personal-dictionary practice book, before the
            // practice activity starts.
            h.PracticeButton.Click += async (sender, e) =>
            {
                if (!Utils.Utils.HasNetworkConnection(Context))
                {
                    Snackbar.Make((View)sender, Mobile.Core.Tools.CommonResources.Message.CantConnect, Snackbar.LengthShort).Show();
                    return;
                }

                if (model.Model is MobileBackend.UserData.Unit)
                {
                    MainActivityInstance.mainApp.PendingUnit = model.Model as MobileBackend.UserData.Unit;
                }
                else
                {
                    MainActivityInstance.mainApp.PendingPracticeBook = new PersonalDictionaryViewModel();
                }

                MainActivityInstance?.StartPracticeActivity();
            };

        }

        /// <summary>
        /// Shows the practice button only when there is something to practise, and sets its title.
        /// For a Unit, the button is visible with at least one active card, and titled Learn when
        /// any card is due, Repeat otherwise. Example: 5 active and 0 due gives a visible Repeat
        /// button. Other models use the personal dictionary's IsDue and keep the Learn title.
        /// </summary>
        protected async void UpdatePracticeButtonVisibility(Mobile.Core.ViewModel.Home.UnitViewModel model)
        {
            if (holder == null)
                return;
            var title = Mobile.Tools.Localized.Practice.Units.Learn;
            if ((model.Model as MobileBackend.UserData.Unit) != null)
            {
                var spec = await (model.Model as MobileBackend.UserData.Unit).subject.GetDueCardInfo();
                holder.PracticeButton.Visibility = spec.activeCardsCount > 0 ? ViewStates.Visible : ViewStates.Gone;
                title = spec.dueCardsCount > 0 ? Mobile.Tools.Localized.Practice.Units.Learn : Mobile.Tools.Localized.Practice.Units.Repeat;
            }
            else
            {
                var vm = new PersonalDictionaryViewModel();
                await vm.FetchAsync();
                holder.PracticeButton.Visibility = vm.IsDue ? ViewStates.Visible : ViewStates.Gone;
            }
            holder.PracticeButton.Text = title;
        }

        /// <summary>
        /// Shows progress while fetching. Then, on the UI thread, it applies tabMode to both the
        /// model and the adapter before swapping in the data set, so rows bind in the current mode.
        /// A null model returns at once and leaves the progress bar unchanged.
        /// </summary>
        protected async Task LoadCardList(Mobile.Core.ViewModel.Home.CardListViewModel cardListViewModel)
        {
            if(cardListViewModel == null)
            {
                return;
            }

            mProgressBar.Visibility = ViewStates.Visible;
            await cardListViewModel.FetchAsync();
            // Not awaited, so the button may change after the list is already shown.
            UpdatePracticeButtonVisibility(cardListViewModel.UnitViewModel);
            Activity?.RunOnUiThread(() =>
            {
                cardListViewModel.CurrentMode = tabMode;
                mAdapter.CurrentMode = tabMode;
                mAdapter.SetNewDataSet(cardListViewModel, true);
                mProgressBar.Visibility = ViewStates.Invisible;
            });
        }

        /// <summary>
        /// Virtual, so a subclass can return its own senses-list fragment type.
        /// </summary>
        public virtual Dictionary.SensesListFragment GetSensesListFrg(WordViewModel word)
        {
            return Dictionary.SensesListFragment.GetInstance(word);
        }

        /// <summary>
        /// The true argument is passed to every sense fragment created here. Virtual for the same
        /// reason as GetSensesListFrg.
        /// </summary>
        public virtual Dictionary.SenseFragment GetConcreateSenseFrg(SenseViewModel sense)
        {
            return Dictionary.SenseFragment.getInstance(sense, true);
        }

        /// <summary>
        /// Layout inflated by OnCreateView. An override must still contain every view id that this
        /// class looks up.
        /// </summary>
        protected virtual int GetContentViewId()
        {
            return Resource.Layout.dictionary_words_list;
        }

        protected MainActivity MainActivityInstance => Activity as MainActivity;

        /// <summary>
        /// Search-mode instance. A bundle holding SearchArgTag makes IsTapAnyWord true, and the
        /// query stored under that key is searched once the dictionary data loads.
        /// </summary>
        public static DictWordsListFrg GetInstance(Bundle searchArgs)
        {
            return new DictWordsListFrg
            {
                Arguments = searchArgs
            };
        }

        /// <summary>
        /// The card list of a model that is not a unit of a units overview, such as the personal
        /// dictionary's.
        /// </summary>
        public static DictWordsListFrg GetInstance(Mobile.Core.ViewModel.Home.CardListViewModel cardList)
        {
            // Setting cardListModel makes GetCardListMode true even when no units overview is the
            // target fragment.
            return new DictWordsListFrg
            {
                cardListModel = cardList
            };
        }

        public DictWordsListFrg()
        {
        }

        /// <summary>
        /// The receivers are only created here. OnStart registers them and OnStopCommon unregisters
        /// them. Clearing PageDidPresentATooltip lets onboarding popups appear again on this page.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = false;

            mReceiver = new HomeFrgBase.ActivationChangeReceiver(this);
            mLngReceiver = new LangChangedReceiver(this);
            OnboardingManager.PageDidPresentATooltip = false;
        }

        private Dictionary.LanguageSelectionDialog mLanguageSelectionDialog;

        private Dictionary.AutoDetectLanguageSelectionDialog autoDetectDialog;

        /// <summary>
        /// Bundle key for a query passed in from outside. Its presence alone, even with an empty
        /// value, switches on tap-any-word behaviour.
        /// </summary>
        public const string SearchArgTag = "DictWordsListFrg.SearchArgTag";

        /// <summary>
        /// Word separator used by TapWord. Only a plain space counts, so tabs or line breaks stay
        /// inside a word.
        /// </summary>
        private const char emptyChar = ' ';
        /// <summary>
        /// Fixed pixel height per row. SearchPortionLoadingComplete sizes the list as item count
        /// times this value, so 12 items give 2400.
        /// </summary>
        private const int rowHeight = 200;

        protected Dictionary.DictionaryBaseAdapter mAdapter;

        protected ScrollView gtScrollView;
        private TextView gtTopText;
        private TextView gtBottomText;
        private TextView gtInstructionText;
        private ImageView gtBottomFirstFlag;
        private ImageView gtBottomSecondFlag;
        private ImageView gtBottomSwipeFlags;
        private TextView gtADStartText;
        private TextView gtADEndText;
        private ImageView gtADFlag;
        private LinearLayout gtADLayout;
        private RelativeLayout gtFlagsLayout;
        private ImageView translationServiceImageView;
        private View mAnchorStatusIconView;

        private HomeFrgBase.ActivationChangeReceiver mReceiver;
        private LangChangedReceiver mLngReceiver;
        private bool mBannerNeeded;
        private bool mShouldShowActionBarOnClose;
        public bool ShouldCleanBackStack;

        protected PersonalDictionarySortViewModel personalDictionaryViewModel;

        RecyclerView.LayoutManager mLayoutManager;
        protected View mProgressBar;
        protected RecyclerView mRecyclerView;
        /// <summary>
        /// Row to redraw after returning from a word screen. -1 means the whole list is redrawn.
        /// </summary>
        int mPendingUpdateItem = -1;
        /// <summary>
        /// Set when a reset is requested while the page is not visible. The UserVisibleHint setter
        /// applies it when the page becomes visible.
        /// </summary>
        bool mPendingReset;
        protected SearchView mSearchView;
        TextView hintTextView;
        private ListView mFiltersList;

        protected ImageButton ListReverseTabButton;
        protected ImageButton ListExpandedTabButton;
        protected ImageButton ListPracticeTabButton;
        protected ImageButton SortButton;

        protected RelativeLayout TabsView;
        protected View TabsTopSeparatop;

        private Widgets.FlagsWidget mFlagsButton;
        protected ImageView FilterIcon;

        protected Widgets.TrialBannerView Banner;

        private View mNothingFoundView;
        TextView labelCheckSpelling;
        protected Android.Views.Animations.Animation mAnimationOutTop;
        protected Android.Views.Animations.Animation mAnimationInTop;
        /// <summary>
        /// Dictionary search model. CreateDictionaryModel takes the adapter's current data set when
        /// there is one, so after InitDictionaryData this field and the adapter share one instance.
        /// </summary>
        private DictionaryViewModel mDictModel;
        private View mRootView;

        private Mobile.Core.ViewModel.Dictionary.LanguagesViewModel LanguagesViewModel { get; set; }
        Mobile.Core.ViewModel.BookPurchaseViewModel mPurchaseModel;
        /// <summary>
        /// A page that is being hidden drops search focus. A page that becomes visible runs any
        /// deferred full refresh and clears the pending flag.
        /// </summary>
        public override bool UserVisibleHint
        {
            set
            {
                base.UserVisibleHint = value;
                if (!value)
                {
                    mSearchView?.ClearFocus();
                    return;
                }

                if (mPendingReset)
                {
                    RefreshAdapter(true);
                    SetPendingReset(false);
                }
            }
        }
        /// <summary>
        /// Card list being shown. Before OnCreateView it is non-null only when passed through
        /// GetInstance.
        /// </summary>
        private Mobile.Core.ViewModel.Home.CardListViewModel cardListModel;
        /// <summary>
        /// Current tab mode, kept outside the model so that a rebuilt or refetched model gets it
        /// back.
        /// </summary>
        private CardListViewModel.DictionaryListMode tabMode;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Debug(nameof(DictWordsListFrg), "## OnCreateView()");

            try
            {
                // The mode is fixed here for the life of the view. Most later branches read
                // mCardListMode, while OnResume and ClickOnWord call GetCardListMode again.
                mCardListMode = GetCardListMode();
                // The navigation bar shows for card lists and for tap-any-word searches, and is
                // hidden for the plain dictionary.
                bool hidden = !mCardListMode && !IsTapAnyWord;
                SetNavigationBarHidden(hidden);
                SetNavigationBarTitle(Mobile.Tools.Localized.Dictionary.ScreenTitle);

                // Any exception during setup lands in the catch below. The view is still returned,
                // even when it is only partly set up.
                mRootView = inflater.Inflate(GetContentViewId(), container, false);

                mSearchPanel = mRootView.FindViewById<ViewGroup>(Resource.Id.dict_search_panel);

                Utils.Utils.ConsumeAllClicks(mRootView);

                mRecyclerView = mRootView.FindViewById<RecyclerView>(Resource.Id.recycler_view);
                mProgressBar = mRootView.FindViewById(Resource.Id.progress);

                // The cards adapter is used in card-list mode and reports active toggles to
                // OnWordActiveChanged. The default adapter is used otherwise. Both route row taps
                // to ClickOnWord and row tooltips to ShowItemTooltip.
                mAdapter = mCardListMode
                    ? (Dictionary.DictionaryBaseAdapter)new Dictionary.DictionaryCardsAdapter(Activity, ClickOnWord, ShowItemTooltip)
                    {
                        OnActiveChanged = OnWordActiveChanged
                    }
                    : new Dictionary.DictionaryDefaultAdapter(mRootView.Context, ClickOnWord, ShowItemTooltip);

                // The gt panel and search views must exist before any handler that reads them can
                // fire.
                InitGTView(mRootView);

                InitSearchView(mRootView);

                mRecyclerView.HasFixedSize = true;
                mLayoutManager = new WrappedLinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
                mRecyclerView.SetLayoutManager(mLayoutManager);
                mRecyclerView.SetAdapter(mAdapter);

                // Has to run before any search completes, because SearchPortionLoadingComplete
                // reads mNothingFoundView and labelCheckSpelling.
                SetupNoWordsFoundView();

                InitFiltersBase(mRootView);
                InitCardTabsView(mRootView);

                Banner = mRootView.FindViewById<Widgets.TrialBannerView>(Resource.Id.banner);
                Banner.Visibility = ViewStates.Gone;
                // Tapping either the banner body or its button opens the same purchase screen.
                Banner.onBodyClick = OpenDictDetailsOrFullFeaturesFrg;
                Banner.onButtonClick = OpenDictDetailsOrFullFeaturesFrg;

                var searchPanel = mRootView.FindViewById<ViewGroup>(Resource.Id.dict_search_panel);

                if (mCardListMode)
                {
                    // Not awaited, so OnCreateView returns while the card list is still loading.
                    InitCardListMode(mRootView);
                }
                else
                {
                    searchPanel.Visibility = ViewStates.Visible;
                    mRootView.FindViewById<ViewGroup>(Resource.Id.dict_cardlist_panel).Visibility = ViewStates.Gone;
                }

                mAnimationOutTop = AnimationUtils.LoadAnimation(Activity, Resource.Animation.abc_slide_out_top);
                mAnimationInTop = AnimationUtils.LoadAnimation(Activity, Resource.Animation.abc_slide_in_top);

            }
            catch (Exception e)
            {
                if (Activity != null)
                    Utils.Utils.ShowExceptionHandledDlg(e, Activity);
            }

            return mRootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// On return from a pushed screen, this re-hooks back handling and refreshes the language
        /// flags. In search mode, with the gt panel hidden, it also reopens the search field.
        /// </summary>
        public override void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            OnboardingManager.PageDidPresentATooltip = false;

            MainActivity activity = Activity as MainActivity;
            if (activity != null)
            {
                activity.OnNativeBackPressed = null;
                activity.OnNativeBackPressed = Handle_OnNativeBackPressed;
            }

            RefreshPurchaseState();

            bool isGTPanelVisible = gtScrollView.Visibility == ViewStates.Visible;
            if (!isGTPanelVisible && !mCardListMode)
            {
                mSearchView.RequestFocus();
                mSearchView.PerformClick();
            }
        }

        /// <summary>
        /// The filter icon shows only when the model's filter mode is something other than None,
        /// and tap-any-word searches always hide it.
        /// </summary>
        protected void ReloadFilterIconVisability()
        {
            if (FilterIcon == null)
            {
                return;
            }

            if (mDictModel == null)
            {
                // Creates the model early if needed. InitDictionaryData later takes the adapter's
                // data set or a new model.
                mDictModel = CreateDictionaryModel();
            }

            if (mDictModel.GetFilterMode == DictionaryViewModel.FilterMode.None || IsTapAnyWord)
            {
                FilterIcon.Visibility = ViewStates.Gone;
                return;
            }

            FilterIcon.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Re-expands the field without focus when a query exists, registers both receivers,
        /// applies the language filter to the list and sets up the language dialog. OnStopCommon
        /// removes the receivers and the search-complete subscription.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            UnToggleFilterPanel();

            if (!mSearchView.Query.IsNullOrEmpty())
            {
                mSearchView.Iconified = false;
                mSearchView.ClearFocus();
            }

            Activity.RegisterReceiver(mReceiver, new IntentFilter(HomeFrgBase.ACTIVATION_CHANGED_TAG));
            Activity.RegisterReceiver(mLngReceiver, new IntentFilter(HomeFrgBase.LANGUAGE_CHANGED_TAG));

            ReloadFilterIconVisability();

            mFlagsButton = mRootView.FindViewById<Widgets.FlagsWidget>(Resource.Id.button_select_lang);
            ChangeLangFilterForList();

            mAdapter.OnSearchPortionLoadingComplete += SearchPortionLoadingComplete;
            // The dialog reads mDictModel.LanguagesViewModel, so mDictModel must exist by now.
            // ReloadFilterIconVisability above creates it when needed, as long as FilterIcon was
            // found.
            mLanguageSelectionDialog = new Dictionary.LanguageSelectionDialog(mDictModel.LanguagesViewModel, OnChangeActiveLanguages, OpenDictDetailsOrFullFeaturesFrg);

            mFlagsButton.Click += async (sender, e) =>
            {
                // IsShown is set before Show is called, so a second quick tap is ignored even
                // before the dialog counts as added.
                if (mLanguageSelectionDialog != null && (mLanguageSelectionDialog.IsAdded || mLanguageSelectionDialog.IsShown))
                {
                    return;
                }

                Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictionaryLanguageSelectorTapped);
                mLanguageSelectionDialog.IsShown = true;
                Utils.Utils.HideKeyboard(View);
                mLanguageSelectionDialog.Show(FragmentManager, null);
            };
        }

        /// <summary>
        /// A paused page must not react to back presses, so the activity's handler is cleared.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (Activity is MainActivity)
            {
                (Activity as MainActivity).OnNativeBackPressed = null;
            }
        }

        /// <summary>
        /// Reinstalls the back handler and refocuses search when the plain list is showing. It then
        /// refreshes either the card list or the dictionary data, and finally the language flags.
        /// </summary>
        public async override void OnResume()
        {
            base.OnResume();
            Log.Debug(nameof(DictWordsListFrg), "## OnResume()");
            if (Activity is MainActivity)
            {
                (Activity as MainActivity).OnNativeBackPressed = null;
                (Activity as MainActivity).OnNativeBackPressed = Handle_OnNativeBackPressed;
            }

            bool isGTPanelVisible = gtScrollView.Visibility == ViewStates.Visible;
            if (!isGTPanelVisible && mRecyclerView.Visibility == ViewStates.Visible && !mCardListMode && IsVisible && IsInLayout)
            {
                mSearchView.RequestFocus();
                mSearchView.PerformClick();
            }

            // GetCardListMode is evaluated again here, so a card list that became available after
            // the view was built still gets refreshed.
            if (GetCardListMode())
            {
                await UpdateCardListMode();
            }


            if (!mCardListMode)
            {
                await InitDictionaryData();
            }

            RefreshPurchaseState();
        }

        /// <summary>
        /// Calls base.OnStop itself, so an OnStop override that uses this must not call base.OnStop
        /// again.
        /// </summary>
        protected void OnStopCommon()
        {
            Log.Debug(nameof(DictWordsListFrg), "## OnStop()");
            base.OnStop();

            // The false argument keeps the current results. Only OnDetach and OnDestroy clear the
            // list.
            CancelSearch(false);
            Utils.Extension.ExtensionMethods.UnregisterReceiverSafe(Activity, mReceiver);
            Utils.Extension.ExtensionMethods.UnregisterReceiverSafe(Activity, mLngReceiver);
            mAdapter.OnSearchPortionLoadingComplete = null;

            Utils.Utils.HideKeyboard(mSearchView);
        }

        public override void OnStop()
        {
            OnStopCommon();
        }

        public override void OnDetach()
        {
            Log.Debug(nameof(DictWordsListFrg), "## OnDetach()");
            base.OnDetach();
            CancelSearch(true);

        }

        public override void OnDestroy()
        {
            Log.Debug(nameof(DictWordsListFrg), "## OnDestroy()");
            base.OnDestroy();
            CancelSearch(true);

        }

        /// <summary>
        /// The tabs and the sort button show only in card-list mode and only when test views are
        /// enabled in the mobile config.
        /// </summary>
        protected virtual void InitCardTabsView(View rootView)
        {
            ListReverseTabButton = rootView.FindViewById<ImageButton>(Resource.Id.reverse_tab_button);
            ListExpandedTabButton = rootView.FindViewById<ImageButton>(Resource.Id.list_expanded_tab_button);
            ListPracticeTabButton = rootView.FindViewById<ImageButton>(Resource.Id.list_practice_tab_button);
            SortButton = rootView.FindViewById<ImageButton>(Resource.Id.sort_button);

            TabsView = rootView.FindViewById<RelativeLayout>(Resource.Id.tabs_view);
            TabsTopSeparatop = rootView.FindViewById<View>(Resource.Id.tabs_top_divider);
            // The divider takes its shadow drawable from code rather than from the layout.
            TabsTopSeparatop.SetBackgroundDrawable(Context.Resources.GetDrawable(Resource.Drawable.bottom_shadow));

            TabsView.Visibility = mCardListMode && Mobile.Tools.Application.mobileConfig.learningItemsTestViewsEnabled ? ViewStates.Visible : ViewStates.Gone;
            SortButton.Visibility = mCardListMode && Mobile.Tools.Application.mobileConfig.learningItemsTestViewsEnabled ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Subscribes with +=, so each call adds one more handler to every button.
        /// </summary>
        protected virtual void AssignTabsEvents()
        {
            ListReverseTabButton.Click += OnTabClicked;
            ListExpandedTabButton.Click += OnTabClicked;
            ListPracticeTabButton.Click += OnTabClicked;
            SortButton.Click += OnSortClicked;
        }

        /// <summary>
        /// Card-list mode applies when the fragment was opened from a units overview or given a
        /// card list.
        /// </summary>
        protected virtual bool GetCardListMode()
        {
            return (TargetFragment is Home.UnitsOverviewFrg) || cardListModel != null;
        }

        /// <summary>
        /// Builds or reuses the dictionary model, loads its languages and binds the adapter without
        /// a refresh. It then posts work to the UI thread that runs an outside query, if there is
        /// one, and filters the list. The language flags are refreshed right after posting,
        /// possibly before the filtering finishes.
        /// </summary>
        protected virtual async Task InitDictionaryData()
        {
            if (personalDictionaryViewModel == null)
            {
                personalDictionaryViewModel = new PersonalDictionarySortViewModel();
            }
            mDictModel = CreateDictionaryModel();
            await mDictModel.InitializeModels();

            LanguagesViewModel = mDictModel.LanguagesViewModel;
            await LanguagesViewModel.FetchAsync();
            mAdapter.SetNewDataSet(mDictModel, false);
            Activity?.RunOnUiThread(async () =>
            {
                // The activity may already be destroyed by the time the posted work runs.
                if (!Utils.Utils.IsActivityDestroyed(Activity as InitializerActivity))
                {
                    if (IsTapAnyWord)
                    {
                        string searchQuery = Arguments.GetString(SearchArgTag);
                        if (!String.IsNullOrEmpty(searchQuery))
                        {
                            mDictModel.SetFilterString(searchQuery);
                            mProgressBar.Visibility = ViewStates.Visible;

                            // Submitting the query lets the search view pass the text to
                            // QueryTextListener. RefreshDictionaryList below filters the list
                            // again either way.
                            mSearchView.SetQuery(searchQuery, true);
                            mSearchView.PerformClick();
                        }
                    }

                    await RefreshDictionaryList();
                }
            });

            RefreshSelectedLanguages();
        }

        /// <summary>
        /// The gt panel and the list are shown alternately. The list appears only when the panel is
        /// hidden and a query exists, so a hidden panel with an empty query leaves both hidden.
        /// </summary>
        protected virtual void UpdateGTState(bool visible)
        {
            gtScrollView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            mRecyclerView.Visibility = !visible && !String.IsNullOrEmpty(mSearchView.Query) ? ViewStates.Visible : ViewStates.Gone;
            if (visible)
            {
                Utils.Utils.HideKeyboard(mSearchView);
            }
        }

        /// <summary>
        /// Selected buttons get the blue border and a white icon tint. The others get the gray
        /// border and the bronze tint.
        /// </summary>
        protected void SetButtonMode(ImageButton button, bool selected)
        {
            button.SetBackgroundDrawable(Resources.GetDrawable(selected ? Resource.Drawable.blue_bar_button_border : Resource.Drawable.gray_bar_button_border));
            button.SetColorFilter(Resources.GetColor(selected ? Resource.Color.white : Resource.Color.bronze_middle_lighter), PorterDuff.Mode.SrcIn);
        }

        /// <summary>
        /// Empty here. The icon click, the panel frame and filter clicks call this and
        /// ToggleFilterPanel, so a subclass supplies the actual panel behaviour.
        /// </summary>
        protected virtual void UnToggleFilterPanel()
        {

        }

        /// <summary>
        /// Tapping the panel's frame outside the list closes the panel. Item clicks go to
        /// OnFilterClick.
        /// </summary>
        protected virtual void InitFilters(View rootView)
        {
            rootView.FindViewById(Resource.Id.filter_panel_frame_layout).Click += (a, b) =>
            {
                UnToggleFilterPanel();
            };

            mFiltersList = rootView.FindViewById<ListView>(Resource.Id.listview_filters);

            mFiltersList.ItemClick += OnFilterClick;
        }

        protected virtual void ToggleFilterPanel()
        {

        }

        protected void ChangeSearchPanelVisibility(bool visible)
        {
            mSearchPanel.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// When the fragment was opened from a units overview, it becomes the target of the senses
        /// screen with the SearchItem request code, so results are routed back here.
        /// </summary>
        protected void OpenSensesScreen(WordViewModel model)
        {
            var frg = GetSensesListFrg(model);
            if (TargetFragment is Home.UnitsOverviewFrg)
            {
                frg.SetTargetFragment(this, (int)RequestCodes.SearchItem);
            }
            NavigationActivity.PushFragment(frg);
        }

        /// <summary>
        /// Re-enables the search view and filters the adapter with the current query. The views
        /// update when the adapter raises its search-complete event, which
        /// SearchPortionLoadingComplete handles.
        /// </summary>
        protected Task RefreshDictionaryList()
        {
            mSearchView.Enabled = true;
            mSearchView.Clickable = true;
            return mAdapter.Filter(mSearchView.Query);
        }

        /// <summary>
        /// Back first closes the gt panel, but only when nothing is on the fragment back stack.
        /// Otherwise the activity's default back handling runs.
        /// </summary>
        protected virtual void Handle_OnNativeBackPressed()
        {
            bool isGTPanelVisible = (gtScrollView.Visibility == ViewStates.Visible);
            if (isGTPanelVisible && FragmentManager != null && FragmentManager.BackStackEntryCount == 0)
            {
                UpdateGTState(false);
                return;
            }

            if (Activity is MainActivity)
            {
                (Activity as MainActivity).OnBaseBackPressed();
            }
        }

        public void RefreshPurchaseState()
        {
            RefreshSelectedLanguages();
        }

        /// <summary>
        /// A visible page refreshes at once and the stored flag is left unchanged. A hidden page
        /// only stores the flag, and the UserVisibleHint setter acts on it later.
        /// </summary>
        public void SetPendingReset(bool value)
        {
            if (UserVisibleHint)
            {
                RefreshAdapter(false);
                return;
            }
            mPendingReset = value;
        }

        public void FocusOnSearchView()
        {
            mSearchView?.PerformClick();
        }

        /// <summary>
        /// A single row is redrawn only when mPendingUpdateItem holds a position and entire is
        /// false. Example: after tapping row 4 and coming back, only row 4 is rebound.
        /// </summary>
        public void RefreshAdapter(bool entire = false)
        {
            if (mPendingUpdateItem == -1 || entire)
            {
                mAdapter?.NotifyDataSetChanged();
                return;
            }
            mAdapter?.NotifyItemChanged(mPendingUpdateItem);
        }

        /// <summary>
        /// Prepares for a query coming from outside: it leaves Beolingus mode, pops every child
        /// screen at once and, when asked, clears the query.
        /// </summary>
        public void HandleSearchQueryFromOutside(bool clearBackstack = true, bool resetDictionary = false)
        {
            if (IsBeolingusMode)
            {
                ExitBeolingusMode();
            }
            if (clearBackstack)
            {
                while (ChildFragmentManager.BackStackEntryCount > 0)
                {
                    // PopBackStackImmediate makes the count drop in each pass, so the loop ends
                    // once the child stack is empty.
                    ChildFragmentManager.PopBackStackImmediate();
                }
            }
            if (resetDictionary)
            {
                mSearchView?.SetQuery("", false);
                mSearchView?.PerformClick();
            }
        }

        /// <summary>
        /// Refetches the stored LanguagesViewModel and redraws the flags button on the UI thread.
        /// It does nothing until InitDictionaryData has set that model.
        /// </summary>
        public async void RefreshSelectedLanguages(Mobile.Core.ViewModel.Dictionary.LanguagesViewModel languagesViewModel = null)
        {
            if (LanguagesViewModel == null)
            {
                return;
            }

            await LanguagesViewModel.FetchAsync();

            Activity?.RunOnUiThread(() =>
            {
                mFlagsButton?.SetFlags(LanguagesViewModel);
            });
        }

        public int GetLoaderId()
        {
            return Resource.Id.dictionary_loader;
        }

        /// <summary>
        /// The hint overlays the search field only when the field has no focus and no query.
        /// </summary>
        public void OnFocusChange(View v, bool hasFocus)
        {
            hintTextView.Visibility = hasFocus ? ViewStates.Gone: TextUtils.IsEmpty(mSearchView.Query) ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Card-list mode has no search running, so nothing is cancelled there.
        /// </summary>
        private void CancelSearch(bool needClearList)
        {
            if (!mCardListMode)
            {
                mAdapter?.CancelSearch(needClearList);
            }
        }

        /// <summary>
        /// True for any bundle that holds SearchArgTag, whatever value is stored under it.
        /// </summary>
        private bool IsTapAnyWord => Arguments != null && Arguments.ContainsKey(SearchArgTag);

        /// <summary>
        /// Wires the query-text listener, the tap-to-expand handler, the focus listener that drives
        /// the hint, and the close listener that clears the query.
        /// </summary>
        private void InitSearchView(View rootView)
        {
            mSearchView = rootView.FindViewById<SearchView>(Resource.Id.search_view);
            hintTextView = rootView.FindViewById<TextView>(Resource.Id.search_hint_text);
            hintTextView.Text = Localized.Dictionary.SearchWord;
            mSearchView.SetOnQueryTextListener(new QueryTextListener(this));
            mSearchView.Click += new EventHandler((a, b) =>
            {
                mSearchView.Iconified = false;
                mSearchView.RequestFocusFromTouch();
            });
            Android.Core.Sources.Utils.Utils.AdjustSearchViewTextSize(mSearchView);
            mSearchView.SetOnQueryTextFocusChangeListener(this);
            mSearchView.SetOnCloseListener(new OnCloseListener(mSearchView));
        }

        /// <summary>
        /// The banner shows only in card-list mode and only when the freemium model says one is
        /// needed at that position.
        /// </summary>
        protected void UpdateBanner()
        {
            if (!mCardListMode)
            {
                Banner.Visibility = ViewStates.Gone;
                return;
            }

            if (Mobile.Banners.FreemiumBannerViewModel.BannerNeeded(Mobile.Banners.BannerPosition.SensesScreen_Bottom, new DictionaryDescription(SolvoVia.Dictionary.DictionaryName.Jallatia)))
            {
                var model = Mobile.Banners.FreemiumBannerViewModel.Create(Mobile.Banners.BannerPosition.SensesScreen_Bottom, new AddToPracticeDescription(), "", "");
                model.PurchaseDescription = new DictionaryDescription(SolvoVia.Dictionary.DictionaryName.Jallatia);
                Banner.SetFreemiumBannerModel(model);
                Banner.Visibility = ViewStates.Visible;
            }
            else
            {
                Banner.Visibility = ViewStates.Gone;
            }
        }

        private void InitFiltersBase(View rootView)
        {
            // The icon is found as an ImageButton and stored in the ImageView field, which it
            // derives from.
            FilterIcon = rootView.FindViewById<ImageButton>(Resource.Id.button_open_filters);
            FilterIcon.Click += new EventHandler((a, b) =>
            {
                ToggleFilterPanel();
            });

            InitFilters(rootView);
        }

        private async void OnFilterClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            // The panel closes before any refresh, whichever item was tapped.
            ToggleFilterPanel();
            // Handling Click on "All" topics
            if (args.Position == 0)
            {
                // do not refresh as default topic is already selected
                return;
            }
            // Handling Click on other topic
            await RefreshDictionaryList();
        }

        /// <summary>
        /// Collapses the search field first, then opens the purchase screen.
        /// </summary>
        void OpenDictDetailsOrFullFeaturesFrg()
        {
            Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictLList_AllFeatures_Tap);
            mSearchView.Iconified = true;
            Dictionary.FeatureScreenProvider.OpenPurchaseScreen(new DictionaryDescription(SolvoVia.Dictionary.DictionaryName.Essential), NavigationActivity);
        }
        private bool mCardListMode;

        /// <summary>
        /// Routes query edits and submits to a list refresh.
        /// </summary>
        private class QueryTextListener : Utils.JavaInnerClasss<DictWordsListFrg>, SearchView.IOnQueryTextListener
        {
            public QueryTextListener(DictWordsListFrg outer) : base(outer)
            {

            }

            public bool OnQueryTextChange(string newText)
            {
                // Skips refreshes fired before the search view has been laid out.
                if (Outer.mSearchView.Width > 0)
                {
                    Refresh();
                }
                return true;
            }

            /// <summary>
            /// The progress bar appears before filtering and is hidden when the search completes.
            /// </summary>
            async void Refresh()
            {
                Outer.mProgressBar.Visibility = ViewStates.Visible;
                await Outer.RefreshDictionaryList();
            }

            /// <summary>
            /// A submit is handled exactly like a text change.
            /// </summary>
            public bool OnQueryTextSubmit(string query)
            {
                return OnQueryTextChange(query);
            }
        }

        /// <summary>
        /// Applies the current language filter whenever a language-change broadcast arrives, while
        /// the receiver is registered between OnStart and OnStop.
        /// </summary>
        private class LangChangedReceiver : BroadcastReceiver
        {
            private readonly DictWordsListFrg outer;

            public LangChangedReceiver(DictWordsListFrg outer)
            {
                this.outer = outer;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                outer.ChangeLangFilterForList();
            }
        }

        /// <summary>
        /// Tooltips show only while the dictionary page is visible. With no child screen on top,
        /// the unit indicator and filter tooltips are queued now. Otherwise only the anchor view is
        /// remembered.
        /// </summary>
        private void ShowItemTooltip(View mView)
        {
            if(MainActivityInstance == null || !MainActivityInstance.IsDictionaryVisible())
            {
                return;
            }
            if(ChildFragmentManager.BackStackEntryCount == 0)
            {
                OnboardingManager.NeedToShowTutorialPopup(new Onboarding.AndroidOnboardingItem(BaseOnboardingItem.Coursebook.UnitItemIndicator, mView));
                ShowFiltersTooltip();
            }
            else
            {
                mAnchorStatusIconView = mView;
            }
        }

        /// <summary>
        /// The anchor is the filter icon in both cases. The preference picks between the topics
        /// tooltip and the filter tooltip.
        /// </summary>
        private void ShowFiltersTooltip()
        {
            if (Mobile.Tools.Preferences.ShowDictionaryTopics())
            {
                OnboardingManager.NeedToShowTutorialPopup(new Onboarding.AndroidOnboardingItem(BaseOnboardingItem.Dictionary.TopicsButton, FilterIcon));
            }
            else
            {
                OnboardingManager.NeedToShowTutorialPopup(new Onboarding.AndroidOnboardingItem(BaseOnboardingItem.Dictionary.FilterButton, FilterIcon));
            }
        }

        /// <summary>
        /// A bilingual word opens Beolingus mode. In card-list mode, a word with exactly one sense
        /// opens that sense directly. Every other word opens the senses list. The progress bar is
        /// hidden on each path.
        /// </summary>
        private async void OnWordSelected(WordViewModel model)
        {
            Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictionarySearchResultTapped);
            mProgressBar.Visibility = ViewStates.Visible;
            if (model.IsBilingual)
            {
                await ShowBeolingusScreen(model);
                return;
            }
            else
            {
                if (mCardListMode && model.Model.uiSenses.Count == 1)
                {
                    var sense = new SenseViewModel(model.Model.uiSenses.FirstOrDefault());
                    OpenConcreteSenseScreen(sense);
                }
                else
                {
                    OpenSensesScreen(model);
                }
            }
            mProgressBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Looks up the gt panel views, excludes its texts from tap-word handling and attaches the
        /// touch handlers that swap languages and look up a tapped word.
        /// </summary>
        private void InitGTView(View rootView)
        {
            gtScrollView = rootView.FindViewById<ScrollView>(Resource.Id.google_translate_panel);
            gtTopText = rootView.FindViewById<TextView>(Resource.Id.user_input_tv);
            gtBottomText = rootView.FindViewById<TextView>(Resource.Id.output_tv);
            gtADStartText = rootView.FindViewById<TextView>(Resource.Id.auto_detect_start_tv);
            gtADEndText = rootView.FindViewById<TextView>(Resource.Id.auto_detect_end_tv);
            gtInstructionText = rootView.FindViewById<TextView>(Resource.Id.gt_instruction_label);
            gtADFlag = rootView.FindViewById<ImageView>(Resource.Id.auto_detect_flag);
            gtBottomFirstFlag = rootView.FindViewById<ImageView>(Resource.Id.output_flag);
            gtBottomSecondFlag = rootView.FindViewById<ImageView>(Resource.Id.output_second_flag);
            gtBottomSwipeFlags = rootView.FindViewById<ImageView>(Resource.Id.swipe_flags);
            gtADLayout = rootView.FindViewById<LinearLayout>(Resource.Id.auto_detect_container);
            gtFlagsLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.flags_view);
            translationServiceImageView = rootView.FindViewById<ImageView>(Resource.Id.translation_service_image);

            Dictionary.TapWordController.MarkAsTapIgnored(gtTopText);
            Dictionary.TapWordController.MarkAsTapIgnored(gtBottomText);
            Dictionary.TapWordController.MarkAsTapIgnored(gtInstructionText);

            SetInstructionLabel(WordTranslateResult.Success);

            SetAutoDetectView();

            // Swaps the languages only when the finger lifts and a second target language is set,
            // then translates again with the target forced.
            gtFlagsLayout.Touch += async (object sender, View.TouchEventArgs e) =>
            {
                if (e.Event.Action != MotionEventActions.Up)
                {
                    return;
                }
                if (mDictModel.SecondTargetLanguage == SolvoVia.Dictionaries.Language.NULL)
                {
                    return;
                }
                mDictModel.SwitchGTTargetLanguages();
                await TranslateByGoogle(false, true);
            };

            Utils.FontsUtil.applyCustomFont(gtTopText, Utils.FontsUtil.BaufraRegular);
            Utils.FontsUtil.applyCustomFont(gtBottomText, Utils.FontsUtil.BaufraRegular);

            // Removing the handler before adding it keeps exactly one handler on each view if this
            // method runs again. Both views share TopTextOnTouch.
            gtTopText.Touch -= TopTextOnTouch;
            gtTopText.Touch += TopTextOnTouch;

            gtBottomText.Touch -= TopTextOnTouch;
            gtBottomText.Touch += TopTextOnTouch;
        }

        /// <summary>
        /// Passed to mDictModel.TranslateByGoogle as the callback that redraws flags, texts, the
        /// instruction and the service image.
        /// </summary>
        private void ReloadGT()
        {
            ReloadBottomFlags();
            ReloadAutoDetecView();

            ReloadGTTextView(gtTopText, mSearchView.Query);
            ReloadGTTextView(gtBottomText, mDictModel.TranslatedText);

            // An empty translation switches the instruction to the request-word message.
            SetInstructionLabel(string.IsNullOrEmpty(mDictModel.TranslatedText) ? WordTranslateResult.RequestWord : WordTranslateResult.Success);

            UpdateTranslationServiceImage();
        }

        /// <summary>
        /// With a second target language set, the first flag shows it, the second flag shows the
        /// target language and the swap icon appears. Without one, only the first flag shows,
        /// holding the target language.
        /// </summary>
        private void ReloadBottomFlags()
        {
            gtBottomSecondFlag.SetImageDrawable(Utils.ImageUtils.GetFlagDrawableByFilePathName(Language.GetFlagImagePath(mDictModel.TargetLanguage), Context));
            gtBottomSecondFlag.Visibility = mDictModel.SecondTargetLanguage != SolvoVia.Dictionaries.Language.NULL ? ViewStates.Visible : ViewStates.Gone;
            gtBottomFirstFlag.SetImageDrawable(Utils.ImageUtils.GetFlagDrawableByFilePathName(Language.GetFlagImagePath(mDictModel.SecondTargetLanguage == SolvoVia.Dictionaries.Language.NULL ? mDictModel.TargetLanguage : mDictModel.SecondTargetLanguage), Context));
            gtBottomSwipeFlags.Visibility = mDictModel.SecondTargetLanguage == SolvoVia.Dictionaries.Language.NULL ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// The start text is built in three ways. Auto mode with a known language gives AutoDetect,
        /// " (" and the language name, and the end text shows. Auto mode with an unknown language
        /// gives AutoDetect followed by the name of NULL. A forced language gives just its name,
        /// with the end text hidden.
        /// </summary>
        private void ReloadAutoDetecView()
        {
            bool languageNotUnknown = mDictModel.UserInputLanguage != SolvoVia.Dictionaries.Language.NULL;
            var autoDetect = !mDictModel.ForcedSourceLanguage & languageNotUnknown ? Localized.Dictionary.AutoDetect + " (" : !mDictModel.ForcedSourceLanguage ? Localized.Dictionary.AutoDetect : string.Empty;
            gtADStartText.Text = autoDetect + Language.Create(mDictModel.UserInputLanguage).Name;
            gtADFlag.SetImageDrawable(Utils.ImageUtils.GetFlagDrawableByFilePathName(Language.GetFlagImagePath(mDictModel.UserInputLanguage), Context));
            gtADEndText.Visibility = mDictModel.ForcedSourceLanguage || mDictModel.UserInputLanguage == SolvoVia.Dictionaries.Language.NULL ? ViewStates.Invisible : ViewStates.Visible;
            gtADFlag.Visibility = mDictModel.UserInputLanguage == SolvoVia.Dictionaries.Language.NULL ? ViewStates.Gone : ViewStates.Visible;

        }

        private void SetAutoDetectView()
        {
            Utils.FontsUtil.applyCustomFont(gtADStartText, Utils.FontsUtil.BaufraRegular);
            Utils.FontsUtil.applyCustomFont(gtADEndText, Utils.FontsUtil.BaufraRegular);

            gtADStartText.SetTextColor(Utils.ColorExtensions.ToAndroidColor(Mobile.Tools.Colors.Blue));
            gtADEndText.SetTextColor(Utils.ColorExtensions.ToAndroidColor(Mobile.Tools.Colors.Blue));

            Dictionary.TapWordController.MarkAsTapIgnored(gtADStartText);
            Dictionary.TapWordController.MarkAsTapIgnored(gtADEndText);

            autoDetectDialog = new Dictionary.AutoDetectLanguageSelectionDialog();

            // Choosing a language in the dialog sets it as the input language and translates again
            // with the input language forced.
            autoDetectDialog.AutoDetectLanguageSelected += async (SolvoVia.Dictionaries.Language language) =>
            {
                mDictModel.UserInputLanguage = language;
                await TranslateByGoogle(true);
            };

            // Reacts to any touch action. The IsShown flag keeps a touch sequence from opening the
            // dialog more than once.
            gtADLayout.Touch += (object sender, View.TouchEventArgs e) =>
            {
                if (autoDetectDialog.IsShown)
                {
                    return;
                }

                autoDetectDialog.IsShown = true;
                autoDetectDialog.LanguageViewModel = LanguagesViewModel;
                Utils.Utils.HideKeyboard(View);
                autoDetectDialog.Show(FragmentManager, null);
            };

        }

        private async Task UpdateTranslationServiceImage()
        {
            var imagePath = await mDictModel.GetServiceImageFile(Utils.Utils.GetDeviceScreenResulotion(Activity));
            Utils.ImageUtils.SetAdjustedBitmapFromFileOrFromCache(translationServiceImageView, imagePath, false);
        }

        /// <summary>
        /// A Success result gets the green-background border and the instruction text colour. Every
        /// other result gets the plain border with black text. Results not listed in the switch
        /// change only these colours and leave the text as it was.
        /// </summary>
        private void SetInstructionLabel(WordTranslateResult result, SolvoVia.Dictionaries.Language language = SolvoVia.Dictionaries.Language.NULL)
        {
            gtInstructionText.SetBackgroundDrawable(result == WordTranslateResult.Success ? Resources.GetDrawable(Resource.Drawable.yellow_rounded_greenbg_border) : Resources.GetDrawable(Resource.Drawable.yellow_rounded_border));
            gtInstructionText.SetTextColor(result == WordTranslateResult.Success ? Utils.ColorExtensions.ToAndroidColor(Mobile.Tools.Colors.Dictionary.GTInstructionTextColor) : Utils.ColorExtensions.ToAndroidColor(Mobile.Tools.Color.FromRGB(0, 0, 0, 255)));
            Utils.FontsUtil.applyCustomFont(gtInstructionText, Utils.FontsUtil.BaufraMedium);

            switch (result)
            {
                case WordTranslateResult.Success:
                    SetSuccesInstructionLabelState();
                    break;
                case WordTranslateResult.RequestWord:
                    SetRequestWordInstructionLabelState();
                    break;
                case WordTranslateResult.AddToDictionary:
                    SetAddLanguageInstructionLabelState(language);
                    break;
                case WordTranslateResult.NotSupported:
                    SetNotSupportedInstructionLabelState();
                    break;
            }
        }

        private void SetSuccesInstructionLabelState()
        {
            gtInstructionText.Text = Localized.Dictionary.ClickOnAnIndividualWord;
        }

        private void SetNotSupportedInstructionLabelState()
        {
            gtInstructionText.Text = Localized.Dictionary.DontHaveThisLanguageYet;
        }

        /// <summary>
        /// The language name is highlighted from its first position in the formatted message.
        /// </summary>
        private void SetAddLanguageInstructionLabelState(SolvoVia.Dictionaries.Language language)
        {
            var languageName = Language.Create(language).Name;
            var instructionStr = string.Format(Localized.Dictionary.ToLookUpThisWordAddLanguage, languageName);
            gtInstructionText.Text = instructionStr;
            Utils.TextViewUtil.HighlightTextRangeWithAnimation(languageName, gtInstructionText, new Range(instructionStr.IndexOf(languageName), languageName.Length), SolvoVia.CoreFeedbackApi.Exercise.HighlightingColor.Red, null);
        }

        /// <summary>
        /// Builds a bold title, the part of the full message that lies between the title and the
        /// button title, a clickable button title, and a final period. Example: with a full message
        /// "No words. Try: Request." and a 9-character title, the button title found at index 15
        /// yields the middle part " Try: ".
        /// </summary>
        private void SetRequestWordInstructionLabelState()
        {

            var noWordsFoundInDictionary = Localized.Dictionary.NoWordsFoundFull;
            var clickableInstrustionStr = Utils.TextViewUtil.CreateClickableSpan(Localized.Dictionary.RequestWordButtonTitle, Activity, (View v) =>
            {
                ShowRequestWordInputDialog();
            });
            var noWordsFound = new SpannableString(Localized.Dictionary.NoWordsFoundTitle);

            noWordsFound.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, Localized.Dictionary.NoWordsFoundTitle.Length, SpanTypes.InclusiveExclusive);

            var noWordsFoundMyDictionary = noWordsFoundInDictionary.Substring(Localized.Dictionary.NoWordsFoundTitle.Length, noWordsFoundInDictionary.IndexOf(Localized.Dictionary.RequestWordButtonTitle) - Localized.Dictionary.NoWordsFoundTitle.Length);

            gtInstructionText.TextFormatted = TextUtils.ConcatFormatted(noWordsFound, new SpannableString(noWordsFoundMyDictionary), clickableInstrustionStr, new SpannableString("."));
            // Without LinkMovementMethod the clickable span would not receive taps.
            gtInstructionText.MovementMethod = new LinkMovementMethod();
        }

        /// <summary>
        /// On finger-up, maps the touch point to a character offset and looks up the word there
        /// when the offset falls inside the text. The event is consumed on finger-up even when no
        /// word is hit.
        /// </summary>
        void TopTextOnTouch(object sender, View.TouchEventArgs args)
        {
            if (args.Event.Action == MotionEventActions.Up)
            {
                var textView = sender as TextView;
                var index = Utils.TextViewUtil.GetOffsetForPosition(textView, args.Event.GetX(), args.Event.GetY());
                if (index >= 0 && !String.IsNullOrEmpty(textView.Text) && index < textView.Text.Length)
                {
                    TapWord(index, textView);
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// Clears old highlights and finds the tapped word by counting spaces before the offset. It
        /// then asks the model for a sense in the language of the tapped view, highlights the word
        /// green or red, and opens the senses screen on success.
        /// </summary>
        private void TapWord(int index, TextView sender)
        {
            Utils.Utils.HideKeyboard(View);

            ReloadGTTextView(gtTopText);
            ReloadGTTextView(gtBottomText);

            // Example: in "red big car", offset 5 has one space before it, so the word index is 1
            // and the word is "big", starting at offset 4. Tapping the space at offset 3 counts no
            // spaces and selects "red".
            int wordIndex = sender.Text.Substring(0, index).ToCharArray().Where(s => s == emptyChar).Count();

            var word = sender.Text.Split(emptyChar)[wordIndex];
            var wordOffset = wordIndex == 0 ? 0 : sender.Text.Substring(0, index).LastIndexOf(emptyChar) + 1;

            mDictModel.SetGTFilterString(word);

            // Words in the top view use the input language, and words in the bottom view use the
            // target language.
            var language = sender == gtTopText ? mDictModel.UserInputLanguage : mDictModel.TargetLanguage;
            MobileBackend.DictionaryApi.UiPattern uiPattern = null;
            var result = mDictModel.TryGetSense(word, language, out uiPattern);
            Utils.TextViewUtil.HighlightTextRangeWithAnimation(word, sender, new Range(wordOffset, word.Length), result == WordTranslateResult.Success ? SolvoVia.CoreFeedbackApi.Exercise.HighlightingColor.Green : SolvoVia.CoreFeedbackApi.Exercise.HighlightingColor.Red, null);

            SetInstructionLabel(result, language);
            if (result == WordTranslateResult.Success)
            {
                Activity.RunOnUiThread(() =>
                {
                    var wordViewModel = mDictModel.GetGTWordViewModel(uiPattern);
                    OpenSensesScreen(wordViewModel);
                });
            }
        }

        /// <summary>
        /// Resets the view to a plain SpannableString of its own text, which drops any highlight
        /// spans. With null text, the current text is kept.
        /// </summary>
        private void ReloadGTTextView(TextView textView, string text = null)
        {
            if (text != null) textView.Text = text;
            var tvContents = new SpannableString(textView.Text);
            textView.TextFormatted = tvContents;
        }

        /// <summary>
        /// Shows the no-results panel when nothing was found, hides progress and the gt panel,
        /// rebinds the adapter to mDictModel and redraws the list.
        /// </summary>
        private void SearchPortionLoadingComplete(object sender, EventArgs args)
        {
            if (mDictModel.WordsNotFound())
            {
                SetUpNoWordsFound();
            }

            mNothingFoundView.Visibility = mDictModel.WordsNotFound() ? ViewStates.Visible : ViewStates.Gone;
            mProgressBar.Visibility = ViewStates.Gone;

            UpdateGTState(false);

            mAdapter.DataSet = mDictModel;
            mAdapter.NotifyDataSetChanged();
            // The list gets an explicit height of item count times rowHeight, for example 7 items
            // times 200 gives 1400. The parent must be a RelativeLayout for the width lookup.
            mRecyclerView.LayoutParameters = new RelativeLayout.LayoutParams((mRecyclerView.Parent as RelativeLayout).Width, mAdapter.ItemCount * rowHeight);
        }

        private async void OnChangeActiveLanguages(object sender, Mobile.Core.ViewModel.Dictionary.LanguagesViewModel languagesViewModel)
        {
            Utils.FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.DictionaryLanguageChanged);

            RefreshSelectedLanguages(languagesViewModel);
            ChangeLangFilterForList();

            // Needed for the case when search panel was open when we applied language filter
            // by the gt container isn't closed yet.
            bool isGTPanelVisible = gtScrollView.Visibility == ViewStates.Visible;
            if (isGTPanelVisible && !mCardListMode)
            {
                UpdateGTState(true);
                await TranslateByGoogle();
            }
        }

        /// <summary>
        /// Pushes the selected languages into the model. The list is rebound and filtered again
        /// only when the model reports that the languages changed.
        /// </summary>
        private void ChangeLangFilterForList()
        {
            if (mDictModel == null || LanguagesViewModel == null)
            {
                return;
            }

            mDictModel.SetFilterLanguages(LanguagesViewModel.SelectedModels);

            if (mDictModel.IsLanguagesChanged)
            {
                mAdapter.SetNewDataSet(mDictModel, false);

                Activity?.RunOnUiThread(async () =>
                {
                    mProgressBar.Visibility = ViewStates.Visible;
                    await RefreshDictionaryList();
                });
            }
        }

        /// <summary>
        /// Rows backed by an external dictionary go to the gt translation. Other rows remember
        /// their position for a later single-row redraw, fetch the word and open it. A position
        /// outside the model list skips the external check and takes the second path.
        /// </summary>
        private async void ClickOnWord(int pos)
        {
            if (mDictModel != null && mDictModel.Models.Count > pos && mDictModel.Models[pos].externalDictionary)
            {
                await TranslateByGoogle();
            }
            else
            {
                mPendingUpdateItem = pos;
                var model = mAdapter.GetModel(pos);
                // In card-list mode, taps on rows in practice view mode are ignored.
                if (GetCardListMode() && model.IsPracticeViewMode)
                {
                    return;
                }
                await model.FetchAsync();
                OnWordSelected(model);
                mSearchView.ClearFocus();
            }
        }

        /// <summary>
        /// Raises the progress bar above the other views while translating. On success the gt panel
        /// is shown. If translation throws, the no-results panel shows the online-search message
        /// and both the gt panel and the list are hidden.
        /// </summary>
        private async Task TranslateByGoogle(bool forceinputLanguage = false, bool forceTargetLanguage = false)
        {
            // Prevent clicks during operation.
            mProgressBar.BringToFront();
            mProgressBar.Visibility = ViewStates.Visible;
            try
            {
                await mDictModel.TranslateByGoogle(ReloadGT, forceinputLanguage, forceTargetLanguage);
                UpdateGTState(true);
            }
            catch (System.Exception)
            {
                SetUpNoWordsFound(true);
                mNothingFoundView.Visibility = ViewStates.Visible;
                UpdateGTState(false);
                mRecyclerView.Visibility = ViewStates.Gone;
            }
            mProgressBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Looks up and styles the no-results views and excludes their labels from tap-word
        /// handling. mNothingFoundView and labelCheckSpelling are set here.
        /// </summary>
        private void SetupNoWordsFoundView()
        {
            var mNothingFoundLabel = mRootView.FindViewById<TextView>(Resource.Id.label_nothing_found);
            mNothingFoundLabel.Text = Localized.Dictionary.FoundNoWords;
            Android.Core.Sources.Screens.Dictionary.TapWordController.MarkAsTapIgnored(mNothingFoundLabel);
            Utils.FontsUtil.applyCustomFont(mNothingFoundLabel, Utils.FontsUtil.BaufraDemibold);
            labelCheckSpelling = mRootView.FindViewById<TextView>(Resource.Id.label_check_spelling);
            Utils.FontsUtil.applyCustomFont(labelCheckSpelling, Utils.FontsUtil.BaufraMedium);

            Dictionary.TapWordController.MarkAsTapIgnored(labelCheckSpelling);
            mNothingFoundView = mRootView.FindViewById(Resource.Id.noresults_panel);
        }

        /// <summary>
        /// With request-word enabled, the label gets a title, a space and a clickable request link;
        /// the title asks for a connection after a failure and suggests checking spelling
        /// otherwise. With it disabled, the label gets a plain hint about spelling or filters.
        /// </summary>
        private void SetUpNoWordsFound(bool onError = false)
        {
            if (Mobile.Tools.Preferences.IsRequestWordEnabled())
            {
                var requestWordTitle = onError ? Localized.Dictionary.ConnectToTheInternerToSearchOnline : Localized.Dictionary.CheckSpelling;
                var requestWordClickableTitle = Utils.TextViewUtil.CreateClickableSpan(Localized.Dictionary.RequestWordButtonTitle, Activity, (View v) =>
                {
                    ShowRequestWordInputDialog();
                });
                labelCheckSpelling.TextFormatted =
                    TextUtils.ConcatFormatted(new SpannableString(requestWordTitle),
                    new SpannableString(" "),
                    requestWordClickableTitle);
                labelCheckSpelling.MovementMethod = new LinkMovementMethod();
            }
            else
            {
                labelCheckSpelling.Text = Localized.Dictionary.CheckSpellingOrFilters;
            }
        }

        /// <summary>
        /// The input starts with the current query, and its left padding is quadrupled. A submit
        /// sends the text through mDictModel and then shows a confirmation.
        /// </summary>
        private void ShowRequestWordInputDialog()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            EditText et = new EditText(Context);
            et.Text = mSearchView.Query;
            et.SetPadding(et.PaddingLeft * 4, et.PaddingTop, et.PaddingRight, et.PaddingBottom);

            builder.SetTitle(Localized.Dictionary.RequestWordTitle).
                    SetMessage(Localized.Dictionary.RequestWordSpellingAlert).
                    SetView(et).
                    SetPositiveButton(Localized.Common.Button.Submit, async (sender, args) =>
                    {
                        await mDictModel?.RequestWord(et.Text);
                        ShowRequestWordDialog(Localized.Dictionary.RequestWordFinishedAlert);
                    }).
                    SetNegativeButton(Localized.Common.Button.Cancel, (sender, args) => { });

            AlertDialog alert = builder.Create();

            et.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                // The submit button is enabled only while the input holds text. This handler runs
                // only on edits, so the button keeps its default state until the first change.
                alert.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrEmpty(et.Text);
            };
            alert.Show();
        }

        /// <summary>
        /// Simple message dialog. Its neutral button only closes the dialog.
        /// </summary>
        private void ShowRequestWordDialog(string message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Localized.Dictionary.RequestWordTitle);

            builder.SetMessage(message);
            builder.SetNeutralButton(Localized.Common.Button.Ok, (sender, e) => { });
            builder.Show();
        }

        /// <summary>
        /// Runs Init through InitBeolingusMode and then hides the progress bar that OnWordSelected
        /// showed.
        /// </summary>
        private async Task ShowBeolingusScreen(WordViewModel model)
        {
            await InitBeolingusMode(model);

            mProgressBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// When opened from a units overview, this fragment becomes the target with the
        /// ConcreteItem code. The navigation bar is shown only outside card-list mode.
        /// </summary>
        private void OpenConcreteSenseScreen(SenseViewModel sense)
        {
            var frg = GetConcreateSenseFrg(sense);
            if (TargetFragment is Home.UnitsOverviewFrg)
            {
                frg.SetTargetFragment(this, (int)RequestCodes.ConcreteItem);
            }
            frg.ShowNavigationBar = !mCardListMode;
            NavigationActivity.PushFragment(frg);
        }

        /// <summary>
        /// Reusing the adapter's data set keeps one model shared between the adapter and this
        /// fragment. A new model is created only when the adapter has none.
        /// </summary>
        DictionaryViewModel CreateDictionaryModel()
        {
            if (mAdapter.DataSet == null)
                return new DictionaryViewModel();

            return mAdapter.DataSet;
        }
    }
}
