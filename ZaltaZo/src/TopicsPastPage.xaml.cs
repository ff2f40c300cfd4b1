/*
 * Loads this page's compiled XAML layout, then binds it to a new TopicsViewModel that the page
 * creates and keeps.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicsPastPage : ContentPage
    {
        TopicsViewModel _vm;

        public TopicsPastPage()
        {
            InitializeComponent();

            _vm = new TopicsViewModel(true, true);
            BindingContext = _vm;
        }
    }
}
