using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Card of a Group in the inbox and group lists: GroupListSimpleTemplate's card plus the state
    /// and date of the last message and the count of unread messages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupListTemplate : ContentView
    {
        public GroupListTemplate()
        {
            InitializeComponent();
        }
    }
}
