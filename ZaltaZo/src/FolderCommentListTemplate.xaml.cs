/*
 * A content view whose layout is built from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FolderCommentListTemplate : ContentView
	{
		public FolderCommentListTemplate()
		{
			// Builds the markup's elements; they don't exist before this call.
			InitializeComponent();
		}
	}
}
