/*
 * A row of dot indicators for a paged view. InitDots rebuilds one centered TextView per page and
 * colors the selected one. SetCurrentPage recolors the dots, animates the selected one to 1.5
 * times its size, and logs a swipe event when shown inside the tutorial. InitDots must run first
 * for any dot to change, since dotsCount is zero until then and the loop does nothing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Core.Sources.Utils.FirebaseEventLogger;
using Android.Core.Sources.Tutorial;
using Android.Views.Animations;
using static Mobile.Tools.FirebaseEventsLoggingHelper;

namespace Android.Core.Sources.Widgets
{
	/// <summary>
	/// Role:   slide dots control for View Pager
	/// </summary>
	public class DotsPagerIndicator : LinearLayout
	{
		private TextView[] dots = null;
		private int dotsCount = 0;
		private float dotsSize = 14;

		public bool IsDashboard { get; set; }
		/// <summary>
		/// A color resource ID, not a color value; it is resolved through Resources.GetColor each
		/// time the dots are colored.
		/// </summary>
		public int InactiveDotColor { get; set; } = Resource.Color.light_grey;

		public DotsPagerIndicator(Context context) : base(context) { }

		public DotsPagerIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public DotsPagerIndicator(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public DotsPagerIndicator(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

		public DotsPagerIndicator(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public void InitDots(int dotsCount, int currentPage)
		{
			// Removing the existing children first lets InitDots be called again when the page
			// count changes, without leaving old dots behind.
			this.RemoveAllViews();
			this.dotsCount = dotsCount;
			dots = new TextView[dotsCount];

			for (int i = 0; i < dotsCount; i++)
			{
                // These margins are raw pixel values, not dp.
                LayoutParams layoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Center,
                    LeftMargin = 7,
                    RightMargin = 7
                };
                // Each dot is a single glyph parsed from HTML, so its size is controlled as a text
                // size through dotsSize.
                dots [i] = new TextView (Context) {
					TextSize = dotsSize,
					Gravity = GravityFlags.Center,
					LayoutParameters = layoutParams,
					TextFormatted =  Html.FromHtml ("&#9679"),
					TextAlignment = TextAlignment.Center
				};
				
				dots [i].SetTextColor (Resources.GetColor(i == currentPage ? Resource.Color.primary_blue : InactiveDotColor));
				dots [i].SetIncludeFontPadding (false);
				AddView (dots [i]);
			}
		}

		public void SetCurrentPage(int currentPage)
		{
			// The swipe event is logged only inside TutorialAct, only for pages after the first,
			// and only when IsStartedFromAbout is false.
			if (this.Context is TutorialAct && currentPage > 0 && !(this.Context as TutorialAct).IsStartedFromAbout)
			{
				LogEvent(FirebaseEvent.TutotialSwiped);
			}
			for (int i = 0; i < dotsCount; i++)
			{
                // Scales from the dot's current ScaleX and ScaleY to 1.5 for the selected page and
                // to 1 for the others, pivoting on the dot's center; FillAfter keeps the end scale
                // after the 100 ms run.
                ScaleAnimation scaleAnimation = new ScaleAnimation(dots[i].ScaleX, i == currentPage ? 1.5f : 1f, dots[i].ScaleY, i == currentPage ? 1.5f : 1f, Dimension.RelativeToSelf,
                    0.5f, Dimension.RelativeToSelf, 0.5f)
                {
                    FillAfter = true,
                    Duration = 100
                };

                dots [i].SetTextColor(Resources.GetColor(i == currentPage ? Resource.Color.primary_blue : InactiveDotColor));
				dots [i].TextSize = dotsSize;
				dots [i].StartAnimation (scaleAnimation);
			}
		}
	}
}
