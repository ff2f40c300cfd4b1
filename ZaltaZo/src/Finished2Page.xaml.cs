/*
 * Builds an archive view model with argument 2, binds this page and its activities view to it, and
 * registers it with the main view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Finished2Page : ContentPage
    {
        ArchiveViewModel _vm;
        public Finished2Page()
        {
            AppShellRoutes.SetGeneralTheme();
            InitializeComponent();
            _vm = new ArchiveViewModel(2);
            BindingContext = _vm;
            // The activities view is bound to MeetingsTasks instead of the page's whole view
            // model.
            activities.BindingContext = _vm.MeetingsTasks;
            AppShellViewModel.GetMainVM().ArchiveEventsLoaded = _vm;
        }

        protected override void OnAppearing()
        {
             // The theme is set again on each appearance, not only when the page is built.
             AppShellRoutes.SetGeneralTheme();
             base.OnAppearing();
        }
    }
}
