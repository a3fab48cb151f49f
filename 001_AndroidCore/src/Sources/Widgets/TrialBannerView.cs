/*
 * A banner layout that stays hidden until SetFreemiumBannerModel fills it from a
 * FreemiumBannerViewModel and makes it visible. Each part is shown or hidden depending on whether
 * the model supplies its text: the header from Title, the body from Description with an optional
 * Propose paragraph, and the action button from ButtonTitle. Taps go to onButtonClick while the
 * button is visible and to onBodyClick while it is not, so only one of the two actions is live at
 * a time. PremiumPromo banners get an icon, left alignment, a green background and no button,
 * whatever ButtonTitle says.
 */
using System;
using Android.Content;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using Java.Lang;
using Mobile.Banners;
using Mobile.Tools;
using String = System.String;
using Application = Android.App.Application;
using AView = Android.Views.View;

namespace Android.Core.Sources.Widgets
{
    using Utils;

    public class TrialBannerView : LinearLayout
    {
        AView root;
        TextView header;
        TextView body;
        ImageView bodyIcon;
        AView buttonLayout;
        TextView buttonText;
        ImageView buttonIcon;
        public FreemiumBannerViewModel FreemiumModel;

        /// <summary>
        /// Reads a static member of FreemiumBannerViewModel, not the instance held in
        /// FreemiumModel.
        /// </summary>
        public bool IsPracticeAvailable => FreemiumBannerViewModel.isPracticeAvailable;

        public bool IsWordLimitExceeded => FreemiumBannerViewModel.FreeWordLimitExceeded;

        public Action onButtonClick;
        public Action onBodyClick;

        public TrialBannerView(Context context) : base(context)
        {
            Init();
        }

        public TrialBannerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public TrialBannerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        /// <summary>
        /// Called by every constructor, so each way of creating the view sets up its children and
        /// click handlers.
        /// </summary>
        void Init()
        {
            // Inflates trial_banner into this layout, so the FindViewById calls below search its
            // children.
            Inflate(Context, Resource.Layout.trial_banner, this);
            root = FindViewById(Resource.Id.banner_root);
            header = FindViewById<TextView>(Resource.Id.banner_header);
            FontsUtil.applyCustomFont(header, FontsUtil.BaufraDemibold);
            body = FindViewById<TextView>(Resource.Id.banner_body);
            FontsUtil.applyCustomFont(body, FontsUtil.BaufraDemibold);
            body.Click += (sender, args) =>
            {
                if (IsBodyClickable) onBodyClick();
            };
            bodyIcon = FindViewById<ImageView>(Resource.Id.banner_body_icon);
            buttonLayout = FindViewById(Resource.Id.banner_button);
            buttonLayout.Click += (sender, args) =>
            {
                if (IsButtonVisible) onButtonClick?.Invoke();
            };
            buttonText = buttonLayout.FindViewById<TextView>(Resource.Id.banner_button_text);
            FontsUtil.applyCustomFont(buttonText, FontsUtil.BaufraDemibold);
            buttonIcon = buttonLayout.FindViewById<ImageView>(Resource.Id.banner_button_icon);

            // Hidden until a model is applied.
            Visibility = Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// Follows the button visibility set in SetFreemiumBannerModel, which also decides which
        /// click handler responds.
        /// </summary>
        bool IsButtonVisible => buttonLayout.Visibility == ViewStates.Visible;

        bool IsBodyClickable => !IsButtonVisible;

        public void SetFreemiumBannerModel(FreemiumBannerViewModel model)
        {
            FreemiumModel = model;

            if (string.IsNullOrEmpty(model.Title))
            {
                header.Visibility = ViewStates.Gone;
            }
            else
            {
                header.Text = model.Title;
                header.Visibility = ViewStates.Visible;
            }

            // Hides the body's parent view, not the body itself.
            if (model.Description.IsNullOrEmpty())
            {
                ((AView) body.Parent).Visibility = ViewStates.Gone;
            }
            else
            {
                // Without a Propose text the body is the plain description; otherwise, e.g.
                // Description "A" and Propose "B" become "A", a blank line, then "B" in the
                // regular font.
                if (string.IsNullOrEmpty(model.Propose))
                {
                    body.Text = model.Description;
                }
                else
                {
                    var propose = new SpannableString(model.Propose);
                    // The span covers the whole Propose text and is applied before it is appended
                    // after the description.
                    propose.SetSpan(new TypefaceSpan(FontsUtil.BaufraRegular), 0, model.Propose.Length, SpanTypes.InclusiveInclusive);

                    var resultMessage = new SpannableStringBuilder();
                    resultMessage.Append(model.Description);
                    resultMessage.Append(Environment.NewLine + Environment.NewLine);
                    resultMessage.Append(propose);
                    body.TextFormatted = resultMessage;
                }
            }

            if (string.IsNullOrEmpty(model.ButtonTitle))
            {
                buttonLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                // The button text is shown upper-cased.
                buttonText.Text = model.ButtonTitle.ToUpper();
                buttonLayout.Visibility = ViewStates.Visible;
            }

            // A PremiumPromo banner hides the button set just above, which makes the body the
            // clickable part.
            if (model.BannerType == Banner.PremiumPromo)
            {
                bodyIcon.Visibility = ViewStates.Visible;
                body.Gravity = (GravityFlags) (GravityFlags.Left | GravityFlags.CenterVertical);
                buttonLayout.Visibility = ViewStates.Gone;
                root.SetBackgroundColor(Resources.GetColor(Resource.Color.green_frame));
            }
            else
            {
                bodyIcon.Visibility = ViewStates.Gone;
                body.Gravity = (GravityFlags) (GravityFlags.Center | GravityFlags.CenterVertical);
                root.SetBackgroundColor(Resources.GetColor(Resource.Color.semitrans_dark_grey));
            }

            Visibility = ViewStates.Visible;
        }
    }
}
