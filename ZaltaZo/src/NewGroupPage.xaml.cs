/*
 * Binds the page to a TypeGroupViewModel built from the group type that AppShellViewModel.GetGroup
 * returns, and reapplies the general theme whenever the page appears.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewGroupPage : ContentPage
    {
        TypeGroupViewModel _vm;
        public NewGroupPage()
        {
            InitializeComponent();
            (string gType, string _, string _) = AppShellViewModel.GetGroup();
            // Of the three values GetGroup returns, only the first reaches the view model.
            _vm = new TypeGroupViewModel(gType);
            this.BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGeneralTheme();
        }
    }
}
