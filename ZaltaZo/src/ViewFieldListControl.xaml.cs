using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Read-only field row with a title, the chosen value and a chevron. Tapping the row runs
    /// TappedCommand, which opens the list or page the value is picked from.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldListControl : ContentView
    {
        public static readonly BindableProperty TitleFieldProperty =
            BindableProperty.Create(
              propertyName: "TitleField",
              returnType: typeof(string),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: string.Empty,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetTitleField
              );

        /// <summary>
        /// Title shown with a colon appended, for example "Topics" shows as "Topics:".
        /// </summary>
        public string TitleField
        {
            get => (string)GetValue(TitleFieldProperty);
            set => SetValue(TitleFieldProperty, value);
        }

        static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
                control.labelTitleField.Text = newValue + ":";
        }

        public static readonly BindableProperty TextFieldProperty =
            BindableProperty.Create(
              propertyName: "TextField",
              returnType: typeof(string),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: string.Empty,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetTextField
              );

        /// <summary>
        /// The value shown; the row only displays it, the tapped page changes it.
        /// </summary>
        public string TextField
        {
            get => (string)GetValue(TextFieldProperty);
            set => SetValue(TextFieldProperty, value);
        }

        static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
                control.entryField.Text = newValue?.ToString();
        }

        public static readonly BindableProperty ColorFocusedProperty =
            BindableProperty.Create(
              propertyName: "ColorFocused",
              returnType: typeof(Color),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: ResourceHelper.FindResource<Color>("AccentColor"),
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetColorFocused
              );

        /// <summary>
        /// Colour of the title, and of the underline while IsFocusedList is true.
        /// </summary>
        public Color ColorFocused
        {
            get => (Color)GetValue(ColorFocusedProperty);
            set => SetValue(ColorFocusedProperty, value);
        }

        static void SetColorFocused(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
            {
                control.labelTitleField.TextColor = (Color)newValue;
                if (control.IsFocusedList)
                    control.boxField.BackgroundColor = (Color)newValue;
            }
        }

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
              propertyName: "IsReadOnly",
              returnType: typeof(bool),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: false,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetIsReadOnly
              );

        /// <summary>
        /// A read-only row hides its chevron and ignores taps.
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
                control.labelChevron.IsVisible = !(bool)newValue;
        }

        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(
              propertyName: "TappedCommand",
              returnType: typeof(ICommand),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: null,
              defaultBindingMode: BindingMode.OneWay
              );

        /// <summary>
        /// Run with a null parameter when the row is tapped.
        /// </summary>
        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public static readonly BindableProperty IsFocusedListProperty =
            BindableProperty.Create(
              propertyName: "IsFocusedList",
              returnType: typeof(bool),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: false,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetIsFocusedList
              );

        /// <summary>
        /// True while the list opened from this row is showing; the underline then takes
        /// ColorFocused, as an entry's does while it has the focus.
        /// </summary>
        public bool IsFocusedList
        {
            get => (bool)GetValue(IsFocusedListProperty);
            set => SetValue(IsFocusedListProperty, value);
        }

        static void SetIsFocusedList(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
            {
                if ((bool)newValue)
                    control.boxField.BackgroundColor = control.ColorFocused;
                else
                    control.boxField.BackgroundColor = ResourceHelper.FindResource<Color>("Gray10");
            }
        }

        public static readonly BindableProperty HeightFieldProperty =
            BindableProperty.Create(
              propertyName: "HeightField",
              returnType: typeof(double),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: -1.0,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetHeightField
              );

        /// <summary>
        /// Height of the row, for values that take several lines; the underline keeps its 2 units.
        /// </summary>
        public double HeightField
        {
            get => (double)GetValue(HeightFieldProperty);
            set => SetValue(HeightFieldProperty, value);
        }

        static void SetHeightField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
            {
                double height = (double)newValue;
                control.gridEntry.HeightRequest = height;
                control.gridEntry.RowDefinitions[0].Height = new GridLength(Math.Max(0, height - 2));
            }
        }

        public static readonly BindableProperty ColumnDataProperty =
            BindableProperty.Create(
              propertyName: "ColumnData",
              returnType: typeof(double),
              declaringType: typeof(ViewFieldListControl),
              defaultValue: -1.0,
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: SetColumnData
              );

        /// <summary>
        /// Fixed width of the value column, leaving the rest of the row to a long title. Unset, the
        /// value takes all the room the title leaves.
        /// </summary>
        public double ColumnData
        {
            get => (double)GetValue(ColumnDataProperty);
            set => SetValue(ColumnDataProperty, value);
        }

        static void SetColumnData(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ViewFieldListControl control)
            {
                control.gridEntry.ColumnDefinitions[0].Width = GridLength.Star;
                control.gridEntry.ColumnDefinitions[1].Width = new GridLength((double)newValue);
            }
        }

        public ViewFieldListControl()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!IsReadOnly && TappedCommand != null && TappedCommand.CanExecute(null))
            {
                TappedCommand.Execute(null);
            }
        }
    }
}
