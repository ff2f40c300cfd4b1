/*
 * Compiled XAML view whose tap handler awaits a static OpenGroup call, passing the group that the
 * view is bound to.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupDialog2ListSelectTemplate : ContentView
    {
        public GroupDialog2ListSelectTemplate()
        {
            InitializeComponent();   
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The cast throws if the BindingContext is neither null nor an IGroup.
            await IGroupSelectViewModel.OpenGroup((IGroup)BindingContext);
        }
    }
}
