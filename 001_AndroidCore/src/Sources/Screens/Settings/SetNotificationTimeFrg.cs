/*
 * Runs the settings screen for a daily practice reminder. A switch turns the reminder on or off,
 * and while it is on, tapping the time label opens a time picker. Both controls write into the
 * notification-time model owned by the parent settings fragment and ask that fragment to refresh
 * its own label, so the two screens stay in step.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using System;
using SolvoVia.Common;
using Mobile.Tools;
using static Mobile.Tools.Localized;
using Mobile.Core.ViewModel.Downloads;
using static Android.App.TimePickerDialog;

namespace Android.Core.Sources.Screens.Settings
{
    public class SetNotificationTimeFrg : FragmentDisp, IOnTimeSetListener
    {
        /// <summary>
        /// Parent fragment that owns the notification-time model and the settings. OnCreate casts
        /// TargetFragment to it, so this fragment must be started with a SettingsFrg as its target
        /// or the cast throws.
        /// </summary>
        private SettingsFrg target;

        private SwitchCompat timeSwitcher;
        private TextView timeLabel;
        private TextView timeSublabel;

        public SetNotificationTimeFrg()
        {
            
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            target = (SettingsFrg)TargetFragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.set_notification_time_frg, container, false);

            Utils.Utils.ConsumeAllClicks(view);

            timeLabel = view.FindViewById<TextView>(Resource.Id.timeLabel);
            FontsUtil.applyCustomFont(timeLabel, FontsUtil.BaufraMedium);
            FontsUtil.ApplyFontSize(timeLabel, Resource.Dimension.timer_text_size);
            timeLabel.Click += (a , b) =>
            {
                // A time can only be picked while the reminder is on; taps on the disabled label
                // do nothing.
                if(timeSwitcher.Checked)
                {
                    ShowTimePickerDialog();
                }
            };

            timeSublabel = view.FindViewById<TextView>(Resource.Id.timeSubLabel);
            FontsUtil.applyCustomFont(timeSublabel, FontsUtil.BaufraRegular);
            timeSublabel.Text = Mobile.Tools.Localized.Settings.DailyPracticeReminder;

            timeSwitcher = view.FindViewById<SwitchCompat>(Resource.Id.timeSwitcher);
            // The switch starts from the stored value. Checked is set before the handler below is
            // attached, so this does not schedule or cancel notifications.
            timeSwitcher.Checked = target.mNotificationTimeModel.IsNotificationActive;
            timeSwitcher.CheckedChange += (sender, args) =>
            {
                target.mNotificationTimeModel.IsNotificationActive = args.IsChecked;
                target.UpdateNotificationTimeLabel(args.IsChecked);
                UpdateTextLabelsState(args.IsChecked);

                // Turning off cancels pending notifications and turning on asks the main activity
                // to schedule them again. If the host is not a MainActivity, both calls are
                // skipped.
                if(!args.IsChecked)
                {
                    (Activity as MainActivity)?.CancelAllNotifications();
                }
                else
                {
                    (Activity as MainActivity)?.PrepareNotifications(true);
                }
            };

            // Applies the starting colours and text once, because the change handler only runs on
            // later toggles.
            UpdateTextLabelsState(timeSwitcher.Checked);

            SetNavigationBarTitle(Mobile.Tools.Localized.Settings.PracticeReminder);
            SetNavigationBarHidden(false);

            return view;
        }

        private void ShowTimePickerDialog()
        {
            // Seeds the picker with the stored time. This fragment is the listener, so the chosen
            // time comes back through OnTimeSet.
            new DateTimePickerDialogFragment(Activity, DateTimePickerDialogFragment.PickerType.Time, target.mNotificationTimeModel.NotificationTime, this)
                              .Show(FragmentManager, null);
        }

        private void UpdateTextLabelsState(bool enabled)
        {
            timeLabel.SetTextColor(Resources.GetColor(enabled ? Resource.Color.primary_dark_grey : Resource.Color.bronze_middle_lighter));
            timeSublabel.SetTextColor(Resources.GetColor(enabled ? Resource.Color.primary_dark_grey : Resource.Color.bronze_middle_lighter));
            // When enabled, the label shows the settings' formatted reminder time. When disabled,
            // it shows the stored time in 24-hour form, so 7:05 PM becomes 19:05.
            timeLabel.Text = enabled ? target.mSettings.ReminderTime : target.mNotificationTimeModel.NotificationTime.ToString("HH:mm");
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // Only the hour and minute come from the picker. The date part is fixed and the value
            // is stored as UTC, then both labels are refreshed.
            target.mNotificationTimeModel.NotificationTime = new DateTime(2020, 1, 25, hourOfDay, minute, 0, DateTimeKind.Utc);
            target.UpdateNotificationTimeLabel(true);
            timeLabel.Text = target.mSettings.ReminderTime;
        }
    }
}
