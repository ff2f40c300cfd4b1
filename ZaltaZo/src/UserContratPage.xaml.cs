/*
 * Builds a page from compiled XAML and makes a new UserContratViewModel the binding source for its
 * bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserContratPage : ContentPage
    {
        private UserContratViewModel _vm;
        public UserContratPage()
        {
            InitializeComponent();
            _vm = new UserContratViewModel();
            // Each page instance binds to its own view model.
            BindingContext = _vm;
        }
    }
}
