/*
 * A content view whose tap handler clears the reply attached to its bound Message, emptying the
 * reply's key, group, body, image path and author and switching off its reply, image and map
 * visibility flags.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatReplyControl : ContentView
    {
        public ChatReplyControl()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (BindingContext != null)
            {
                // A binding context of any other type makes the cast yield null, so the tap
                // changes nothing.
                Message message = BindingContext as Message;
                if (message != null)
                {
                    message.ReplyVisible = false;
                    // Fields are set to empty strings rather than null.
                    message.KeyReplyMessage = string.Empty;
                    message.IdTypeGroup = string.Empty;
                    message.KeyGroup = string.Empty;
                    message.Body = string.Empty;
                    message.ImageSourceLocal = string.Empty;
                    message.IsImageVisible = false;
                    message.IsImageOrMapVisible = false;
                    message.IsMapVisible = false;
                    message.AuthorText = string.Empty;
                }
            }
        }
    }
}
