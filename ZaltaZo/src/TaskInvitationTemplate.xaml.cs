/*
 * When its binding context becomes a TaskInvitationViewModel, this view gives three profiles from
 * the model's Params to its child views profile, profileAssinedTo and contactAdmin as their own
 * binding contexts.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskInvitationTemplate : ContentView
    {
        TaskInvitationViewModel _vm;
        public TaskInvitationTemplate()
        {
            InitializeComponent ();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The match is on the runtime type's simple name, so a null or differently named
            // context is skipped and the child views keep whatever contexts they already had.
            if (this.BindingContext != null && this.BindingContext.GetType().Name == "TaskInvitationViewModel")
            {
                _vm = (TaskInvitationViewModel)this.BindingContext;
                profile.BindingContext = _vm.Params.UserProfileSelected;
                profileAssinedTo.BindingContext = _vm.Params.UserProfileAssignedSelected;
                contactAdmin.BindingContext = _vm.Params.ProfileAdmin;
            }
        }
    }
}
