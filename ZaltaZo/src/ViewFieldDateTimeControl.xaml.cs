/*
 * Shows a titled date-and-time field as two text entries, backed by the dateField and timeField
 * controls. The nullable DateTimeField bindable property is the central state. Its change callback
 * copies the value into those two controls and formats the entries, or shows placeholder text when
 * the value is null. Tapping the date or time area focuses the matching control unless IsReadOnly
 * is set. The assign handler then rebuilds DateTimeField from the chosen date plus its hours and
 * minutes. The other bindable properties restyle parts: title text, focus colors, bar margin and
 * entry font size.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldDateTimeControl : ContentView
    {
        #region Constructor
        public ViewFieldDateTimeControl()
        {
            // The property-change callbacks below write to the named child elements created here,
            // so they depend on this call having run.
            InitializeComponent();
        }
        #endregion
        #region TitleField
        /// <summary>
        /// The callback fires only on a change, so the default "Title: " is never written to the
        /// title label by SetTitleField.
        /// </summary>
        public static readonly BindableProperty TitleFieldProperty =
            BindableProperty.Create("TitleField", typeof(string), typeof(ViewFieldDateTimeControl), "Title: ", BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate(SetTitleField));

        /// <summary>
        /// Change TitleField 
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldDateTimeControl control = bindable as ViewFieldDateTimeControl;

            // Appends a colon to the new value. For example, "Due" becomes "Due:", and a null
            // title becomes just ":".
            if (control != null)
            {
                // field title
                control.labelTitleField.Text = newValue?.ToString() + ":";
            }
        }

        public string TitleField { get { return (string)GetValue(TitleFieldProperty); } set { SetValue(TitleFieldProperty, value); } }
        #endregion
        #region DateTimeField
        /// <summary>
        /// TwoWay by default, so values assigned by the date/time handlers flow back to the bound
        /// source. The default null raises no callback, so the entries are not filled in here until
        /// the first change.
        /// </summary>
        public static readonly BindableProperty DateTimeFieldProperty =
            BindableProperty.Create("DateTimeField", typeof(DateTime?), typeof(ViewFieldDateTimeControl), null, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(SetDateTimeField));

        /// <summary>
        /// Change DateTimeField 
        /// </summary>
        /// <param name="bindable"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        static void SetDateTimeField(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldDateTimeControl control = bindable as ViewFieldDateTimeControl;

            if (control != null)
            {
                // The placeholder "HH:mm" and FieldDatePlaceholder set here are compared by exact
                // text in SetIsReadOnly, so a change to either literal must be made in both
                // places.
                if (newValue == null)
                {
                    if (control.IsReadOnly)
                    {
                        control.entryDateField.Text = Resx.AppResources.FieldDateROPlaceholder;
                        control.entryTimeField.Text = string.Empty;

                        control.entryDateField.TextColor = ResourceHelper.FindResource<Color>("BaseTextColor");
                        control.entryTimeField.TextColor = ResourceHelper.FindResource<Color>("BaseTextColor");

                    }
                    else
                    {
                        control.entryDateField.Text = Resx.AppResources.FieldDatePlaceholder;
                        control.entryDateField.TextColor = ResourceHelper.FindResource<Color>("AccentColor");
                        control.entryTimeField.Text = "HH:mm";
                        control.entryTimeField.TextColor = ResourceHelper.FindResource<Color>("AccentColor");
                    }
                }
                else
                {
                    // Non-null values also go into the dateField and timeField controls, so the
                    // next edit starts from the bound value. Seconds are dropped: 14:05:37 sets a
                    // time of 14:05:00.
                    DateTime date = (DateTime)newValue;

                    control.dateField.Date = date;
                    control.timeField.Time = new TimeSpan(date.Hour, date.Minute, 0);

                    control.entryTimeField.Text = control.TimeToText(date);
                    control.entryDateField.Text = control.DateToText(date);

                    // Resets both entries to the base color, replacing the accent color used for
                    // the editable placeholders.
                    control.entryDateField.TextColor = ResourceHelper.FindResource<Color>("BaseTextColor");
                    control.entryTimeField.TextColor = ResourceHelper.FindResource<Color>("BaseTextColor");
                }
            }
        }

        public DateTime? DateTimeField { get { return (DateTime?)GetValue(DateTimeFieldProperty); } set { SetValue(DateTimeFieldProperty, value); } }
        #endregion
        #region Color Separator
        /// <summary>
        /// Has no change callback. It is only read in entryField_Focused, when an entry loses
        /// focus.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty =
            BindableProperty.Create("ColorUnfocused", typeof(Color), typeof(ViewFieldDateTimeControl), ResourceHelper.FindResource<Color>("Gray10"));

        public Color ColorUnfocused { get { return (Color)GetValue(ColorUnfocusedProperty); } set { SetValue(ColorUnfocusedProperty, value); } }

        public static readonly BindableProperty ColorFocusedProperty =
                BindableProperty.Create("ColorFocused", typeof(Color), typeof(ViewFieldDateTimeControl), ResourceHelper.FindResource<Color>("AccentColor"), propertyChanged: SetColorFocused);

        public Color ColorFocused { get { return (Color)GetValue(ColorFocusedProperty); } set { SetValue(ColorFocusedProperty, value); } }

        /// <summary>
        /// Recolors the title and both labels at once. The bar uses ColorFocused only on the next
        /// focus event.
        /// </summary>
        static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldDateTimeControl control = bindable as ViewFieldDateTimeControl;

            if (control != null)
            {
                // change color 
                control.labelTitleField.TextColor = (Color)newValue;
                control.labelDate.TextColor = (Color)newValue;
                control.labelTime.TextColor = (Color)newValue;
            }
        }

        private void entryField_Focused(object sender, FocusEventArgs e)
        {
            // Gaining focus paints the bar in ColorFocused, and losing it paints the bar in
            // ColorUnfocused.
            if (e.IsFocused)
            {
                // change color bar
                boxField.BackgroundColor = ColorFocused;
            }
            else
            {
                // remove color bar
                boxField.BackgroundColor = ColorUnfocused;
            }
        }

        public static readonly BindableProperty FieldShortProperty =
            BindableProperty.Create("FieldShort", typeof(bool), typeof(ViewFieldDateTimeControl), false, propertyChanged: SetFieldShort);

        static void SetFieldShort(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldDateTimeControl control = bindable as ViewFieldDateTimeControl;

            if (control != null)
            {
                // true removes the bar's margin. false gives it -20 left and right, so it reaches
                // 20 units past each side. As the callback runs only on a change, the default
                // false does not apply that margin by itself.
                if ((bool)newValue)
                {
                    control.boxField.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    control.boxField.Margin = new Thickness(-20, 0, -20, 0);
                }
            }
        }

        public bool FieldShort { get { return (bool)GetValue(FieldShortProperty); } set { SetValue(FieldShortProperty, value); } }
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ViewFieldDateTimeControl), false, propertyChanged: SetIsReadOnly);

        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldDateTimeControl control = bindable as ViewFieldDateTimeControl;
            // Only a switch to read-only is handled. It swaps the editable placeholders for the
            // read-only ones if they are still shown. Setting it back to false leaves the text and
            // the accent colors as they are.
            if (control != null && (bool)newValue)
            {
                if (control.entryDateField.Text == Resx.AppResources.FieldDatePlaceholder)
                {
                    control.entryDateField.Text = Resx.AppResources.FieldDateROPlaceholder;
                }
                if (control.entryTimeField.Text == "HH:mm")
                {
                    control.entryTimeField.Text = "";
                }
            }
        }

        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        #endregion

        string DateToText(DateTime date)
        {
            // Under culture "en" the month comes first: 7 March 2024 gives "03/07/2024", and other
            // cultures give "07/03/2024". In these formats "/" is replaced by the current
            // culture's date separator.
            if (Resx.AppResources.CultureTxt == "en")
            {
                return date.Date.ToString("MM/dd/yyyy");
            }
            else
            {
                return date.Date.ToString("dd/MM/yyyy");
            }
        }
        string TimeToText(DateTime time)
        {
            // Always a two-digit, 24-hour time regardless of culture. For example, 9:05 gives
            // "09:05" and 21:30 gives "21:30".
            return time.Hour.ToString("00") + ":" + time.Minute.ToString("00");
        }

        private void Date_Tapped(object sender, EventArgs e)
        {
            // In read-only mode taps are ignored, so the value can only change through the bound
            // property.
            if (!IsReadOnly)
            {
                dateField.Focus();
            }
        }

        private void Time_Tapped(object sender, EventArgs e)
        {
            // bouton press

            if (!IsReadOnly)
            {
                timeField.Focus();
            }
        }
        #region date/time
        /// <summary>
        /// Assign date and time to entry
        /// </summary>
        private void DateField_AssignDate(object sender, EventArgs e)
        {
            // Combines the date from dateField with the hours and minutes from timeField, with
            // seconds set to 0. Assigning a new value raises SetDateTimeField, which also updates
            // the controls, text and colors. The lines below then set the entry text directly,
            // which also covers a value equal to the previous one, where no callback fires.
            DateTimeField = new DateTime(dateField.Date.Year, dateField.Date.Month, dateField.Date.Day, timeField.Time.Hours, timeField.Time.Minutes, 0);

            if (DateTimeField.HasValue == true)
            {
                // date
                entryDateField.Text = DateToText(DateTimeField.Value);

                // time
                entryTimeField.Text = TimeToText(DateTimeField.Value);
            }
            else
            {
                entryDateField.Text = Resx.AppResources.FieldDatePlaceholder;
                entryTimeField.Text = "HH:mm";
            }
        }

        private void DateField_ClearDate(object sender, EventArgs e)
        {
            // Setting null raises SetDateTimeField, which writes placeholders and colors according
            // to IsReadOnly. The next two lines then write the editable placeholder texts without
            // touching the colors.
            DateTimeField = null;

            entryDateField.Text = Resx.AppResources.FieldDatePlaceholder;
            entryTimeField.Text = "HH:mm";
        }
        #endregion
        #region FontSize
        /// <summary>
        /// The default size is read from the BaseFontSize2 resource when the static fields are
        /// initialized. Because the callback fires only on a change, the entries take this size
        /// only once FontSizeEntry is assigned.
        /// </summary>
        public static readonly BindableProperty FontSizeEntryProperty =
            BindableProperty.Create(propertyName: "FontSizeEntry",
                                    returnType: typeof(double),
                                    declaringType: typeof(ViewFieldDateTimeControl),
                                    defaultValue: ResourceHelper.FindResource<double>("BaseFontSize2"),
                                    propertyChanged: SetFontSizeEntry
                                   );

        static void SetFontSizeEntry(BindableObject bindable, object oldValue, object newValue)
        {
            ViewFieldDateTimeControl control = bindable as ViewFieldDateTimeControl;

            if (control != null)
            {
                // Both entries always get the same size.
                control.entryDateField.FontSize = (double)newValue;
                control.entryTimeField.FontSize = (double)newValue;
            }
        }

        public double FontSizeEntry { get { return (double)GetValue(FontSizeEntryProperty); } set { SetValue(FontSizeEntryProperty, value); } }
        #endregion
    }
}
