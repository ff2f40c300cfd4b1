/*
 * A content view whose map click handler hands its bound Message and that message's Parent to
 * MessageActionsViewModel.ViewLocation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftMapTemplate : ContentView
    {
        public ChatLeftMapTemplate()
        {
            InitializeComponent();
        }
        async void ViewMapClicked(object sender, EventArgs e)
        {
            Message message = this.BindingContext as Message;
            // Clicks do nothing when the binding context isn't a Message or the message has no
            // Parent.
            if (message != null && message.Parent != null)
            {
                await MessageActionsViewModel.ViewLocation(message.Parent, message);
            }
        }
    }
}
