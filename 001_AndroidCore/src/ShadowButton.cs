/*
 * A compound button built from a RelativeLayout that inflates a layout holding the button text and
 * a badge. The style methods give the inner text view a state list background made of a
 * pressed-state drawable and a default drawable. Most of them load each drawable separately from
 * the shadow_button layer drawable and recolour its gradient_background layer. Each style call
 * replaces the previous background and text colour, so the last call wins.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Mobile.Tools;

namespace Android.Core
{
    public class ShadowButton : RelativeLayout
    {
        /// <summary>
        /// In dp; AddLightGrayColor converts it to pixels, for example 24 at density 3.
        /// </summary>
        private const int SHADOW_PADDING = 8;
        /// <summary>
        /// Kept for loading drawable resources after construction.
        /// </summary>
        private Context  mContext;

        private TextView BadgeTextView;
        private TextView ButtonTextView;

        /// <summary>
        /// Forwards to the inner text view, which every constructor sets up before returning.
        /// </summary>
        public string Text
        {
            get { return ButtonTextView.Text; }
            set { ButtonTextView.Text = value; }
        }

        public ShadowButton(Context context) : base(context)
        {
            Initialize(context);
        }

        public ShadowButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public ShadowButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            mContext = context;
            // attachToRoot true makes the inflated children part of this layout, so the
            // FindViewById calls that follow can find them.
            var root = LayoutInflater.From(context).Inflate(Resource.Layout.shadow_button, this, true);
            InitializeViews();
        }

        private void InitializeViews()
        {
            BadgeTextView = FindViewById<TextView>(Resource.Id.start_practice_bage);
            ButtonTextView = FindViewById<TextView>(Resource.Id.inner_button);
            ButtonTextView.applyCustomFont(FontsUtil.BaufraDemibold);

            // The badge starts hidden until ReloadBadgeValue gets a positive value.
            BadgeTextView.Visibility = ViewStates.Gone;

            TapWordController.MarkAsTapIgnored(BadgeTextView);
            TapWordController.MarkAsTapIgnored(ButtonTextView);
        }

        public void AddLinearHorizontalGradient(Color topColor, Color bottomColor, Color pressedColor, int corner = -1)
        {
            // The resource is loaded twice so the pressed and default states hold separate
            // drawables; Mutate keeps the colour changes from reaching other users of the same
            // resource.
            LayerDrawable pressedLayers = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.shadow_button, mContext);

            GradientDrawable pressedDrawable = (GradientDrawable)pressedLayers.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();
            pressedDrawable.SetColor(pressedColor.ToArgb());

            // The default corner of -1 keeps the radius from the resource; 0 or more overrides it.
            if(corner > -1) pressedDrawable.SetCornerRadius(corner);
         

            LayerDrawable layers = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.shadow_button, mContext);
            GradientDrawable drawable = (GradientDrawable)layers.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();

            drawable.SetColors(new int[]
            {
                topColor.ToArgb(),
                bottomColor.ToArgb()
            });

            drawable.SetGradientType(GradientType.LinearGradient);   
            if (corner > -1) drawable.SetCornerRadius(corner);



            // A StateListDrawable uses the first state that matches, so the pressed entry must
            // come before the wildcard fallback.
            StateListDrawable states = new StateListDrawable();
            states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressedLayers);
            states.AddState(StateSet.WildCard.ToArray(), layers);

            this.ButtonTextView.Background = states;
            this.ButtonTextView.SetTextColor(Color.White);
        }

        public void ReloadBadgeValue(int value)
        {
            // Example: 3 shows the badge with "3"; 0 or a negative value hides it, though the text
            // is still updated.
            BadgeTextView.Visibility = value > 0 ? ViewStates.Visible : ViewStates.Gone;
            BadgeTextView.Text = value.ToString();
        }

        public void AddBrandingGradient(int corner = -1)
        {
            AddLinearHorizontalGradient(Colors.Lead.PracticeButtonTopGradientBlue.ToAndroidColor(), Colors.Lead.PracticeButtonBottomGradientBlue.ToAndroidColor(), Color.LightGray, corner);
        }

        public void AddRedColor()
        {
            AddLinearHorizontalGradient(Colors.Lead.PracticeButtonTopGradientRed.ToAndroidColor(), Colors.Lead.PracticeButtonBottomGradientRed.ToAndroidColor(), Color.LightGray);   
        }

        public void AddGreenColor(int corner = -1)
        {
            AddLinearHorizontalGradient(Colors.Lead.PracticeButtonTopGradientGreen.ToAndroidColor(), Colors.Lead.PracticeButtonTopGradientGreen.ToAndroidColor(), Color.LightGray, corner);
        }

        public void AddBorder(int corner, Color color)
        {
            LayerDrawable pressedLayers = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.shadow_button, mContext);

            GradientDrawable pressedDrawable = (GradientDrawable)pressedLayers.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();
            pressedDrawable.SetColor(Color.White.ToArgb());
            // Stroke width is 4 pixels, not scaled by density.
            pressedDrawable.SetStroke(4, color.ToArgb());
            pressedDrawable.SetCornerRadius(corner);

            LayerDrawable layers = (LayerDrawable)ImageUtils.GetDrawableById(Resource.Drawable.shadow_button, mContext);
            GradientDrawable drawable = (GradientDrawable)layers.FindDrawableByLayerId(Resource.Id.gradient_background).Mutate();

            drawable.SetColors(new int[]
            {
                Color.White.ToArgb(),
                Color.White.ToArgb()
            });

            drawable.SetGradientType(GradientType.LinearGradient);
            drawable.SetCornerRadius(corner);
            drawable.SetStroke(4, color.ToArgb());

            StateListDrawable states = new StateListDrawable();
            states.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressedLayers);
            states.AddState(StateSet.WildCard.ToArray(), layers);

            this.ButtonTextView.Background = states;
            // The text takes the border colour instead of the white used by the gradient styles.
            this.ButtonTextView.SetTextColor(color);
        }

        public void AddWhiteColor()
        {
            // The background is white in both states, so pressed feedback comes only from the text
            // colours set below, which must follow this call because it sets white text.
            AddLinearHorizontalGradient(Color.White, Color.White, Color.White);

            ColorStateList colorStateList = new ColorStateList(
                new int[][]
                {
                    new int[] { Android.Resource.Attribute.StatePressed },
                    StateSet.WildCard.ToArray()
                },
                new int[]
                {
                    Colors.GrayLight.ToAndroidColor().ToArgb(),
                    Colors.GrayDark.ToAndroidColor().ToArgb()
                });

            ButtonTextView.SetTextColor(colorStateList);
        }

        public void AddLightGrayColor()
        {
            int padding = (int)(SHADOW_PADDING * Android.Content.Res.Resources.System.DisplayMetrics.Density);
            // A single flat layer inset on all sides, with no separate pressed background; pressed
            // feedback comes only from the text colour.
            Drawable[] layers = new Drawable[] { new ColorDrawable(Colors.GrayLight.ToAndroidColor()) };

            LayerDrawable drawable = new LayerDrawable(layers);
            drawable.SetLayerInset(0, padding, padding, padding, padding);
            this.ButtonTextView.Background = drawable;


            ColorStateList colorStateList = new ColorStateList(
               new int[][]
               {
                    new int[] { Android.Resource.Attribute.StatePressed },
                    StateSet.WildCard.ToArray()
               },
               new int[]
               {
                    Colors.GrayLightUltra.ToAndroidColor().ToArgb(),
                    Colors.GrayDark.ToAndroidColor().ToArgb()
               });

            ButtonTextView.SetTextColor(colorStateList);
        }
    }
}
