/*
 * Builds the page's view model from the parameter object held by AppShellViewModel, then binds the
 * page to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptPage : ContentPage
    {
        PromptViewModel _vm;
        public PromptPage()
        {
            InitializeComponent();
            // This cast throws if the stored object is not a PromptParams.
            var param = (PromptParams)AppShellViewModel.GetParameterObject(); ;
            _vm = new PromptViewModel(param);
            BindingContext = _vm;
        }
    }
}
