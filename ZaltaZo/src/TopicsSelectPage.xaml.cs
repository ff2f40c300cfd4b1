/*
 * Builds a compiled XAML page whose bindings resolve against a TopicsViewModel that the
 * constructor creates.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicsSelectPage : ContentPage
    {
        
        TopicsViewModel _vm;

        public TopicsSelectPage()
        {
            InitializeComponent();
            _vm = new TopicsViewModel(2);
            // Set after InitializeComponent, so the controls the XAML creates bind to this view
            // model.
            BindingContext = _vm;
        }
    }


}
