/*
 * Shows the hints of a HintsViewModel as a row of RecyclerView buttons, using one layout for audio
 * hints and another for all other hints. Binding sets each button's icon, tint, price label and
 * background from the hint's free, used and activated state. The give-up hint keeps its position
 * in the list but is hidden, and it is also exposed through GiveUpHintModel and HasGiveUpHint.
 * Clicks are forwarded by adapter position through ItemClick. For audio, PlaySound plays through
 * the audio button captured during binding; if none has been bound yet, the request is remembered
 * and the next bind of an audio hint starts playback on a worker task, with the sound handed back
 * to the UI thread.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;
using Mobile.Onboarding;
using System;
using System.Threading.Tasks;
using Android.Widget;
using Android.Support.V7.Widget;
using View = Android.Views.View;
using Java.Lang;
using Mobile.Tools;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Onboarding;
using Android.Media;
using Android.Net;
using IOException = Java.IO.IOException;

namespace Android.Core.Sources.Screens.Practice
{
    public class HintsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Up to this many hints, each button gets a third of the screen width; see GetItemWidth.
        /// </summary>
        const int DEFAULT_HINTS_COUNT = 3;
        private int HINT_TYPE_PLAIN = 0;
        private int HINT_TYPE_AUDIO = 1;

        public event EventHandler<int> ItemClick;
        HintsViewModel mDataSet;
        private Activity context;
        /// <summary>
        /// Last audio button seen in OnBindViewHolder; binding another audio row replaces it.
        /// </summary>
        private AudioPlaybackBtn audioPlayback;
        private File audioHintFile;
        /// <summary>
        /// Set when PlaySound arrives before any audio button is bound; consumed by the next audio
        /// bind.
        /// </summary>
        private bool shouldPlaySound;
        /// <summary>
        /// Ensures the hint-price tutorial is requested only once per adapter, on the first paid
        /// hint bound.
        /// </summary>
        private bool onboardingAttached;
        private RecyclerView mRecyclerView;

        public delegate void BindActivatedModel(IHintViewModel model);
        public event BindActivatedModel OnBindActivatedModel;

        public bool HasGiveUpHint { get; private set; }

        public GiveUpHintViewModel GiveUpHintModel { get; private set; }

        public HintsAdapter(Activity context, HintsViewModel dataset)
        {
            mDataSet = dataset;
            // Looks up the give-up hint and records it; the hint stays in the data set and is
            // hidden at bind time.
            FilterGiveUpHintOut();

            this.context = context;
        }

        /// <summary>
        /// Replaces the data, refreshes the give-up lookup and rebinds every row.
        /// </summary>
        public void UpdateHintsViewModel(HintsViewModel model)
        {
            mDataSet = model;
            FilterGiveUpHintOut();
            NotifyDataSetChanged();
        }

        private void FilterGiveUpHintOut()
        {
            try
            {
                // With a null data set the conditional access yields null and HasGiveUpHint
                // becomes false; a null reference raised inside the lookup is logged and leaves
                // both properties unchanged.
                GiveUpHintModel = (GiveUpHintViewModel)mDataSet?.GetViewModelByType(typeof(GiveUpHintViewModel));
                HasGiveUpHint = GiveUpHintModel != null;
            }
            catch (NullReferenceException e)
            {
                BreadcrumbsCollector.GetInstance()?.LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Error, " NPE during FilterGiveUpHintOut !!");
                Android.Util.Log.Debug(nameof(HintsAdapter), "##  NPE during FilterGiveUpHintOut !! : ");
                Android.Util.Log.Debug(nameof(HintsAdapter), $"##  NPE mDataSet !! : {mDataSet}");
            }
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            mRecyclerView = recyclerView;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IHintViewModel model = null;
            // Positions past HintsCount get no model and the holder is left as it was.
            if (mDataSet != null && ItemCount > position)
            {
                model = mDataSet.GetViewModel(IndexPath.CreateFlat(position));
            }

            if (model != null && holder is HintViewHolder vh)
            {

                if (model is GiveUpHintViewModel)
                {
                    // The row is hidden but still counts in ItemCount and in the width
                    // calculation.
                    vh.ItemView.Visibility = ViewStates.Gone;
                }
                else
                {
                    vh.ItemView.Visibility = ViewStates.Visible;
                }

                var imagePath = model.GetImagePath();
                int id = context.Resources.GetIdentifier(imagePath, "drawable", context.PackageName);
                vh.HintIcon.SetImageResource(id);
                // Activated non-audio hints get a white icon on a coloured background; every other
                // hint uses a dark icon, and audio colours are then managed by AudioPlaybackBtn.
                vh.HintIcon.SetColorFilter(model.IsActivated && !(model is AudioHintViewModel) ? Colors.White.ToAndroidColor() : Colors.DarkBlack.ToAndroidColor(), PorterDuff.Mode.SrcIn);

                // Extra padding on every side shrinks the external translation icon inside its
                // button.
                var imagePadding = model is ExternalTranslationHintViewModel ? 24 : 0;

                vh.HintIcon.SetPadding(imagePadding, imagePadding, imagePadding, imagePadding);

                if (model.IsFree)
                {
                    vh.HintPrice.Text = Localized.Practice.HintFree;
                    vh.HintPrice.SetTextColor(context.Resources.GetColor(Resource.Color.green_light));
                }
                else
                {
                    // Left-aligned in three characters, so Cost 5 becomes "-5  " and Cost 10
                    // becomes "-10 ".
                    vh.HintPrice.Text = string.Format("-{0,-3}", model.Cost);
                    vh.HintPrice.SetTextColor(context.Resources.GetColor(Resource.Color.hint_tip_color));

                    if (!onboardingAttached)
                    {
                        onboardingAttached = true;
                        OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(BaseOnboardingItem.Practice.HintPrice, vh.HintIcon), 1.0f);
                    }
                }

                // Used or activated hints hide the price; the background is PrimaryCorporate when
                // activated and DeselectedHintColor when only used.
                if (model.IsUsed || model.IsActivated)
                {
                    vh.HintPrice.Visibility = ViewStates.Gone;

                    var color = model.IsActivated ? Mobile.Tools.Application.Current.Colors.PrimaryCorporate : Mobile.Tools.Application.Current.Colors.DeselectedHintColor;

                    //set background color only for hints
                    //do not set this for audio hints, because we will set button colors by AudioPlaybackBtn
                    if(!(model is AudioHintViewModel))
                    {
                        ((ViewGroup)vh.HintIcon.Parent.Parent).SetBackgroundColor(color.ToAndroidColor());
                    }
                }
                else
                {
                    // Resetting to white is needed because holders are recycled and would
                    // otherwise keep a previous hint's colours.
                    vh.HintPrice.Visibility = ViewStates.Visible;
                    ((ViewGroup)vh.HintIcon.Parent.Parent).SetBackgroundColor(context.Resources.GetColor(Resource.Color.white));
                }

                if (model is AudioHintViewModel)
                {
                    audioPlayback = vh.HintIcon as AudioPlaybackBtn;
                    if (audioPlayback != null)
                    {
                        // Helper and colours are set only once per button, because a recycled
                        // audio button keeps them.
                        if (!audioPlayback.HasSoundHelper)
                        {
                            audioPlayback.SetSoundHelper(new SoundHelper(audioPlayback.Context));
                        }
                        if (!audioPlayback.IsColorsConfigured)
                        {
                            // The first callback sets the deselected background with a corporate
                            // tint; the second sets a corporate background.
                            audioPlayback.ConfigureColors(Resource.Color.white, (sender, args) =>
                             {
                                 ((ViewGroup)vh.HintIcon.Parent.Parent).SetBackgroundColor(Mobile.Tools.Application.Current.Colors.DeselectedHintColor.ToAndroidColor());
                                 vh.HintIcon.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);
                             }, (sender, args) =>
                             {
                                 ((ViewGroup)vh.HintIcon.Parent.Parent).SetBackgroundColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
                             }
                             , context);
                        }
                    }

                    if (shouldPlaySound)
                    {
                        // Cleared before playing so one pending request plays at most once.
                        shouldPlaySound = false;
                        InitAudioPlayback(model);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the model is an audio hint and an audio button has been captured.
        /// </summary>
        public void InitAudioPlayback(IHintViewModel model)
        {
            if (model is AudioHintViewModel modelHolder && audioPlayback != null)
            {
                FetchSoundAndPlay(modelHolder, audioPlayback);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The view type comes from GetItemViewType, so audio hints get the audio button
            // layout.
            var layout = viewType == HINT_TYPE_PLAIN ? Resource.Layout.hint_button : Resource.Layout.hint_audio_button;
            var v = LayoutInflater.From(parent.Context)
                .Inflate(layout, parent, false);
            // Width comes from GetItemWidth and height from the inflated layout.
            var dimension = new RelativeLayout.LayoutParams(GetItemWidth(), v.LayoutParameters.Height);

            v.LayoutParameters = dimension;
            v.Clickable = true;
            return new HintViewHolder(v, OnClick, this);
        }

        /// <summary>
        /// Example with a 1080 px screen and a 200 px button size: up to three items each get 360;
        /// four items give 1080/4 = 270 because five buttons would fit; six items get the fixed
        /// 200.
        /// </summary>
        public int GetItemWidth()
        {
            var size = (int)context.Resources.GetDimension(Resource.Dimension.hint_button_size);
            var screenWidth = Utils.Utils.GetScreenWidth(context);
            var maxWidth = screenWidth / 3;

            var counter = screenWidth / size;

            if (ItemCount > DEFAULT_HINTS_COUNT)
            {
                return counter <= ItemCount ? size : screenWidth / ItemCount;
            }

            return maxWidth;
        }

        public override int GetItemViewType(int position)
        {
            if (mDataSet == null)
            {
                return HINT_TYPE_PLAIN;
            }
            // No position check here, unlike OnBindViewHolder.
            var currModel = mDataSet.GetViewModel(IndexPath.CreateFlat(position));
            return currModel is AudioHintViewModel ? HINT_TYPE_AUDIO : HINT_TYPE_PLAIN;
        }

        public override int ItemCount
        {
            get { return mDataSet != null ? mDataSet.HintsCount : 0; }
        }

        void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        public void PlaySound(AudioHintViewModel model)
        {
            if (audioPlayback == null)
            {
                SchedulePlaybackAsap();
                return;
            }
            FetchSoundAndPlay(model, audioPlayback);
        }

        /// <summary>
        /// PlayAudio runs on a worker task; its callback delivers the file, and the button is
        /// tinted, given the file URI and started on the UI thread. An exception from PlayAudio is
        /// shown in a dialog on the UI thread.
        /// </summary>
        public void FetchSoundAndPlay(AudioHintViewModel audioHint, ISoundHelper sh)
        {
            if (audioHint == null)
            {
                return;
            }
            Task.Run(async () =>
            {
                try
                {
                    await audioHint.PlayAudio(audioFile =>
                    {
                        //run on main thread, 'cause audioFile comes from multithread invocation
                        context.RunOnUiThread(() =>
                        {
                            if (sh == null)
                            {
                                return;
                            }
                            (sh as AudioPlaybackBtn)?.SetStopColorFilter(Colors.White.ToAndroidColor());
                            // The file path is wrapped as a file URI for the sound helper.
                            sh.setSoundUri(Android.Net.Uri.FromFile(new Java.IO.File(audioFile.Path)));
                            sh.playSound();
                        });
                    }, new TextToSpeeh(context), null);
                }
                catch (System.Exception e)
                {
                    context.RunOnUiThread(() =>
                    {
                        Utils.Utils.ShowExceptionHandledDlg(e, context);
                    });
                }                
            });
        }

        void SchedulePlaybackAsap()
        {
            shouldPlaySound = true;
        }

        public class HintViewHolder : RecyclerView.ViewHolder
        {
            public ImageView HintIcon { get; }
            public TextView HintPrice { get; }
            private readonly HintsAdapter mAdapter;

            public HintViewHolder(View itemView, Action<int> listener, HintsAdapter adapter) : base(itemView)
            {

                HintPrice = itemView.FindViewById<TextView>(Resource.Id.hint_price);
                HintIcon = itemView.FindViewById<ImageView>(Resource.Id.hint_image);

                mAdapter = adapter;

                FontsUtil.applyCustomFont(HintPrice, FontsUtil.BaufraMedium);

                itemView.Click += (sender, e) =>
                {
                    // AdapterPosition is read at click time, so it reflects the holder's current
                    // position rather than the one it was created for.
                    listener(base.AdapterPosition);
                };
            }
        }
    }
}
