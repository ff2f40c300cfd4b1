/*
 * Page that binds a profile view model and reapplies the theme active at construction whenever it
 * appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IGroupsProfilePage : ContentPage
    {

        private IGroupsProfileViewModel _vm;
        private string _themeOriginal = string.Empty;
        
        public IGroupsProfilePage()
        {
            InitializeComponent();
            // Captured once here, so OnAppearing restores this theme even if another page changed
            // it meanwhile.
            _themeOriginal = AppShellRoutes.ThemeNow;
            _vm = new IGroupsProfileViewModel();
            BindingContext = _vm;
            // Assigned once, so this control keeps the object present at construction.
            profileAssinedTo.BindingContext = _vm.UserProfileAssignedSelected;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetThisTheme(_themeOriginal);
        }
    }
}
