/*
 * Carries data for one chat operation. Its string fields hold keys, JSON text, a photo reference
 * and extra information, and they start out empty rather than null. Logged starts as null and
 * HasToSendNotification starts as false.
 */
namespace ZaltaZo.Common
{
    public class ChatItem
    {
        public string KeyMembers { get; set; } = string.Empty;
        public string JsonChat { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public string TypeOperation { get; set; } = string.Empty;
        public string KeyObject { get; set; } = string.Empty;
        public string Photo { get; set; } = string.Empty;
        public string KeyGroup { get; set; } = string.Empty;
        public string InfoExtra { get; set; } = string.Empty;

        /// <summary>
        /// This constructor sets the two properties to the same empty values their initializers
        /// already give them.
        /// </summary>
        public ChatItem()
        {
            this.KeyMembers = string.Empty;
            this.JsonChat = string.Empty;
        }

        // Para envio de notificacion
        public UserLogged Logged { get; set; }
        public bool HasToSendNotification { get; set; }
    }
}
