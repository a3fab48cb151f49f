/*
 * Shows the dictionary senses of one word: a header with the word, its flag, a keyword mark, an
 * audio button and clickable part-of-speech labels, then a strip of dictionary tabs and a list of
 * senses. The word model comes from GetInstance, or is rebuilt from JSON in Arguments when Android
 * recreates the fragment, and OnCreate turns it into a SensesViewModel through a factory.
 * OnCreateView wires the views and starts Init, which fetches the data before it formats the
 * labels and builds the tabs. The tab selection that InitTabsAdapter makes is what first hands the
 * model to SensesAdapter; every later selection filters the model and refreshes the banner, the
 * empty placeholder and the locked panel. Rows bind asynchronously behind a per-holder counter,
 * and the practice switch broadcasts the same activation-change action that this fragment's
 * receiver is registered for between OnStart and OnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Onboarding;
using Android.Core.Sources.Screens.Home.RecyclerViewUtils;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Widgets;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using SolvoVia.Dictionary;
using Java.Lang;
using MobileBackend.DictionaryApi;
using Plugin.InAppBilling;
using View = Android.Views.View;
using Uri = Android.Net.Uri;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using Color = Android.Graphics.Color;
using XamColor = Mobile.Tools.Color;
using FirebaseEvents = Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent;
using Mobile.Banners;
using Mobile.Core.ViewModel;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Onboarding;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class SensesListFragment : FragmentDisp
    {
        /// <summary>
        /// Log tag used for the tab-selection debug message.
        /// </summary>
        const string                    Tagg                               = "DictSensesListFrg";
        /// <summary>
        /// Bundle key that SetModel writes the word's model to as JSON and that OnCreate reads back
        /// when the fragment is recreated without mWordModel.
        /// </summary>
        const string                    UI_PATTERN                         = "UI_PATTERN";
        const string                    TabPosKey                          = "dict_tab_pos";
        
        /// <summary>
        /// Created in OnCreate from the word model. Tab selection filters this same instance in
        /// place, and that instance is what SensesAdapter holds.
        /// </summary>
        SensesViewModel                 mSensesModel;
        /// <summary>
        /// Set by SetModel or rebuilt in OnCreate. While it is null, OnCreateView returns the bare
        /// layout and nothing else is wired.
        /// </summary>
        WordViewModel                   mWordModel;

        AudioPlaybackBtn                mAudioPlayback;
        
        ImageView                       mFlag;
        TextView                        mPartOfSpeech;
        RecyclerView                    mSensesList;
        SensesAdapter                   mSensesAdapter;
        RecyclerView                    mTabsList;
        TabsAdapter                     mTabsAdapter;
        TextView                        mWord;
        ImageButton                     mWikipediaButton;
        View                            mSensesLockedLayout;
        TextView                        mSensesLockedText;
        TextView                        mSensesLockedButton;
        TrialBannerView                 mBanner;
        TextView                        mNoSensesPlaceholder;
        ImageView                       mIsKeyword;
        View                            mProgressBar;
        
        /// <summary>
        /// Created in OnCreate so that it exists before OnStart registers it for
        /// ACTIVATION_CHANGED_TAG.
        /// </summary>
        HomeFrgBase.ActivationChangeReceiver mReceiver;

        /// <summary>
        /// Must run after FetchSenses and after mSensesAdapter exists: SelectPosition fires
        /// OnPositionSelected at once, and that first call is what gives the senses adapter its
        /// data set.
        /// </summary>
        void InitTabsAdapter()
        {
            mTabsAdapter = new TabsAdapter(mSensesModel.GetTabList())
            {
                OnPositionSelected = position =>
                {
                    Log.Debug(Tagg, "# Dictionary tab position selected: " + position);
                    // Filter narrows the model to the chosen tab, and the adapter is then pointed
                    // at that same model, so the list shows only that tab's senses.
                    mSensesModel.Filter(position);
                    mSensesAdapter.SetNewDataSet(mSensesModel);
                    mSensesAdapter.NotifyDataSetChanged();
                    UpdateBannerView(position);
                    // ItemCount is read after the new data set is in place, so a tab with zero
                    // senses shows the placeholder.
                    ShowNoSensesPlaceholder(mSensesAdapter.ItemCount == 0);
                    // Runs after UpdateBannerView because, when the dictionary is locked, it hides
                    // the banner that may have just been set. The filtered count becomes the
                    // number in the locked message.
                    ShowLockedSensesTab(!mSensesModel.IsDictionaryUnlocked, mSensesAdapter.ItemCount);
                }
            };
            mTabsList.SetAdapter(mTabsAdapter);

            // With two or more tabs the model picks the starting tab. With one tab or none,
            // position 0 is still selected so the list gets its data, and the strip is hidden.
            if (mTabsAdapter.ItemCount > 1)
            {
                mTabsAdapter.SelectPosition(mSensesModel.GetInitSelectedIndex);
            } else
            {
                mTabsAdapter.SelectPosition(0);
                mTabsList.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Goes through the protected constructor, so the model is both kept in the field and
        /// serialized into Arguments.
        /// </summary>
        public static SensesListFragment GetInstance(WordViewModel wordModel)
        {
            return new SensesListFragment(wordModel);
        }
        
        /// <summary>
        /// Android recreates fragments through this constructor. mWordModel is then null, and
        /// OnCreate rebuilds it from Arguments.
        /// </summary>
        public SensesListFragment() {}
        protected SensesListFragment(WordViewModel wordModel)
        {
            SetModel(wordModel);
        }

        /// <summary>
        /// The JSON copy in Arguments lets a recreated fragment build a new WordViewModel from the
        /// UiPattern. That rebuilt model gets IndexPath.Zero, not the caller's index path.
        /// </summary>
        public void SetModel(WordViewModel wordModel)
        {
            Bundle b = new Bundle();
            b.PutString(UI_PATTERN, Json.SerializeSimple(wordModel.Model));
            Arguments = b;
            
            mWordModel         = wordModel;
        } 

        public MainActivity MainActivity => Activity as MainActivity;

        /// <summary>
        /// Runs when the user comes back to this screen. It refetches the senses and then rebinds
        /// every row, so rows show whatever state the model now holds. It is async void, so the
        /// base class does not wait for the fetch.
        /// </summary>
        public override async void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            OnboardingManager.PageDidPresentATooltip = false;
            await mSensesModel.FetchSenses();
            RefreshPurchaseState();
        }

        /// <summary>
        /// This method and RefreshSensesList only rebind every row. Each bind rereads lock and
        /// practice state from the model.
        /// </summary>
        public void RefreshPurchaseState()
        {
            mSensesAdapter.NotifyDataSetChanged();
        }

        public void RefreshSensesList()
        {
            mSensesAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Does something only when the parent fragment is a DictWordsListFrg.
        /// </summary>
        public void RefreshAdapterForCardList()
        {
            (ParentFragment as DictWordsListFrg)?.RefreshAdapter();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Clears the tooltip flag on creation, and again in DidAppearFromBackStack, so this
            // page starts as not having shown a tooltip.
            OnboardingManager.PageDidPresentATooltip = false;

            if (Arguments != null)
            {
                // A fragment made by GetInstance already has mWordModel. Only a system-recreated
                // one rebuilds it from the bundle.
                if (mWordModel == null)
                {
                    UiPattern uiPattern = 
                        BundleJsonHelper.ExtractObjectOrHandleNull<UiPattern>(Arguments, UI_PATTERN, this);
                    // If the JSON cannot be restored, mWordModel stays null, and OnCreateView then
                    // returns the layout unwired.
                    if (uiPattern == null)
                        return;
                    mWordModel = new WordViewModel(uiPattern, IndexPath.Zero);
                }
                // The factory picks the SensesViewModel subtype from the raw model. Init later
                // casts the result to SingleTabSensesViewModel.
                mSensesModel = SensesViewModelFactory.GetSensesVieModel(mWordModel.Model);
            }
            mReceiver = new HomeFrgBase.ActivationChangeReceiver(this);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.dictionary_senses_list, container, false);
            v.ConsumeAllClicks();
            // A null model means restoring failed. Nothing below runs, including Init.
            if (mWordModel == null)
                return v;
            mTabsList = v.FindViewById<RecyclerView>(Resource.Id.dictionaries_tab_list);
            mTabsList.SetLayoutManager(new LinearLayoutManager(Activity, (int) Orientation.Horizontal, false));
            mTabsList.ScrollBarStyle = ScrollbarStyles.InsideOverlay;
            mTabsList.HasFixedSize = true;
            mTabsList.AddItemDecoration(new SpacesItemDecoration(Resources.DisplayMetrics, -1));

            mSensesList = v.FindViewById<RecyclerView>(Resource.Id.senses_list);
            mSensesList.SetLayoutManager(new LinearLayoutManager(Activity, (int) Orientation.Vertical, false));
            // Starts with a null data set, so ItemCount is 0 until the first tab selection in
            // InitTabsAdapter supplies the model.
            mSensesAdapter = new SensesAdapter(null, this, ShowItemTooltip);
            mSensesList.SetAdapter(mSensesAdapter);

            mNoSensesPlaceholder = v.FindViewById<TextView>(Resource.Id.senses_empty_placeholder);
            FontsUtil.applyCustomFont(mNoSensesPlaceholder, FontsUtil.BaufraRegular);
            mNoSensesPlaceholder.Text = Localized.Dictionary.NoSenses;

            mSensesLockedLayout = v.FindViewById(Resource.Id.senses_locked_layout);
            mSensesLockedLayout.ConsumeAllClicks();
            mSensesLockedText = v.FindViewById<TextView>(Resource.Id.senses_locked_text);
            FontsUtil.applyCustomFont(mSensesLockedText, FontsUtil.BaufraDemibold);
            mSensesLockedButton = v.FindViewById<TextView>(Resource.Id.senses_locked_button);
            FontsUtil.applyCustomFont(mSensesLockedButton, FontsUtil.BaufraDemibold);
            // Reads the selected tab's dictionary at tap time, so the purchase screen matches the
            // tab currently shown.
            mSensesLockedButton.Click += (sender, args) =>
                OpenDictDetailsOrFullFeaturesFrg(mSensesModel.GetSelectedDictionaryType);

            mFlag                   = v.FindViewById<ImageView>(Resource.Id.flag);
            mWikipediaButton        = v.FindViewById<ImageButton>(Resource.Id.btn_wikipedia);
            mWord                   = v.FindViewById<TextView>(Resource.Id.word);
            mPartOfSpeech          = v.FindViewById<TextView>(Resource.Id.part_of_speech);            
            mIsKeyword              = v.FindViewById<ImageView>(Resource.Id.word_is_keyword);
            FontsUtil.applyCustomFont(mWord, FontsUtil.BaufraDemibold);
            FontsUtil.applyCustomFont(mPartOfSpeech, FontsUtil.BaufraMedium);
            
            mAudioPlayback          = v.FindViewById<AudioPlaybackBtn>(Resource.Id.audio_btn);
            // Passes null when the host activity is not an InitializerActivity.
            mAudioPlayback.SetSoundHelper((Activity as InitializerActivity)?.GetSoundHelper());
            mAudioPlayback.Click    += AudioPlaybackOnClick;
            
            mProgressBar = v.FindViewById<View>(Resource.Id.progress);
            
            mBanner = v.FindViewById<TrialBannerView>(Resource.Id.banner);
            // Taps on the banner body and on its button take the same path.
            mBanner.onBodyClick = OnBannerClick;
            mBanner.onButtonClick = OnBannerClick;
            
            SetNavigationBarHidden(false);
            SetNavigationBarTitle(Localized.Dictionary.ScreenTitle);
            // Init is async void and returns at its first await. This method therefore returns
            // while data is still loading and the progress bar is showing.
            Init();
            return v;
        }
        
        /// <summary>
        /// Called from Init after the fetch. The button is visible only when the model has a
        /// non-empty URL, and a tap reads the URL at that moment and opens it with an ACTION_VIEW
        /// intent.
        /// </summary>
        void SetupWikipediaButton()
        {
            bool needShow = !string.IsNullOrEmpty(mSensesModel.WikipediaUrl);
            mWikipediaButton.Visibility = needShow ? ViewStates.Visible : ViewStates.Gone;

            mWikipediaButton.Click += (sender, args) =>
            {
                Intent i = new Intent(Intent.ActionView);
                i.SetData(Uri.Parse(mSensesModel.WikipediaUrl));
                StartActivity(i);
            };
        }
        
        public override async void OnStart()
        {
            base.OnStart();
            // Registration is paired with OnStop, so the receiver gets broadcasts only while the
            // fragment is started.
            Activity.RegisterReceiver(mReceiver, new IntentFilter(HomeFrgBase.ACTIVATION_CHANGED_TAG));
        }

        public override void OnStop()
        {
            base.OnStop();
            Activity.UnregisterReceiverSafe(mReceiver);
        }

        /// <summary>
        /// Only tab 0 can show a banner. The locked-dictionary banner counts only when the
        /// dictionary is also locked, and the bottom banner is set only when it is needed and the
        /// locked one is not. Example: on tab 0 with the bottom banner needed and the dictionary
        /// unlocked, the bottom banner is set. On tab 0 with a locked dictionary whose locked
        /// banner is needed, the banner is hidden.
        /// </summary>
        void UpdateBannerView(int tabPos)
        {
            if (tabPos != 0)
            {
                mBanner.Visibility = ViewStates.Gone;
                return;
            }
            
            var isPositionOnedbanner          = FreemiumBannerViewModel.BannerNeeded(BannerPosition.SensesScreen_LockedDictionary,
                                                new DictionaryDescription(mSensesModel.GetSelectedDictionaryType)) && !mSensesModel.IsDictionaryUnlocked;
            var isPositionTwobanner           = FreemiumBannerViewModel.BannerNeeded(BannerPosition.SensesScreen_Bottom,
                                                new DictionaryDescription(mSensesModel.GetSelectedDictionaryType));
            
            if(isPositionTwobanner && !isPositionOnedbanner)
            {
                // The banner is first created with an add-to-practice description and empty
                // strings. The next line replaces the purchase description according to the banner
                // type.
                var bannerModel                   = FreemiumBannerViewModel.Create(BannerPosition.SensesScreen_Bottom, new AddToPracticeDescription(), "", "");

                // Every banner type other than WordsLimitExceeded is given the Essential
                // dictionary as its purchase target. A words-limit banner keeps an add-to-practice
                // description.
                bannerModel.PurchaseDescription = bannerModel.BannerType != Banner.WordsLimitExceeded ? new DictionaryDescription(DictionaryName.Essential) : (PurchaseDescription) new AddToPracticeDescription();
                mBanner.SetFreemiumBannerModel(bannerModel);
            }
            else
            {
                mBanner.Visibility = ViewStates.Gone;
            }
        }
        
        /// <summary>
        /// Logs the banner tap, then opens the purchase screen for the dictionary of the selected
        /// tab.
        /// </summary>
        private void OnBannerClick()
        {
            FirebaseEventLogger.LogEvent(FirebaseEvents.BannerSensesViewTapped);
            OpenDictDetailsOrFullFeaturesFrg(mSensesModel.GetSelectedDictionaryType);
        }

        /// <summary>
        /// Fills the header from the word model before any await, so those views show at once. The
        /// part-of-speech labels, the Wikipedia button and the tabs all depend on fetched data, so
        /// they come after the try block; an error return skips them.
        /// </summary>
        async void Init()
        {
            mWord.Text                  = mWordModel.WordText;
            // Cleared here and filled after the fetch by HyperTextViewBuilder.
            mPartOfSpeech.Text          = "";
            mIsKeyword.Visibility       = mWordModel.IsKeyword ? ViewStates.Visible : ViewStates.Gone;
            mFlag.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(mWordModel.FlagImageFile.Path, Activity));
            // The audio button is shown only for English words.
            mAudioPlayback.Visibility = mWordModel.IsEnglish ? ViewStates.Visible : ViewStates.Gone;

            // The progress bar is hidden in finally, so a failed fetch does not leave it spinning.
            // A failed fetch shows an error dialog and leaves the screen unfilled.
            mProgressBar.Visibility = ViewStates.Visible;
            try
            {
                // The fetches run in sequence. FetchSenses starts only after FetchAsync has
                // completed without throwing.
                await mSensesModel.FetchAsync();
                await mSensesModel.FetchSenses();
            }
            catch (System.Exception exp)
            {
                Android.Core.Sources.Utils.Utils.ShowExceptionHandledDlg(exp, Activity);
                return;
            }
            finally
            {
                mProgressBar.Visibility = ViewStates.Gone;
            }

            // The cast requires the factory to have returned a SingleTabSensesViewModel, the same
            // type the label click handler below casts to.
            var wordPartosOfSpeeches = ((SingleTabSensesViewModel) mSensesModel).WordPOSes.ToArray();
            // The tutorial for the part-of-speech label is requested only when there are two or
            // more parts of speech, which is also when HyperTextViewBuilder turns them into links.
            if (wordPartosOfSpeeches.Length > 1)
            {
                OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(BaseOnboardingItem.Dictionary.SensesPOSLabel, mPartOfSpeech));
            }

            // A tap on a label finds that part of speech's section and its row-0 sense, then
            // scrolls that adapter position to the top. Example: if "verb" is section 1 and
            // IndexPath(1,0) is at index 4 in ViewModels, position 4 is scrolled to offset 0.
            HyperTextViewBuilder.FormatText(mPartOfSpeech, wordPartosOfSpeeches, item =>
                {
                    var section = ((SingleTabSensesViewModel) mSensesModel).SectionIndex(item);
                    var sense = mSensesModel.ViewModels.First(x => x.IndexPath.Equals(IndexPath.Create(section, 0)));
                    var ind = mSensesModel.ViewModels.IndexOf(sense);
                    var manager = (mSensesList.GetLayoutManager() as LinearLayoutManager);
                    manager.ScrollToPositionWithOffset(ind, 0);
                }
            );
            // Tabs are built last, because selecting the first tab is what fills the senses list.
            SetupWikipediaButton();
            InitTabsAdapter();
        }

        /// <summary>
        /// Pushes a new senses screen for another word on top of this one.
        /// </summary>
        private void OnWordSelected(WordViewModel model)
        {
            var senesesListFrg = GetInstance(model);
            NavigationActivity.PushFragment(senesesListFrg);
        }

        /// <summary>
        /// Wraps the same raw model in a new SenseViewModel and pushes a SenseFragment with this
        /// fragment as its target.
        /// </summary>
        private void OnSenseSelected(SenseViewModel model)
        {
            var senseFrg = Android.Core.Sources.Screens.Dictionary.SenseFragment
                        .getInstance(new SenseViewModel(model.Model), true);
            senseFrg.SetTargetFragment(this, 405);
            NavigationActivity.PushFragment(senseFrg);
        }

        /// <summary>
        /// The locked panel and the list are shown one at a time. When the panel shows, the banner
        /// is hidden and the count goes into the message; for 12 senses the localized format
        /// receives 12. When the panel is hidden, the banner is left as it is.
        /// </summary>
        private void ShowLockedSensesTab(bool visible, int sensesCount)
        {
            mSensesLockedLayout.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            mSensesList.Visibility = !visible ? ViewStates.Visible : ViewStates.Gone;
            if (visible)
            {
                mBanner.Visibility = ViewStates.Gone;
                mSensesLockedText.Text = string.Format(Localized.Dictionary.SensesCountInFullDictionary, sensesCount);
                mSensesLockedButton.Text = Localized.Dictionary.BuyDictionary.ToUpper();
            }
        }
        
        private void ShowNoSensesPlaceholder(bool visible)
        {
            mNoSensesPlaceholder.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Used by the locked panel button, the banners and the locked rows. It logs the buy tap
        /// and opens the purchase screen for the given dictionary.
        /// </summary>
        void OpenDictDetailsOrFullFeaturesFrg(DictionaryName origin)
        {
            FirebaseEventLogger.LogEvent(FirebaseEvents.SensesScreenBuyDictionaryTap);
            FeatureScreenProvider.OpenPurchaseScreen(new DictionaryDescription(origin), NavigationActivity);
           
        }
        /// <summary>
        /// Activity is captured before Task.Run, so the background work uses the activity from tap
        /// time. PlayAudio gets a callback that receives the audio file and a TextToSpeeh bound to
        /// that activity.
        /// </summary>
        void AudioPlaybackOnClick(object sender, EventArgs eventArgs)
        {
            FirebaseEventLogger.LogEvent(FirebaseEvents.SenseAudioTapped);
            var context = Activity;
            
            // Playback preparation runs in the background. The callbacks marshal back with
            // RunOnUiThread.
            Task.Run(async () =>
            {
                try
                {
                    await mWordModel.PlayAudio(
                        (audioFile) =>
                        {                        
                            // setSoundUri runs on whatever thread PlayAudio calls back on. Only
                            // playSound is posted to the UI thread.
                            mAudioPlayback.setSoundUri(Uri.FromFile(new Java.IO.File(audioFile.Path)));
                            ((Activity)context).RunOnUiThread(() => mAudioPlayback?.playSound());
                        },
                        new TextToSpeeh(context)
                    );
                }
                catch (System.Exception exp)
                {
                    ((Activity)context).RunOnUiThread(() =>
                    {
                        // Both the error dialog and resetting the button run on the UI thread.
                        Android.Core.Sources.Utils.Utils.ShowExceptionHandledDlg(exp, Activity);
                        mAudioPlayback?.HandleError();
                    });
                }
            });
        }

        /// <summary>
        /// Handed to SensesAdapter, which calls it with the switch of the row at adapter position
        /// 0, so the toggle tutorial anchors to the first row.
        /// </summary>
        void ShowItemTooltip(View mView)
        {
            OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(BaseOnboardingItem.Dictionary.TogglePracticeButton,mView));
        }
        
        /// <summary>
        /// Each tab is a pair of title and sense count. Whether a tab is selected in code or by a
        /// tap, OnPositionSelected fires and then every tab rebinds, which moves the highlight.
        /// </summary>
        class TabsAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// A null list from the model becomes an empty list, so ItemCount is 0 and not a crash.
            /// </summary>
            readonly List<Tuple<string, int>> mTabsData;

            public Action<int> OnPositionSelected { get; set; }
            public int SelectedPosition { get; set; }

            /// <summary>
            /// Indexes the list directly, so SelectedPosition must be within the tab list.
            /// </summary>
            public string SelectedTabTitle => mTabsData[SelectedPosition].Item1;

            public TabsAdapter(List<Tuple<string,int>> data)
            {
                mTabsData = data ?? new List<Tuple<string, int>>();
                SelectedPosition = 0;
            }

            /// <summary>
            /// OnPositionSelected must be set before this is called. InitTabsAdapter sets it in the
            /// initializer, before its first SelectPosition.
            /// </summary>
            public void SelectPosition(int pos)
            {
                SelectedPosition = pos;
                OnPositionSelected(SelectedPosition);
                NotifyDataSetChanged();
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                TabViewHolder vh = (TabViewHolder) holder;
                Tuple<string, int> pair = mTabsData[position];
                vh.DictName.Text = pair.Item1;
                vh.SensesCount.Text = pair.Item2.ToString() ?? "";
                UpdateSelectionColors(vh, position);
            }

            /// <summary>
            /// Sets both the selected and the unselected colours on each bind, because holders are
            /// reused and would otherwise keep an old highlight.
            /// </summary>
            void UpdateSelectionColors(TabViewHolder h, int position)
            {
                ((View) h.SensesCount.Parent).SetBackgroundColor(h.ItemView.Context.Resources.GetColor(SelectedPosition == position ? Resource.Color.semi_transparent_grey_light : Resource.Color.transparent));
                h.Indicator.SetBackgroundColor(h.ItemView.Context.Resources.GetColor(SelectedPosition == position ? Resource.Color.primary_blue : Resource.Color.transparent));
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dict_tab_list_item, parent, false);
                TabViewHolder vh = new TabViewHolder(itemView);
                // AdapterPosition is read at tap time, because a holder can be rebound to another
                // tab after it is created.
                vh.ItemView.Click += (sender, args) => SelectPosition(vh.AdapterPosition);
                
                return vh;
            }

            public override int ItemCount => mTabsData.Count;

            class TabViewHolder : RecyclerView.ViewHolder
            {
                public readonly TextView DictName;
                public readonly TextView SensesCount;
                public readonly View Indicator;

                public TabViewHolder(View itemView) : base(itemView)
                {
                    DictName = itemView.FindViewById<TextView>(Resource.Id.tab_name_tv);
                    SensesCount = itemView.FindViewById<TextView>(Resource.Id.seneses_count_tv);
                    Indicator = itemView.FindViewById(Resource.Id.tab_inticator);
                    FontsUtil.applyCustomFont(DictName, FontsUtil.BaufraDemibold);
                    FontsUtil.applyCustomFont(SensesCount, FontsUtil.BaufraMedium);
                }
            }
        }

        /// <summary>
        /// Shows mDataSet.ViewModels as rows. A row shows either the sense or a locked placeholder
        /// that leads to the purchase screen. mOuter gives access to the fragment's list and
        /// navigation methods.
        /// </summary>
        class SensesAdapter : RecyclerView.Adapter
        {
            readonly SensesListFragment mOuter;
            SensesViewModel mDataSet;
            readonly Action<View> mOnShowTooltip;

            public SensesAdapter(SensesViewModel myDataSet, SensesListFragment outer, Action<View> onShowTooltip)
            {
                mDataSet = myDataSet;
                mOuter = outer;
                mOnShowTooltip = onShowTooltip;
            }
            
            /// <summary>
            /// Zero while no data set has been given, for example between OnCreateView and the
            /// first tab selection.
            /// </summary>
            public override int ItemCount => mDataSet?.ViewModels.Count ?? 0;

            /// <summary>
            /// For each translation with a description, appends four non-breaking spaces and the
            /// description, with a line break before every entry but the first. A flag image span
            /// then covers the first two characters of that entry.
            /// </summary>
            SpannableStringBuilder ComposeTranslations(TranslationsViewModel translationsViewModel, SenseViewHolder h)
            {
                // The caller fetches the translations before this runs, because the spans below
                // need the final list.
                var compositeTranslations = new SpannableStringBuilder("");
                var color = h.Number.Context.Resources.GetString(Resource.Color.primary_blue).Replace("ff", "");
                foreach (var translation in translationsViewModel.ViewModels)
                {
                    // Translations with empty descriptions add nothing. If all are empty the
                    // builder stays empty, and the caller hides the view.
                    if (string.IsNullOrEmpty(translation.Description))
                        continue;
                    
                    var w = 1;
                    var flag = ImageUtils.GetFlagDrawableByFilePathName(translation.FlagImageFile.Path, h.Translation.Context);
                    // The flag's bounds start at 10% of its intrinsic size. The border is one
                    // pixel larger on each side. Example: a 40x30 flag gets bounds (4,3)-(40,30)
                    // and its border (3,2)-(41,31).
                    flag.SetBounds((int) (flag.IntrinsicWidth * .1), (int) (flag.IntrinsicHeight * .1), flag.IntrinsicWidth, flag.IntrinsicHeight);
                    var outlineFlag = h.Translation.Context.Resources.GetDrawable(Resource.Drawable.flag_border);
                    outlineFlag.SetBounds((int) (flag.IntrinsicWidth * .1) - w, (int) (flag.IntrinsicHeight * .1) - w, flag.IntrinsicWidth + w, flag.IntrinsicHeight + w);
                    
                    var flagLayer = new LayerDrawable(new[] { outlineFlag, flag});
                    flagLayer.SetLayerInset(0, 0, 0, 0, 0);
                    // Layer 0 (the border) fills the layer. Layer 1 (the flag) is inset by w on
                    // every side, so the border shows around it.
                    flagLayer.SetLayerInset(1, w, w, w, w);
                    
                    flagLayer.SetBounds(outlineFlag.Bounds.Left, outlineFlag.Bounds.Top, outlineFlag.Bounds.Right, outlineFlag.Bounds.Bottom);
                    var index = compositeTranslations.Length();
                    if (compositeTranslations.Length() > 0)
                    {
                        // Adding 1 skips the line-break character that <br/> adds. Example: after
                        // a first entry of 9 characters, the second entry's span covers 10 to 12
                        // instead of starting on the break at 9.
                        index = compositeTranslations.Length() + 1;
                        compositeTranslations.Append(Html.FromHtml("<br/>&nbsp;&nbsp;&nbsp;&nbsp;"  + translation.Description));
                    } else
                    {
                        compositeTranslations.Append(Html.FromHtml("&nbsp;&nbsp;&nbsp;&nbsp;" + translation.Description));
                    }
                    var imageSpan = new ImageSpan(flagLayer, SpanAlign.Baseline);
                    compositeTranslations.SetSpan(imageSpan, index, index + 2, SpanTypes.ExclusiveExclusive);
                    
                }
                return compositeTranslations;
            }
            
            /// <summary>
            /// This is async void, so the awaits below resume after the bind has returned. If the
            /// holder has been rebound by then, the late results are dropped.
            /// </summary>
            public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The row's model is looked up again by IndexPath through GetViewModel, not taken
                // straight from the ViewModels list.
                SenseViewModel model = mDataSet.GetViewModel(mDataSet.ViewModels[position].IndexPath);
                System.Console.WriteLine("{0} = {1}", position, model.Definition);

                SenseViewHolder h = (SenseViewHolder) holder;
                // Example: a bind for position 3 captures 1. If the holder is rebound for position
                // 9 (counter 2) before the translations for position 3 arrive, 2 != 1 and that
                // older bind stops.
                var bindId = ++h.BindId;
                // Only row 0 of each section shows the section header.
                h.HeaderView.Visibility = model.IndexPath.Row == 0 ? ViewStates.Visible : ViewStates.Gone;
                if (h.HeaderView.Visibility == ViewStates.Visible)
                {
                    UpdateHeaderView(h, model);
                }
                // Numbering restarts in each section because it uses the row. Locked rows below
                // use the adapter position plus one across the whole list.
                h.Number.Text = (model.IndexPath.Row + 1).ToString();
                // Cleared before any await, so a reused holder does not show the previous row's
                // translations while the new ones load.
                h.Translation.Text = "";

                bool senseAvailable = model.IsDictionarySenseAvailable;
                h.SenseLockedView.Visibility = senseAvailable ? ViewStates.Gone : ViewStates.Visible;
                h.SenseContainer.Visibility = senseAvailable ? ViewStates.Visible : ViewStates.Gone;

                bool inPractice = model.IsPracticing;
                
                // With the one-tab preference, the row shows the practice switch and the details
                // container. Without it, the row shows the arrow.
                if (Mobile.Tools.Preferences.IsOneTabDictionaryEnabled())
                {
                    h.MoreArrow.Visibility = ViewStates.Gone;
                    h.ToggleSwitch.Visibility = ViewStates.Visible;
                    h.OneTabDetailsContainer.Visibility = ViewStates.Visible;
                }
                else
                {
                    h.MoreArrow.Visibility = ViewStates.Visible;
                    h.ToggleSwitch.Visibility = ViewStates.Gone;
                    h.OneTabDetailsContainer.Visibility = ViewStates.Gone;
                }

                if (!senseAvailable)
                {
                    var ctx = h.SenseLockedView.Context;
                    h.NumberLocked.Text = (position + 1).ToString();
                    var message = Localized.Dictionary.SenseAvailableInDictionary(model.Origin.Name);
                    var spannableMessage = new SpannableString(message);
                    var learnMoreIndex = message.IndexOf(Localized.Dictionary.LearnMore, StringComparison.InvariantCulture);
                    // The colour runs from "Learn more" to the end of the message. It is applied
                    // only when that text is found after the first character; an index of -1 or 0
                    // leaves the message plain.
                    if (learnMoreIndex > 0)
                    {
                        spannableMessage.SetSpan(new ForegroundColorSpan(ctx.Resources.GetColor(Resource.Color.primary_blue)), learnMoreIndex, message.Length,  SpanTypes.InclusiveExclusive);
                    }
                    h.MessageLocked.TextFormatted = spannableMessage;
                    UpdateStatusForSense(h.SenseStatusViewLocked, h.SenseRowNumberLocked, h.StatusLocked, inPractice, model.IsInReview, ctx);
                }
                else
                {
                    var context = h.SenseContainer.Context;
                    // Setting Checked here fires CheckedChange, but the handler returns because
                    // IsChecked then equals IsPracticing.
                    h.ToggleSwitch.Enabled = model.IsAddToPracticeSwitchEnabled;
                    h.ToggleSwitch.Checked = inPractice;
                    h.DictionaryTitle.Text = model.DictionaryOriginTitle;
                    
                    var translationsViewModel = model.translationsViewModel;
                    if (translationsViewModel.IsTranslationAvailable)
                    {
                        h.TranslationUnavailable.Visibility = ViewStates.Gone;
                        h.Translation.Visibility = ViewStates.Visible;
                        // The translations are fetched before ComposeTranslations reads them. The
                        // BindId check right after drops the result if the holder has been reused.
                        await translationsViewModel.FetchAsync();
                        if (h.BindId != bindId)
                            return;
                        var translations = ComposeTranslations(translationsViewModel, h);
                        if (string.IsNullOrEmpty(translations.ToString()))
                        {
                            h.Translation.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            h.Translation.TextFormatted = translations;
                        }
                    } else
                    {
                        h.TranslationUnavailable.Visibility = ViewStates.Visible;
                        h.Translation.Visibility = ViewStates.Gone;
                        h.TranslationUnavailable.Text = translationsViewModel.TranslationUnavailableMessage;
                    }

                    h.SenseDescription.Text = model.Definition;
                    h.SenseDescription.Visibility = string.IsNullOrEmpty(model.Definition)
                        ? ViewStates.Gone
                        : ViewStates.Visible;

                    UpdateStatusForSense(h.SenseStatusView, h.SenseRowNumber, h.Status, inPractice, model.IsInReview, context);

                    var bgColor = inPractice ? Resource.Color.sense_background_inpractice : Resource.Color.sense_background;
                    h.SenseContainer.SetBackgroundColor(context.Resources.GetColor(bgColor));

                    // Sub-unit titles load asynchronously. With none, the whole parent container
                    // of the unit label is hidden.
                    var unitsOfSense = await model.GetSubjectUnitsTitles();
                    if (h.BindId != bindId)
                        return;
                    if (unitsOfSense.IsNullOrEmpty())
                    {
                        ((View) h.Unit.Parent).Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        ((View) h.Unit.Parent).Visibility = ViewStates.Visible;
                        h.Unit.Text = unitsOfSense;
                    }

                    // Runs on every bind of adapter position 0 with an available sense. The
                    // fragment's callback passes the switch to OnboardingManager.
                    if (position == 0)
                    {
                        mOnShowTooltip?.Invoke(h.ToggleSwitch);
                    }
                }

                // Runs for locked and available rows alike. When a logo file exists, the
                // dictionary title and the technical-term label are hidden in favour of the logo.
                var partnerLogo = await model.GetPartnerLogoImageFile(Android.Core.Sources.Utils.Utils.GetDeviceScreenResulotion(h.PartnerLogoImageView.Context));
                if (h.BindId != bindId)
                    return;
                h.PartnerLogoImageView.Visibility = string.IsNullOrEmpty(partnerLogo) ? ViewStates.Gone : ViewStates.Visible;
                if (!string.IsNullOrEmpty(partnerLogo))
                {
                    ImageUtils.SetAdjustedBitmapFromFileOrFromCache(h.PartnerLogoImageView, partnerLogo, false, true, null);
                }
                h.TechnicalTerm.Visibility = model.ShowTechnicalTermLabel && partnerLogo == null ? ViewStates.Visible : ViewStates.Gone;
                h.DictionaryTitle.Visibility = partnerLogo == null ? ViewStates.Visible : ViewStates.Gone;
            }

            /// <summary>
            /// Dictionary sections get 14-point text. Part-of-speech sections get 12-point
            /// upper-case text. Other section types keep whatever font the reused holder already
            /// had.
            /// </summary>
            void UpdateHeaderView(SenseViewHolder h, SenseViewModel model)
            {
                h.HeaderView.Text = mDataSet.TitleForHeaterInSection(model.IndexPath.Section);
                switch (mDataSet.SectionType(model.IndexPath.Section))
                {
                    case UiPattern.UiSensesGroup.GroupType.DICTIONARY:
                        FontsUtil.applyCustomFont(h.HeaderView, FontsUtil.BaufraMedium, null, 14);
                        break;
                    case UiPattern.UiSensesGroup.GroupType.POS:
                        FontsUtil.applyCustomFont(h.HeaderView, FontsUtil.BaufraMedium, null, 12);
                        h.HeaderView.Text = h.HeaderView.Text.ToUpper();
                        break;
                }
            }

            /// <summary>
            /// Review takes precedence over practice for the icon, while the background colours
            /// depend only on practice. Example: in review but not practising gives the review icon
            /// on the plain status background.
            /// </summary>
            private void UpdateStatusForSense(View senseStatusView, View senseRow, ImageView statusIcon,
                bool inPractice, bool inReview, Context ctx)
            {
                var statusResource = (inReview) ? Resource.Drawable.review : (inPractice ? Resource.Drawable.in_practice : Resource.Drawable.non_practice);
                statusIcon.SetImageResource(statusResource);

                var bgColor = inPractice ? Resource.Color.sense_status_background_inpractice : Resource.Color.sense_status_background;
                senseStatusView.SetBackgroundColor(ctx.Resources.GetColor(bgColor));
                senseRow.SetBackgroundColor(ctx.Resources.GetColor(bgColor));
            }
            
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.senses_list_row, parent, false);
                // The position is resolved through the RecyclerView at tap time, and negative
                // results are ignored. Available senses open SenseFragment; locked ones open the
                // purchase screen for the sense's dictionary.
                v.Click += (sender, args) =>
                {
                    int itemPosition = mOuter.mSensesList.GetChildAdapterPosition((View)sender);
                    if (itemPosition >= 0)
                    {
                        SenseViewModel senseViewModel = mDataSet.ViewModels[itemPosition];
                        if (senseViewModel.IsDictionarySenseAvailable)
                        {
                            mOuter.OnSenseSelected(senseViewModel);
                            FirebaseEventLogger.LogEvent(FirebaseEvents.SensesListSenseTap);
                        } else
                        {
                            mOuter.OpenDictDetailsOrFullFeaturesFrg(senseViewModel.DictionaryOrigin);
                        }
                    }
                };
                v.Clickable = true;
                
                SenseViewHolder vh = new SenseViewHolder(v);
                // Returns early when the position is out of range, when the switch already matches
                // the model (such as the assignment during bind), or when the switch is disabled.
                // Otherwise it adds or removes the sense, then rebinds and broadcasts the
                // activation change.
                vh.ToggleSwitch.CheckedChange += async (sender, args) =>
                {
                    int itemPosition = vh.AdapterPosition;
                    if(itemPosition < 0 || itemPosition >= mDataSet.ViewModels.Count) 
                        return;
                    
                    SenseViewModel senseViewModel = mDataSet.GetViewModel(mDataSet.ViewModels[itemPosition].IndexPath);
                    if (args.IsChecked == senseViewModel.IsPracticing)
                        return;

                    if (!senseViewModel.IsAddToPracticeSwitchEnabled)
                        return;
                    
                    if (args.IsChecked)
                    {
                        FirebaseEventLogger.LogEvent(FirebaseEvents.SensesListActivateToggleTapped);
                        await senseViewModel.AddToPractice();
                    }
                    else
                    {
                        await senseViewModel.RemoveFromPractice();
                    }
                    // Post runs the full rebind later on the UI thread, not inside the switch's
                    // own change callback. The broadcast reaches receivers registered for
                    // ACTIVATION_CHANGED_TAG, including this fragment's receiver while it is
                    // started.
                    if (sender != null)
                    {
                        ((View) sender).Post(this.NotifyDataSetChanged);
                        ((View) sender).Context.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));
                    }
                };

                return vh;
            }

            /// <summary>
            /// Replaces the data set and rebinds every row. Tab selection passes in the same
            /// filtered model each time.
            /// </summary>
            public void SetNewDataSet(SensesViewModel newDataSet)
            {
                mDataSet = newDataSet;
                NotifyDataSetChanged();
            }
            
            class SenseViewHolder : RecyclerView.ViewHolder
            {
                public readonly TextView Number;
                public readonly TextView SenseDescription;
                public readonly TextView Translation;
                public readonly TextView TranslationUnavailable;
                public readonly ImageView Status;
                public readonly ImageView StatusLocked;
                public readonly TextView Unit;
                public readonly View SenseContainer;
                public readonly View SenseStatusView;
                public readonly View SenseStatusViewLocked;
                public readonly View SenseRowNumber;
                public readonly View SenseRowNumberLocked;
                public readonly TextView NumberLocked;
                public readonly View SenseLockedView;
                public readonly TextView DictionaryTitle;
                public readonly TextView TechnicalTerm;
                public readonly TextView MessageLocked;
                public readonly ImageView MoreArrow;
                public readonly SwitchCompat ToggleSwitch;
                public readonly View OneTabDetailsContainer;
                public readonly TextView HeaderView;
                public readonly ImageView PartnerLogoImageView;
                /// <summary>
                /// Starts at 0 and is incremented on each bind. Awaiting code compares it to the
                /// value it captured to decide whether its results still belong to this holder.
                /// </summary>
                public int BindId;

                public SenseViewHolder(View itemView) : base(itemView)
                {
                    Number = itemView.FindViewById<TextView>(Resource.Id.row_number);
                    NumberLocked = itemView.FindViewById<TextView>(Resource.Id.row_number_locked);
                    Translation = itemView.FindViewById<TextView>(Resource.Id.translation);
                    TranslationUnavailable = itemView.FindViewById<TextView>(Resource.Id.translation_unavailable);
                    SenseDescription = itemView.FindViewById<TextView>(Resource.Id.sense_description);
                    Status = itemView.FindViewById<ImageView>(Resource.Id.status);
                    StatusLocked = itemView.FindViewById<ImageView>(Resource.Id.status_locked);
                    SenseStatusView = itemView.FindViewById(Resource.Id.sense_status);
                    SenseStatusViewLocked = itemView.FindViewById(Resource.Id.sense_status_locked);
                    Unit = itemView.FindViewById<TextView>(Resource.Id.in_practice_unit_name);
                    SenseContainer = itemView.FindViewById(Resource.Id.sense_container);
                    SenseRowNumber = itemView.FindViewById(Resource.Id.row_number_panel);
                    SenseRowNumberLocked = itemView.FindViewById(Resource.Id.row_number_panel_locked);
                    SenseLockedView = itemView.FindViewById(Resource.Id.sense_container_locked);
                    DictionaryTitle = itemView.FindViewById<TextView>(Resource.Id.dictionary_title);
                    MessageLocked = itemView.FindViewById<TextView>(Resource.Id.message_locked);
                    ToggleSwitch = itemView.FindViewById<SwitchCompat>(Resource.Id.one_tab_toggle);
                    MoreArrow = itemView.FindViewById<ImageView>(Resource.Id.arrow);
                    OneTabDetailsContainer = itemView.FindViewById(Resource.Id.one_tab_details_container);
                    HeaderView = itemView.FindViewById<TextView>(Resource.Id.senses_header);
                    TechnicalTerm = itemView.FindViewById<TextView>(Resource.Id.technical_term);
                    PartnerLogoImageView = itemView.FindViewById<ImageView>(Resource.Id.partner_logo_image);
                    
                    FontsUtil.applyCustomFont(HeaderView, FontsUtil.BaufraRegular);
                    FontsUtil.applyCustomFont(Translation, FontsUtil.BaufraMedium); 
                    FontsUtil.applyCustomFont(TranslationUnavailable, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(SenseDescription, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(DictionaryTitle, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(TechnicalTerm, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(MessageLocked, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(Number, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(NumberLocked, FontsUtil.BaufraRegular); 
                    FontsUtil.applyCustomFont(Unit, FontsUtil.BaufraRegular);

                    TapWordController.MarkAsTapIgnored(Number);
                    TapWordController.MarkAsTapIgnored(NumberLocked);
                    TapWordController.MarkAsTapIgnored(Translation);
                    TapWordController.MarkAsTapIgnored(TranslationUnavailable);
                    TapWordController.MarkAsTapIgnored(SenseDescription);
                    TapWordController.MarkAsTapIgnored(Unit);
                    TapWordController.MarkAsTapIgnored(DictionaryTitle);
                    TapWordController.MarkAsTapIgnored(MessageLocked);
                    TapWordController.MarkAsTapIgnored(HeaderView);
                    TapWordController.MarkAsTapIgnored(TechnicalTerm);
                    
                    FontsUtil.SetDefinitionSenseValueFontSize(Translation);
                    FontsUtil.SetDefinitionSenseValueFontSize(SenseDescription); 
                    
                    TechnicalTerm.SetBackgroundColor(XamColor.FromRGB(116, 206, 234, 255).ToAndroidColor());
                    TechnicalTerm.SetTextColor(XamColor.FromRGB(255, 255, 255, 255).ToAndroidColor());
                    TechnicalTerm.Text = Localized.Dictionary.TechnicalTerm;
                }
            }
        }
        
        /// <summary>
        /// Holds resource ids, not colours, and resolves them through the context on every draw.
        /// Pressed text uses the pressed colour with no underline; normal text is underlined in the
        /// normal colour.
        /// </summary>
        class WordClickableSpan : ClickableSpan  {

            bool mIsPressed;
            int mNormalTextColor;
            int mPressedTextColor;

            private Context ctx;
            public Action<View> Click;

            public WordClickableSpan(int normalTextColor, int pressedTextColor, Context context)
            {
                mNormalTextColor = normalTextColor;
                mPressedTextColor = pressedTextColor;
                ctx = context;
            }

            public override void OnClick(View widget)
            {
                Click?.Invoke(widget);
            }

            public void SetPressed(bool value)
            {
                // Only stores the flag. The new colour appears on the next draw pass.
                mIsPressed = value;
            }

            public override void UpdateDrawState(TextPaint ds)
            {
                int textColor = mIsPressed ? mPressedTextColor : mNormalTextColor;
                ds.Color = ctx.Resources.GetColor(textColor);
                ds.UnderlineText = !mIsPressed;
            }
        }

        /// <summary>
        /// On a down event, marks the span under the finger as pressed and selects its text. On any
        /// other event, unpresses the span under the current point and clears the selection. The
        /// base class still handles link clicks, and returning true means the TextView consumes
        /// every touch.
        /// </summary>
        class LinkTouchMovementMethod : LinkMovementMethod
        {
            WordClickableSpan mPressedSpan;

            public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
            {
                mPressedSpan = getPressedSpan(widget, buffer, e);
                if (e.Action == MotionEventActions.Down)
                {
                    mPressedSpan?.SetPressed(true);

                    int start = buffer.GetSpanStart(mPressedSpan);
                    int end = buffer.GetSpanEnd(mPressedSpan);
                    // The range check makes sure a selection is set only for a span found in the
                    // buffer.
                    if (start >= 0 && end > start)
                    {
                        Selection.SetSelection(buffer, start, end);
                    }
                }
                else
                {
                    mPressedSpan = getPressedSpan(widget, buffer, e);
                    mPressedSpan?.SetPressed(false);
                    mPressedSpan = null;
                    Selection.RemoveSelection(buffer);
                }
                base.OnTouchEvent(widget, buffer, e);
                return true;
            }

            /// <summary>
            /// Converts touch coordinates to layout coordinates by subtracting total padding and
            /// adding scroll. Example: a touch at x=120 with left padding 20 and no scroll gives
            /// x=100. It returns the first WordClickableSpan at that text offset, or null.
            /// </summary>
            private WordClickableSpan getPressedSpan(TextView textView, ISpannable buffer, MotionEvent ev)
            {
                int x = (int) ev.GetX();  
                int y = (int) ev.GetY();  
                x -= textView.TotalPaddingLeft;  
                y -= textView.TotalPaddingTop;  
                x += textView.ScrollX;  
                y += textView.ScrollY;  
                Android.Text.Layout layout = textView.Layout;  
                int line = layout.GetLineForVertical(y);  
                int off = layout.GetOffsetForHorizontal(line, x);  
                Java.Lang.Object[] spans = buffer.GetSpans(off, off, Java.Lang.Class.FromType(typeof(WordClickableSpan)));
                WordClickableSpan result = null;
                if (spans.Length != 0 && spans[0] is WordClickableSpan)
                {
                    result = (WordClickableSpan) spans[0];
                }
                return result;
            }
        }
        
        public static class HyperTextViewBuilder
        {
            /// <summary>
            /// An empty array leaves the view untouched. A single item is shown as plain text with
            /// no link. Two or more become comma-separated spans: ["noun","verb"] gives "noun,
            /// verb", and tapping "verb" calls clickAction with "verb".
            /// </summary>
            public static void FormatText(TextView view, string[] items, Action<string> clickAction)
            {
                if (items.Length < 1)
                    return;

                if (items.Length == 1)
                {
                    view.Text = items[0];
                    return;
                }

                ICharSequence res = new SpannableString("");
                for (var i = 0; i < items.Length; i++)
                {
                    // Declared inside the loop body, so each click lambda captures its own item.
                    var item = items[i];
                    var ss = new SpannableString(item);
                    var c = new WordClickableSpan(Resource.Color.primary_blue, Resource.Color.dark_grey, view.Context);
                    c.Click += (a) =>
                    {
                        clickAction.Invoke(item);
                    };
                    // The span covers only the item's own text, so the ", " separator is not
                    // clickable.
                    ss.SetSpan(c, 0, item.Length, SpanTypes.InclusiveInclusive);
                    res = (i > 0 ? 
                        TextUtils.ConcatFormatted(res, new SpannedString(", "), ss) : 
                        TextUtils.ConcatFormatted(res, ss));
                }

                view.TextFormatted = res;
                // A clear highlight keeps the selection set by LinkTouchMovementMethod from
                // painting a background. The press feedback comes from the span colours alone.
                view.SetHighlightColor(Colors.Clear.ToAndroidColor());
                // Spans only get clicks when a link movement method is set. This one also drives
                // the pressed colouring.
                view.MovementMethod = new LinkTouchMovementMethod();
            }
        }
    }
}
