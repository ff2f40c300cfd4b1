/*
 * Wraps a password entry with a title label, an underline box and a tap target that shows or hides
 * the typed text. Each setting is a BindableProperty whose change callback copies the new value
 * onto a named child from the XAML, so InitializeComponent must have run before any callback
 * touches those children. Typing flows the other way: the entry's TextChanged handler writes into
 * TextField, which binds one way to the source. Focus changes recolour the underline box from the
 * two color properties, and tapping flips the entry's IsPassword flag together with the eye
 * label's glyph.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldEntryPasswordControl : ContentView
    {
        public ViewFieldEntryPasswordControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Defaults to "Title: ", but the change callback is not run for a default value, so the
        /// label keeps its XAML text until TitleField is set.
        /// </summary>
        public static readonly BindableProperty TitleFieldProperty = BindableProperty.Create(
            "TitleField", typeof(string), typeof(ViewFieldEntryPasswordControl), "Title: ", BindingMode.TwoWay, 
            null,
            SetTitleField);

        private static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                // A null, empty or null-formatting value clears the label and gives it a 10-unit
                // left margin; a non-empty value does not touch the margin.
                if (string.IsNullOrEmpty(newValue?.ToString()))
                {
                    control.labelTitleField.Text = string.Empty;
                    control.labelTitleField.Margin = new Thickness(10, 0, 0, 0);

                    return;
                }
                
                // A colon is appended, so setting "Password" shows "Password:".
                control.labelTitleField.Text = $"{newValue.ToString()}:";
            }
        }
        public string TitleField
        {
            get
            {
                return (string)GetValue(TitleFieldProperty);
            }
            set
            {
                SetValue(TitleFieldProperty, value);
            }
        }

        /// <summary>
        /// OneWayToSource pushes typed text out to the bound source, while the change callback
        /// below still mirrors the value into the entry.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty = BindableProperty.Create(
            "TextField", typeof(string), typeof(ViewFieldEntryPasswordControl), string.Empty, BindingMode.OneWayToSource,
            null,
            SetTextField);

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

        /// <summary>
        /// When the value comes from typing, this writes the same text back into the entry; a
        /// bindable property raises no change for an equal value, so the round trip ends here.
        /// </summary>
        private static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                if (newValue == null)
                    control.entryField.Text = string.Empty;
                else
                    control.entryField.Text = newValue.ToString();
            }
        }
        
        /// <summary>
        /// Both color defaults come from resource lookups made once, when these static fields are
        /// initialized, and are shared by every instance.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty = BindableProperty.Create(
            "ColorUnfocused", typeof(Color), typeof(ViewFieldEntryPasswordControl), ResourceHelper.FindResource<Color>("Gray10"), BindingMode.TwoWay,
            null,
            null
            );
        public Color ColorUnfocused
        {
            get
            {
                return (Color)GetValue(ColorUnfocusedProperty);
            }
            set
            {
                SetValue(ColorUnfocusedProperty, value);
            }
        }

        /// <summary>
        /// Unlike ColorUnfocused, changing this also sets the title label's text color; the
        /// underline box only picks up either color on the next focus event.
        /// </summary>
        public static readonly BindableProperty ColorFocusedProperty = BindableProperty.Create(
            "ColorFocused", typeof(Color), typeof(ViewFieldEntryPasswordControl), ResourceHelper.FindResource<Color>("AccentColor"), BindingMode.TwoWay,
            null,
            SetColorFocused
            );

        private static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                control.labelTitleField.TextColor = (Color)newValue;
            }

        }

        public Color ColorFocused
        {
            get
            {
                return (Color)GetValue(ColorFocusedProperty);
            }
            set
            {
                SetValue(ColorFocusedProperty, value);
            }
        }

        /// <summary>
        /// The default placeholder is read from the app's resource strings when the type is
        /// initialized.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            "Placeholder", typeof(string), typeof(ViewFieldEntryPasswordControl), Resx.AppResources.FieldEntryPlaceholder, BindingMode.TwoWay,
            null,
            SetFieldPlaceholder
            );

        private static void SetFieldPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                control.entryField.Placeholder = newValue?.ToString();
            }
        }

        public string Placeholder
        {
            get
            {
                return (string)GetValue(PlaceholderProperty);
            }
            set
            {
                SetValue(PlaceholderProperty, value);
            }
        }

        /// <summary>
        /// e.IsFocused distinguishes gaining from losing focus, so one handler can set the
        /// underline to either color.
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

        /// <summary>
        /// Each keystroke republishes the whole current text through TextField.
        /// </summary>
        private void entryField_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextField = e.NewTextValue;
        }

        /// <summary>
        /// The callback is not invoked for the default of true, so the column widths in the XAML
        /// apply until IsLabelAuto is explicitly set.
        /// </summary>
        public static readonly BindableProperty IsLabelAutoProperty = BindableProperty.Create(
            "IsLabelAuto", typeof(bool), typeof(ViewFieldEntryPasswordControl), true, BindingMode.TwoWay,
            null,
            SetIsLabelAuto
            );

        /// <summary>
        /// Expects gridEntry to define at least two columns; the title sits in column 0 and the
        /// entry in column 1.
        /// </summary>
        private static void SetIsLabelAuto(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                bool isAuto = (bool)newValue;

                if (isAuto)
                {
                    // Auto label column with a star entry column: the label takes only its text
                    // width and the entry fills the rest.
                    control.gridEntry.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Auto);
                    control.gridEntry.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);
                
                }
                else
                {
                    // Reversed sizing: the first column takes the leftover space and the second
                    // shrinks to its content.
                    control.gridEntry.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);
                    control.gridEntry.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Auto);

                }
            }
        }

        public bool IsLabelAuto
        {
            get
            {
                return (bool)GetValue(IsLabelAutoProperty);
            }
            set
            {
                SetValue(IsLabelAutoProperty, value);
            }
        }

        /// <summary>
        /// The entry's font size default comes from a resource lookup made once at type
        /// initialization.
        /// </summary>
        public static readonly BindableProperty FontSizeEntryProperty = BindableProperty.Create(
            "FontSizeEntry", typeof(double), typeof(ViewFieldEntryPasswordControl), ResourceHelper.FindResource<double>("BaseFontSize2"), BindingMode.TwoWay,
            null,
            SetFontSizeEntry
            );

        private static void SetFontSizeEntry(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                control.entryField.FontSize = (double)newValue;
            }
        }

        public double FontSizeEntry
        {
            get
            {
                return (double)GetValue(FontSizeEntryProperty);
            }
            set
            {
                SetValue(FontSizeEntryProperty, value);
            }
        }

        
        /// <summary>
        /// int.MaxValue as the default leaves the entry with no practical length limit.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(
            "MaxLength", typeof(int), typeof(ViewFieldEntryPasswordControl), int.MaxValue, BindingMode.TwoWay,
            null,
            SetMaxLengthEntry
            );

        private static void SetMaxLengthEntry(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldEntryPasswordControl;

            if (control != null)
            {
                control.entryField.MaxLength = (int)newValue;
            }
        }

        public int MaxLength
        {
            get
            {
                return (int)GetValue(MaxLengthProperty);
            }
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        /// <summary>
        /// Toggles between masked and plain text; the glyph on labelEye is switched in the same
        /// branch so the icon always matches the current state.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (entryField.IsPassword)
            {
                entryField.IsPassword = false;

                // Each branch pairs one icon-font glyph with one IsPassword state, so swapping
                // these two literals would invert the icon against the masking.
                labelEye.Text = "\uf209";

            }
            else
            {
                entryField.IsPassword = true;

                labelEye.Text = "\uf208";

            }
        }
    }
}
