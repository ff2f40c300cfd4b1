/*
 * A content view that, once bound to a GroupDialog2EditionViewModel, rebinds its profile child to
 * that model's selected user profile.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2InfoEndTemplate : ContentView
    {
        private GroupDialog2EditionViewModel _vm;

        public GroupDialog2InfoEndTemplate()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The check compares the exact type name, so subclasses are skipped; a null or other
            // context leaves _vm and the profile binding unchanged.
            if (BindingContext == null || BindingContext.GetType().Name != nameof(GroupDialog2EditionViewModel))
                return;

            _vm = (GroupDialog2EditionViewModel)BindingContext;

            profile.BindingContext = _vm.Params.UserProfileSelected;
        }
    }
}
