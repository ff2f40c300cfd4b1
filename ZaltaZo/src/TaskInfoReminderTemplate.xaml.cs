/*
 * Code-behind for a XAML-defined ContentView, with its XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskInfoReminderTemplate : ContentView
    {
        public TaskInfoReminderTemplate()
        {
            // Builds the view's XAML-declared elements before anything uses them.
            InitializeComponent();
        }
    }
}
