/*
 * Turns a scheduled alarm into a user-visible notification. The receiver copies the type and
 * message extras into a work intent and enqueues it on a JobIntentService. The service passes the
 * intent to NotificationAlarmServiceHelper, which builds and posts the notification. Tapping the
 * notification starts NotificationExecuteService, which opens the main activity if the app is
 * initialized and the splash screen otherwise.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Core.Sources.Screens.Splash;

namespace Android.Core.Sources.Notification
{
    [BroadcastReceiver(Enabled = true)]
    public class NotificationAlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // A missing type defaults to 0; the same pair of extras is copied unchanged into the
            // work intent.
            int notificationType = intent.GetIntExtra(NotificationHelper.NotificationAlarmExtra.NotificationType.ToString(), 0);
            string notificationMessage = intent.GetStringExtra(NotificationHelper.NotificationAlarmExtra.NotificationMessage.ToString());

            var service = new Intent(context, typeof(JobNotificationAlarmService));
            service.PutExtra(NotificationHelper.NotificationAlarmExtra.NotificationType.ToString(), notificationType);
            service.PutExtra(NotificationHelper.NotificationAlarmExtra.NotificationMessage.ToString(), notificationMessage);
            JobNotificationAlarmService.EnqueueWork(context, service);
        }
    }
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Exported = true)]
    public class JobNotificationAlarmService : JobIntentService
    {
        /// <summary>
        /// Every enqueued alarm uses this one job id, so all work runs through the same
        /// JobIntentService queue.
        /// </summary>
        public static readonly int JOB_ID = 1;
        public static void EnqueueWork(Context context, Intent work)
        {
            EnqueueWork(context, Java.Lang.Class.FromType(typeof(JobNotificationAlarmService)), JOB_ID, work);
        }
        protected override void OnHandleWork(Intent p0)
        {
            NotificationAlarmServiceHelper.OnHandleIntent(p0, ApplicationContext);
        }
    }

    public static class NotificationAlarmServiceHelper
    {
        private const string NOTIFICATION_CHANNEL_ID = "1004";    

        public static void OnHandleIntent(Intent intent, Context context)
        {
            // The type is used both as the PendingIntent request code and as the notification id,
            // so a new notification replaces a shown one of the same type; with the types set by
            // NotificationHelper, 0 and 1, at most two are visible.
            int notificationType = intent.GetIntExtra(NotificationHelper.NotificationAlarmExtra.NotificationType.ToString(), 0);
            string notificationMessage = intent.GetStringExtra(NotificationHelper.NotificationAlarmExtra.NotificationMessage.ToString());

            var manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            Intent i = new Intent(context, typeof(NotificationExecuteService));
            // UpdateCurrent reuses the existing PendingIntent for this request code and refreshes
            // its extras.
            PendingIntent pIntent = PendingIntent.GetService(context, notificationType, i, PendingIntentFlags.UpdateCurrent);
            var notificationBuilder = new NotificationCompat.Builder(context)
                .SetContentTitle(Utils.Utils.GetAppLabel(context))
                .SetContentText(notificationMessage)
                .SetSmallIcon(Resource.Drawable.notification)
                .SetContentIntent(pIntent);

            AddChannelIfNeeded(manager, notificationBuilder);
            Android.App.Notification notification = notificationBuilder.Build();
            // AutoCancel removes the notification from the shade once it is tapped.
            notification.Flags |= NotificationFlags.AutoCancel;
            // If the notification service cannot be obtained, nothing is posted.
            manager?.Notify(notificationType, notification);
        }

        private static void AddChannelIfNeeded(NotificationManager notificationManager, NotificationCompat.Builder builder)
        {
            // Channels exist only from API 26; on older versions the builder is left without a
            // channel id. Creating a channel with an existing id again has no effect, so calling
            // this for every notification is harmless.
            if ((int) Android.OS.Build.VERSION.SdkInt >= 26)
            {
                NotificationChannel channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "Practice reminder", NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
                builder.SetChannelId(NOTIFICATION_CHANNEL_ID);
            }
        }
    }

    [Service]
    class NotificationExecuteService : IntentService
    {
        protected override void OnHandleIntent(Intent intent)
        {
            bool isInitialized = Main.Instance.IsInitialized;
            // An initialized app goes straight to the main activity; otherwise the splash screen
            // starts initialization first.
            Intent mainActivity = isInitialized ? new Intent(this, Main.Instance.MainActivityType) : new Intent(this, typeof(SplashScreenActivity));

            if (isInitialized)
            {
                MainActivity.ShowHome = true;
            }
            // NewTask is required when starting an activity from a service, and ClearTop with
            // SingleTop brings an existing instance forward instead of stacking a new one.
            mainActivity.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(mainActivity);
        }
    }
}
