/*
 * Supplies and draws the answer cells of a multiple-choice grid. The adapter builds a
 * MultipleChoiceCell for each new position and reuses recycled ones. A new cell is sized from the
 * screen height and starts in the white style, and on every call the cell's text and single-word
 * flag are set. A cell can then switch between the start, wrong and correct looks; each one
 * rebuilds the background and text colours and sets the info button. That button shows only for a
 * wrong answer in single-word mode, and it asks the hosting practice activity to open a sense for
 * the cell's text.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Mobile.Tools;
using static MobileBackend.DictionaryApi.DictionaryApi;
using Java.Lang;
using MobileBackend.DictionaryApi;
using System.Linq;

namespace Android.Core.Sources.Practice.Widgets
{
    /// <summary>
    /// GetItem returns null and GetItemId returns 0 for every position, so only the position
    /// identifies an item in the source list.
    /// </summary>
    public class MultipleChoiceGridViewAdapter : BaseAdapter
    {
        private Context context;

        private List<string> source;
        /// <summary>
        /// This is recomputed each time a new cell is built; it depends only on the screen, so
        /// every new cell gets the same height.
        /// </summary>
        private int cellHeigth;
        private int cellWidth;
        private const int minCellHeight = 80;
        private bool singleWord;

        private int standartPadding = 8;

        public MultipleChoiceGridViewAdapter(Context context, List<string> source, bool singleWord)
        {
            this.context = context;
            this.source = source;

            this.singleWord = singleWord;
        }

        /// <summary>
        /// The adapter holds the caller's list itself, not a copy, so Count and the cell texts
        /// follow later changes to that list.
        /// </summary>
        public override int Count => source.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MultipleChoiceCell view;

            // Only new cells get the height and the start colours. A recycled cell keeps whatever
            // colour state it last had, and only its text and SingleWord are refreshed below.
            if (convertView == null)
            {
                view = new MultipleChoiceCell(context);

                // The minimum height is computed from the screen height in dp and converted to px
                // before it is capped. For example, 800dp gives (200 - 8) / 2 = 96dp, which is then
                // capped at 80dp, both converted to px.
                float screenHeightDp = Resources.System.DisplayMetrics.HeightPixels / Resources.System.DisplayMetrics.Density;
                cellHeigth = Utils.Utils.DpToPx(context, (int)((screenHeightDp / 4) - standartPadding) / 2);
                cellHeigth = cellHeigth > Utils.Utils.DpToPx(context, minCellHeight) ? Utils.Utils.DpToPx(context, minCellHeight) : cellHeigth;

                view.SetMinimumHeight(cellHeigth);
                view.SetMultipleChoiceStartColor();
            }
            else
            {
                view = ((MultipleChoiceCell)convertView);
            }

            view.Text = source[position];
            // SingleWord is set after the start colours are applied, so it has no effect at
            // creation; it matters only when a later colour call checks whether the info button
            // should show.
            view.SingleWord = singleWord;

            return view;
        }
    }

    public class MultipleChoiceCell : RelativeLayout
    {
        /// <summary>
        /// SetCornerRadius takes pixels, so the corners are 16px whatever the screen density.
        /// </summary>
        const int cornerRadius = 16;
        public static int Spacing = 8;
        int count;

        DictionaryApi dictionaryApi;
        Context mContext;
        private TextView ButtonTextView;
        private ImageButton InfoButton;

        public string Text
        {
            get => ButtonTextView.Text;
            set => ButtonTextView.Text = value;
        }

        public bool SingleWord { get; set; }

        public MultipleChoiceCell(Context context) : base(context)
        {
            Initialize(context);
        }

        public MultipleChoiceCell(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public MultipleChoiceCell(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        void Initialize(Context context)
        {
            mContext = context;
            LayoutInflater inflater = LayoutInflater.From(context);
            inflater.Inflate(Resource.Layout.multiple_choice_cell, this, true);

            InitializeViews();
        }

        void InitializeViews()
        {
            InfoButton = FindViewById<ImageButton>(Resource.Id.info_button);
            InfoButton.Click += InfoButton_Click;
            ButtonTextView = FindViewById<TextView>(Resource.Id.inner_button);
            TapWordController.MarkAsTapIgnored(ButtonTextView);

            FontsUtil.applyCustomFont(ButtonTextView, FontsUtil.BaufraDemibold);
            FontsUtil.SetGapDefinitionPracticeValueFontSize(ButtonTextView);
        }

        public void AddLinearHorizontalGradient(Color topColor, Color bottomColor, Color pressedColor)
        {
            // Two separate LayerDrawables are loaded, and the gradient layer of each is mutated.
            // This gives the normal and pressed backgrounds, and every cell, their own drawable
            // state instead of sharing the resource's constant state.
            LayerDrawable layerDrawable = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.multiple_choice_cell, mContext);
            GradientDrawable gradientDrawable = (GradientDrawable)layerDrawable.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();
            gradientDrawable.SetCornerRadius(cornerRadius);
            gradientDrawable.SetColors(new int[] { ((int)topColor), ((int)bottomColor) });
            gradientDrawable.SetGradientType(GradientType.LinearGradient);

            LayerDrawable pressedDrawable = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.multiple_choice_cell, mContext);
            GradientDrawable pressedgradientDrawable = (GradientDrawable)pressedDrawable.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();
            pressedgradientDrawable.SetCornerRadius(cornerRadius);
            pressedgradientDrawable.SetColor(((int)pressedColor));
            pressedgradientDrawable.SetGradientType(GradientType.LinearGradient);

            StateListDrawable backgroundSelector = new StateListDrawable();
            backgroundSelector.AddState(StateSet.WildCard.ToArray(), layerDrawable);
            backgroundSelector.AddState(new int[] { Android.Resource.Attribute.StateSelected, Android.Resource.Attribute.StatePressed, Android.Resource.Attribute.StateFocused }, pressedDrawable);

            ButtonTextView.Background = backgroundSelector;
            // This white text colour is replaced straight away by the ColorStateList that each
            // Set…Color method applies.
            ButtonTextView.SetTextColor(Color.White);
        }

        private async void InfoButton_Click(object sender, EventArgs e)
        {
            // The cell's context has to be a PracticeActivity; the text the cell currently shows
            // is passed as the word to open.
            await ((mContext as PracticeActivity).OpenWrongOptionSense((Text)));
        }

        public void SetMultipleChoiceStartColor()
        {
            AddLinearHorizontalGradient(Mobile.Tools.Colors.White.ToAndroidColor(), Mobile.Tools.Colors.White.ToAndroidColor(), Mobile.Tools.Colors.White.ToAndroidColor());

            // The pressed entry and the default entry carry the same colour, so the text does not
            // change when the cell is pressed.
            ColorStateList buttonTextcolors = new ColorStateList(
                new[]
                {
                        new[] {Android.Resource.Attribute.StatePressed},
                        StateSet.WildCard.ToArray()
                }, new int[]
                {
                        Mobile.Tools.Colors.Brown.ToAndroidColor(),
                        Mobile.Tools.Colors.Brown.ToAndroidColor(),
                }
            );
            ButtonTextView.SetTextColor(buttonTextcolors);
            SetInfoButtonVisibility(false);
        }

        /// <summary>
        /// This is the only style that passes true to SetInfoButtonVisibility, so the info button
        /// can appear only after a wrong answer.
        /// </summary>
        public void SetMultipleChoiceWrongColor()
        {
            AddLinearHorizontalGradient(Mobile.Tools.Colors.Practice.ChosenWordBgRed.ToAndroidColor(), Mobile.Tools.Colors.Practice.ChosenWordBgRed.ToAndroidColor(), Mobile.Tools.Colors.Practice.ChosenWordBgRed.ToAndroidColor());

            ColorStateList buttonTextcolors = new ColorStateList(
                new[]
                {
                        new[] {Android.Resource.Attribute.StatePressed},
                        StateSet.WildCard.ToArray()
                }, new int[]
                {
                        Mobile.Tools.Colors.Practice.ChosenWordFontRed.ToAndroidColor(),
                        Mobile.Tools.Colors.Practice.ChosenWordFontRed.ToAndroidColor(),
                }
            );
            ButtonTextView.SetTextColor(buttonTextcolors);
            SetInfoButtonVisibility(true);
        }

        public void SetMultipleChoiceCorrectColor()
        {
            AddLinearHorizontalGradient(Mobile.Tools.Colors.Practice.ChosenWordBgGreen.ToAndroidColor(), Mobile.Tools.Colors.Practice.ChosenWordBgGreen.ToAndroidColor(), Mobile.Tools.Colors.Practice.ChosenWordBgGreen.ToAndroidColor());

            ColorStateList buttonTextcolors = new ColorStateList(
                new[]
                {
                        new[] {Android.Resource.Attribute.StatePressed},
                        StateSet.WildCard.ToArray()
                }, new int[]
                {
                        Mobile.Tools.Colors.Practice.ChosenWordFontGreen.ToAndroidColor(),
                        Mobile.Tools.Colors.Practice.ChosenWordFontGreen.ToAndroidColor(),
                }
            );
            ButtonTextView.SetTextColor(buttonTextcolors);
            SetInfoButtonVisibility(false);
        }

        /// <summary>
        /// The button is visible only when the caller asks for it and the cell is in single-word
        /// mode; otherwise it is Gone and gives up its space.
        /// </summary>
        public void SetInfoButtonVisibility(bool visible)
        {
            InfoButton.Visibility = visible && SingleWord ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
