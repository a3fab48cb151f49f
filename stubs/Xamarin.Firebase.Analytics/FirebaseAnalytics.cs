// Stand-in for Xamarin.Firebase.Analytics: Firebase.Analytics.FirebaseAnalytics.
// Plain: events are not sent anywhere; each one writes a line to the log.
using System;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private static FirebaseAnalytics instance;
        private static readonly object InstanceLock = new object();

        private FirebaseAnalytics()
        {
        }

        public static FirebaseAnalytics GetInstance(Context context)
        {
            lock (InstanceLock)
            {
                return instance ?? (instance = new FirebaseAnalytics());
            }
        }

        public void LogEvent(string name, Bundle parameters)
        {
            Console.WriteLine("FirebaseAnalytics: event " + name + (parameters == null ? "" : " " + parameters));
        }
    }
}
