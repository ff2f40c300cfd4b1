/*
 * Builds the help page and binds its XAML to a freshly created UserHelpViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserHelpPage : ContentPage
    {
        UserHelpViewModel _vm;
        public UserHelpPage()
        {
            InitializeComponent();
            _vm = new UserHelpViewModel();
            // Assigning BindingContext makes the view model the source for every binding declared
            // in the page's XAML.
            BindingContext = _vm;
        }
    }
}
