/*
 * A Xamarin.Forms view whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class UserDeleteUserTemplate : global::Xamarin.Forms.ContentView
	{

		public UserDeleteUserTemplate ()
		{
			// Builds the controls declared in the XAML, so they exist before anything uses them.
			InitializeComponent ();
		}
	}
}
