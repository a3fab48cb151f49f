using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Android.Core.Sources.Widgets
{
	/// <summary>
	/// Role:   ViewPager with swipe enable / disable (notifications list on active lesson screen)
	/// </summary>
	public class CustomViewPager : ViewPager
	{
		private bool enabled;

		public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.enabled = true;
		}

		/// <summary>
		/// When paging is disabled, neither intercepting nor handling touches lets the pager swipe.
		/// Children still receive their events.
		/// </summary>
		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return enabled && base.OnInterceptTouchEvent(ev);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return enabled && base.OnTouchEvent(e);
		}

		public void SetPagingEnabled(bool enabled)
		{
			this.enabled = enabled;
		}
	}
}
