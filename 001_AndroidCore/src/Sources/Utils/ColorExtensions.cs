/*
 * Converts the shared Color type to Android colors and RGB arrays, and can replace alpha with a
 * 0–1 fraction.
 */
using Mobile.Tools;

namespace Android.Core.Sources.Utils
{
    public static class ColorExtensions
    {
        public static Graphics.Color ToAndroidColor(this Color color)
        {
            return new Graphics.Color(color.Red, color.Green, color.Blue, color.Alpha);
        }

        public static Graphics.Color ToAndroidColor(this Color color, float alpha)
        {
            // The fraction is scaled and truncated, so 0.5 gives (int)127.5 = 127, and the source
            // color's own alpha is ignored.
            return Graphics.Color.Argb((int) (alpha * 255), color.Red, color.Green, color.Blue);
        }

        public static int[] ToRGBSet(this Color color)
        {
            return new[] { color.Red, color.Green, color.Blue };
        }

        public static Graphics.Color AddAlpha(this Graphics.Color color, float alpha)
        {
            return Graphics.Color.Argb((int)(alpha * 255), color.R, color.G, color.B);
        }
    }
}
