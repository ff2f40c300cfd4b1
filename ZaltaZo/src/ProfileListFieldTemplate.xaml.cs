/*
 * A profile row view whose title text and chevron visibility follow two bindable properties, each
 * pushed into labels from the view's XAML by a property-changed callback. The callbacks run only
 * when a value changes, so until one is set the labels keep what the XAML gives them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileListFieldTemplate : ContentView
    {
        /// <summary>
        /// Binds two-way by default, so a bound source can also be written back.
        /// </summary>
        public static readonly BindableProperty TextFieldProperty =
                BindableProperty.Create("TextField", typeof(string), typeof(ProfileListFieldTemplate), string.Empty,
                    BindingMode.TwoWay, null,
                    (bindable, oldValue, newValue) =>
                    {
                        if (bindable is ProfileListFieldTemplate control)
                        {
                            // A null or empty value clears the title instead of showing a lone
                            // colon; "Email" becomes "Email: ".
                            if (newValue != null && !string.IsNullOrEmpty(newValue.ToString()))
                            {
                                control.labelTitle.Text = newValue.ToString() + ": ";
                            }
                            else
                            {
                                control.labelTitle.Text = string.Empty;
                            }
                        }
                    });

        public string TextField
        {
            get { return (string)GetValue(TextFieldProperty); }
            set { SetValue(TextFieldProperty, value); }
        }

        /// <summary>
        /// Also binds two-way by default.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
                BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ProfileListFieldTemplate), false,
                    BindingMode.TwoWay, null,
                    (bindable, oldValue, newValue) =>
                    {
                        if (bindable is ProfileListFieldTemplate control)
                        {
                            // Read-only rows hide the chevron and editable rows show it.
                            if ((bool)newValue)
                            {
                                control.labelChevron.IsVisible = false;
                            }
                            else
                            {
                                control.labelChevron.IsVisible = true;
                            }
                        }
                    });

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ProfileListFieldTemplate()
        {
            // Creates the labels that both callbacks write to.
            InitializeComponent();
        }
    }
}
