/*
 * Code-behind for a view whose constructor loads its build-compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatRightAudioTemplate
	{
		public ChatRightAudioTemplate()
		{
			InitializeComponent();
		}
	}
}
