/*
 * Adapts one profile card to whichever view model is bound: on each binding change it stores the
 * model in a field and toggles the identifier and user-name views, and the image and photo
 * handlers later read those fields.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileDataTemplate : ContentView
	{

		private ProfileEditionViewModel _vm;
		private ProfileViewModel _vm2;
		public ProfileDataTemplate()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (BindingContext != null)
			{
				// Matching uses the exact runtime type name, so any other type, including a
				// subclass, takes the default branch and changes nothing.
				switch (BindingContext.GetType().Name)
				{
					case "ProfileViewModel":
						_vm2 = (ProfileViewModel)BindingContext;
						if (_vm2.TypeView == ProfileTypeView.Profile || _vm2.TypeView == ProfileTypeView.ProfilePublic)
						{
							profileIdentifier.IsVisible = true;
							profileUserName.IsVisible = false;
						}
						else
						{
							profileIdentifier.IsVisible = false;
							profileUserName.IsVisible = true;
						}

						// For French, automatic labelling is turned off once the identifier
						// exceeds five characters.
						if (AppResources.CultureTxt == "fr" && _vm2.Profile.Identifier.Length >5)
                        {
							profileUserName.IsLabelAuto = false;
						}
						break;
					case "ProfileEditionViewModel":
						_vm = (ProfileEditionViewModel)BindingContext;
						profileIdentifier.IsVisible = true;
						profileUserName.IsVisible = false;
						// Only the profile whose id is "1" gets a read-only identifier.
						profileIdentifier.IsReadOnly = _vm.Profile.IdProfile == "1";

						break;
					default:
						break;
				}
			}
		}

		async void ViewImage(System.Object sender, System.EventArgs e)
		{
			// Neither field is reset on rebinding, so the edition model wins once both have been
			// set.
			if (_vm != null)
			{
				await MessageActionsViewModel.ViewImageOne(_vm.ImageProfile);
			}
			else if (_vm2 != null)
			{
				await MessageActionsViewModel.ViewImageOne(_vm2.ImageProfile);
			}
		}

		async void Button_Clicked(System.Object sender, System.EventArgs e)
		{
			try
			{
				if (_vm is null || _vm.Profile is null)
					return;

				if (!_vm.IsReadOnly)
				{
					string result = await MediaService.TakePhotoAsync();
					// A null or empty path leaves the current image unchanged.
					if (!string.IsNullOrEmpty(result))
					{
						_vm.ImageProfile = result;
					}
				}
			}
			catch (Exception)
			{
				MediaService.MessageError();
			}
		}
	}
}
