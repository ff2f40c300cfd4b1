/*
 * A Xamarin.Forms page that loads its compiled XAML, then creates its own view model and binds the
 * page to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterAccount4Page : ContentPage
    {
        private UserRegisterAccount4ViewModel _vm;
        public UserRegisterAccount4Page()
        {
            InitializeComponent();

            // Each new page instance gets a fresh view model.
            _vm = new UserRegisterAccount4ViewModel();

            this.BindingContext = _vm;
        }

    }
}
