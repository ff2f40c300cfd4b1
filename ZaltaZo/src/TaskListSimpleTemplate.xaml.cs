/*
 * Reusable Xamarin.Forms view whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListSimpleTemplate : ContentView
    {
        public TaskListSimpleTemplate()
        {
            // Builds the XAML-defined child views; they can't be used before this runs.
            InitializeComponent();
        }
    }
}
