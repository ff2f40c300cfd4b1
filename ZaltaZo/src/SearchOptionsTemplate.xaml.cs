/*
 * Code-behind for a XAML view that, when given a group-select filter view model, points two child
 * elements at that model's assigned-profile and created-by selections.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchOptionsTemplate : ContentView
    {
        IGroupSelectFilterViewModel _vm;

        public SearchOptionsTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // Any other non-null context leaves _vm and both child bindings as the earlier
                // context set them.
                if (BindingContext is IGroupSelectFilterViewModel)
                {
                    _vm = (IGroupSelectFilterViewModel)BindingContext;
                    profileAssinedTo.BindingContext = _vm.UserProfileAssignedSelected;
                    createdBy.BindingContext = _vm.UserProfileCreatedBy;

                }
            }
        }
    }
}
