/*
 * Page that loads its compiled XAML layout and binds it to a new AboutViewModel.
 */
namespace ZaltaZo;

[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
public partial class AboutPage : global::Xamarin.Forms.ContentPage
{
	public AboutPage()
	{
		InitializeComponent();
		// Each page instance gets its own view model.
		BindingContext = new AboutViewModel();
	}
}
