/*
 * Button extension methods for styling: DashboardLeadShadowStyle builds a top-to-bottom gradient
 * from AliceBlue to BlueViolet with a 50-pixel corner radius.
 */
using Android.Graphics;
using Android.Widget;

namespace Android.Core
{
	public static class ButtonExtensions
	{
		public static void DashboardLeadShadowStyle(this Button button)
		{
			var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
			gradientDrawable.SetOrientation(Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom);
			gradientDrawable.SetColors(new int[] { Color.AliceBlue.ToArgb(), Color.BlueViolet.ToArgb() });
			gradientDrawable.SetCornerRadius(50);
		}

		public static void RegualarLeadShadowStyle(this Button button)
		{
			
		}
	}
}
