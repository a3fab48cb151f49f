/*
 * Static helpers for tooltip positioning: view bounds as rectangles, dp/px conversion using the
 * system display density, layout-param setters and API-level switches for listener removal. Each
 * method works only on the view or context it is given, and no state is kept.
 */
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Runtime;
using Android.Graphics.Drawables;
using Android.Content;

namespace Android.Core.Sources.Onboarding.Tooltip
{
    public class TooltipUtils
    {
        private TooltipUtils()
        {
        }

        /// <summary>
        /// Uses measured size, so the result is only meaningful after a measure pass; before that
        /// the rectangle has zero width and height at the view's position.
        /// </summary>
        public static RectF calcRectOnScreen(View view)
        {
            int[] location = new int[2];
            view.GetLocationOnScreen(location);
            return new RectF(location[0], location[1], location[0] + view.MeasuredWidth, location[1] + view.MeasuredHeight);
        }

        public static RectF calcRectInWindow(View view)
        {
            int[] location = new int[2];
            view.GetLocationInWindow(location);
            return new RectF(location[0], location[1], location[0] + view.MeasuredWidth, location[1] + view.MeasuredHeight);
        }

        /// <summary>
        /// Divides by the system density; at density 2.0, 96 px gives 48 dp, and pxFromDp reverses
        /// it.
        /// </summary>
        public static float dpFromPx(float px)
        {
            return px / Android.Content.Res.Resources.System.DisplayMetrics.Density;
        }

        public static float pxFromDp(float dp)
        {
            return dp * Android.Content.Res.Resources.System.DisplayMetrics.Density;
        }

        // SETTERs

        public static void setWidth(View view, float width)
        {
            // Without existing params a new set is created with the requested width and the
            // current height; the width is truncated to int.
            ViewGroup.LayoutParams lp = view.LayoutParameters;
            if (lp == null)
            {
                lp = new ViewGroup.LayoutParams((int) width, view.Height);
            }
            else
            {
                lp.Width = (int) width;
            }
            // Reassigning the params is what requests a new layout with the changed width.
            view.LayoutParameters = lp;
        }

        public static void setX(View view, int x)
        {
            view.SetX(x);
        }

        public static void setY(View view, int y)
        {
            view.SetY(y);
        }

        // HELPERs

        private static ViewGroup.MarginLayoutParams getOrCreateMarginLayoutParams(View view)
        {
            ViewGroup.LayoutParams layoutParams = view.LayoutParameters;
            if (layoutParams != null)
            {
                if (layoutParams is ViewGroup.MarginLayoutParams)
                {
                    return (ViewGroup.MarginLayoutParams) layoutParams;
                }
                else
                {
                    return new ViewGroup.MarginLayoutParams(layoutParams);
                }
            }
            return new ViewGroup.MarginLayoutParams(view.Width, view.Height);
        }

        public static void removeOnGlobalLayoutListener(View view, ViewTreeObserver.IOnGlobalLayoutListener listener)
        {
            // From API 16 the method is RemoveOnGlobalLayoutListener; older versions only have
            // RemoveGlobalOnLayoutListener.
            if ((int) Android.OS.Build.VERSION.SdkInt >= 16)
            {
                view.ViewTreeObserver.RemoveOnGlobalLayoutListener(listener);
            }
            else
            {
                view.ViewTreeObserver.RemoveGlobalOnLayoutListener(listener);
            }
        }

        public static void setTextAppearance(TextView tv, int textAppearanceRes)
        {
            tv.SetTextAppearance(tv.Context, textAppearanceRes);
        }

        public static int getColor(Context context, int colorRes)
        {
            // The resource color is returned as a packed ARGB int.
            return (int) context.Resources.GetColor(colorRes);
        }

        public static Drawable getDrawable(Context context, int drawableRes)
        {
            return context.GetDrawable(drawableRes);
        }
    }
}
