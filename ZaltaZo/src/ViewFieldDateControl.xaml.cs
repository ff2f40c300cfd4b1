/*
 * A date input field that shows a formatted date or a placeholder in entryField and takes its
 * value from the dateField control. TextField holds the date as text and is the single source for
 * the display: each change runs SetTextField, which sets the shown text, its color, the chevron
 * and dateField's date. dateField's events write TextField back in "yyyy-MM-dd" form, so the
 * two-way binding carries the choice to the bound source. IsReadOnly hides the chevron and the
 * placeholder, and on Android also dateField. The other properties set the title label, the focus
 * colors and the margins of boxField.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldDateControl : ContentView
    {
        /// <summary>
        /// The default "Title: " is only a stored value. Xamarin.Forms does not run SetTitleField
        /// for a default, so labelTitleField keeps its markup text until TitleField is set.
        /// </summary>
        public static readonly BindableProperty TitleFieldProperty =
             BindableProperty.Create("TitleField",  // name
                 typeof(string),    // type
                 typeof(ViewFieldDateControl), // declaring type
                 "Title: ", // default value
                 BindingMode.OneWay,
                 null,
                 SetTitleField);

        private static void SetTitleField(BindableObject bindable,
               object oldValue, object newValue)
        {
            var control = bindable as ViewFieldDateControl;

            if (control != null)
            {
                // A colon is always appended, so "Start" shows as "Start:". A null value shows as
                // ":" alone.
                control.labelTitleField.Text = newValue?.ToString() + ":";
            }
        }

        public string TitleField
        {
            get { return (string)GetValue(TitleFieldProperty); }
            set
            {
                SetValue(TitleFieldProperty, value);
            }
        }

        /// <summary>
        /// The two-way mode lets dates written by DateField_AssignDate and DateField_ClearDate flow
        /// back to the bound source.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty =
             BindableProperty.Create("TextField",  // name
                 typeof(string),    // type
                 typeof(ViewFieldDateControl), // declaring type
                 string.Empty, // default value
                 BindingMode.TwoWay,
                 null,
                 SetTextField);

        public string TextField
        {
            get { return (string)GetValue(TextFieldProperty); }
            set
            {
                SetValue(TextFieldProperty, value);
            }
        }

        /// <summary>
        /// Rebuilds the whole display from the new text. Null or empty means there is no date. Any
        /// other text is parsed and shown in the culture's order.
        /// </summary>
        private static void SetTextField(BindableObject bindable,
            object oldValue, object newValue)
        {
            ViewFieldDateControl control = bindable as ViewFieldDateControl;

            if (control != null)
            {
                if (string.IsNullOrEmpty(newValue?.ToString()))
                {
                    // The accent color marks the field as empty, for both the placeholder and the
                    // blank read-only case.
                    control.entryField.TextColor = ResourceHelper.FindResource<Color>("AccentColor");
                    if (control.IsReadOnly)
                    {
                        control.labelChevron.IsVisible = false;
                        control.entryField.Text = string.Empty;
                    }

                    else
                    {
                        control.labelChevron.IsVisible = true;
                        control.entryField.Text = AppResources.FieldDatePlaceholder;
                    }
                    // With no date, dateField starts at today the next time it opens.
                    control.dateField.Date = DateTime.Today;
                }
                else
                {
                    // This reads the stored text back as a date. DateField_AssignDate stores it as
                    // "yyyy-MM-dd".
                    DateTime date = DateText.TextFieldToDate(newValue.ToString());
                    control.entryField.Text = control.DateToText(date);
                    control.entryField.TextColor = ResourceHelper.FindResource<Color>("BaseTextColor");
                    control.labelChevron.IsVisible = !control.IsReadOnly;
                    control.dateField.Date = date;
                }

                // On Android, dateField is shown only while the field is editable. This is set
                // here as well as in SetIsReadOnly, so either setting order ends the same way.
                if (Device.RuntimePlatform == "Android")
                {
                    control.dateField.IsVisible = !control.IsReadOnly;
                }
            }
        }


        /// <summary>
        /// This has no change callback. It is only read by entryField_Focused when focus is lost,
        /// and its default is looked up once, when the type is first used.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty =
            BindableProperty.Create("ColorUnfocused",  // name
                typeof(Color),    // type
                typeof(ViewFieldDateControl), // declaring type
                ResourceHelper.FindResource<Color>("Gray10"), // default value
                BindingMode.OneWay,
                null,
                null);

        public Color ColorUnfocused
        {
            get { return (Color)GetValue(ColorUnfocusedProperty); }
            set
            {
                SetValue(ColorUnfocusedProperty, value);
            }
        }
        
        public static readonly BindableProperty ColorFocusedProperty =
            BindableProperty.Create("ColorFocused",  // name
                typeof(Color),    // type
                typeof(ViewFieldDateControl), // declaring type
                ResourceHelper.FindResource<Color>("AccentColor"), // default value
                BindingMode.OneWay,
                null,
                SetColorFocused);

        /// <summary>
        /// The new focus color is applied at once to the title label. boxField takes it only on its
        /// next focus event.
        /// </summary>
        private static void SetColorFocused(BindableObject bindable,
            object oldValue, object newValue)
        {
            ViewFieldDateControl control = bindable as ViewFieldDateControl;

            if (control != null)
            {
                control.labelTitleField.TextColor = (Color) newValue;
            }
        }

        public Color ColorFocused
        {
            get { return (Color)GetValue(ColorFocusedProperty); }
            set
            {
                SetValue(ColorFocusedProperty, value);
            }
        }

        public static readonly BindableProperty FieldShortProperty =
            BindableProperty.Create("FieldShort",  // name
                typeof(bool),    // type
                typeof(ViewFieldDateControl), // declaring type
                false, // default value
                BindingMode.OneWay,
                null,
                SetFieldShort);

        /// <summary>
        /// true removes boxField's margins. false widens boxField by 20 units past each side of the
        /// control.
        /// </summary>
        private static void SetFieldShort(BindableObject bindable,
            object oldValue, object newValue)
        {
            ViewFieldDateControl control = bindable as ViewFieldDateControl;

            if (control != null)
            {
                if ((Boolean)newValue)
                {
                    control.boxField.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    control.boxField.Margin = new Thickness(-20, 0, -20, 0);
                }
            }
        }

        public bool FieldShort
        {
            get { return (bool)GetValue(FieldShortProperty); }
            set
            {
                SetValue(FieldShortProperty, value);
            }
        }

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create("IsReadOnly",  // name
                typeof(bool),    // type
                typeof(ViewFieldDateControl), // declaring type
                false, // default value
                BindingMode.OneWay,
                null,
                SetIsReadOnly);

        /// <summary>
        /// Switches between read-only and editable without touching a real date. Only the
        /// placeholder text and the empty text are swapped.
        /// </summary>
        private static void SetIsReadOnly(BindableObject bindable,
            object oldValue, object newValue)
        {
            ViewFieldDateControl control = bindable as ViewFieldDateControl;

            if (control != null)
            {
                if ((Boolean)newValue)
                {
                    control.labelChevron.IsVisible = false;
                    // A real date stays visible when the field becomes read-only. Only the
                    // placeholder is removed.
                    if (control.entryField.Text == AppResources.FieldDatePlaceholder)
                    {
                        control.entryField.Text = string.Empty;
                    }

                    if (Device.RuntimePlatform == "Android")
                    {
                        control.dateField.IsVisible = false;
                    }
                }
                else
                {
                    control.labelChevron.IsVisible = true;
                    if (Device.RuntimePlatform == "Android")
                    {
                        control.dateField.IsVisible = true;
                    }
                    // Empty text here means no date was set while the field was read-only, so the
                    // placeholder returns.
                    if (control.entryField.Text == string.Empty)
                    {
                        control.entryField.Text = AppResources.FieldDatePlaceholder;
                    };
                }
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public ViewFieldDateControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// "en" gives month first and every other culture gives day first. In .NET the "/" in a
        /// custom format is replaced by the current culture's date separator.
        /// </summary>
        string DateToText(DateTime date)
        {
            if (AppResources.CultureTxt == "en")
            {
                return date.Date.ToString("MM/dd/yyyy");
            }
            return date.Date.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Storing the chosen date runs SetTextField to redraw the field and updates the binding.
        /// Choosing the date already stored sets the same value, so nothing runs.
        /// </summary>
        private void DateField_AssignDate(object sender, EventArgs e)
        {
            TextField = dateField.Date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Tapping the field opens dateField by focusing it. Taps are ignored while the field is
        /// read-only.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!IsReadOnly)
            {
                dateField.Focus();
            }
        }

        /// <summary>
        /// Setting TextField to empty makes SetTextField show the placeholder and reset dateField
        /// to today.
        /// </summary>
        private void DateField_ClearDate(object sender, EventArgs e)
        {
            TextField = string.Empty;
        }

        /// <summary>
        /// Handles both gaining and losing focus by checking e.IsFocused, and colors boxField to
        /// match.
        /// </summary>
        private void entryField_Focused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                boxField.BackgroundColor = ColorFocused;
            }
            else
            {
                boxField.BackgroundColor = ColorUnfocused;
            }
        }
    }
}
