/*
 * A Xamarin.Forms view that shows a checked state by switching the visibility of two child
 * elements, check and checkLabel, from a bindable IsChecked value. Each change to IsChecked,
 * whether through the property, a binding or SetValue, goes through SetChecked, which may also run
 * CheckedChangedCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioButton2Control : ContentView
    {
        /// <summary>
        /// TwoWay by default, so a bound source follows the control's value; starts unchecked.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            propertyName: "IsChecked",
            returnType: typeof(bool),
            declaringType: typeof(RadioButton2Control),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: SetChecked);

        public static readonly BindableProperty CheckedChangedCommandProperty = BindableProperty.Create(
            propertyName: "CheckedChangedCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(RadioButton2Control),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public RadioButton2Control()
        {
            InitializeComponent();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Compares the new value against the check element's current visibility rather than
        /// oldValue, so setting a value the visuals already show does nothing.
        /// </summary>
        static void SetChecked(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (RadioButton2Control)bindable;
            if (control != null)
            {
                var radio = control.check;
                if (radio.IsVisible != (bool)newValue)
                {
                    control.checkLabel.IsVisible = (bool)newValue;
                    radio.IsVisible = (bool)newValue;

                    // Only the change to true runs the command, passing the control's
                    // BindingContext; unchecking runs nothing.
                    if (control.CheckedChangedCommand != null && (bool)newValue)
                    {
                        control.CheckedChangedCommand.Execute(control.BindingContext);
                    }
                }
            }


        }

        public ICommand CheckedChangedCommand
        {
            get { return (ICommand)GetValue(CheckedChangedCommandProperty); }
            set { SetValue(CheckedChangedCommandProperty, value); }
        }

    }
}
