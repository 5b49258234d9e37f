/*
 * Date field where a tap opens a DatePickerFragment seeded with the current selection; the chosen
 * date is stored in SelectedDate and shown in short date format. FragmentManager must be assigned
 * before the first tap, since the picker is shown through it.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;

namespace JalleTro.Droid.Widget
{
    [Register("JalleTro.Droid.Widget.DateEditText")]
    public class DateEditText : EditText
    {
        public FragmentManager FragmentManager { get; set; }
        public DateTime? SelectedDate { get; private set; }

        public DateEditText(Context context) : base(context) { InitComponent(); }
        public DateEditText(Context context, IAttributeSet attrs) : base(context, attrs) { InitComponent(); }

        private void InitComponent()
        {
            Click += (sender, e) =>
            {
                var frag = DatePickerFragment.NewInstance(delegate(DateTime time)
                {
                    SelectedDate = time;
                    Text = time.ToShortDateString();
                    Error = null;
                }, SelectedDate);

                frag.Show(FragmentManager, DatePickerFragment.TAG);
            };

            Clear();
        }

        public void SetValue(DateTime data)
        {
            // DateTime.MinValue is treated as no date, so the field keeps whatever it showed
            // before.
            if (data != DateTime.MinValue)
            {
                SelectedDate = data;
                Text = data.ToShortDateString();
                Error = null;
            }
        }
        
        public void Clear()
        {
            Text = "";
            SelectedDate = null;
            // Clearing Error also removes any validation message shown on the field.
            Error = null;
        }
    }
}
