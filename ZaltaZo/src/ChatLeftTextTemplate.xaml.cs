/*
 * Displays one chat message body in a label and restyles it from its data. The bindable
 * BodyFontSize pushes each new value straight onto labelBody. Whenever the binding context changes
 * to a Message, the label is underlined and hyperlink-coloured if the message link passes HasLink
 * or the message is a document.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatLeftTextTemplate : ContentView
    {
        public readonly static BindableProperty BodyFontSizeProperty =
            BindableProperty.Create(nameof(BodyFontSize), typeof(double), typeof(ChatLeftTextTemplate),
            DataService.ChatSizeFont, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                ChatLeftTextTemplate control = (ChatLeftTextTemplate)bindable;
                control.labelBody.FontSize = (double)newValue;
            });

        public ChatLeftTextTemplate()
        {
            InitializeComponent();
        }

        public double BodyFontSize
        {
            get => (double)GetValue(BodyFontSizeProperty);
            set => SetValue(BodyFontSizeProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var message = this.BindingContext as Message;
            if (message != null)
            {
                // Only the boolean result of HasLink is used; the second tuple element is
                // discarded.
                var (results, _) = MessageActionsViewModel.HasLink(message.Link);
                if (results || message.TypeMessage == MessageEnum.Document)
                {
                    labelBody.TextDecorations = TextDecorations.Underline;
                    labelBody.TextColor = ResourceHelper.FindResource<Color>("MessageHyperlink");
                }
                else
                {
                    // Clearing the underline here means a view rebound from a link or document
                    // message to a plain one stops showing it.
                    labelBody.TextDecorations = TextDecorations.None;
                }
            }
        }
    }
}
