/*
 * Builds the compiled XAML page and sets a new ProfileChangeMeetingViewModel as its binding
 * context, so the page's XAML bindings resolve against that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileChangeMeetingPage : ContentPage
    {
        private ProfileChangeMeetingViewModel _vm;

        public ProfileChangeMeetingPage()
        {
            InitializeComponent();
            _vm = new ProfileChangeMeetingViewModel();
            this.BindingContext = _vm;
        }
    }
}
