/*
 * Schedules and cancels exact AlarmManager alarms for the app's push-notification reminders.
 * Schedule lazily loads the static and regular notification lists once, then sets one alarm per
 * notification for the list asked for. Each alarm broadcasts to NotificationAlarmReceiver with the
 * message and a type of 0 for static and 1 otherwise. ClearAll cancels shown notifications and
 * rebuilds the same PendingIntents to cancel pending alarms. The scheduling methods are async
 * void, so callers cannot await them or observe their errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Core.Sources.Utils;
using MobileBackend.UserData;

namespace Android.Core.Sources.Notification
{
    public class NotificationHelper
    {
        private readonly Context context;

        AlarmManager alarmManager;
        NotificationManager notificationManager;

        PendingIntent pendingIntent;
        
        private List<PushNotification> notifications;
        private List<PushNotification> notificationsStatic;

        private bool initialized;

        public NotificationHelper(Context context)
        {
            this.context = context;
            alarmManager = (AlarmManager) context.GetSystemService(Context.AlarmService);
        }

        public async void Schedule(bool isStatic)
        {
            if (!initialized)
            {
                // If loading failed, initialized stays false and the lists stay null, so this call
                // schedules nothing and the next call tries again.
                await Initialize();
            }
            var n = isStatic ? notificationsStatic : notifications;
            if (n != null)
            {
                foreach (var notification in n)
                {
                    ScheduleNotification(notification);
                }
            }
        }

        private async void UnscheduleAll()
        {
            // Unscheduling relies on ScheduleNotification building an identical PendingIntent,
            // since AlarmManager.Cancel matches on the intent and its request code.
            var un = await PushNotification.GetAll(true);
            foreach (var notification in un)
            {
                ScheduleNotification(notification, true);
            }
        }

        public void ClearAll()
        {
            if (notificationManager == null)
            {
                notificationManager = (NotificationManager) context.GetSystemService(Context.NotificationService);
            }
            // The manager is fetched lazily on first use.
            notificationManager?.CancelAll();
            UnscheduleAll();
        }

        private async Task Initialize()
        {
            try
            {
                notificationsStatic = await PushNotification.GetOnlyStatic();
                notifications = await PushNotification.GetAll(false);
                initialized = true;
            }
            catch (Exception)
            {
            }
        }

        private async void ScheduleNotification(PushNotification un, bool unschedule = false)
        {
            string message = await un.GetMessage();

            var now = DateTime.Now;
            var notificationDate = await un.GetDate();
            // Past dates are skipped, in both the schedule and unschedule paths.
            if (notificationDate < now)
            {
                return;
            }
            long millisecond = Utils.Utils.DateTimeToMillis(notificationDate);
            var notificationIntent = new Intent(context, typeof(NotificationAlarmReceiver));
            notificationIntent.PutExtra(NotificationAlarmExtra.NotificationType.ToString(), un.isStatic ? 0 : 1);
            notificationIntent.PutExtra(NotificationAlarmExtra.NotificationMessage.ToString(), message);

            // The request code is the trigger time cast to int, so two notifications with the same
            // date share one PendingIntent, and UpdateCurrent keeps only the later message.
            pendingIntent = PendingIntent.GetBroadcast(context, (int) millisecond, notificationIntent, PendingIntentFlags.UpdateCurrent);
            if (unschedule)
            {
                alarmManager.Cancel(pendingIntent);
                return;
            }

            // From API 19 plain Set may be deferred by the system, so SetExact keeps the requested
            // time; RtcWakeup wakes the device at that wall-clock time.
            if (Utils.Utils.GetOsApiVersion() < 19)
            {
                alarmManager.Set(AlarmType.RtcWakeup, millisecond, pendingIntent);
            }
            else
            {
                alarmManager.SetExact(AlarmType.RtcWakeup, millisecond, pendingIntent);
            }
        }

        /// <summary>
        /// Names used as intent extra keys through ToString, shared by the helper, the receiver and
        /// the service.
        /// </summary>
        public enum NotificationAlarmExtra
        {
            NotificationType,
            NotificationMessage
        }
    }
}
