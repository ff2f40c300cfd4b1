/*
 * Hands the profile child the selected user profile whenever this view receives a
 * MeetingEditionViewModel as binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MeetingInfoEndTemplate : ContentView
	{
		MeetingEditionViewModel _vm;
		public MeetingInfoEndTemplate()
			{
			InitializeComponent();
			}

		protected override void OnBindingContextChanged()
			{
			base.OnBindingContextChanged();
			// Matching on the simple type name skips other contexts, leaving profile's earlier
			// binding unchanged.
			if (BindingContext != null && BindingContext.GetType().Name == "MeetingEditionViewModel")
				{
				_vm = (MeetingEditionViewModel)BindingContext;
				profile.BindingContext = _vm.Params.UserProfileSelected;
				}
			}
		}
}
