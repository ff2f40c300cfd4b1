/*
 * Shows a user profile bound to a new view model, and on each appearance restores the theme that
 * was current when the page was constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersProfilePage : ContentPage
    {
        UsersProfileViewModel _vm;
        string _themeOriginal = string.Empty;
        public UsersProfilePage()
        {
            InitializeComponent();

            _themeOriginal = AppShellRoutes.ThemeNow;

            _vm = new UsersProfileViewModel();
            BindingContext = _vm;
            // Assigned once, so the control keeps the object selected at construction even if the
            // view model later replaces it.
            profileAssinedTo.BindingContext = _vm.UserProfileAssignedSelected;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetThisTheme(_themeOriginal);
        }
    }
}
