/*
 * Keeps the app in step with the server. Connect runs a full REST sync, then opens a chat
 * connection and joins a channel named after the current user and install. Chat events drive the
 * rest: pushed messages trigger another sync or go to the REST layer as operations and delivery or
 * read receipts, and a reconnect syncs and rejoins the channel. Connect and ReConnected share the
 * _isBusy flag and wait for each other by polling once a second. ChatService is created on the
 * first successful sync and kept across Disconnect.
 */
using ZaltaZo.Common;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Threading.Tasks;
using XamChat.Core;
using XamChat.Core.EventHandlers;
using System;
using System.Linq;
using System.Collections.Generic;

namespace ZaltaZo
{
    public class GlobalService
    {
        readonly IDataREST _dataRest;
        readonly IDataService _dataService;

        /// <summary>
        /// Created by InitChat and null until a Connect call whose sync succeeds.
        /// </summary>
        public IChatService ChatService { get; set; }
        /// <summary>
        /// Set while Connect or ReConnected runs; the other one waits in one-second steps until it
        /// clears.
        /// </summary>
        bool _isBusy;
        /// <summary>
        /// Once set, sync errors in Connect are still logged but no longer shown; nothing clears
        /// it, so the alert appears at most once per instance.
        /// </summary>
        bool _messageErrorSended;

        public GlobalService(IDataREST dataRest, IDataService dataService)
        {
            _dataRest = dataRest;
            _dataService = dataService;
        }

        public void GlobalServiceStop() { }

        /// <summary>
        /// Only the first call builds the service and attaches the handlers, so the events are not
        /// subscribed twice.
        /// </summary>
        void InitChat()
        {
            if (ChatService != null)
                return;

            ChatService = new ChatService(AppShellViewModel.IPSIGNALR, AppShellViewModel.IPSIGNALRSECURE, true);
            ChatService.OnReceivedMessage += async (object sender, MessageEventArgs args) => await ReceiveMessage(args.Message);
            ChatService.OnEnteredOrExited += (object sender, MessageEventArgs args) => EnterOrExited(args.Message, true);
            ChatService.OnConnectionClosed += (object sender, MessageEventArgs args) => ConnectionClosed(args.Message, true);
            ChatService.OnConnectionReconnected += async (object sender, MessageEventArgs args) => await ReConnected(args.Message, true);
        }

        /// <summary>
        /// Returns 1 when there is no internet, no valid current user, or a backup is running.
        /// Returns 0 after a sync attempt, even a failed one, which is logged, and 2 when an
        /// exception is thrown.
        /// </summary>
        public async Task<int> Connect()
        {
            if (!DataREST.InternetAvailable || _dataService.CurrentUser == null || !_dataService.CurrentUser.IsValidCode || AppShellViewModel.IsBackup)
                return 1;

            try
            {
                while (_isBusy)
                    await Task.Delay(1000);

                _isBusy = true;

                // The sync runs first, and chat is set up only when it succeeds.
                var(isSync, exceptionMessage) = await _dataRest.SyncAllAsync();
                if (!isSync)
                {
                    _dataService.AddException("Connect", exceptionMessage);
                    if (!_messageErrorSended)
                    {
                        // Not awaited, so Connect does not wait for the alert to close.
                        DialogService.MessageSimple("Pelican", exceptionMessage);
                        _messageErrorSended = true;
                    }
                }
                else
                {
                    InitChat();
                    // An already connected service is reused, so later Connect calls only sync.
                    if (!ChatService.IsConnected)
                    {
                        await ChatService.ConnectAsync();
                        // Both arguments are KeyUser + "_" + CodeInstall; for KeyUser "u1" and
                        // CodeInstall "c9" both are "u1_c9".
                        await ChatService.JoinChannelAsync(_dataService.CurrentUser.KeyUser + "_" + _dataService.CurrentUser.CodeInstall, _dataService.CurrentUser.KeyUser + "_" + _dataService.CurrentUser.CodeInstall);
                    }

                    if (_dataService.CurrentUser.ChangePassword)
                        DialogService.MessageSimple("Pelican", Resx.AppResources.UserChangePasswordAlert);
                }
                return 0;
            }
            catch (Exception ex)
            {
                _dataService.AddException("Connect", ex.Message);
                return 2;
            }
            finally
            {
                // Cleared in every path, failures included, so the next waiting call can go ahead.
                _isBusy = false;
            }
        }

        /// <summary>
        /// Runs on the chat reconnect event: it syncs again and rejoins the same channel without
        /// calling ConnectAsync. It uses the same return codes as Connect, and also returns 1 when
        /// ChatService is null.
        /// </summary>
        async Task<int> ReConnected(string message, bool itsMe)
        {
            if (ChatService == null || !DataREST.InternetAvailable || _dataService.CurrentUser == null || !_dataService.CurrentUser.IsValidCode || AppShellViewModel.IsBackup)
                return 1;

            try
            {
                while (_isBusy)
                    await Task.Delay(1000);

                _isBusy = true;

                var (isSync, exceptionMessage) = await _dataRest.SyncAllAsync();
                if (!isSync)
                    _dataService.AddException("ReConnect", exceptionMessage);
                else
                    await ChatService.JoinChannelAsync(_dataService.CurrentUser.KeyUser + "_" + _dataService.CurrentUser.CodeInstall, _dataService.CurrentUser.KeyUser + "_" + _dataService.CurrentUser.CodeInstall);

                return 0;
            }
            catch (Exception ex)
            {
                _dataService.AddException("ReConnect", ex.Message);
                return 2;
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Handles pushed text. "SYNC" runs a full sync, "O," carries JSON for an Operation, and
        /// "P," and "R," carry a delivery or read receipt. Any exception is logged with the raw
        /// message appended and is not raised to the event.
        /// </summary>
        async Task ReceiveMessage(string message)
        {
            try
            {
                if (AppShellViewModel.IsBackup || string.IsNullOrEmpty(message))
                    return;

                // A failed sync stops here. A successful one falls through, where "SYNC" matches
                // none of the prefixes.
                if (message == "SYNC")
                {
                    var (isSync, exceptionMessage) = await _dataRest.SyncAllAsync();
                    if (!isSync)
                    {
                        _dataService.AddException("ReceiveMessage", exceptionMessage);
                        return;
                    }
                }

                if (message.Length > 2 && message.Substring(0, 2) == "O,")
                {
                    // After the "O," check the first comma is at index 1, so everything from index
                    // 2 on is the JSON.
                    int idx = message.IndexOf(",");
                    if (idx > 0)
                    {
                        Operation operation = JsonConvert.DeserializeObject<Operation>(message.Substring(idx + 1));
                        await _dataRest.TryAddOperationAsync(operation);
                    }
                }
                else if (message.Length > 2 && message.Substring(0, 2) == "P,")
                {
                    // Needs exactly four comma-separated parts: "P,k1,Msg,k2" gives server entry
                    // k1, object name Msg and object key k2. A field that contains a comma changes
                    // the count, and the receipt is dropped.
                    string[] data = message.Split(',');
                    if (data.Count() == 4)
                    {
                        OperationProcessRead operationProcessRead = new OperationProcessRead
                        {
                            KeyEntryServer = data[1],
                            ObjectName = data[2],
                            KeyObject = data[3],
                            State = OperationProcessRead.OperationProcessReadState.Received
                        };

                        List<OperationProcessRead> operationProcesReads = new List<OperationProcessRead>();
                        operationProcesReads.Add(operationProcessRead);
                        _dataRest.ProcessReceived(operationProcesReads);
                    }
                }
                else if (message.Length > 2 && message.Substring(0, 2) == "R,")
                {
                    // Same four-part layout as the "P," branch, but marked as read instead of
                    // received.
                    string[] data = message.Split(',');
                    if (data.Count() == 4)
                    {
                        OperationProcessRead operationProcessRead = new OperationProcessRead
                        {
                            KeyEntryServer = data[1],
                            ObjectName = data[2],
                            KeyObject = data[3],
                            State = OperationProcessRead.OperationProcessReadState.Readed
                        };

                        List<OperationProcessRead> operationProcesReads = new List<OperationProcessRead>();
                        operationProcesReads.Add(operationProcessRead);
                        _dataRest.ProcessReceived(operationProcesReads);

                    }
                }
            }
            catch (Exception ex)
            {
                _dataService.AddException("ReceiveMessage", ex.Message + " -> " + message);
            }
        }

        void EnterOrExited(string message, bool itsMe)
        {
        }

        void ConnectionClosed(string message, bool itsMe)
        {
        }

        /// <summary>
        /// Does nothing before the first successful Connect. Otherwise it clears _isBusy and
        /// disconnects but keeps ChatService, so a later Connect reconnects the same instance.
        /// </summary>
        public async Task Disconnect()
        {
            if (ChatService == null)
                return;

            _isBusy = false;
            await ChatService.DisconnectAsync();
        }
    }
}
