/*
 * Sends one analytics event through the shared Firebase Analytics instance on Main, unless the
 * base helper's DisableFirebaseLogging flag is set. The base helper supplies the event name and a
 * single "content_type" parameter.
 */
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Gms.Common.Apis;
using Android.Gms.AppInvite;
using Android.Gms.Common;

using Mobile.Tools;


namespace Android.Core.Sources.Utils
{
	public class FirebaseEventLogger :FirebaseEventsLoggingHelper
    {
        public static void LogEvent(FirebaseEvent firebaseEvent)
        {
            if (FirebaseEventsLoggingHelper.DisableFirebaseLogging)
                return;

            Bundle bundle = new Bundle();
			bundle.PutString("content_type", GetEventParamenter(firebaseEvent));

			Main.Instance.FirebaseAnalytics.LogEvent(FirebaseEventsLoggingHelper.GetEventName(firebaseEvent), bundle);
        }
	}
}
