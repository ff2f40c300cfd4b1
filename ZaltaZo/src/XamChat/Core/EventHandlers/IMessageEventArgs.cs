namespace XamChat.Core.EventHandlers {
	/// <summary>
	/// The interface for message event arguments.
	/// </summary>
	public interface IMessageEventArgs
    {
        /// <summary>
        /// The single payload every chat event carries as a string.
        /// </summary>
        string Message { get; }
    }
}
