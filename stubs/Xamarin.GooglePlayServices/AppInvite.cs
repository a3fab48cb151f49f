// Stand-in for Xamarin.GooglePlayServices.AppInvite: Android.Gms.AppInvite.
// Plain: no invitation is ever found (the result's status is not a success and it has no intent),
// as on a device without Google Play services.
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
            public PendingResult GetInvitation(GoogleApiClient client, Activity currentActivity, bool launchDeepLink)
            {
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
        private const string ExtraDeepLink = "com.google.android.gms.appinvite.DEEP_LINK";

        public static string GetDeepLink(Intent referralIntent)
        {
            return referralIntent?.GetStringExtra(ExtraDeepLink);
        }
    }
}
