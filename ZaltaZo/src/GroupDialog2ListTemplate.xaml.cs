using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Card of a GroupDialog2 (a conversation with one contact) in the inbox and group lists:
    /// GroupDialog2ListSimpleTemplate's card plus the state and date of the last message and the
    /// count of unread messages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2ListTemplate : ContentView
    {
        public GroupDialog2ListTemplate()
        {
            InitializeComponent();
        }
    }
}
