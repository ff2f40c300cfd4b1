/*
 * Selects a chat row template from a message's IdTypeMessage, with one externally set template per
 * TypeMessageEnum case. There are left and right variants for text, image, audio, map and reply,
 * plus label, empty label, date and left alert. A message type without a case yields null.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public class TypeMessageTemplateSelector : DataTemplateSelector
    {
        public TypeMessageTemplateSelector()
        {
        }

        public DataTemplate ChatLeftTextTemplate { get; set; }

        public DataTemplate ChatRightTextTemplate { get; set; }

        public DataTemplate ChatLeftImageTemplate { get; set; }

        public DataTemplate ChatRightImageTemplate { get; set; }

        public DataTemplate ChatLeftAudioTemplate { get; set; }

        public DataTemplate ChatRightAudioTemplate { get; set; }

        /// <summary>
        /// Label, empty label and date templates have no left or right variant; they are chosen by
        /// type alone.
        /// </summary>
        public DataTemplate ChatLabelTemplate { get; set; }

        public DataTemplate ChatLabelEmptyTemplate { get; set; }

        public DataTemplate ChatDateTemplate { get; set; }

        public DataTemplate ChatLeftAlertTemplate { get; set; }

        public DataTemplate ChatReplyLeftTemplate { get; set; }

        public DataTemplate ChatReplyRightTemplate { get; set; }

        public DataTemplate ChatLeftMapTemplate { get; set; }

        public DataTemplate ChatRightMapTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items must implement IMessage. The direct cast throws InvalidCastException for
            // anything else, and a null item causes a NullReferenceException when IdTypeMessage is
            // read.
            var message = (IMessage)item;

            // A new TypeMessageEnum value needs its own template property and a case here; without
            // them, those messages get no template.
            switch (message.IdTypeMessage)
            {
                case TypeMessageEnum.TextLeft:
                    return this.ChatLeftTextTemplate;
                case TypeMessageEnum.TextRight:
                    return this.ChatRightTextTemplate;
                case TypeMessageEnum.ImageLeft:
                    return this.ChatLeftImageTemplate;
                case TypeMessageEnum.ImageRight:
                    return this.ChatRightImageTemplate;
                case TypeMessageEnum.AudioLeft:
                    return this.ChatLeftAudioTemplate;
                case TypeMessageEnum.AudioRight:
                    return this.ChatRightAudioTemplate;
                case TypeMessageEnum.Label:
                    return this.ChatLabelTemplate;
                case TypeMessageEnum.Date:
                    return this.ChatDateTemplate;
                case TypeMessageEnum.LeftAlert:
                    return this.ChatLeftAlertTemplate;
                case TypeMessageEnum.ReplyLeft:
                    return ChatReplyLeftTemplate;
                case TypeMessageEnum.ReplyRight:
                    return ChatReplyRightTemplate;
                case TypeMessageEnum.MapLeft:
                    return this.ChatLeftMapTemplate;
                case TypeMessageEnum.MapRight:
                    return this.ChatRightMapTemplate;
                case TypeMessageEnum.LabelEmpty:
                    return this.ChatLabelEmptyTemplate;
                default:
                    return null;
            }
        }
    }
}
