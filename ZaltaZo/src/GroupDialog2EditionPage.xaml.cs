/*
 * Builds a group dialog editing page whose view model depends on the group value from
 * AppShellViewModel.GetGroup, and applies the group theme when built and on each appearance.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupDialog2EditionPage : ContentPage
	{
		#region Properties
		GroupDialog2EditionViewModel _vm;
		#endregion

		#region Constructos
		public GroupDialog2EditionPage()
		{
			try
			{
				// Set the color styles for that page.
				AppShellRoutes.SetGroupDialog2Theme();
				InitializeComponent();
				var nextActionTuple = AppShellViewModel.GetGroup();
				// A null or empty second item selects the parameterless view model; otherwise that
				// value is passed with false.
				if (string.IsNullOrEmpty(nextActionTuple.Item2))
				{
					_vm = new GroupDialog2EditionViewModel();
				}
				else
				{
					_vm = new GroupDialog2EditionViewModel(nextActionTuple.Item2, false);
				}
				BindingContext = _vm;
				// groupInfo binds to Params rather than the whole view model.
				groupInfo.BindingContext = _vm.Params;
			}
			catch (Exception)
			{
				// A failure here shows an error dialog instead of throwing, so _vm may stay null.
				DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "87"));
			}
		}
		#endregion

		#region Xamarin events
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The constructor runs once, so the theme is set again each time the page appears.
			AppShellRoutes.SetGroupDialog2Theme();
		}
		#endregion
	}
}
