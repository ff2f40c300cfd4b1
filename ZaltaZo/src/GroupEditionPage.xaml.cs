/*
 * Sets up the group editing screen: it applies the group theme, builds a view model from the
 * current group route and binds it to the page and its groupInfo element.
 */
using ZaltaZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupEditionPage : ContentPage
    {
        GroupEditionViewModel _vm;

        public GroupEditionPage()
        {
            try
            {
                AppShellRoutes.SetGroupTheme();
                InitializeComponent();

                var route = AppShellViewModel.GetGroup();

                // A null or empty route value uses the one-argument constructor; otherwise the
                // value is passed along.
                if (string.IsNullOrEmpty(route.Item2))
                    _vm = new GroupEditionViewModel(1);
                else
                    _vm = new GroupEditionViewModel(route.Item2, false, 1);

                BindingContext = _vm;
                groupInfo.BindingContext = _vm.Params;
            }
            catch (Exception)
            {
                // Any setup failure shows an error dialog instead of throwing, so _vm may stay
                // null.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "5"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AppShellRoutes.SetGroupTheme();
        }
    }
}
