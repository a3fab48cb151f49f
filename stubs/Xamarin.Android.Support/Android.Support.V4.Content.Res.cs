// Stand-in for the Xamarin.Android support libraries: Android.Support.V4.Content.Res (ResourcesCompat).
namespace Android.Support.V4.Content.Res
{
    using Android.Content.Res;
    using Android.Graphics.Drawables;

    public sealed class ResourcesCompat : Java.Lang.Object
    {
        ResourcesCompat() { }

        /// <summary>
        /// Always themed here; the library drops the theme on older API levels.
        /// </summary>
        public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme) => res.GetDrawable(id, theme);
        public static int GetColor(Resources res, int id, Resources.Theme theme) => res.GetColor(id, theme).ToArgb();
    }
}
