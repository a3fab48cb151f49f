/*
 * Provides a dialog fragment that shows either a date picker or a 24-hour time picker built from a
 * context, a type, a DateTime and a listener passed to its constructor. None of these are saved in
 * the fragment state, so an instance recreated by the system has no context and closes itself in
 * OnCreate. Before building the dialog, the locale is switched to UK.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Core.Sources.Utils;
using System;
using static Android.App.DatePickerDialog;
using static Android.App.TimePickerDialog;

namespace Android.Core.Sources.Widgets
{
    public class DateTimePickerDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public enum PickerType { Date, Time }

        private Context context;
        private DateTime date;
        private PickerType type;
        private IOnDateSetListener dateListener;
        private IOnTimeSetListener timeListener;

        /// <summary>
        /// The parameterless constructor is the one the system uses when it recreates the fragment,
        /// which leaves all fields unset.
        /// </summary>
        public DateTimePickerDialogFragment() : base() { }

        public DateTimePickerDialogFragment(Context context, PickerType type, DateTime date, IOnDateSetListener listener) : base()
        {
            Init(context, type, date);
            this.dateListener = listener;
        }

        public DateTimePickerDialogFragment(Context context, PickerType type, DateTime date, IOnTimeSetListener listener) : base()
        {
            Init(context, type, date);
            this.timeListener = listener;
        }

        void Init(Context c, PickerType t, DateTime d)
        {
            context = c;
            type = t;
            date = d;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (context == null)
            {
                // Recreated without context and listeners; close instead of building a picker.
                ShowsDialog = false;
                Dismiss();
            }
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // Changes the context locale to UK before the picker is built, and reads the calendar
            // for the current moment in that locale.
            Utils.Utils.ChangeLocale(context, Java.Util.Locale.Uk);
            var calendar = Java.Util.Calendar.GetInstance(Java.Util.Locale.Uk);
            return CreateDialog(calendar);
        }

        Dialog CreateDialog(Java.Util.Calendar c)
        {
            switch (type)
            {
                case PickerType.Date:
                    // Initial selection comes from the current calendar, not from date. The Java
                    // Calendar month is zero-based, which matches what DatePickerDialog expects.
                    var year = c.Get(Java.Util.CalendarField.Year);
                    var month = c.Get(Java.Util.CalendarField.Month);
                    var day = c.Get(Java.Util.CalendarField.DayOfMonth);

                    var dialog = new DatePickerDialog(context, dateListener, year, month, day);
                    // The selectable range starts at date and ends 3636 days later, both converted
                    // to epoch milliseconds.
                    dialog.DatePicker.MinDate = Utils.Utils.DateTimeToMillis(date);
                    dialog.DatePicker.MaxDate = Utils.Utils.DateTimeToMillis(date.AddDays(3636));
                    return dialog;
                case PickerType.Time:
                default:
                    // Any type other than Date falls through to here; the hour and minute come
                    // from date, and true selects the 24-hour format.
                    return new TimePickerDialog(context, timeListener, date.Hour, date.Minute, true);
            }
        }
    }
}
