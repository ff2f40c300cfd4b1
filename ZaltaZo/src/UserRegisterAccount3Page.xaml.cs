/*
 * Builds the page's controls from its XAML and binds them to a new view model owned by this page
 * instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterAccount3Page : ContentPage
    {
        /// <summary>
        /// Holds the same object that is set as BindingContext.
        /// </summary>
        UserRegisterAccount3ViewModel _vm;

        public UserRegisterAccount3Page()
        {
            InitializeComponent();

            _vm = new UserRegisterAccount3ViewModel();

            BindingContext = _vm;
        }
    }
}
