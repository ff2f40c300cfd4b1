/*
 * Code-behind for a reusable view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MembersTemplate : ContentView
	{
		public MembersTemplate()
		{
			// Builds the child elements declared in the XAML markup.
			InitializeComponent();
		}
	}
}
