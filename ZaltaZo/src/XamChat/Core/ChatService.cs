using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using XamChat.Core.EventHandlers;

namespace XamChat.Core
{
    /// <summary>
    /// Chat service on the server's SignalR hub: joins channels and raises OnReceivedMessage for
    /// each message the server pushes to them.
    /// </summary>
    public class ChatService : IChatService
    {
        /// <summary>
        /// Path of the hub on the server.
        /// </summary>
        public const string HUB_PATH = "hubs/chat";

        private readonly HubConnection _connection;

        public event EventHandler<MessageEventArgs> OnReceivedMessage;
        public event EventHandler<MessageEventArgs> OnEnteredOrExited;
        public event EventHandler<MessageEventArgs> OnConnectionClosed;
        public event EventHandler<MessageEventArgs> OnConnectionReconnected;

        /// <summary>
        /// host is the server's name and port; secure selects https. With autoReconnect a dropped
        /// connection is retried, and OnConnectionReconnected is raised when it is back.
        /// </summary>
        public ChatService(string host, bool secure, bool autoReconnect)
        {
            IHubConnectionBuilder builder = new HubConnectionBuilder().WithUrl((secure ? "https" : "http") + "://" + host + "/" + HUB_PATH);
            if (autoReconnect)
            {
                builder = builder.WithAutomaticReconnect();
            }
            _connection = builder.Build();
            _connection.On<string, string>("ReceiveMessage", (userName, message) => OnReceivedMessage?.Invoke(this, new MessageEventArgs(message)));
            _connection.On<string, string>("EnteredOrExited", (userName, message) => OnEnteredOrExited?.Invoke(this, new MessageEventArgs(message)));
            _connection.Closed += (error) =>
            {
                OnConnectionClosed?.Invoke(this, new MessageEventArgs(error?.Message ?? string.Empty));
                return Task.CompletedTask;
            };
            _connection.Reconnected += (connectionId) =>
            {
                OnConnectionReconnected?.Invoke(this, new MessageEventArgs(connectionId ?? string.Empty));
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// True only while the connection is up, not while it connects or reconnects.
        /// </summary>
        public bool IsConnected
        {
            get { return _connection.State == HubConnectionState.Connected; }
        }

        public async Task ConnectAsync()
        {
            await _connection.StartAsync();
        }

        public async Task DisconnectAsync()
        {
            await _connection.StopAsync();
        }

        /// <summary>
        /// Joins the channel (a hub group) named group.
        /// </summary>
        public async Task JoinChannelAsync(string group, string userName)
        {
            await _connection.InvokeAsync("JoinChannel", group, userName);
        }

        /// <summary>
        /// Sends message to everyone in the channel named group.
        /// </summary>
        public async Task SendMessageAsync(string group, string userName, string message)
        {
            await _connection.InvokeAsync("SendMessage", group, userName, message);
        }
    }
}
