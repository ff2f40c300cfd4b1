/*
 * A Xamarin.Forms view whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZaltaZo {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserIdentifierTemplate : ContentView
	{
		public UserIdentifierTemplate()
		{
			// Builds the XAML-declared children; skipping it leaves the view empty.
			InitializeComponent();
		}
	}
}
