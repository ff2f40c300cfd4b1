/*
 * A Xamarin.Forms view that shows a date as a localized month name plus year in an entry and lets
 * the user choose a new date through a separate date field. The bindable TextField holds the date
 * as "yyyy-MM-dd"; its change handler parses it, fills the entry and moves the date field to
 * match. Choosing a date writes TextField back, which re-runs that handler, and then raises
 * AssignDateEvent. IsReadOnly swaps the placeholder for empty text and, on Android only, hides the
 * date field.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldDateMonthControl : ContentView
    {
        /// <summary>
        /// Two-way binding lets dates the user picks, written into TextField, flow back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty =
            BindableProperty.Create("TextField",
                                     typeof(string),
                                     typeof(ViewFieldDateMonthControl),
                                     string.Empty,
                                     BindingMode.TwoWay,
                                     propertyChanged: SetTextField);

        public string TextField
        {
            get
            {
                return (string)GetValue(TextFieldProperty);
            }
            set
            {
                SetValue(TextFieldProperty, value);
            }
        }

        private static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ViewFieldDateMonthControl)bindable;

            if (control != null)
            {
                // Null or empty shows the placeholder, or blank text when read-only, and resets
                // the date field to today so it never keeps an older date.
                if (string.IsNullOrEmpty(newValue?.ToString()))
                {
                    control.entryField.TextColor = ResourceHelper.FindResource<Color>("AccentColor");

                    if (control.IsReadOnly)
                    {
                        control.entryField.Text = string.Empty;
                    }
                    else
                    {
                        control.entryField.Text = AppResources.FieldDatePlaceholder;
                    }

                    control.dateField.Date = DateTime.Today;
                }
                else
                {
                    // Expects year, month and day separated by '-'. A value whose month part is 04
                    // becomes a DateTime in April, and GetText returns the DateApril text, a space
                    // and the year. Fewer than three parts, non-numeric parts or an impossible day
                    // throw here.
                    string[] dateValues = newValue.ToString().Split('-');
                    DateTime assignDate = new DateTime(Convert.ToInt32(dateValues[0]), Convert.ToInt32(dateValues[1]), Convert.ToInt32(dateValues[2]));
                    control.entryField.Text = control.GetText(assignDate);
                    control.entryField.TextColor = ResourceHelper.FindResource<Color>("AccentColor");
                    control.dateField.Date = assignDate;
                }

                // Neither branch above touches visibility, so the Android read-only rule is
                // applied again after every text change.
                if (Device.RuntimePlatform == Device.Android)
                {
                    control.dateField.IsVisible = !control.IsReadOnly;
                }
            }
        }

        public event EventHandler AssignDateEvent;

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create("IsReadOnly",
                                 typeof(bool),
                                 typeof(ViewFieldDateMonthControl),
                                 false,
                                 BindingMode.OneWay,
                                 propertyChanged: SetIsReadOnly);

        private static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ViewFieldDateMonthControl)bindable;
            if (control != null)
            {

                // The entry text is compared with the placeholder, so a real month label survives
                // toggling, while the prompt becomes blank when read-only and comes back when
                // editable again.
                if ((bool)newValue)
                {
                    if (control.entryField.Text == AppResources.FieldDatePlaceholder)
                    {
                        control.entryField.Text = string.Empty;
                    }

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        control.dateField.IsVisible = false;
                    }
                }
                else
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        control.dateField.IsVisible = true;
                    }

                    if (control.entryField.Text == string.Empty)
                    {
                        control.entryField.Text = AppResources.FieldDatePlaceholder;
                    }
                }
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public ViewFieldDateMonthControl()
        {
            InitializeComponent();
        }

        private void DateField_AssignDate(object sender, EventArgs e)
        {
            // Setting TextField runs SetTextField, which refreshes the label. The event fires
            // afterwards, so its handlers already see the new value. It is raised with null event
            // arguments.
            TextField = dateField.Date.ToString("yyyy-MM-dd");
            AssignDateEvent?.Invoke(this, null);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Taps only move focus to the date field while the control is editable.
            if (!IsReadOnly)
            {
                dateField.Focus();
            }
        }

        private string GetText(DateTime date)
        {
            // Month is always 1 to 12, so the default branch is never reached for a real DateTime.
            switch (date.Month)
            {
                case 1:
                    return AppResources.DateJanuary + " " + date.Year.ToString();
                case 2:
                    return AppResources.DateFebruary + " " + date.Year.ToString();
                case 3:
                    return AppResources.DateMarch + " " + date.Year.ToString();
                case 4:
                    return AppResources.DateApril + " " + date.Year.ToString();
                case 5:
                    return AppResources.DateMay + " " + date.Year.ToString();
                case 6:
                    return AppResources.DateJune + " " + date.Year.ToString();
                case 7:
                    return AppResources.DateJuly + " " + date.Year.ToString();
                case 8:
                    return AppResources.DateAugust + " " + date.Year.ToString();
                case 9:
                    return AppResources.DateSeptember + " " + date.Year.ToString();
                case 10:
                    return AppResources.DateOctober + " " + date.Year.ToString();
                case 11:
                    return AppResources.DateNovember + " " + date.Year.ToString();
                case 12:
                    return AppResources.DateDecember + " " + date.Year.ToString();
                default:
                    return string.Empty;
            }

        }

        /// <summary>
        /// After an empty TextField this returns today, not a missing value, because SetTextField
        /// resets the date field.
        /// </summary>
        public DateTime GetDate()
        {
            return dateField.Date;
        }
    }
}
