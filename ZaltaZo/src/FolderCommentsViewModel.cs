/*
 * Backs a folder's comment thread. It resolves the folder, links it to a parent profile or group,
 * loads stored messages into an observable collection, and sends new text messages. A new message
 * is saved locally together with a queued server operation in one transaction. Incoming adds, chat
 * clears, and profile or group updates arrive through MessagingCenter. While IsVisibleViewModel is
 * false, adds and clears are buffered in _messagesToUpdate and replayed in arrival order once it
 * turns true. _countMessageNum and the CountMessages label are kept in step by every path that
 * changes the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

using Newtonsoft.Json;

using Xamarin.Forms;

using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class FolderCommentsViewModel : BaseViewModelList
    {
        private string _textToSend = string.Empty;
        private Folder _folder = null;
        private Command _sendCommand;
        private UserProfile _authorNow = null;
        /// <summary>
        /// Starts in the same "label 0" form that Init writes for an empty folder.
        /// </summary>
        private string _countMessages = AppResources.ProfileComments + " 0";
        private int _countMessageNum = 0;
        private Message _replyMessage = new Message() { ReplyVisible = false };

        /// <summary>
        /// Raised with the boxed index of the last message (Messages.Count - 1) as sender and null
        /// event args.
        /// </summary>
        public event EventHandler MessageAdded;

        public bool IsReadOnly{ get; set; }
        public Folder Folder { get => _folder; }
        public ICommand SendCommand { get => _sendCommand; }
        public string TextToSend
        {
            get => _textToSend;
            // Null becomes empty and text is trimmed, so "  hi " is stored as "hi" and the Trim
            // call in SendMessageAsync never sees null.
            set => SetPropertyInterface(ref _textToSend, value == null ? string.Empty : value.Trim());
        }
        
        public string CountMessages { get => _countMessages; set => SetPropertyInterface(ref _countMessages, value); }
        public FolderEditionViewModel ParentPage { get; set; } = null;
        public Message ReplyMessage { get => _replyMessage; }
        public bool IsForward { get; set; } = false;
        public ObservableCollection<Message> Messages { get; set; } = new ObservableCollection<Message>();

        /// <summary>
        /// Takes the folder key from the second element of AppShellViewModel.GetGroup(); this is
        /// the only constructor that loads messages and subscribes.
        /// </summary>
        public FolderCommentsViewModel() : base()
        {
            (string, string, string) group = AppShellViewModel.GetGroup();

            if (!string.IsNullOrEmpty(group.Item2))
            {
                _folder = _dataService.DataServiceGroups.GetFolder(group.Item2);
            }

            // Returning here skips Init, so Folder and SendCommand stay null and nothing is loaded
            // or subscribed.
            if (_folder == null) { return; }

            this.ParentPage = AppShellViewModel.GetParameterParentPage() as FolderEditionViewModel;

            // Forcing read-only is what lets SubcribedEvents register the handlers below.
            this.IsReadOnly = true;
            this.Init();

            this.LoadMessages();
            this.SubcribedEvents();
        }

        /// <summary>
        /// Init always runs here, so an unknown or empty key yields a placeholder Folder. Messages
        /// are not loaded, and subscribing is left to the caller through SubcribedEvents or
        /// SubcribedEventsParent.
        /// </summary>
        public FolderCommentsViewModel(string keyFolder, bool isReadOnly) : base()
        {
            if (!string.IsNullOrEmpty(keyFolder))
            {
                _folder = _dataService.DataServiceGroups.GetFolder(keyFolder);
            }

            this.IsReadOnly = isReadOnly;
            this.Init();
            ParentPage = AppShellViewModel.GetParameterParentPage() as FolderEditionViewModel;
        }

        /// <summary>
        /// Sources "Profile" and "Pub" get a user-profile parent, and the author is the current
        /// user's profile. Any other source gets a group parent, and the author is the current
        /// user's member profile looked up in the folder's KeyMembers.
        /// </summary>
        private void Init()
        {
            if (this.Folder != null)
            {
                if (this.Folder.IdTypeGroupSource == "Profile" || this.Folder.IdTypeGroupSource == "Pub")
                {
                    this.Folder.UserProfileParent = _dataService.DataServiceUserProfile.GetUserProfile(this.Folder.KeyGroupSource);
                    this.Folder.UserProfileParent.AssignPhotoUserLocal(false);
                    this.Folder.GroupParent = null;
                    _authorNow = _dataService.CurrentUserProfile;
                }
                else
                {
                    this.Folder.UserProfileParent = null;
                    this.Folder.GroupParent = _dataService.DataServiceGroups.GetIGroup(this.Folder.IdTypeGroupSource, this.Folder.KeyGroupSource);
                    _authorNow = _dataService.GetMemberUserProfile(this.Folder.KeyMembers, _dataService.CurrentUser.KeyUser);
                }
                // Created only for a resolved folder; the placeholder path leaves SendCommand
                // null.
                _sendCommand = new Command(async () => await SendMessageAsync());
                _countMessageNum = _dataService.DataServiceMessages.CountMessages(this.Folder.KeyGroup);
                this.CountMessages = AppResources.ProfileComments + " " + _countMessageNum.ToString();
            }
            else
            {
                // Placeholder folder typed as a folder with empty JsonItems and a zero count.
                _folder = new Folder();
                _folder.IdTypeGroup = GroupBaseObj.TYPEGROUP_FOLDER;
                _folder.JsonItems = string.Empty;
                _countMessageNum = 0;
                this.CountMessages = AppResources.ProfileComments + " 0";
                _sendCommand = null;
            }
        }

        /// <summary>
        /// Formats dates off the UI thread, then replaces the collection's contents on the main
        /// thread. Afterwards it zeroes the folder's new-message count and calls
        /// GroupNewViewModel.SetCountMessages; failures show error "103".
        /// </summary>
        private void LoadMessages()
        {
            try
            {
                // AddMessageObj drops broadcasts while this flag is set.
                IsRefreshing = true;
                List<Message> messages = _dataService.DataServiceMessages.GetMessages(this.Folder.KeyGroup, 100, 0);

                foreach (Message item in messages)
                {
                    SetMessageProperties(item);
                }

                // The bound collection is changed only on the main thread, and exceptions there
                // are swallowed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Messages.Clear();
                        foreach (Message item in messages)
                        {
                            Messages.Add(item);
                        }
                        // With no messages, the index passed is -1, unlike UpdateMessages, which
                        // checks Count first.
                        MessageAdded?.Invoke((Messages.Count - 1), null);
                    }
                    catch (Exception)
                    {
                    }
                });

                this.Folder.CountMessagesNew = 0;
                GroupNewViewModel.SetCountMessages(this, _dataService, this.Folder.IdTypeGroup, this.Folder.KeyGroup);

                IsRefreshing = false;
            }
            catch (Exception)
            {
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "103"));
            }
        }

        /// <summary>
        /// Only read-only instances subscribe; UnsubcribedEvents must remove exactly these four
        /// registrations.
        /// </summary>
        public override void SubcribedEvents()
        {
            if (this.IsReadOnly)
            {
                MessagingCenter.Subscribe<Object, (Message msg, MessageTypeOperation typeOp)>(this, "AddMessageObj", AddMessageObj);
                MessagingCenter.Subscribe<Object, string>(this, "ClearChat", ClearChat);

                MessagingCenter.Subscribe<Object, (string keyProfile, ProfileTypeOperation po)>(this, "SEND_OperationProfileObjKey", OperationProfileObj);
                MessagingCenter.Subscribe<Object, (string idTypeGroup, string keyGroup, GroupTypeOperation po)>(this, "SEND_OperationGroupObj", OperationGroupObj);
            }
        }

        public override void UnsubcribedEvents()
        {
            if (this.IsReadOnly)
            {
                MessagingCenter.Unsubscribe<Object, (Message msg, MessageTypeOperation typeOp)>(this, "AddMessageObj");
                MessagingCenter.Unsubscribe<Object, string>(this, "ClearChat");

                MessagingCenter.Unsubscribe<Object, (string keyProfile, ProfileTypeOperation po)>(this, "SEND_OperationProfileObjKey");
                MessagingCenter.Unsubscribe<Object, (string idTypeGroup, string keyGroup, GroupTypeOperation po)>(this, "SEND_OperationGroupObj");
            }
        }

        /// <summary>
        /// Registers only add and clear, without the profile and group update messages; pair it
        /// with UnsubcribedEventsParent.
        /// </summary>
        public void SubcribedEventsParent()
        {
            if (this.IsReadOnly)
            {
                MessagingCenter.Subscribe<Object, (Message msg, MessageTypeOperation typeOp)>(this, "AddMessageObj", AddMessageObj);
                MessagingCenter.Subscribe<Object, string>(this, "ClearChat", ClearChat);
            }
        }

        public void UnsubcribedEventsParent()
        {
            if (this.IsReadOnly)
            {
                MessagingCenter.Unsubscribe<Object, (Message msg, MessageTypeOperation typeOp)>(this, "AddMessageObj");
                MessagingCenter.Unsubscribe<Object, string>(this, "ClearChat");
            }
        }

        /// <summary>
        /// Acts only on Update. It reloads the profile and copies it into the existing author and
        /// parent objects, so bound references stay the same; a null reload keeps the old data.
        /// </summary>
        private void OperationProfileObj(Object objDb, (string keyProfile, ProfileTypeOperation po) profileNew)
        {
            if (profileNew.po != ProfileTypeOperation.Update) { return; }

            if (_authorNow!=null && _authorNow.Key == profileNew.keyProfile)
            {
                UserProfile profile = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.keyProfile);
                
                if (profile != null) 
                {
                    _authorNow.CopyData(profile);
                }
            }

            if (this.Folder.UserProfileParent != null && this.Folder.UserProfileParent.Key == profileNew.keyProfile)
            {
                UserProfile profile = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.keyProfile);
                
                if (profile != null) 
                {
                    this.Folder.UserProfileParent.CopyData(profile);
                    this.Folder.SetNotifyIsMessageEnabled();
                }
            }
        }

        /// <summary>
        /// Acts only on an Update whose key matches the parent group. It copies the reloaded group
        /// into the parent through the CopyData overload for that group type.
        /// </summary>
        private void OperationGroupObj(Object objDb, (string idTypeGroup, string keyGroup, GroupTypeOperation po) groupNew)
        {
            if (groupNew.po != GroupTypeOperation.Update) { return; }

            if (this.Folder.GroupParent != null && this.Folder.GroupParent.KeyGroup == groupNew.keyGroup) 
            {
                IGroup group = _dataService.DataServiceGroups.GetIGroup(groupNew.idTypeGroup, groupNew.keyGroup);
                
                if (group == null) { return; }

                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    (this.Folder.GroupParent as GroupDialog2).CopyData(group as GroupDialog2);
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    (this.Folder.GroupParent as Group).CopyData(group as Group);
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    (this.Folder.GroupParent as Meeting).CopyData(group as Meeting, false);
                }
                else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    (this.Folder.GroupParent as TaskObj).CopyData(group as TaskObj, _dataService, false);
                }
                // Runs for any matching type, including one with no CopyData branch.
                this.Folder.SetNotifyIsMessageEnabled();
            }
        }

        /// <summary>
        /// Only fills the display text When from WhenDateTime; every path calls it before a message
        /// reaches the collection.
        /// </summary>
        private void SetMessageProperties(Message msgNew)
        {
            msgNew.When = DateText.ToTextDateTimeComplete(msgNew.WhenDateTime);
        }

        /// <summary>
        /// Builds a text message from the trimmed input. Unless the folder is a personal group, it
        /// also builds a POST operation carrying the message as JSON. Both are inserted in one
        /// transaction, the input is cleared, the message is broadcast, and a sync is started.
        /// </summary>
        public async Task SendMessageAsync()
        {
            bool transInit = false;
            bool ownsBusy = false;
            try
            {
                if (string.IsNullOrEmpty(_textToSend.Trim()) || _authorNow == null) { return; }

                // ownsBusy records that this call set IsBusy, so finally resets it only for the
                // owner and not for a call that returned because another send was running.
                if (IsBusy) { return; }
                IsBusy = true;
                ownsBusy = true;

                Message msgLocal = new Message()
                {
                    Body = _textToSend,
                    KeyUserAuthor = _dataService.CurrentUser.KeyUser,
                    IsRead = true,
                    WhenDateTime = DateTime.Now,
                    KeyEntryServer = string.Empty,
                    State = 0,
                    TypeMessage = MessageEnum.Text,
                    IdTypeGroup = this.Folder.IdTypeGroup,
                    AuthorText = _authorNow.Description,
                    KeyMembers = this.Folder.KeyMembers
                };
                // The key is set before serialization so both the JSON and KeyObject carry it.
                msgLocal.SetKey(this.Folder.KeyGroup, _dataService);

                OperationToSend operationToSend = null;
                // Personal groups are stored locally only, with no server operation queued.
                if (this.Folder != null && !this.Folder.IsPersonalGroup)
                {
                    operationToSend = new OperationToSend()
                    {
                        JsonOperation = JsonConvert.SerializeObject(msgLocal),
                        ObjectName = "Messages",
                        TypeOperation = "POST",
                        KeyMembers = this.Folder.KeyMembers,
                        KeyObject = msgLocal.Key,
                        IdTypeGroup = this.Folder.IdTypeGroup,
                        ParametersToSend = "2"
                    };

                    operationToSend.SetKey(msgLocal.KeyGroup, _dataService);
                }

                await this._dataService.TransactionInit();
                // Cleared right after commit, so a later failure such as the sync does not roll
                // back committed data.
                transInit = true;

                this._dataService.Insert(msgLocal);

                if (operationToSend != null) { this._dataService.Insert(operationToSend); }

                this._dataService.TransactionCommit();
                transInit = false;

                TextToSend = string.Empty;

                // Must be cleared before the broadcast, because AddMessageObj ignores messages
                // while IsBusy is true; otherwise this instance would not show its own message.
                IsBusy = false;

                // Any subscribed, visible, read-only view model for this folder appends it; a
                // hidden one queues it.
                MessagingCenter.Send<Object, (Message msg, MessageTypeOperation typeOp)>(this, "AddMessageObj", (msgLocal, MessageTypeOperation.Add));

                // An exception here reaches the catch after commit, so there is no rollback but
                // error "54" still shows.
                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback();
                }
                IsBusy = false;
                DialogService.MessageSimple(this.Folder.Name, string.Format(AppResources.ErrorMessage, "54"));
            }
            finally
            {
                if (ownsBusy) { IsBusy = false; }
            }
        }

        /// <summary>
        /// While false, AddMessageObj and ClearChat queue work instead of touching the collection;
        /// switching back to true replays the queue, and setting the same value does nothing.
        /// </summary>
        private bool _isVisibleViewModel = true;
        /// <summary>
        /// Holds real messages plus clear markers, which are messages whose Key is "CLEARCHAT".
        /// </summary>
        private List<Message> _messagesToUpdate = new List<Message>();
        public bool IsVisibleViewModel
        {
            get => _isVisibleViewModel;
            set
            {
                if (value != _isVisibleViewModel)
                {
                    _isVisibleViewModel = value;
                    if (_isVisibleViewModel)
                    {
                        UpdateMessages();
                    }
                }
            }
        }

        /// <summary>
        /// Replays the queue twice in order: first for the counter off the UI thread, then for the
        /// collection on the main thread. For the queue [A, CLEARCHAT, B], the count goes +1,
        /// resets to 0, then +1 to end at 1, and the collection adds A, clears, and adds B, leaving
        /// only B.
        /// </summary>
        private void UpdateMessages()
        {
            foreach (Message item in _messagesToUpdate)
            {
                if(item.Key != "CLEARCHAT")
                {
                    SetMessageProperties(item);
                    _countMessageNum++;
                }
                else
                {
                    _countMessageNum = 0;
                }
            }

            this.CountMessages = AppResources.ProfileComments + " " + _countMessageNum.ToString();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    foreach (Message item in _messagesToUpdate)
                    {
                        if (item.Key != "CLEARCHAT")
                        {
                            Messages.Add(item);
                        }
                        else
                        {
                            Messages.Clear();
                        }
                    }

                    // Emptied only after the main-thread pass has used the items.
                    _messagesToUpdate.Clear();
                    if (Messages.Count > 0)
                    {
                        MessageAdded?.Invoke((Messages.Count - 1), null);
                    }
                }
                catch (Exception) 
                { 
                }
            });
        }

        /// <summary>
        /// Ignored while busy, while refreshing, or for another folder. A visible instance appends
        /// only if read-only, bumping the counter at once while the add is posted; a hidden one
        /// queues the message regardless of IsReadOnly.
        /// </summary>
        private void AddMessageObj(Object objDb, (Message msg, MessageTypeOperation typeOp) msgNew)
        {
            if (this.Messages != null && !IsBusy && !IsRefreshing && msgNew.msg.KeyGroup == this.Folder.KeyGroup)
            {
                if (this.IsVisibleViewModel)
                {
                    if (this.IsReadOnly)
                    {
                        SetMessageProperties(msgNew.msg);

                        Device.BeginInvokeOnMainThread(() =>
                        { 
                            try
                            {
                                this.Messages.Add(msgNew.msg);
                                MessageAdded?.Invoke((Messages.Count - 1), null);
                            }
                            catch (Exception){ }
                        });
                        _countMessageNum++;
                        this.CountMessages = AppResources.ProfileComments + " " + _countMessageNum.ToString();
                    }
                }
                else
                {
                    _messagesToUpdate.Add(msgNew.msg);
                }
            }
        }

        /// <summary>
        /// Unlike AddMessageObj, it does not check IsBusy or IsRefreshing. When hidden, it queues a
        /// marker so the replay clears at the point the request arrived.
        /// </summary>
        private void ClearChat(Object objDB, string keyGroup)
        {
            if (this.Messages != null && this.Folder != null && keyGroup == this.Folder.KeyGroup)
            {
                if (this.IsVisibleViewModel)
                {
                    if (this.IsReadOnly)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                this.Messages.Clear();
                            }
                            catch (Exception) { }
                        });

                        _countMessageNum = 0;
                        this.CountMessages = AppResources.ProfileComments + " " + _countMessageNum.ToString();
                    }
                }
                else
                {
                    // The "CLEARCHAT" key is the value UpdateMessages tests for.
                    Message itemDummy = new Message() { Key = "CLEARCHAT" };
                    _messagesToUpdate.Add(itemDummy);
                }
            }
        }
    }
}
