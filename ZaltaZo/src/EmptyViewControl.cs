/*
 * A content view that shows a message in a label defined in its XAML. Setting TextField, in code
 * or by binding, copies the new value into that label through a property-changed callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyViewControl : ContentView
    {
        //*******TEXTFIELD*************
        public static readonly BindableProperty TextFieldProperty =
                              BindableProperty.Create("TextField", typeof(string), typeof(EmptyViewControl), string.Empty, BindingMode.OneWay, null, SetTextField);

        public string TextField
        {
            get { return (string)GetValue(TextFieldProperty); }
            set { SetValue(TextFieldProperty, value); }
        }

        /// <summary>
        /// The cast guard ignores objects that are not EmptyViewControl; a null value clears the
        /// label through the null-conditional ToString.
        /// </summary>
        private static void SetTextField(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as EmptyViewControl;
            if (view != null)
            {
                view.labelEmpty.Text = newValue?.ToString();
            }
        }
        //*******TEXTFIELD*************
        public EmptyViewControl()
        {
            InitializeComponent();
        }
    }
}
