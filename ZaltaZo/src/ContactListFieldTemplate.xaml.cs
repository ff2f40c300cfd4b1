/*
 * A content view that pushes two bindable properties into named labels from its XAML: TextField
 * sets a title label and IsReadOnly toggles a chevron label's visibility. Both change callbacks
 * write to labelTitle or labelChevron, which InitializeComponent creates in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactListFieldTemplate : ContentView
    {
        public static readonly BindableProperty TextFieldProperty =
          BindableProperty.Create("TextField", typeof(string), typeof(ContactListFieldTemplate), string.Empty, BindingMode.OneWay, propertyChanged: SetTextField);

        static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ContactListFieldTemplate field)
            {
                // Null and empty values both clear the title; otherwise a colon and space are
                // appended, so "Phone" shows as "Phone: ".
                if (newValue != null && !string.IsNullOrEmpty(newValue.ToString()))
                {
                    field.labelTitle.Text = newValue.ToString() + ": ";
                }
                else
                {
                    field.labelTitle.Text = string.Empty;
                }
            }
        }

        public string TextField
        {
            set { SetValue(TextFieldProperty, value); }
            get { return (string)GetValue(TextFieldProperty); }
        }

        /// <summary>
        /// A default of false raises no change callback, so the chevron keeps its XAML visibility
        /// until IsReadOnly is set.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
        BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ContactListFieldTemplate), false, BindingMode.OneWay, propertyChanged: SetIsReadOnly);

        static void SetIsReadOnly(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ContactListFieldTemplate field)
            {
                // Read-only hides the chevron and editable shows it.
                if ((bool)newValue)
                {
                    field.labelChevron.IsVisible = false;
                }
                else
                {
                    field.labelChevron.IsVisible = true;
                }
            }
        }

        public bool IsReadOnly
        {
            set { SetValue(IsReadOnlyProperty, value); }
            get { return (bool)GetValue(IsReadOnlyProperty); }
        }

        public ContactListFieldTemplate()
        {
            InitializeComponent();
        }
    }
}
