using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Card of a published Folder in the news grid: its picture or text, the group it comes from
    /// and the count of unread comments. FolderListNewsSelectTemplate is the same card with a
    /// check box instead of the count.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderListNewsTemplate : ContentView
    {
        public FolderListNewsTemplate()
        {
            InitializeComponent();
        }
    }
}
