/*
 * Paints a soft drop shadow along the bottom and right edges of a view directly onto a canvas.
 * Linear gradients cover the two edge strips and radial gradients round off three corner squares,
 * all fading from semi-transparent black to transparent.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Android.Core
{
	public static class Shadow
	{
		static int START_COLOR = Color.ParseColor("#55000000");
		static int END_COLOR = Color.ParseColor("#00000000");
		/// <summary>
		/// Five density-independent pixels converted to device pixels, for example 10 at density 2.
		/// </summary>
		static int SHADOW_LENGTH = (int)(5 * Resources.System.DisplayMetrics.Density);

		public static void Draw(View view, Canvas canvas)
		{
			int[] color = new int[] { START_COLOR, END_COLOR };
			GradientDrawable gdDrawableShadow = new GradientDrawable(GradientDrawable.Orientation.TopBottom, color);

			GradientDrawable gdDrawableCorner = new GradientDrawable();
			gdDrawableCorner.SetGradientType(GradientType.RadialGradient);
			gdDrawableCorner.SetColors(color);

			gdDrawableCorner.SetGradientRadius(SHADOW_LENGTH);

			int height = view.Height;
			int width = view.Width;
			// Requires the view's grandparent to be a FrameLayout; otherwise the cast yields null
			// and this line throws.
			int scrollOffset = ((view.Parent.Parent as FrameLayout).Top + view.Top);
			int left = view.Left;

			// The bottom strip starts SHADOW_LENGTH in from the left so the bottom-left corner
			// square fills that gap.
			gdDrawableShadow.SetBounds(left + SHADOW_LENGTH, scrollOffset + height, left + width, scrollOffset + height + SHADOW_LENGTH);
			gdDrawableShadow.SetOrientation(GradientDrawable.Orientation.TopBottom);
			gdDrawableShadow.Draw(canvas);

			gdDrawableShadow.SetBounds(left + width, scrollOffset + SHADOW_LENGTH, left + width + SHADOW_LENGTH, scrollOffset + height);
			gdDrawableShadow.SetOrientation(GradientDrawable.Orientation.LeftRight);
			gdDrawableShadow.Draw(canvas);

			gdDrawableCorner.SetBounds(left, scrollOffset + height, left + SHADOW_LENGTH, scrollOffset + height + SHADOW_LENGTH);
			gdDrawableCorner.SetGradientCenter(1f, 0f);
			gdDrawableCorner.Draw(canvas);

			gdDrawableCorner.SetBounds(left + width, scrollOffset + height, left + width + SHADOW_LENGTH, scrollOffset + height + SHADOW_LENGTH);
			gdDrawableCorner.SetGradientCenter(0f, 0f);
			gdDrawableCorner.Draw(canvas);

			gdDrawableCorner.SetBounds(left + width, scrollOffset, left + width + SHADOW_LENGTH, scrollOffset + SHADOW_LENGTH);
			gdDrawableCorner.SetGradientCenter(0, 1f);
			gdDrawableCorner.Draw(canvas);
		}
	}
}
