using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Card of a TaskObj in the inbox, group and agenda lists: TaskListSimpleTemplate's card with
    /// the task's own accepted text and icon font, plus the state and date of the last message and
    /// the count of unread messages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListTemplate : ContentView
    {
        public TaskListTemplate()
        {
            InitializeComponent();
        }
    }
}
