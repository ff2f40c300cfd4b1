/*
 * Rebinds two child views when the binding context becomes a GroupInvitationViewModel:
 * contactAdmin shows its Params.ProfileAdmin and profile shows its Params.UserProfileSelected.
 */
namespace ZaltaZo
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SubscriptionInvitationTemplate
    {
        GroupInvitationViewModel _vm;
        public SubscriptionInvitationTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The match is on the exact type name, so a null or any other context (subclasses
            // included) leaves _vm and both child bindings as they were.
            if (BindingContext != null && BindingContext.GetType().Name == "GroupInvitationViewModel")
            {
                _vm = (GroupInvitationViewModel)BindingContext;
                contactAdmin.BindingContext = _vm.Params.ProfileAdmin;
                profile.BindingContext = _vm.Params.UserProfileSelected;
            }
        }
    }
}
