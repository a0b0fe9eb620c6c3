/*
 * Shows a date picker that opens on today and cannot go past today, then passes the chosen date to
 * a callback. Create it through NewInstance so the callback is set. Otherwise the empty default
 * delegate runs and the date is only logged.
 */
using System;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace zendavex.droid
{
    public class DatePickerFragment : DialogFragment,
       DatePickerDialog.IOnDateSetListener
    {

        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();

        // Initialize this value to prevent NullReferenceExceptions.
        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            DatePickerFragment frag = new DatePickerFragment();
            frag._dateSelectedHandler = onDateSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currently = DateTime.Now;
            // The Android dialog counts months from 0, so March (3) is passed as 2.
            DatePickerDialog dialog = new DatePickerDialog(Activity,
                                                this,
                                                currently.Year,
                                                currently.Month - 1,
                                                currently.Day);

            // MaxDate takes milliseconds since the epoch, and setting it to the current time
            // blocks every future day.
            dialog.DatePicker.MaxDate = new Java.Util.Date().Time;
            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Note: monthOfYear is a value between 0 and 11, not 1 and 12!
            DateTime selectedDate = new DateTime(year, (monthOfYear + 1), dayOfMonth);
            Log.Debug(TAG, selectedDate.ToLongDateString());
            // The selected date has no time part, so its time is midnight.
            _dateSelectedHandler(selectedDate);
        }
    }
}
