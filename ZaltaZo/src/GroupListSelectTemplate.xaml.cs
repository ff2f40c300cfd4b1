/*
 * A tappable view that passes its bound group to IGroupSelectViewModel.OpenGroup when tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupListSelectTemplate : ContentView
    {
        public GroupListSelectTemplate()
        {
            InitializeComponent();
        }

        async private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // BindingContext must hold an IGroup here, or the cast throws InvalidCastException.
            await IGroupSelectViewModel.OpenGroup((IGroup)BindingContext);
        }
    }
}
