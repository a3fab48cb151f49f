// Stand-in for Xamarin.Android (Mono.Android): Android.Preferences.
using System;
using Android.Content;

namespace Android.Preferences
{
    public sealed class PreferenceManager : Java.Lang.Object
    {
        // The app's default preferences file, as Android names it.
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}
