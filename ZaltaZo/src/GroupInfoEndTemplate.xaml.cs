/*
 * Passes the selected user profile from a GroupEditionViewModel binding context to the profile
 * child view, so that view binds to the profile instead of the whole view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupInfoEndTemplate : ContentView
	{

        GroupEditionViewModel _vm;

        public GroupInfoEndTemplate ()
		{
			InitializeComponent ();
		}

        protected override void OnBindingContextChanged()
        {            
            base.OnBindingContextChanged();
            // The match is on the simple type name, so any other type, including a subclass,
            // leaves _vm and the profile view's context as they were.
            if (BindingContext != null && BindingContext.GetType().Name.Equals("GroupEditionViewModel"))
            {
                _vm = (GroupEditionViewModel)BindingContext;

                profile.BindingContext = _vm.Params.UserProfileSelected;
            }
        }
    }
}
