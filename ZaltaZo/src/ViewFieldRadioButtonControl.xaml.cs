/*
 * Builds a Xamarin.Forms ContentView that shows a title label next to a tappable check mark inside
 * a grid. Each bindable property's change callback copies the new value straight onto a named XAML
 * element: labelTitleField, gridEntry, gridRB, check, checkLabel or boxTotal. A tap flips
 * IsChecked, which is two-way bound. Turning it on shows the check elements and runs
 * CheckedChangedCommand with the control's BindingContext. ColumnRadioButton and WidthRadioButton
 * both edit gridEntry's column definitions: the check column gets a fixed width, and the other
 * column takes the remaining star width and holds the title.
 */
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFieldRadioButtonControl : ContentView
    {
        /// <summary>
        /// The callback copies the title text into labelTitleField; the default "Titulo" is not
        /// applied by that callback.
        /// </summary>
        public static readonly BindableProperty TitleFieldProperty = BindableProperty.Create
            (
                propertyName: "TitleField",
                returnType: typeof(string),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: "Titulo",
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: SetTitleField
            );
        static void SetTitleField(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldRadioButtonControl;
            if (control != null)
            {
                // The null-conditional call makes a null title clear the label text instead of
                // throwing.
                control.labelTitleField.Text = newValue?.ToString();
            }
        }

        public string TitleField
        {
            get { return (string)GetValue(TitleFieldProperty); }
            set { SetValue(TitleFieldProperty, value); }
        }




        /// <summary>
        /// IsSelected is a string rather than a bool. SelectedColorConverter decides which
        /// background color each string gives gridEntry.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create
            (
                propertyName: "IsSelected",
                returnType: typeof(string),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: "1",
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: SetIsSelected
            );
        static void SetIsSelected(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldRadioButtonControl;
            if (control != null)
            {
                SelectedColorConverter conv = new SelectedColorConverter();
                // The converter is called directly, outside a binding, with null for target type,
                // parameter and culture. newValue must not be null here because ToString is called
                // on it without a check.
                control.gridEntry.BackgroundColor = (Color)conv.Convert(newValue.ToString(), null, null, null);
            }
        }

        public string IsSelected
        {
            get { return (string)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Chooses which grid column holds the check area. For 0, column 0 gets WidthRadioButton
        /// (default 50), column 1 becomes 1* and the title moves to column 1. Any other value uses
        /// column 0 for the 1* title. The value must index an existing column definition, or the
        /// indexer throws.
        /// </summary>
        public static BindableProperty ColumnRadioButtonProperty = BindableProperty.Create
            (
                propertyName: "ColumnRadioButton",
                returnType: typeof(int),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: 0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as ViewFieldRadioButtonControl;
                    if (control != null)
                    {
                        int value = (int)newValue;
                        // Reads the current WidthRadioButton, so the chosen width follows the
                        // check area when it switches sides.
                        control.gridEntry.ColumnDefinitions[value].Width = new GridLength(control.WidthRadioButton);
                        Grid.SetColumn(control.gridRB, value);
                        if(value == 0)
                        {
                            control.gridEntry.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                            Grid.SetColumn(control.labelTitleField, 1);
                        }
                        else
                        {
                            control.gridEntry.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                            Grid.SetColumn(control.labelTitleField, 0);
                        }
                    }
                }
            );

        public int ColumnRadioButton
        {
            get { return (int)GetValue(ColumnRadioButtonProperty); }
            set { SetValue(ColumnRadioButtonProperty, value); }
        }

        /// <summary>
        /// Sets the width of whichever column ColumnRadioButton currently points at. It also sets
        /// gridRB's margin from the width, so narrow check areas lose their padding.
        /// </summary>
        public static BindableProperty WidthRadioButtonProperty = BindableProperty.Create
            (
                propertyName: "WidthRadioButton",
                returnType: typeof(double),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: 50.0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as ViewFieldRadioButtonControl;
                    if (control != null)
                    {
                        control.gridEntry.ColumnDefinitions[control.ColumnRadioButton].Width = new GridLength((double)newValue);
                        // Widths below 50 get zero margins, e.g. 40 gives 0,0,0,0. A width of 50
                        // or more gets 12 left/right and 5 top/bottom.
                        if ((double)newValue < 50.0)
                            control.gridRB.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                        else
                            control.gridRB.Margin = new Thickness(12.0, 5.0, 12.0, 5.0);
                    }
                }
            );

        public double WidthRadioButton
        {
            get { return (double)GetValue(WidthRadioButtonProperty); }
            set { SetValue(WidthRadioButtonProperty, value); }
        }

        /// <summary>
        /// Only the first row definition of gridEntry is resized, so the grid must define at least
        /// one row.
        /// </summary>
        public static BindableProperty RowHeightFieldProperty = BindableProperty.Create
            (
                propertyName: "RowHeightField",
                returnType: typeof(double),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: 53.0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = bindable as ViewFieldRadioButtonControl;
                    if (control != null)
                    {
                        control.gridEntry.RowDefinitions[0].Height = new GridLength((double)newValue);
                    }
                }
            );

        public double RowHeightField
        {
            get { return (double)GetValue(RowHeightFieldProperty); }
            set { SetValue(RowHeightFieldProperty, value); }
        }

        /// <summary>
        /// Two-way binding lets taps that flip IsChecked inside the control write back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create
            (
                propertyName: "IsChecked",
                returnType: typeof(bool),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: SetChecked
            );

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        static void SetChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldRadioButtonControl;
            if (control != null)
            {
                // Compares against check.IsVisible instead of oldValue, so the visible state of
                // the check mark is treated as the current checked state. If they already match,
                // nothing is updated and the command is not run.
                if (control.check.IsVisible != (bool)newValue)
                {
                    control.checkLabel.IsVisible = (bool)newValue;
                    control.check.IsVisible = (bool)newValue;
                    // The command runs only when the control becomes checked. Unchecking just
                    // hides the marks. Example: a tap on an unchecked control sets true, shows
                    // check and checkLabel, then executes the command.
                    if (control.CheckedChangedCommand != null && (bool)newValue)
                    {
                        control.CheckedChangedCommand.Execute(control.BindingContext);
                    }
                }
            }
        }

        /// <summary>
        /// This property has no change callback. SetChecked reads it at the moment the control
        /// becomes checked, so a command assigned later still takes effect.
        /// </summary>
        public static readonly BindableProperty CheckedChangedCommandProperty = BindableProperty.Create
            (
                propertyName: "CheckedChangedCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay
            );

        public ICommand CheckedChangedCommand
        {
            get { return (ICommand)GetValue(CheckedChangedCommandProperty); }
            set { SetValue(CheckedChangedCommandProperty, value); }
        }

        public ViewFieldRadioButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each tap inverts IsChecked. The setter triggers SetChecked, which updates the visuals
        /// and may run the command.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            this.IsChecked = !this.IsChecked;
        }

        /// <summary>
        /// The default color is looked up through ResourceHelper once, when the static field is
        /// initialized. The "BasePageColor" resource must be available by that time, and later
        /// resource changes do not alter this default.
        /// </summary>
        public static readonly BindableProperty BackgroundColorRBProperty = BindableProperty.Create
            (
                propertyName: "BackgroundColorRB",
                returnType: typeof(Color),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: ResourceHelper.FindResource<Color>("BasePageColor"),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: SetBackgroundColor
            );

        static void SetBackgroundColor(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldRadioButtonControl;
            if (control != null)
            {
                // The color is applied to boxTotal rather than to the ContentView itself.
                control.boxTotal.BackgroundColor = (Color)newValue;
            }
        }

        public Color BackgroundColorRB
        {
            get { return (Color)GetValue(BackgroundColorRBProperty); }
            set { SetValue(BackgroundColorRBProperty, value); }
        }

        /// <summary>
        /// The default text color comes from the "BaseTextColor" resource, read once during static
        /// initialization like BackgroundColorRB. The callback applies a new color only to the
        /// title label.
        /// </summary>
        public static readonly BindableProperty TextColorRBProperty = BindableProperty.Create
            (
                propertyName: "TextColorRB",
                returnType: typeof(Color),
                declaringType: typeof(ViewFieldRadioButtonControl),
                defaultValue: ResourceHelper.FindResource<Color>("BaseTextColor"),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: SetTextColorRB
            );

        static void SetTextColorRB(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ViewFieldRadioButtonControl;
            if (control != null)
            {
                control.labelTitleField.TextColor = (Color)newValue;
            }
        }

        public Color TextColorRB
        {
            get { return (Color)GetValue(TextColorRBProperty); }
            set { SetValue(TextColorRBProperty, value); }
        }
    }
}
