/*
 * Builds an archive page bound to a view model created with 0, binding two child views to its
 * Persons and Groups and reapplying the general theme on construction and each appearance.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivePage : ContentPage
    {
        ArchiveViewModel _vm;

        public ArchivePage()
        {
            AppShellRoutes.SetGeneralTheme();
            InitializeComponent();
            _vm = new ArchiveViewModel(0);

            BindingContext = _vm;
            // These child views resolve their bindings against the collections themselves rather
            // than against the page's view model.
            persons.BindingContext = _vm.Persons;
            groups.BindingContext = _vm.Groups;
        }
        protected override void OnAppearing()
        {
            AppShellRoutes.SetGeneralTheme();
            base.OnAppearing();
        }
    }
}
