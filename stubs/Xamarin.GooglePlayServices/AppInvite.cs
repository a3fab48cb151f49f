// Stand-in for Xamarin.GooglePlayServices.AppInvite: Android.Gms.AppInvite.
// Plain: the only invitation found is the link the activity was launched with (its intent's data),
// handed over as Play services hands over a deep link; otherwise the result's status is not a success.
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;

namespace Android.Gms.AppInvite
{
    public interface IAppInviteInvitationResult : IResult
    {
        Intent InvitationIntent { get; }
    }

    public interface IAppInviteApi
    {
        PendingResult GetInvitation(GoogleApiClient client, Activity currentActivity, bool launchDeepLink);
    }

    public sealed class AppInviteClass : Java.Lang.Object
    {
        public static readonly Api API = new Api("AppInvite.API");

        public static readonly IAppInviteApi AppInviteApi = new NoInvitationApi();

        private sealed class NoInvitationApi : IAppInviteApi
        {
            /// <summary>
            /// Both the client and launchDeepLink are ignored here; in Play services,
            /// launchDeepLink set to true also starts the activity for the deep link, which this
            /// stub never does.
            /// </summary>
            public PendingResult GetInvitation(GoogleApiClient client, Activity currentActivity, bool launchDeepLink)
            {
                var link = currentActivity?.Intent?.DataString;
                if (link != null)
                    return new CompletedPendingResult(new InvitationResult(new Statuses(CommonStatusCodes.Success, null), new Intent().PutExtra(AppInviteReferral.ExtraDeepLink, link)));
                return new CompletedPendingResult(new InvitationResult(new Statuses(CommonStatusCodes.Canceled, "No invitation found"), null));
            }
        }

        private sealed class InvitationResult : Java.Lang.Object, IAppInviteInvitationResult
        {
            public InvitationResult(Statuses status, Intent invitationIntent)
            {
                Status = status;
                InvitationIntent = invitationIntent;
            }

            public Statuses Status { get; }
            public Intent InvitationIntent { get; }
        }
    }

    public sealed class AppInviteReferral : Java.Lang.Object
    {
        internal const string ExtraDeepLink = "com.google.android.gms.appinvite.DEEP_LINK";

        public static string GetDeepLink(Intent referralIntent)
        {
            return referralIntent?.GetStringExtra(ExtraDeepLink);
        }
    }
}
