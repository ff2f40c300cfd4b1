/*
 * Builds the XAML-defined page and binds it to a view model that the page creates and keeps for
 * itself.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicsPage : ContentPage
    {
        private TopicsViewModel _vm;
        public TopicsPage()
        {
            InitializeComponent();
            _vm = new TopicsViewModel(1);
            // Set after InitializeComponent, so the elements built from XAML already exist and
            // inherit this context.
            this.BindingContext = _vm;
        }
    }

}
