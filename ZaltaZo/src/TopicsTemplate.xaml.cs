/*
 * Code-behind for a Xamarin.Forms view whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TopicsTemplate : ContentView
	{
		public TopicsTemplate()
		{
			// Builds the XAML-declared elements, so they are usable only after this call.
			InitializeComponent();
		}
	}
}
