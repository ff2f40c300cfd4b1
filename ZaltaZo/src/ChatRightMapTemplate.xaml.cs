/*
 * A view whose click handler passes its bound message and that message's parent to
 * MessageActionsViewModel.ViewLocation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatRightMapTemplate : ContentView
	{
		public ChatRightMapTemplate()
		{
			InitializeComponent();
		}

		private async void ViewMapClicked(object sender, EventArgs e)
		{
			var msg = BindingContext as Message;
			// Nothing happens when the binding context is not a Message or has no Parent.
			if (msg != null && msg.Parent != null)
				await MessageActionsViewModel.ViewLocation(msg.Parent, msg);
		}
	}
}
