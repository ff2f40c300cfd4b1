/*
 * A reusable view whose tap handler hands the item it is bound to over to
 * IGroupSelectViewModel.OpenGroup.
 */
using Plugin.FirebasePushNotification;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderListNewsSelectTemplate : ContentView
    {
        public FolderListNewsSelectTemplate()
        {
            InitializeComponent();
        }

        private async void TapGestureRecognizer_Tapped(System.Object sender , System.EventArgs e )
        {
            // The cast throws if the binding context is not an IGroup, and a null context passes
            // through as null.
            var folderModel = (IGroup)BindingContext;

            await IGroupSelectViewModel.OpenGroup(folderModel);
        }
    }
}
