/*
 * A date picker that carries localized button captions and a WithClear flag, and raises events
 * when a date is accepted or cleared.
 */
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class DatePickerNullableControl : DatePicker
    {
        public event EventHandler AssignDateEvent;

        public event EventHandler ClearDateEvent;

        public string ButtonAccept { get; set; } = ZaltaZo.Resx.AppResources.ButtonAccept;

        public string ButtonCancel { get; set; } = ZaltaZo.Resx.AppResources.ButtonCancel;

        public string ButtonClear { get; set; } = ZaltaZo.Resx.AppResources.FieldNoDate;

        public bool WithClear { get; set; } = true;

        public void ClearDate()
        {
            // Passes null as event args; with no subscriber, the null-conditional call does
            // nothing.
            ClearDateEvent?.Invoke(this, null);
        }

        public void OkDate()
        {
            AssignDateEvent?.Invoke(this, null);
        }

    }
}
