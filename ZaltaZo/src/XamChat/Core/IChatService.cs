using System;
using System.Threading.Tasks;
using XamChat.Core.EventHandlers;
namespace XamChat.Core
{
	/// <summary>
	/// Chat service.
	/// </summary>
	public interface IChatService
	{
        /// <summary>
        /// Raised when a message arrives on a joined channel.
        /// </summary>
        public event EventHandler<MessageEventArgs> OnReceivedMessage;
		/// <summary>
		/// Raised when a user enters or leaves a channel.
		/// </summary>
		public event EventHandler<MessageEventArgs> OnEnteredOrExited;
        public event EventHandler<MessageEventArgs> OnConnectionClosed;
        public event EventHandler<MessageEventArgs> OnConnectionReconnected;

		#region Methods
		/// <summary>
		/// Connect the chat.
		/// </summary>
		/// <returns>Task</returns>
		Task ConnectAsync();

		/// <summary>
		/// Disconnect the chat.
		/// </summary>
		/// <returns>Task</returns>
		Task DisconnectAsync();

		/// <summary>
		/// Join a user to channel.
		/// </summary>
		/// <returns>Task</returns>
		Task JoinChannelAsync(string group, string userName);

		/// <summary>
		/// Sends the message async.
		/// </summary>
		/// <returns>Task</returns>
		/// <param name="message">Message.</param>
		/// <param name="userName">User name.</param>
		Task SendMessageAsync(string group, string userName, string message);
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value indicating whether the chat is connected.
		/// </summary>
		/// <value><c>true</c> if is connected; otherwise, <c>false</c>.</value>
		bool IsConnected
		{
			// Read-only; connection state changes only through ConnectAsync, DisconnectAsync and
			// the connection itself.
			get;
		}

        #endregion

    }
}
