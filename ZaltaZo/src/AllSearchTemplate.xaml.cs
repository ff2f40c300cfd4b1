/*
 * A Xamarin.Forms content view whose layout is built from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AllSearchTemplate : ContentView
	{
		public AllSearchTemplate()
		{
			InitializeComponent();
		}
	}
}
