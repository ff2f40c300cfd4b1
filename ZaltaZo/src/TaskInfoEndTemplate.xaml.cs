/*
 * Configures a XAML-defined view whenever its binding context becomes a task edition view model.
 * When profiles are visible, it adds one of two profile field views to grid row 4: a tappable
 * profile picker when the task has no group key, and a contact field otherwise. It then binds the
 * assigned-to field to the selected assigned profile and copies the read-only flag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskInfoEndTemplate : ContentView
    {
        TaskEditionViewModel _vm;

        public TaskInfoEndTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Compares the runtime type's simple name, so only an exact match passes; a null or
            // other context leaves _vm unchanged.
            if (BindingContext != null && BindingContext.GetType().Name == "TaskEditionViewModel")
            {
                _vm = (TaskEditionViewModel)BindingContext;

                // A null or empty KeyGroup selects the tappable profile field wired to the
                // open-profile command.
                if (_vm.Params.IsProfileVisible && string.IsNullOrEmpty(_vm.Params.TaskObj.KeyGroup))
                {
                    ProfileListFieldTemplate profile = new ProfileListFieldTemplate();
                    profile.HorizontalOptions = LayoutOptions.FillAndExpand;
                    profile.VerticalOptions = LayoutOptions.FillAndExpand;
                    profile.GestureRecognizers.Add(new TapGestureRecognizer() { Command = _vm.Params.OpenProfilePageCommand });
                    profile.TextField = Resx.AppResources.ProfileChoose;
                    profile.BindingContext = _vm.Params.UserProfileSelected;
                    gridMain.Children.Add(profile, 0, 4);
                }
                else if (_vm.Params.IsProfileVisible)
                {
                    // The contact variant gets no tap recognizer, so tapping it opens nothing.
                    ContactListFieldTemplate profile = new ContactListFieldTemplate();
                    profile.HorizontalOptions = LayoutOptions.FillAndExpand;
                    profile.VerticalOptions = LayoutOptions.FillAndExpand;
                    profile.TextField = Resx.AppResources.ProfileChoose;
                    profile.BindingContext = _vm.Params.UserProfileSelected;
                    gridMain.Children.Add(profile, 0, 4);
                }
                
                // This runs whenever the name check passes, regardless of profile visibility.
                profileAssinedTo.BindingContext = _vm.Params.UserProfileAssignedSelected;                
                profileAssinedTo.IsReadOnly = _vm.Params.IsReadOnly;
            }
        }
    }
}
