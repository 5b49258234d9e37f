/*
 * Dialog fragment wrapping Android's DatePickerDialog: it opens on Value when one is given,
 * otherwise on today, and passes the picked date to the handler supplied through NewInstance.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using String = System.String;

namespace JalleTro.Droid.Widget
{
    public class DatePickerFragment : DialogFragment,
        DatePickerDialog.IOnDateSetListener
    {
        public static readonly string TAG = "JalleTro:" + typeof(DatePickerFragment).Name.ToUpper();
        
        // Initialize this value to prevent NullReferenceExceptions.
        private Action<DateTime> _dateSelectedHandler = delegate { };
        public DateTime? Value { get; set; }

        private DatePickerFragment() { }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var current = DateTime.Now;

            // Android's picker counts months from 0, so the current month is lowered by one here
            // and raised again in OnDateSet; March is 2 inside the picker.
            var dt = new DatePickerDialog(Activity, Resource.Style.AppTheme_DatePicker, this, current.Year, current.Month - 1, current.Day);

            if (Value.HasValue)
            {
                dt.DatePicker.DateTime = Value.Value;
            }
            
            return dt;
        }

        /// <summary>
        /// Instances come from this factory because the constructor is private; a null handler is
        /// tolerated by the null-conditional invoke.
        /// </summary>
        public static DatePickerFragment NewInstance(Action<DateTime> dateSelectedHandler, DateTime? data)
        {
            var frag = new DatePickerFragment
            {
                _dateSelectedHandler = dateSelectedHandler,
                Value = data
            };

            return frag;
        }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            var selectedDate = new DateTime(year, month + 1, dayOfMonth);
            _dateSelectedHandler?.Invoke(selectedDate);
        }
    }
}
