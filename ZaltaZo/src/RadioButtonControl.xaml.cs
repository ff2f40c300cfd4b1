/*
 * Makes a content view act as a radio button. A two-way bindable flag shows or hides two child
 * elements declared in XAML, and it runs an optional bound command when the flag becomes true.
 * Clearing the flag hides those elements but runs no command.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioButtonControl : ContentView
    {
        public RadioButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false and binds two-way, so the bound source sees changes made on the
        /// control, and SetChecked runs on each change.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create("IsChecked", typeof(bool), typeof(RadioButtonControl), false, BindingMode.TwoWay, null, propertyChanged: SetChecked);

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }

            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        private static void SetChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((RadioButtonControl)bindable);
            if (control != null)
            {
                // Comparing against the current visibility skips redundant updates. Going from
                // false to true shows both elements and fires the command, while going from true
                // to false only hides them.
                if (control.check.IsVisible != (bool)newValue)
                {
                    control.checkLabel.IsVisible = (bool)newValue;
                    control.check.IsVisible = (bool)newValue;

                    if (control.CheckedChangedCommand != null && (bool)newValue)
                    {
                        // The control passes its binding context, not the flag, so a shared
                        // command can tell which item was selected.
                        control.CheckedChangedCommand.Execute(control.BindingContext);
                    }
                }
            }
        }

        /// <summary>
        /// This property binds one-way because the control only reads the command.
        /// </summary>
        public static readonly BindableProperty CheckedChangedCommandProperty =
            BindableProperty.Create(propertyName: nameof(CheckedChangedCommand),
                returnType: typeof(ICommand),
                declaringType: typeof(RadioButtonControl),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public ICommand CheckedChangedCommand
        {
            get { return (ICommand)GetValue(CheckedChangedCommandProperty); }
            set { SetValue(CheckedChangedCommandProperty, value); }
        }


    }
}
