/*
 * Backs a RecyclerView of dictionary word cards from a CardListViewModel and lays its sections out
 * as one flat list: section 0 rows first, then section 1 rows under an "additional words" header.
 * Binding fills each card with the headword and its flag, flagged translation lines, the
 * definition and an activation switch, then sets visibility and alpha for the current list mode.
 * In Practice or ReversePractice mode, lifting a finger on a card fades the dimmed part in, waits
 * the model's learning duration, then dims it again and reapplies the model's ReplaceText.
 * Toggling the switch refetches the word, changes its activation, rebinds the row and sends a
 * broadcast. ItemCount is 0 until SetNewDataSet supplies a data set, so no row is bound before
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel.Home;
using Mobile.Tools;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens.Dictionary
{
    class DictionaryCardsAdapter : DictionaryBaseAdapter
    {
        /// <summary>
        /// Finds the card views once per inflated row and sets their fonts here, so binding only
        /// changes text, visibility and alpha; the text views are also marked with
        /// TapWordController.MarkAsTapIgnored.
        /// </summary>
        public class ViewHolder : DictBaseVH
        {
            public readonly SwitchCompat activateWord;
            public readonly FrameLayout root;
            public readonly View additionalHeaderContainer;
            public readonly TextView additionalHeaderTv;
            public readonly TextView translation;
            public readonly TextView translationUnavailable;
            public readonly TextView senseDescription;
            public readonly RelativeLayout senseView;

            public ViewHolder(View itemView, Action<int> onClickWord) : base(itemView, onClickWord)
            {
                activateWord = itemView.FindViewById<SwitchCompat>(Resource.Id.activate_word);
                root = itemView.FindViewById<FrameLayout>(Resource.Id.root);
                additionalHeaderContainer = itemView.FindViewById(Resource.Id.additional_header);
                additionalHeaderTv = itemView.FindViewById<TextView>(Resource.Id.additional_words_tv);
                additionalHeaderTv.Text = Mobile.Tools.Localized.Unit.AdditionalWords;
                senseView = itemView.FindViewById<RelativeLayout>(Resource.Id.senseView);
                translation = itemView.FindViewById<TextView>(Resource.Id.translation);
                translationUnavailable = itemView.FindViewById<TextView>(Resource.Id.translation_unavailable);
                senseDescription = itemView.FindViewById<TextView>(Resource.Id.sense_description);

                FontsUtil.applyCustomFont(additionalHeaderTv, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(translation, FontsUtil.BaufraMedium);
                FontsUtil.applyCustomFont(translationUnavailable, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(senseDescription, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(translationUnavailable, FontsUtil.BaufraRegular);
                FontsUtil.SetDefinitionSenseValueFontSize(translation);
                FontsUtil.SetDefinitionSenseValueFontSize(senseDescription);
                TapWordController.MarkAsTapIgnored(additionalHeaderTv);
                TapWordController.MarkAsTapIgnored(translation);
                TapWordController.MarkAsTapIgnored(translationUnavailable);
                TapWordController.MarkAsTapIgnored(senseDescription);
            }
        }

        /// <summary>
        /// Keeps the holder rather than a position, so the model is resolved from the holder's
        /// AdapterPosition when the switch changes, not when the row was bound.
        /// </summary>
        protected class CheckListener : Java.Lang.Object, CompoundButton.IOnCheckedChangeListener
        {
            DictionaryCardsAdapter.ViewHolder ViewHolder;
            DictionaryCardsAdapter Adapter;

			public CheckListener(DictionaryCardsAdapter.ViewHolder viewHolder, DictionaryCardsAdapter adapter) : base ()
            {
                this.ViewHolder = viewHolder;
                this.Adapter = adapter;
			}

			/// <summary>
			/// This is async void, so failures from the awaited calls are not returned to the
			/// switch; the model is resolved before the first await.
			/// </summary>
			public async void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
            {
                var model = Adapter.GetModel(ViewHolder.AdapterPosition);

                // We need to check status of word (or it can be changed by another column)
                await model.FetchAsync();

                // The state is compared after the fetch, so a switch that already agrees with the
                // stored state makes no activation call. This also covers the programmatic Checked
                // set during binding, which reaches the listener from this holder's previous bind.
                if (isChecked == model.IsPracticing)
                    return;

                if (model.IsInCoursebook && !isChecked)
                    FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.UnitItemDeactived);

                await model.ActivateOrDeactivate();

                if (buttonView != null)
                {
                    // Post defers the rebind until after this callback; a count of 1 refreshes
                    // only this row, so its switch, colour and texts show the new state.
                    buttonView.Post(() => Adapter.NotifyItemRangeChanged(ViewHolder.AdapterPosition, 1));

                    var intent = new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG);
                    buttonView.Context.SendBroadcast(intent);
                }

                // Raised after every activation change that gets past the early return, whether or
                // not buttonView was null.
                Adapter.OnActiveChanged?.Invoke();
			}
        }

        /// <summary>
        /// Consumes only finger-up events, and only in the two practice modes; otherwise it returns
        /// false so the row's normal touch and click handling proceeds.
        /// </summary>
        protected class TouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            DictionaryCardsAdapter.ViewHolder ViewHolder;
            DictionaryCardsAdapter Adapter;

			public TouchListener(DictionaryCardsAdapter.ViewHolder viewHolder, DictionaryCardsAdapter adapter) : base()
            {
                this.ViewHolder = viewHolder;
                this.Adapter = adapter;
                    
			}

			public bool OnTouch(View v, MotionEvent e)
			{
                if (e.Action != MotionEventActions.Up)
                    return false;

				var wordViewModel = Adapter.GetModel(ViewHolder.AdapterPosition);
				var listMode = Adapter.CurrentMode;

				if (listMode != CardListViewModel.DictionaryListMode.Practice && listMode != CardListViewModel.DictionaryListMode.ReversePractice)
                    return false;

				Adapter.AnimatePracticeView(ViewHolder, wordViewModel);
				return true;
			}
		}

        /// <summary>
        /// Optional callback, invoked by CheckListener after a word is activated or deactivated.
        /// </summary>
        public Action OnActiveChanged;

        /// <summary>
        /// Milliseconds for both the fade-in animation and the wait before the alpha is fixed at
        /// fully visible.
        /// </summary>
        int animationLenght = 200;
        float visibleViewAlpha = 1;
        /// <summary>
        /// Practice modes dim the hidden part to this alpha instead of removing it, so the card
        /// keeps its layout.
        /// </summary>
        float invisibleViewAlpha = 0.2f;

        /// <summary>
        /// These serve both as view types and as the section indexes passed to GetRowsCount.
        /// </summary>
        private const int PRIMARY = 0;
        private const int ADDITIONAL = 1;

        CardListViewModel mDataSet;

        internal DictionaryCardsAdapter(Context c, Action<int> onClickWord, Action<View> onShowTooltip) : base(c, onClickWord, onShowTooltip)
        {
        }

        /// <summary>
        /// Maps a flat position to a section row: if section 0 has 5 rows, position 7 is ADDITIONAL
        /// and resolves to section 1, row 2.
        /// </summary>
        public override WordViewModel GetModel(int pos)
        {
            if (GetItemViewType(pos) == PRIMARY)
            {
                return mDataSet.GetViewModel(IndexPath.CreateFlat(pos));
            }
            else
            {
                return mDataSet.GetViewModel(IndexPath.Create(1, pos - mDataSet.GetRowsCount(0)));
            }
        }

        public override void OnBindViewHolder(DictBaseVH holder, int position, WordViewModel model)
        {
            // The cast holds because OnCreateViewHolder creates only this ViewHolder type.
            ViewHolder h = (ViewHolder)holder;

            h.activateWord.Checked = model.IsPracticing;
            h.activateWord.Enabled = model.AddToPracticeEnabled;

            // Allways hide this icon
            h.IsInCoursebook.Visibility = ViewStates.Gone;

            h.root.SetBackgroundColor(GetRowColor(model));

            // The header appears only on the first section 1 row, e.g. position 5 when section 0
            // has 5 rows. With a single section, ItemCount equals that count, so the header never
            // shows.
            h.additionalHeaderContainer.Visibility = position == mDataSet.GetRowsCount(0) ? ViewStates.Visible : ViewStates.Gone;
            // Checked and Enabled are set above, before this new listener replaces the previous
            // one.
            h.activateWord.SetOnCheckedChangeListener(new CheckListener(h, this));

            // WordsList mode hides the sense block; Practice dims the sense block, and
            // ReversePractice dims the headword.
            h.senseView.Visibility = model.CurrentMode != CardListViewModel.DictionaryListMode.WordsList ? ViewStates.Visible : ViewStates.Gone;
            h.senseView.SetBackgroundColor(GetRowColor(model));
            h.senseView.Alpha = model.CurrentMode == CardListViewModel.DictionaryListMode.Practice ? invisibleViewAlpha : visibleViewAlpha;
            h.Word.Alpha = model.CurrentMode == CardListViewModel.DictionaryListMode.ReversePractice ? invisibleViewAlpha : visibleViewAlpha;
            h.root.SetOnTouchListener(new TouchListener(h, this));

			// The full texts are written first; in practice view mode ApplyPracticeText then
			// rewrites them through model.ReplaceText.
			SetUpViewMode(h, model);
            if (model.IsPracticeViewMode)
            {
                ApplyPracticeText(h, model);
            }

            // Reads the theme's selectableItemBackground drawable to use as the row's
            // press-feedback foreground.
            var attrs = new int[] { Resource.Attribute.selectableItemBackground };

            var ta = h.root.Context.ObtainStyledAttributes(attrs);
            var drawableFromTheme = ta.GetDrawable(0);

            //then recycle it
            ta.Recycle();

            // hack (workaround) to prevent "button press" gray color overlay
            int[] screenLocation = new int[2];
            h.root.GetLocationOnScreen(screenLocation);
            var me = MotionEvent.Obtain(
                            SystemClock.UptimeMillis(),
                            SystemClock.UptimeMillis(),
                            MotionEventActions.Cancel,
                            screenLocation[0],
                            screenLocation[1],
                            0);

            // In practice view mode the row has no foreground, so a tap shows no press highlight;
            // other modes use the theme drawable.
            h.root.Foreground = model.IsPracticeViewMode ? null : drawableFromTheme;
            // The synthetic cancel is sent after the foreground is assigned, so it reaches the
            // drawable the row now has.
            h.root.OnTouchEvent(me);

            h.root.Invalidate();
        }

        /// <summary>
        /// Starts from the unmasked texts, fades the dimmed view in, then restores the practice
        /// state after the learning duration. The position and mode checks stop a holder that was
        /// recycled, or a list whose mode changed during a wait, from being altered.
        /// </summary>
        public async void AnimatePracticeView(ViewHolder h, WordViewModel model)
		{
            SetUpViewMode(h, model);
            h.root.Invalidate();

            var anim = new AlphaAnimation(invisibleViewAlpha, visibleViewAlpha);
            anim.Duration = animationLenght;
            // Practice reveals the sense block; the other mode that reaches here, ReversePractice,
            // reveals the headword.
            View viewToAnimate = model.CurrentMode != CardListViewModel.DictionaryListMode.Practice ? h.Word : h.senseView;

			viewToAnimate.StartAnimation(anim);
            // The model's mode is captured here and later compared with the adapter's CurrentMode,
            // so a mode switch during the wait stops the re-dim.
            var originalView = model.CurrentMode;
            var originalPosition = h.AdapterPosition;

			await Task.Delay(animationLenght);
            if (h.AdapterPosition != originalPosition)
                return;
            // The alpha is set explicitly because the view animation alone does not leave the
            // view's Alpha property at the end value.
            viewToAnimate.Alpha = visibleViewAlpha;

            // Waits a per-word duration taken from the model before hiding the revealed part
            // again.
            await Task.Delay(model.GetLearningDurationInMiliSec());
            

            //If user changed view in meantime, do not animate
            if (!model.IsPracticeViewMode || CurrentMode != originalView || h.AdapterPosition != originalPosition)
                return;
			viewToAnimate.Alpha = invisibleViewAlpha;



            // Reapplies the masked text, because SetUpViewMode at the start wrote the full texts.
            ApplyPracticeText(h, model);
            h.root.Invalidate();
		}

		/// <summary>
		/// Writes the unmasked translation, definition and headword with part of speech; both the
		/// binding and the reveal animation start from this.
		/// </summary>
		void SetUpViewMode(ViewHolder h, WordViewModel model)
		{
			SetUpTranslation(model, h.translationUnavailable, h.translation, false);
			h.senseDescription.Text = model.GetDefinition();
            SetHeadwordTextWithFlag(h, model, false);
		}

		/// <summary>
		/// ReversePractice masks the headword; any other mode masks the definition and
		/// translations. Both branches rework what SetUpViewMode wrote, so it must run first.
		/// </summary>
		private void ApplyPracticeText(ViewHolder h, WordViewModel model)
		{
			if (model.CurrentMode == CardListViewModel.DictionaryListMode.ReversePractice)
			{
                SetHeadwordTextWithFlag(h, model, true);
			}
			else
			{
				h.senseDescription.Text = model.ReplaceText(h.senseDescription.Text);
				SetUpTranslation(model, h.translationUnavailable, h.translation, true);
			}
		}

        /// <summary>
        /// Builds the headword as four non-breaking spaces, with a bordered flag image over the
        /// first two, followed by styled text. The builder starts empty, so icStart is 0 here.
        /// </summary>
        private void SetHeadwordTextWithFlag(ViewHolder h, WordViewModel model, bool replace)
        {
            var blackColor = h.ItemView.Resources.GetColor(Resource.Color.primary_dark_grey);
            var greyColor = h.ItemView.Resources.GetColor(Resource.Color.bronze_dark);


            var originalText = new SpannableStringBuilder();

            var flagBmp = ImageUtils.GetFlagDrawableByFilePathName("Images/Controller/Dictionary/Flags/" + model.FlagName, h.Word.Context);
            // The bounds begin at 10% of the intrinsic size, trimming the top-left edge: a 40x30
            // flag gets bounds (4,3,40,30).
            flagBmp.SetBounds((int)((flagBmp.IntrinsicWidth) * 0.1), (int)((flagBmp.IntrinsicHeight) * 0.1), flagBmp.IntrinsicWidth, flagBmp.IntrinsicHeight);

            var flag = GetFlagDrawable(flagBmp, h.Word.Context);

            var icStart = originalText.Length();
            if (originalText.Length() > 0)
            {
                icStart = originalText.Length() + 1;
                originalText.Append(Html.FromHtml("<br/>&nbsp;&nbsp;&nbsp;&nbsp;"));
            }
            else
            {
                originalText.Append(Html.FromHtml("&nbsp;&nbsp;&nbsp;&nbsp;"));
            }

            var imageSpan = new ImageSpan(flag, SpanAlign.Center);

            // The image replaces two of the four placeholder spaces; the other two separate the
            // flag from the text.
            originalText.SetSpan(imageSpan, icStart, icStart + 2, SpanTypes.ExclusiveExclusive);



            // Dividing the pixel dimension by display density gives a dp value, e.g. 24 px at
            // density 2 gives 12, which is cast to int for the styled string.
            float valueTextSize = h.Word.Context.Resources.GetDimension(Resource.Dimension.definition_practice_value_font) / h.Word.Context.Resources.DisplayMetrics.Density;
            float titleFontSize = h.Word.Context.Resources.GetDimension(Resource.Dimension.definition_title_font) / h.Word.Context.Resources.DisplayMetrics.Density;

            if (replace)
            {
                // In replace mode the current headword text is run through ReplaceText, and no
                // part of speech is appended.
                originalText.Append(FontsUtil.getFontStyledString(model.ReplaceText(h.Word.Text), FontsUtil.BaufraMedium, blackColor, (int)valueTextSize));
            }
            else
            {
                // The word is in the medium font and dark grey; the part of speech after it is
                // regular, bronze and title-sized.
                originalText.Append(FontsUtil.getFontStyledString(model.WordText, FontsUtil.BaufraMedium, blackColor, (int)valueTextSize));
                originalText.Append(" ");
                originalText.Append(FontsUtil.getFontStyledString(model.POSText, FontsUtil.BaufraRegular, greyColor, (int)titleFontSize));
            }
            

            h.Word.TextFormatted = originalText;
        }

        /// <summary>
        /// The unavailable label is always hidden here; the translation view is hidden only when no
        /// translation has a non-empty description.
        /// </summary>
        void SetUpTranslation(WordViewModel model, TextView translationUnavailable, TextView translation, bool practice)
        {
            var translationViewModels = model.GetTranslation();
            translationUnavailable.Visibility = ViewStates.Gone;
            translation.Visibility = ViewStates.Visible;

            var _translation = ComposeTranslations(model, translationViewModels, translation, practice);

            if (string.IsNullOrEmpty(_translation.ToString()))
            {
                translation.Visibility = ViewStates.Gone;
            }
            else
            {
                translation.TextFormatted = _translation;
            }
        }

        /// <summary>
        /// Each translation with a non-empty description becomes one line: flag placeholder, then
        /// text. Lines after the first start with a break, and icStart skips the newline that the
        /// break produces.
        /// </summary>
        SpannableStringBuilder ComposeTranslations(WordViewModel model, List<TranslationViewModel> translationViewModels, TextView translationView, bool practice)
        {
            SpannableStringBuilder spannableResult = new SpannableStringBuilder("");

            foreach (TranslationViewModel translationViewModel in translationViewModels)
            {
                if (!string.IsNullOrEmpty(translationViewModel.Description))
                {
                    string translationText = translationViewModel.Description;

                    if (practice)
                    {
                        // Masking is applied to the plain description before the HTML is parsed.
                        translationText = model.ReplaceText(translationText);
                    }

                    var flagBmp = ImageUtils.GetFlagDrawableByFilePathName(translationViewModel.FlagImageFile.Path, translationView.Context);
                    flagBmp.SetBounds((int)((flagBmp.IntrinsicWidth) * 0.1), (int)((flagBmp.IntrinsicHeight) * 0.1), flagBmp.IntrinsicWidth, flagBmp.IntrinsicHeight);

                    var flag = GetFlagDrawable(flagBmp, translationView.Context);

                    var icStart = spannableResult.Length();
                    if (spannableResult.Length() > 0)
                    {
                        icStart = spannableResult.Length() + 1;
                        // The description is parsed with Html.FromHtml, so any markup in it is
                        // interpreted rather than shown.
                        spannableResult.Append(Html.FromHtml("<br/>&nbsp;&nbsp;&nbsp;&nbsp;" + translationText));
                    }
                    else
                    {
                        spannableResult.Append(Html.FromHtml("&nbsp;&nbsp;&nbsp;&nbsp;" + translationText));
                    }

                    var imageSpan = new ImageSpan(flag, SpanAlign.Center);
                    // The span covers two placeholder spaces after the line start, matching the
                    // headword layout.
                    spannableResult.SetSpan(imageSpan, icStart, icStart + 2, SpanTypes.ExclusiveExclusive);
                }
            }

            return spannableResult;
        }

        /// <summary>
        /// Draws the flag over a border drawable that extends 1 px past the flag on each side. For
        /// a 40x30 flag the border bounds are (3,2,41,31), and the layered drawable takes those
        /// bounds.
        /// </summary>
        LayerDrawable GetFlagDrawable(Drawable flag, Context context)
        {
            int widthForBorder = 1;

            Drawable flagBorderDrawable = context.Resources.GetDrawable(Resource.Drawable.flag_border);
            flagBorderDrawable.SetBounds((int)((flag.IntrinsicWidth) * 0.1) - widthForBorder, (int)((flag.IntrinsicHeight) * 0.1) - widthForBorder, flag.IntrinsicWidth + widthForBorder, flag.IntrinsicHeight + widthForBorder);

            LayerDrawable layerDrawable = new LayerDrawable(new Drawable[] { flagBorderDrawable, flag });
            layerDrawable.SetLayerInset(0, 0, 0, 0, 0);
            // Insetting the flag layer by the border width lets the border layer show around it.
            layerDrawable.SetLayerInset(1, widthForBorder, widthForBorder, widthForBorder, widthForBorder);

            layerDrawable.SetBounds(flagBorderDrawable.Bounds.Left, flagBorderDrawable.Bounds.Top, flagBorderDrawable.Bounds.Right, flagBorderDrawable.Bounds.Bottom);

            return layerDrawable;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflates without a parent; both view types use the same card layout.
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dictionary_row_card, null);
            return new ViewHolder(itemView, mOnClickWord);
        }

        override public void SetNewDataSet(Mobile.Core.ViewModel.ListViewModel<MobileBackend.DictionaryApi.UiPattern, Mobile.Core.ViewModel.Dictionary.WordViewModel> newDataSet, bool needAdapterToNotifyDataChanged = true)
        {
            // The explicit cast throws if another ListViewModel type is passed; callers can skip
            // the full refresh with needAdapterToNotifyDataChanged.
            mDataSet = (CardListViewModel)newDataSet;

            if (needAdapterToNotifyDataChanged)
            {
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// The second section's rows count only when the data set reports more than one section.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (mDataSet == null)
                {
                    return 0;
                }
                else if (mDataSet.GetSectionsCount() > 1)
                {
                    return mDataSet.GetRowsCount(PRIMARY) + mDataSet.GetRowsCount(ADDITIONAL);
                }
                else
                {
                    return mDataSet.GetRowsCount(PRIMARY);
                }
            }
        }

        public override int GetItemViewType(int position)
        {
            // Any position past section 0's row count belongs to the additional section.
            if (position < mDataSet.GetRowsCount(PRIMARY))
            {
                return PRIMARY;
            }
            else
            {
                return ADDITIONAL;
            }
        }

        /// <summary>
        /// Words in review or being learned get the WhiteComplete row colour; all other words get
        /// WhiteGray.
        /// </summary>
        private Color GetRowColor(WordViewModel viewModel)
        {
            if (viewModel.IsInReview || viewModel.IsLearning)
            {
                return Core.Sources.Utils.ColorExtensions.ToAndroidColor(Colors.WhiteComplete);
            }
            else
			{
				return Core.Sources.Utils.ColorExtensions.ToAndroidColor(Colors.WhiteGray);
			}
        }
    }
}
