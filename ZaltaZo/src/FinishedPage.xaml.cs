/*
 * Binds a new archive view model to the page, shares it with the shell's main view model, and
 * applies the general theme on creation and each appearance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishedPage : ContentPage
    {
        private ArchiveViewModel _vm;

        public FinishedPage()
        {
			AppShellRoutes.SetGeneralTheme();
			InitializeComponent();

            //******** Select First Tab 
            _vm = new ArchiveViewModel(1);
            this.BindingContext = _vm;
			// The activities element binds only to the meetings-tasks collection, not the whole
			// view model.
			activities.BindingContext = _vm.MeetingsTasks;
            AppShellViewModel.GetMainVM().ArchiveTasksLoaded = _vm;
        }
		protected override void OnAppearing()
		{
			AppShellRoutes.SetGeneralTheme();
			base.OnAppearing();
		}
	}
}
