/*
 * Stores boolean flags in one private SharedPreferences file named by PREFERENCES; a key that was
 * never saved reads as false. Commit writes synchronously, so the flag is persisted by the time
 * SaveBoolUserDefault returns.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Core.Sources.Utils
{
    public static class UserDefaultsStorageHelper
    {
        public static string TUTORIAL_WAS_SHOWN = "ShowTutorialKey";
        public static string PREFERENCES = "Preferences";

        public static bool GetBoolUserDefault(Context context,string key)
        {
            var prefs = context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private);
            return prefs.GetBoolean(key, false);
        }

        public static void SaveBoolUserDefault(Context context, string key, bool value)
        {
            var prefs = context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private);
            var prefEditor = prefs.Edit();
            prefEditor.PutBoolean(key, value);
            prefEditor.Commit();
        }
    }
}
