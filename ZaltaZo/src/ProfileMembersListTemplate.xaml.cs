/*
 * Code-behind for a Xamarin.Forms view whose tap handler runs the bound UserProfile's ViewCommand,
 * passing that profile as the command parameter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileMembersListTemplate : ContentView
    {
        public ProfileMembersListTemplate()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A null BindingContext casts to null and is skipped below, but a context of any other
            // type makes this cast throw.
            UserProfile _selectedUserProfile = (UserProfile)BindingContext;

            if(_selectedUserProfile != null && _selectedUserProfile.ViewCommand != null)
            {
                _selectedUserProfile.ViewCommand.Execute(BindingContext);
            }            
        }
        
    }
}
