/*
 * Gives two child views their own binding contexts, taken from the parameters of a
 * MeetingInvitationViewModel set as this view's binding context.
 */
namespace ZaltaZo
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingInvitationTemplate : ContentView
    {
        MeetingInvitationViewModel _vm;

        public MeetingInvitationTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The check matches only the runtime type's simple name, so a subclass or any other
            // type leaves _vm and both child contexts unchanged.
            if (BindingContext != null && BindingContext.GetType().Name == "MeetingInvitationViewModel")
            {
                _vm = (MeetingInvitationViewModel)BindingContext;

                contactAdmin.BindingContext = _vm.Params.ProfileAdmin;
                profile.BindingContext = _vm.Params.UserProfileSelected;
            }
        }
    }
}
