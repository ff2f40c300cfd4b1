using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    /// <summary>
    /// Lower part of the invitation page of a conversation with one contact: the inviter's hint
    /// text, the profile the user answers with and the user's own topics.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2InvitationTemplate : ContentView
    {
        public GroupDialog2InvitationTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The profile field shows the chosen profile; its tap command is reached through root.
            if (BindingContext is GroupDialog2InvitationViewModel vm && vm.Params != null)
                profile.BindingContext = vm.Params.UserProfileSelected;
        }
    }
}
