using System;

namespace XamChat.Core.EventHandlers
{
    /// <summary>
    /// Carries the text of one chat event.
    /// </summary>
    public class MessageEventArgs : EventArgs, IMessageEventArgs
    {
        /// <summary>
        /// Creates the arguments for an event whose payload is message.
        /// </summary>
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The text the event carries.
        /// </summary>
        public string Message { get; }
    }
}
