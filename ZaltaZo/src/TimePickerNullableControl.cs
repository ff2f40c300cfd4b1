/*
 * A Xamarin.Forms TimePicker that starts at noon, carries localized button captions, and lets
 * callers raise accept or clear events with null event arguments.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TimePickerNullableControl : TimePicker
    {
        public event EventHandler AssignTimeEvent;
        public event EventHandler ClearTimeEvent;

        public string ButtonAccept { get; set; } = AppResources.ButtonAccept;
        public string ButtonCancel { get; set; } = AppResources.ButtonCancel;
        /// <summary>
        /// The clear caption defaults to the FieldNoDate resource text.
        /// </summary>
        public string ButtonClear { get; set; } = AppResources.FieldNoDate;

        public TimePickerNullableControl()
        {
            // Noon is shown until a time is assigned.
            Time = new TimeSpan(12, 0, 0);
        }

        public void ClearTime()
        {
            ClearTimeEvent?.Invoke(this, null);
        }

        public void OkTime()
        {
            AssignTimeEvent?.Invoke(this, null);
        }
    }
}
