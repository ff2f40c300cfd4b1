/*
 * Code-behind for a reusable view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TopicListTemplate : ContentView
	{
		public TopicListTemplate ()
		{
			InitializeComponent ();
		}
	}
}
