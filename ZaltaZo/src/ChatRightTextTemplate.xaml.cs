/*
 * Styles the body label of a chat bubble from its bound message: a message whose link passes the
 * first item of HasLink's result, or any document message, gets an underlined label in the
 * "MessageHyperlink" resource color, and any other message gets no underline.
 */
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRightTextTemplate : ContentView
    {
        public ChatRightTextTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A context that is not a Message casts to null, so the label's styling is left
            // unchanged.
            var message = BindingContext as Message;
            if (message != null)
            {
                if (MessageActionsViewModel.HasLink(message.Link).Item1 || message.TypeMessage == MessageEnum.Document)
                {
                    labelBody.TextDecorations = TextDecorations.Underline;
                    labelBody.TextColor = ResourceHelper.FindResource<Color>("MessageHyperlink");
                }
                else
                {
                    // Only the underline is set here; the text color is not touched.
                    labelBody.TextDecorations = TextDecorations.None;
                }
            }
        }
    }
}
