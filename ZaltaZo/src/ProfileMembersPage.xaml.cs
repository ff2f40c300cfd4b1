/*
 * Builds the page's view model from the first item of the group returned by
 * AppShellViewModel.GetGroup and sets it as the binding context during construction.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileMembersPage : ContentPage
    {
        ProfileMembersViewModel _vm;
        public ProfileMembersPage()
        {
            try
            {
                InitializeComponent();

                var group = AppShellViewModel.GetGroup();
                // Only Item1 of the returned tuple reaches the view model.
                _vm = new ProfileMembersViewModel(group.Item1);

                BindingContext = _vm;
            }
            catch (Exception)
            {

            }
        }
    }
}
