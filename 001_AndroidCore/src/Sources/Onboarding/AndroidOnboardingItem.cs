/*
 * Wraps a shared onboarding item so it can be shown as an Android tooltip, pointed either at a
 * view or at a rectangle inside a root view group. Present builds and shows a modal tooltip, and
 * the tooltip reports its dismissal back through onDismiss. A HardDismiss from the base class
 * closes the tooltip if one is showing. Update lets a newly created item hand its anchor view to
 * this one, moving a tooltip that is already on screen.
 */
using System;
using System.Linq;
using Android.Core.Sources.Onboarding.Tooltip;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using MobileBackend.UserData;
using Mobile.Onboarding;
using static Android.Core.Sources.Onboarding.Tooltip.Tooltip;
using static Mobile.Onboarding.BaseOnboardingItem;

namespace Android.Core.Sources.Onboarding
{
    public class AndroidOnboardingItem : BaseOnboardingItem, Tooltip.Tooltip.OnDismissListener
    {
        View mAnchorView;

        Tooltip.Tooltip mTooltip;
        BaseOnboardingItem editButton;
       
        Graphics.RectF mRect;
        ViewGroup mRootView;

        public AndroidOnboardingItem(BaseOnboardingItem item, View view) : base(item.Value, item.Description)
        {
            mAnchorView = view;
            HardDismiss += () =>
            {
                mTooltip?.dismiss(false);
            };
            
			if (exclude.Contains(item.Value))
			{
				// Remove onboarding items, that have already been seen, when activity is created for the second time
				var userProfile = UserProfile.Retrieve();
				// Each excluded value is removed as its name followed by a comma, so a stored list
				// "A,B," with an excluded item named B becomes "A,".
				var updatedShownOnboardingItems = exclude.Aggregate(userProfile.shownTutorialItems, (current, i) => current.Replace(i.ToString() + ",", ""));
				userProfile.shownTutorialItems = updatedShownOnboardingItems;
				userProfile.Store();
			}
        }

        /// <summary>
        /// Used when there is no anchor view: the tooltip is placed at rect within rootView, and
        /// Present takes its context from rootView.
        /// </summary>
        public AndroidOnboardingItem(BaseOnboardingItem item, Graphics.RectF rect, ViewGroup rootView) : base(item.Value, item.Description)
        {
            mRect = rect;
            mRootView = rootView;
            HardDismiss += () =>
            {
                mTooltip?.dismiss(false);
            };
        }

        public void onDismiss(bool dismissedByUser, Tooltip.Tooltip tooltip)
        {
            OnDismiss(dismissedByUser);
        }

        public override void Present()
        {
            // With neither constructor target set there is nothing to attach the tooltip to, so
            // nothing is shown.
            if (mAnchorView == null && mRootView == null)
            {
                return;
            }

            var ops = new Tooltip.Tooltip.Builder(mAnchorView != null ? mAnchorView.Context : mRootView.Context)
                .text(Description)
                .typeface(FontsUtil.BaufraRegular)
                .maxWidth(Resource.Dimension.hint_window_width)
                .gravity(GravityFlags.NoGravity)
                .onDismissListener(this)
                .modal(true);

            if (mAnchorView != null)
            {
                ops.anchorView(mAnchorView);
            } else
            {
                ops.rootView(mRootView).anchorRect(mRect);
            }

            mTooltip = ops.build();

            mTooltip.show();
        }

        public override void Update(BaseOnboardingItem obj)
        {
            // Only the anchor view is taken over. The cast throws if obj is not an
            // AndroidOnboardingItem, and a rectangle-based item's rect is not copied.
            mAnchorView = ((AndroidOnboardingItem)obj).mAnchorView;

            if (mTooltip != null && mAnchorView != null)
            {
                mTooltip.updateAnchorView(mAnchorView);
            }
        }

        static System.Collections.Generic.List<OnboardingEnum> exclude = new System.Collections.Generic.List<OnboardingEnum>();
    }
}
