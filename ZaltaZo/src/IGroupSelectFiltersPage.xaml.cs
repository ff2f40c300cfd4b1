/*
 * Sets up a filter-selection page. It reads a view model passed as a parameter through the shell
 * view model, builds a new view model with the same search type, copies its filters across, and
 * binds the page to that copy.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IGroupSelectFiltersPage : ContentPage
    {

        IGroupSelectFilterViewModel _vm = null;

        public IGroupSelectFiltersPage()
        {
            try
            {
                InitializeComponent();

                var param = AppShellViewModel.GetParameterObject() as IGroupSelectFilterViewModel;
                // The page binds to this new instance, not to the passed parameter. Only the
                // search type and the filters copied on the next line carry over.
                _vm = new IGroupSelectFilterViewModel(param.TypeSearch, true);
                _vm.CopyFilter(param);

                this.BindingContext = _vm;
            }
            catch (Exception)
            {
            }

        }
    }
}
