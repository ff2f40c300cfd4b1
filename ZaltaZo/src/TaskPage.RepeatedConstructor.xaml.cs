/*
 * Constructs the page, building its content from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskPage : ContentPage
    {
        public TaskPage()
        {
            // Creates the XAML-declared controls, which are unusable before this call.
            InitializeComponent();
        }
    }
}
