/*
 * Builds one shared view model, hands its month and week parts to the matching calendar and list
 * views, and reapplies the general theme whenever the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarPage : ContentPage
	{
		CalendarGeneralViewModel _vm;

		public CalendarPage()
		{
			AppShellRoutes.SetGeneralTheme();
			InitializeComponent();
			_vm = new CalendarGeneralViewModel();
			BindingContext = _vm;
			// This runs after InitializeComponent, which creates forMonth and forWeek. An explicit
			// context here overrides the page-wide one that BindingContext would otherwise pass
			// down.
			forMonth.Calendar.BindingContext = _vm.ForMonth.CalendarVM;
			forMonth.ListObjects.BindingContext = _vm.ForMonth.MeetingsTasks;
			forWeek.Calendar.BindingContext = _vm.ForWeek.CalendarVM;
			forWeek.ListObjects.BindingContext = _vm.ForWeek.MeetingsTasks;
		}

		protected override void OnAppearing()
		{
			AppShellRoutes.SetGeneralTheme();
			base.OnAppearing();
		}
	}
}
