/*
 * A compiled-XAML content view that gives callers its embedded subtasks list, either as JSON text
 * or as the list object itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskInfoSimpleTemplate : ContentView
    {
        public TaskInfoSimpleTemplate()
        {
            InitializeComponent();
        }

        public string GetJsonSubTasks()
        {
            // The JSON comes entirely from the subtasks list; this view adds nothing to it.
            return subtasks.GetJsonSubTasks();
        }

        public SubTasksListTemplate GetInterfaceSubtasks()
        {
            return subtasks;
        }
    }
}
