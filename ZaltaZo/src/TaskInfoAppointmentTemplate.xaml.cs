/*
 * A reusable Xamarin.Forms view whose layout is defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskInfoAppointmentTemplate : ContentView
    {
       
        public TaskInfoAppointmentTemplate()
        {
            // Builds the XAML-defined children; named elements stay null until this call runs.
            InitializeComponent();
		}
    }//End Of Class
}//End Of Namespace
