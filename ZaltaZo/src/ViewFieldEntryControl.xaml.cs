/*
 * Builds a reusable form field from a title label, a text entry, a read-only label that mirrors
 * the entry's text and a box whose background color follows focus. Each bindable property has a
 * static change callback that pushes the new value onto those child views, and those callbacks run
 * only when a value actually changes, not for the registered default. Text flows both ways: typing
 * raises entryField_TextChanged, which writes TextField, whose callback copies the text into the
 * entry and the mirror label. The keyboard callback reads CountDecimals when it runs, so the set
 * order of those two properties matters.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldEntryControl : ContentView
    {
        public ViewFieldEntryControl()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty TitleFieldProperty
            = BindableProperty.Create(nameof(TitleField),
            typeof(string), typeof(ViewFieldEntryControl),
            "Title: ",
            BindingMode.TwoWay,
            propertyChanged: SetTitleField);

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
        /// Writes the caption into labelTitleField with a colon appended, so "Name" is shown as
        /// "Name:". Null, or a value whose text is empty, clears the caption and gives the label a
        /// left margin of 10. The else branch does not set the margin.
        /// </summary>
        static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                if (string.IsNullOrEmpty(newValue?.ToString()))
                {
                    view.labelTitleField.Text = string.Empty;
                    view.labelTitleField.Margin = new Thickness(10, 0, 0, 0);
                }
                else
                {
                    view.labelTitleField.Text = $"{newValue.ToString()}:";
                }
            }
        }

        /// <summary>
        /// TwoWay shows the source's text and pushes typed text back to it. Setting TextField in code
        /// still runs SetTextField.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty
            = BindableProperty.Create(nameof(TextField),
            typeof(string), typeof(ViewFieldEntryControl),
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
        /// <summary>
        /// Keeps the entry and the read-only label showing the same text, so switching IsReadOnly
        /// never shows stale text. Null becomes an empty string in both. When the change comes from
        /// typing, the entry already holds that text, so assigning it again raises no further
        /// change and the loop stops.
        /// </summary>
        static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                if (newValue == null)
                {
                    view.entryField.Text = string.Empty;
                    view.entryLabelField.Text = string.Empty;
                }
                else
                {
                    view.entryField.Text = newValue.ToString();
                    view.entryLabelField.Text = newValue.ToString();
                }
            }
        }

        /// <summary>
        /// Has no change callback. It is only read when the entry loses focus. The default is
        /// fetched from the resource "Gray10" once, when the static field is initialized.
        /// </summary>
        public static readonly BindableProperty ColorUnfocusedProperty
            = BindableProperty.Create(nameof(ColorUnfocused),
            typeof(Color), typeof(ViewFieldEntryControl),
            ResourceHelper.FindResource<Color>("Gray10"),
            BindingMode.TwoWay);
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
        /// Colors the focused box. The default comes from the "AccentColor" resource.
        /// </summary>
        public static readonly BindableProperty ColorFocusedProperty
            = BindableProperty.Create(nameof(ColorFocused),
            typeof(Color), typeof(ViewFieldEntryControl),
            ResourceHelper.FindResource<Color>("AccentColor"),
            BindingMode.TwoWay,
            propertyChanged: SetColorFocused);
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
        /// A new focus color also recolors the title label straight away, so the caption uses this
        /// color at all times, while the box uses it only while the entry has focus.
        /// </summary>
        static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.labelTitleField.TextColor = (Color)newValue;
            }
        }

        public static readonly BindableProperty IsPasswordProperty
            = BindableProperty.Create(nameof(IsPassword),
                typeof(bool), typeof(ViewFieldEntryControl),
                false,
                BindingMode.TwoWay,
                propertyChanged: SetFieldPassword);

        public bool IsPassword
        {
            get
            {
                return (bool)GetValue(IsPasswordProperty);
            }
            set
            {
                SetValue(IsPasswordProperty, value);
            }
        }
        /// <summary>
        /// Forwards the flag to the entry so it masks its input.
        /// </summary>
        static void SetFieldPassword(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryField.IsPassword = (bool)newValue;
            }
        }

        /// <summary>
        /// The default text comes from the app's resource strings. The read-only callback restores
        /// this value when editing is turned back on.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty
            = BindableProperty.Create(nameof(Placeholder),
                typeof(string), typeof(ViewFieldEntryControl),
                Resx.AppResources.FieldEntryPlaceholder,
                BindingMode.TwoWay,
                propertyChanged: SetFieldPlaceholder);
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
        /// Null passes through as null rather than being turned into an empty string.
        /// </summary>
        static void SetFieldPlaceholder(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryField.Placeholder = newValue?.ToString();
            }
        }

        public static readonly BindableProperty KeyboardProperty
            = BindableProperty.Create(nameof(Keyboard),
                typeof(Keyboard), typeof(ViewFieldEntryControl),
                Keyboard.Default,
                BindingMode.TwoWay,
                propertyChanged: SetFieldKeyboard);
        public Keyboard Keyboard
        {
            get
            {
                return (Keyboard)GetValue(KeyboardProperty);
            }
            set
            {
                SetValue(KeyboardProperty, value);
            }
        }
        /// <summary>
        /// Applies the keyboard and attaches a validation behavior for two cases. An email keyboard
        /// gets an EmailValidationBehavior. A numeric keyboard gets a NumericValidationBehavior,
        /// but only if CountDecimals is 0 at the moment this runs. For example, if CountDecimals is
        /// set to 2 after Keyboard is set to Numeric, the numeric behavior is already attached.
        /// Nothing here removes a behavior that an earlier call added.
        /// </summary>
        static void SetFieldKeyboard(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryField.Keyboard = (Keyboard)newValue;
                // Compares against the entry's keyboard after assignment, so this test reflects
                // what the entry now holds.
                if (view.entryField.Keyboard == Keyboard.Email)
                {
                    view.entryField.Behaviors.Add(new EmailValidationBehavior());
                }
                else if (view.entryField.Keyboard == Keyboard.Numeric &&
                         view.CountDecimals == 0)
                {
                    view.entryField.Behaviors.Add(new NumericValidationBehavior());
                }
            }
        }

        public static readonly BindableProperty TextTransformProperty
            = BindableProperty.Create(nameof(TextTransform),
                typeof(TextTransform), typeof(ViewFieldEntryControl),
                default(TextTransform),
                BindingMode.TwoWay,
                propertyChanged: SetFieldTextTransform);
        public TextTransform TextTransform
        {
            get
            {
                return (TextTransform)GetValue(TextTransformProperty);
            }
            set
            {
                SetValue(TextTransformProperty, value);
            }
        }
        /// <summary>
        /// Forwards the casing transform to the editable entry only. The read-only label is not
        /// transformed.
        /// </summary>
        static void SetFieldTextTransform(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryField.TextTransform = (TextTransform)newValue;
            }
        }

        /// <summary>
        /// Switches the box background between ColorFocused and ColorUnfocused on each focus
        /// change. The colors are read at the moment of the event, so changing them while the entry
        /// has focus shows up only on the next focus change.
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
        /// Pushes the typed text into TextField, which updates the mirror label and, through the
        /// TwoWay mode, the bound source.
        /// </summary>
        private void entryField_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextField = e.NewTextValue;
        }

        public static readonly BindableProperty FieldShortProperty
            = BindableProperty.Create(nameof(FieldShort),
                typeof(bool), typeof(ViewFieldEntryControl),
                false,
                BindingMode.TwoWay,
                propertyChanged: SetFieldShort);
        public bool FieldShort
        {
            get
            {
                return (bool)GetValue(FieldShortProperty);
            }
            set
            {
                SetValue(FieldShortProperty, value);
            }
        }
        /// <summary>
        /// When true, the box keeps the control's width with a zero margin. When false, margins of
        /// -20 on the left and right make the box extend 20 units past each side of its container.
        /// Because the false default never triggers this callback, the box keeps its XAML margin
        /// until FieldShort is first set.
        /// </summary>
        static void SetFieldShort(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                if ((bool)newValue)
                {
                    view.boxField.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    view.boxField.Margin = new Thickness(-20, 0, -20, 0);
                }
            }
        }

        public static readonly BindableProperty IsReadOnlyProperty
            = BindableProperty.Create(nameof(IsReadOnly),
                typeof(bool), typeof(ViewFieldEntryControl),
                false,
                BindingMode.TwoWay,
                propertyChanged: SetIsReadOnly);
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
        /// <summary>
        /// Swaps the editable entry for the mirror label. In read-only mode the entry is hidden and
        /// its placeholder is cleared, and the label shown instead already holds the same text
        /// through SetTextField. Turning editing back on restores the placeholder from the
        /// Placeholder property, so a placeholder set while read-only still takes effect
        /// afterwards.
        /// </summary>
        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                if ((bool)newValue)
                {
                    view.entryField.IsReadOnly = (bool)newValue;
                    view.entryField.Placeholder = string.Empty;
                    view.entryField.IsVisible = false;
                    view.entryLabelField.IsVisible = true;
                }
                else
                {
                    view.entryField.IsReadOnly = (bool)newValue;
                    view.entryField.Placeholder = view.Placeholder;
                    view.entryField.IsVisible = true;
                    view.entryLabelField.IsVisible = false;
                }
            }
        }

        public static readonly BindableProperty IsLabelAutoProperty
            = BindableProperty.Create(nameof(IsLabelAuto),
                            typeof(bool), typeof(ViewFieldEntryControl),
                            true,
                            BindingMode.TwoWay,
                            propertyChanged: SetIsLabelAuto);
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
        /// Swaps the sizing of the first two columns of gridEntry, which must have at least two
        /// column definitions. With true, the first column sizes to its content and the second
        /// takes the remaining space. With false, the roles are reversed.
        /// </summary>
        static void SetIsLabelAuto(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                if ((bool)newValue)
                {
                    view.gridEntry.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                    view.gridEntry.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    view.gridEntry.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    view.gridEntry.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                }
            }
        }

        public static readonly BindableProperty FontSizeEntryProperty
            = BindableProperty.Create(nameof(FontSizeEntry),
                typeof(double), typeof(ViewFieldEntryControl),
                ResourceHelper.FindResource<double>("BaseFontSize2"),
                BindingMode.TwoWay,
                propertyChanged: SetFontSizeEntry);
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
        /// Applies one font size to both the entry and the read-only label, so the field keeps the
        /// same text size in either mode. The default comes from the "BaseFontSize2" resource.
        /// </summary>
        static void SetFontSizeEntry(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryField.FontSize = (double)newValue;
                view.entryLabelField.FontSize = (double)newValue;
            }
        }

        /// <summary>
        /// The default of int.MaxValue leaves the length unlimited in practice until a smaller
        /// value is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty
            = BindableProperty.Create(nameof(MaxLength),
                typeof(int), typeof(ViewFieldEntryControl),
                int.MaxValue,
                BindingMode.TwoWay,
                propertyChanged: SetMaxLengthEntry);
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
        /// Forwards the limit to the entry, which bounds what can be typed. Text arriving through
        /// TextField is copied into the entry by SetTextField.
        /// </summary>
        static void SetMaxLengthEntry(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryField.MaxLength = (int)newValue;
            }
        }

        /// <summary>
        /// Has no change callback. It is read only inside SetFieldKeyboard, where 0 decides whether
        /// the numeric validation behavior is attached.
        /// </summary>
        public static readonly BindableProperty CountDecimalsProperty
            = BindableProperty.Create(nameof(CountDecimals),
                typeof(int), typeof(ViewFieldEntryControl),
                0,
                BindingMode.TwoWay);
        public int CountDecimals
        {
            get
            {
                return (int)GetValue(CountDecimalsProperty);
            }
            set
            {
                SetValue(CountDecimalsProperty, value);
            }
        }

        public static readonly BindableProperty HorizontalTextAlignmentFieldLabelProperty
            = BindableProperty.Create(nameof(HorizontalTextAlignmentFieldLabel),
                typeof(TextAlignment), typeof(ViewFieldEntryControl),
                default(TextAlignment),
                BindingMode.TwoWay,
                propertyChanged: SetHorizontalTextAlignmentFieldLabel);
        public TextAlignment HorizontalTextAlignmentFieldLabel
        {
            get
            {
                return (TextAlignment)GetValue(HorizontalTextAlignmentFieldLabelProperty);
            }
            set
            {
                SetValue(HorizontalTextAlignmentFieldLabelProperty, value);
            }
        }
        /// <summary>
        /// Aligns only the read-only label, so it affects the field only while IsReadOnly is true.
        /// </summary>
        static void SetHorizontalTextAlignmentFieldLabel(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldEntryControl view)
            {
                view.entryLabelField.HorizontalTextAlignment = (TextAlignment)newValue;
            }
        }
    }
}
