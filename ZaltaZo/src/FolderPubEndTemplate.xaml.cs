/*
 * Rebinds the view's profile element to the selected user profile whenever the view's binding
 * context becomes a FolderEditionViewModel.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderPubEndTemplate : ContentView
    {
        FolderEditionViewModel _vm;

        public FolderPubEndTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Compares the runtime type's simple name, so a subclass with another name doesn't
            // match and leaves profile's binding unchanged.
            if (BindingContext != null && BindingContext.GetType().Name == "FolderEditionViewModel")
            {
                _vm = (FolderEditionViewModel)BindingContext;

                if (_vm != null && _vm.Params != null)
                {
                    // From here profile's bindings resolve against the selected user profile
                    // instead of the view model.
                    profile.BindingContext = _vm.Params.UserProfileSelected;
                }
            }
        }

    }
}
