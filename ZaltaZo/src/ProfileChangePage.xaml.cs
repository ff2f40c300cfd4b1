/*
 * Creates the profile-change page and makes a new ProfileChangeViewModel its binding context, so
 * the XAML bindings read from it.
 */
using Xamarin.Forms;
using System;

namespace ZaltaZo
{
    public partial class ProfileChangePage : ContentPage
    {
        ProfileChangeViewModel _vm;
        public ProfileChangePage()
        {
            // Any exception from these steps is caught and dropped, so the page can end up with no
            // binding context.
            try
            {
                InitializeComponent();

                _vm = new ProfileChangeViewModel();

                BindingContext = _vm;
            }
            catch (Exception)
            {
            }
        }
    }
}
