/*
 * Shows a group invitation: when its binding context is a GroupInvitationViewModel, it keeps that
 * model and binds two child views to the admin's and the selected user's profiles.
 */
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupInvitationTemplate : ContentView 
    {
        private GroupInvitationViewModel _vm;

      
        public GroupInvitationTemplate()
        {
            InitializeComponent();   
         

        }

     

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Matches the exact runtime type name only, so a subclass of GroupInvitationViewModel
            // would be skipped.
            if (BindingContext != null && BindingContext.GetType().Name == "GroupInvitationViewModel")
            {

                _vm = (GroupInvitationViewModel)BindingContext;
                // Setting these explicitly replaces the contexts the children would otherwise
                // inherit from this view.
                contactAdmin.BindingContext = _vm.Params.ProfileAdmin;
                profile.BindingContext = _vm.Params.UserProfileSelected;

              
            }
        }

     
       
    }
}
