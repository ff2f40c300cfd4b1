/*
 * Xamarin.Forms view whose inner profile element is rebound to the selected user profile whenever
 * its binding context becomes a GroupEditionViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubscriptionInfoEndTemplate : ContentView
	{
		GroupEditionViewModel _vm;

		public SubscriptionInfoEndTemplate ()
		{
			InitializeComponent ();
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged();
			// The runtime type's simple name must equal the string exactly, so the cast below only
			// runs for that type.
			if(BindingContext != null && BindingContext.GetType().Name == "GroupEditionViewModel")
			{
                _vm = (GroupEditionViewModel)BindingContext;
                profile.BindingContext = _vm.Params.UserProfileSelected;
			}
		}
    }
}
