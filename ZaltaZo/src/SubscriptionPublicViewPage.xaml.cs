/*
 * Builds a view model from two shell parameter objects, binds the page and three child views to
 * it, and applies the channel theme on creation and on each appearance.
 */
using System;

using Xamarin.Forms;

namespace ZaltaZo
{
    public partial class SubscriptionPublicViewPage : ContentPage
    {
        SubscriptionJoin2ViewModel _vm;
        public SubscriptionPublicViewPage()
        {
            try
            {
                AppShellRoutes.SetChannelTheme();
                InitializeComponent();

                // Each `as` cast yields null when its parameter object is of another type.
                _vm = new SubscriptionJoin2ViewModel(AppShellViewModel.GetParameterObject() as Group, AppShellViewModel.GetParameterObject2() as UserProfile);
                BindingContext = _vm;

                // These child views bind to parts of the subscription rather than to the page's
                // view model.
                subscriptionInfoTemplate.BindingContext = _vm.Subscription;
                contactAdmin.BindingContext = _vm.Subscription.ProfileAdmin;
                profile.BindingContext = _vm.Subscription.UserProfileSelected;
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reapplied every time the page appears, not only at construction.
            AppShellRoutes.SetChannelTheme();
        }

    }
}
