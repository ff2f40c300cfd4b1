/*
 * A content view whose constructor just builds the layout declared in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserEmailTemplate : ContentView
	{
		public UserEmailTemplate()
		{
			InitializeComponent();
		}
	}
}
