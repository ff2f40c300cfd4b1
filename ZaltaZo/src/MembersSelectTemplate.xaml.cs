/*
 * Backs a Xamarin.Forms content view whose XAML layout is compiled ahead of time; missing-doc
 * warnings are silenced here.
 */
#pragma warning disable CS1591

namespace ZaltaZo
{
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class MembersSelectTemplate : global::Xamarin.Forms.ContentView
	{
		public MembersSelectTemplate()
		{
			// Builds the child elements declared in the XAML, so named elements are usable only
			// after this call.
			InitializeComponent();
		}
	}
}
#pragma warning restore CS1591
