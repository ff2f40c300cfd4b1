/*
 * Shows group dialog info: when its binding context becomes a GroupDialog2Params, the view keeps
 * that object and hands its selected assigned user profile to the profileAssinedTo child as that
 * child's own binding context.
 */
using Xamarin.Forms;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public partial class GroupDialog2InfoTemplate :
        ContentView
    {
        GroupDialog2Params _vm;
        public GroupDialog2InfoTemplate()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Check if the binding context is a GroupDialog2Params
            if (BindingContext != null && BindingContext.GetType().Name == "GroupDialog2Params")
            {
                _vm = (GroupDialog2Params)BindingContext;

                // This is rerun on every context change, so the child's bindings resolve against
                // the selected profile rather than the whole params object.
                this.profileAssinedTo.BindingContext = _vm.UserProfileAssignedSelected;

            }
        }
    }
}
