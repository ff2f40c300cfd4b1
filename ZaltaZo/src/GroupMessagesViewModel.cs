/*
 * Drives one conversation screen. It pulls pages of a group's messages from the local data service
 * into the observable Messages list and mixes in extra rows: day headers, an unread marker, reply
 * previews, a load-more label and a trailing empty label. Sending, editing, deleting and
 * forwarding store the message and a queued OperationToSend in one database transaction, then
 * sync. MessagingCenter notices are only recorded in _listToUpdate and _listToUpdateState.
 * UpdateLoad applies them on the main thread, but only while the view is visible and IsBusy is
 * false. The constructor queues an Init entry, so loading and event subscription wait until
 * IsVisibleViewModel first becomes true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupMessagesViewModel : BaseViewModel, ILocationConnect
    {
        /// <summary>
        /// Message names used with MessagingCenter and handled in SubcribedEvents. The send paths
        /// also broadcast SEND_ADDMESSAGEOBJ, so every subscribed conversation view receives it,
        /// and AddMessageObj drops it when the group key differs.
        /// </summary>
        public const string SEND_ADDMESSAGEOBJ = "AddMessageObj";
        public const string SEND_UPDATESTATEMSG_KG_KM_S = "UpdateStateMessageObj";
        public const string SEND_CLEARCHAT = "ClearChat";
        /// <summary>
        /// Page sizes: LoadDataInit fetches up to LIMIT_MESSAGES_INIT rows at offset 0. Each tap on
        /// the load-more label fetches LIMIT_MESSAGES_LOADEXT more at offset _countMessagesLoaded.
        /// </summary>
        public const int LIMIT_MESSAGES_INIT = 50;
        public const int LIMIT_MESSAGES_LOADEXT = 5;

        /// <summary>
        /// All are built once in the constructor. The private tap, content and reply commands are
        /// not exposed as properties; they are handed to every decorated Message and reply preview,
        /// so each row invokes them itself.
        /// </summary>
        private readonly Command _sendCommand;
        private readonly Command _plusCommand;
        private readonly Command _forwardCommand;
        private readonly Command _cancelForwardCommand;
        private readonly Command _messageTappedCommand;
        private readonly Command _messageReplyCommand;
        private readonly Command _messageContentTappedCommand;

        /// <summary>
        /// Raised with an int index into Messages as the sender argument and null args. It fires
        /// after the initial load, after a live insert and on a reply jump, and with 0 after older
        /// messages are loaded.
        /// </summary>
        public event EventHandler MessageAdded;

        public ObservableCollection<Message> Messages { get; set; } = new ObservableCollection<Message>();

        /// <summary>
        /// Pending view work keyed by (message key, operation), with the key repeated as the value.
        /// AddListToUpdate ignores an identical pair, so two Update notices for one message before
        /// a flush refresh it once, while Add and AddNow for the same key stay separate entries.
        /// ClearChat entries carry the group key and Init an empty key.
        /// </summary>
        public Dictionary<(string, MessageTypeOperation), string> _listToUpdate = new Dictionary<(string, MessageTypeOperation), string>();
        /// <summary>
        /// Latest delivery state per message key, kept as text; a newer state overwrites an older
        /// one until the flush. UpdateLoad converts it back with Convert.ToInt32 and applies it
        /// only to rows already in Messages. It then clears the whole map, so states for messages
        /// that are not loaded are dropped.
        /// </summary>
        public Dictionary<string, string> _listToUpdateState = new Dictionary<string, string>();

        /// <summary>
        /// Total number of stored messages in the group, counted once by LoadDataInit. It is
        /// compared with _countMessagesLoaded to decide whether the load-more label exists and
        /// whether LoadMoreMessages removes it.
        /// </summary>
        private int _countMessages;

        /// <summary>
        /// Number of stored messages fetched so far. It is the offset of the next LoadMoreMessages
        /// page and grows by each page's size; live inserts leave it unchanged.
        /// </summary>
        private int _countMessagesLoaded;

        public IGroup Group { get; private set; }

        /// <summary>
        /// Setting true flushes queued work every time. Read receipts go out only on a change from
        /// hidden to visible, so repeated true assignments don't send them again. Setting false
        /// only stops later flushes, and queued entries wait for the next true.
        /// </summary>
        public bool IsVisibleViewModel
        {
            get => _isVisibleViewModel;
            set
            {
                bool isChanged = _isVisibleViewModel != value;
                SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel)
                {
                    UpdateLoad();
                    if (isChanged)
                    {
                        // Runs on the thread pool without being awaited. SendMessagesRead catches
                        // its own exceptions, so nothing surfaces here.
                        Task.Run(SendMessagesRead);
                    }
                }
            }
        }

        private string _textToSend = string.Empty;

        public string TextToSend
        {
            get => _textToSend;
            set
            {
                // Null becomes empty and surrounding whitespace is trimmed, so SendMessageAsync's
                // emptiness test also rejects input that is only whitespace.
                SetPropertyInterface(ref _textToSend, value == null ? string.Empty : value.Trim());
                if (string.IsNullOrEmpty(_textToSend))
                {
                    // An empty text box also leaves edit mode: with _updateMessage null, the next
                    // send creates a new message instead of queuing a PUT. SendMessageAsync clears
                    // the text after an edit for this reason. SaveLocation writes the field
                    // directly so that an empty body keeps the edit.
                    _updateMessage = null;
                }
            }
        }

        private bool _isForward;

        public bool IsForward
        {
            get => _isForward;
            set
            {
                // The equality check keeps MessagingCenter from being subscribed twice or
                // unsubscribed needlessly. While forward mode is on, the group list chosen in a
                // selection view arrives at ForwardMessages.
                if (value != _isForward)
                {
                    SetPropertyInterface(ref _isForward, value);
                    if (_isForward)
                    {
                        MessagingCenter.Subscribe<IGroupSelectViewModel, List<IGroup>>(this, "SEND_GROUPSSELECTED", ForwardMessages);
                    }
                    else
                    {
                        MessagingCenter.Unsubscribe<IGroupSelectViewModel, List<IGroup>>(this, "SEND_GROUPSSELECTED");
                    }
                }
            }
        }

        /// <summary>
        /// One shared Message bound to the reply bar: SetReplyMessage fills it and SetReplyOff
        /// blanks it. SendElement copies its KeyReplyMessage into each outgoing message, so the
        /// bar, not a parameter, decides what a sent message quotes.
        /// </summary>
        private Message _replyMessage = new Message { ReplyVisible = false };

        public Message ReplyMessage => _replyMessage;

        public Message LastMessageNotRead { get; set; }

        public ICommand SendCommand => _sendCommand;
        public ICommand PlusCommand => _plusCommand;
        public ICommand ForwardCommand => _forwardCommand;
        public ICommand CancelForwardCommand => _cancelForwardCommand;

        /// <summary>
        /// Author colours cycle 1 to 8, and 1 follows 8. _colorNumber advances whenever the author
        /// differs from _senderLast, while _colorAuthor fixes the colour each user got first, so an
        /// author keeps one colour for the life of the view model.
        /// </summary>
        private int _colorNumber;
        private Dictionary<string, int> _colorAuthor = new Dictionary<string, int>();
        private string _senderLast = string.Empty;
        /// <summary>
        /// Author of the most recently decorated message, used to group consecutive messages by one
        /// author. It follows decoration order, which for older pages is not the on-screen order.
        /// </summary>
        private string _lastAuthor = string.Empty;
        private bool _isVisibleAuthor = true;
        private bool _isVisibleViewModel;
        /// <summary>
        /// The group type id; for tasks, normal groups and meetings it is the type id, an
        /// underscore and the subtype. It is stamped on every message and extra row.
        /// </summary>
        private string _idTypeGroupWithSubType;
        /// <summary>
        /// Profile the current user writes under in this group. Its Description becomes AuthorText
        /// of sent messages, and its KeyUser and Nickname go to SetLastMessage. OperationProfileObj
        /// and ChangeProfile keep it current by copying into this same object.
        /// </summary>
        private UserProfile _authorNow;
        /// <summary>
        /// Set only for a contact conversation with exactly two members. When its Accepted flag is
        /// false, both send methods show a blocked dialog and send nothing.
        /// </summary>
        private GroupMember _otherMember;

        /// <summary>
        /// Becomes true once an unread marker row has been added and is never reset. At most one
        /// marker appears across the initial load, older pages and live inserts, even after
        /// ClearChat.
        /// </summary>
        private bool _isNotReadAdded;

        /// <summary>
        /// Midnight of the day whose header was emitted last; a message on a different day gets a
        /// new date header. The value persists across calls, so a live insert on the same day as
        /// the previous message gets no header.
        /// </summary>
        private DateTime _dateTimeLast = DateTime.MinValue;
        /// <summary>
        /// Hands the first page from LoadDataInit to OperationInit. It stays null when the fetch
        /// failed, and OperationInit then does nothing.
        /// </summary>
        private List<Message> _listInit = null;

        private MessageActionsViewModel _messagesActions;

        /// <summary>
        /// Message being edited. While it is non-null, SendMessageAsync takes the update path and
        /// queues a PUT instead of creating a message.
        /// </summary>
        private Message _updateMessage;

        /// <summary>
        /// Key of a message to target after the initial load. It comes from the shell parameter
        /// that ReplyGotoMessage stores before opening another conversation, and OperationInit
        /// clears it after one use.
        /// </summary>
        private string _keyMessageGoto = string.Empty;

        /// <summary>
        /// For a two-person conversation (type "5") with exactly two members, the current user's
        /// profile and the other member are taken from the member list. Otherwise the profile comes
        /// from GetMemberUserProfile and _otherMember stays null.
        /// </summary>
        public GroupMessagesViewModel(IGroup group, Message messageReplyPrivate = null): base()
        {
            Group = group;
            // Action menus, content viewing and link handling are delegated to a helper that
            // receives this instance.
            _messagesActions = new MessageActionsViewModel(this);

            // Read here, before the page is shown, because ReplyGotoMessage stores the key just
            // before opening this conversation.
            _keyMessageGoto = AppShellViewModel.GetParameterTxt2();

            if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                List<GroupMember> mems = _dataService.DataServiceGroups.GetGroupMembers(Group.KeyMembers);
                if (mems.Count == 2)
                {
                    if (mems[0].KeyUser == _dataService.CurrentUser.KeyUser)
                    {
                        _authorNow = _dataService.DataServiceUserProfile.GetUserProfile(mems[0].KeyUserProfile);
                        _otherMember = mems[1];
                    }
                    else if (mems[1].KeyUser == _dataService.CurrentUser.KeyUser)
                    {
                        _authorNow = _dataService.DataServiceUserProfile.GetUserProfile(mems[1].KeyUserProfile);
                        _otherMember = mems[0];
                    }
                }
            }

            // Also reached when the two members of a contact conversation don't include the
            // current user's key.
            if (_authorNow == null)
            {
                _authorNow = _dataService.GetMemberUserProfile(group.KeyMembers, _dataService.CurrentUser.KeyUser);
            }

            // Each branch casts with as and reads the subtype. A task-type group must therefore be
            // a TaskObj, a normal group a Group and a meeting a Meeting; another class would make
            // the cast null and the next line throw.
            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TaskObj task = group as TaskObj;
                _idTypeGroupWithSubType = group.IdTypeGroup + "_" + task.TypeWF.ToString();
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                Group task = group as Group;
                _idTypeGroupWithSubType = group.IdTypeGroup + "_" + task.TypeGroup.ToString();
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                Meeting task = group as Meeting;
                _idTypeGroupWithSubType = group.IdTypeGroup + "_" + task.TypeGroup.ToString();
            }
            else
            {
                _idTypeGroupWithSubType = group.IdTypeGroup;
            }

            // Send button: stores the typed text or the edit, refreshes this view through
            // MessagingCenter and syncs at once.
            _sendCommand = new Command(async () =>
            {
                await SendMessageAsync(true, true);
            });
            // A tap on a row opens the action menu. A tap on its content goes through
            // MessageActionAsync, which opens images, documents and links before falling back to
            // the same menu.
            _messageTappedCommand = new Command<Message>(async (Message message) =>
            {
                await _messagesActions.ProcessActionMessage(message);
            });
            _messageContentTappedCommand = new Command<Message>(async (Message message) =>
            {
                await MessageActionAsync(message);
            });

            _plusCommand = new Command(async () =>
            {
                await _messagesActions.ProcessAction();
            });

            _forwardCommand = new Command(async () =>
            {
                await ForwardSelectGroups();
            });

            // Toggles rather than cancels: it flips IsForward, so it turns forward mode on when it
            // is off. Every row's check mark is cleared either way.
            _cancelForwardCommand = new Command(() =>
            {
                CancelOrActiveForward(!IsForward);
            });

            _messageReplyCommand = new Command<Message>(async (Message m) =>
            {
                await ReplyGotoMessage(m);
            });

            // The reply bar and the reply previews share one command, so tapping either jumps to
            // the quoted message.
            ReplyMessage.ReplyCommand = _messageReplyCommand;

            // A message with a key becomes the quoted reply. One without a key only has its body
            // placed in the text box.
            if (messageReplyPrivate != null && !string.IsNullOrEmpty(messageReplyPrivate.Key))
            {
                SetReplyMessage(messageReplyPrivate);
            }
            else if (messageReplyPrivate != null)
            {
                TextToSend = messageReplyPrivate.Body;
            }

            // Nothing loads here. The Init entry runs on the first UpdateLoad while visible and
            // also subscribes to the MessagingCenter events, so no notices are received before
            // then.
            AddListToUpdate(string.Empty, MessageTypeOperation.Init);
        }

        /// <summary>
        /// Called from the Init step of UpdateLoad after the first page is in Messages. A notice
        /// arriving during a flush lands in the queues while UpdateLoad's IsBusy guard returns
        /// early, and the running do-while loop picks it up.
        /// </summary>
        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (Message msgNew, MessageTypeOperation)>(this, SEND_ADDMESSAGEOBJ, AddMessageObj);
            MessagingCenter.Subscribe<object, (string keyGroup, string keyMessage, int stateNew)>(this, SEND_UPDATESTATEMSG_KG_KM_S, UpdateStateMessageObj);
            MessagingCenter.Subscribe<object, string>(this, SEND_CLEARCHAT, ClearChat);
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey", OperationProfileObj);
            MessagingCenter.Subscribe<object, (string keyMember, string newKeyUser, string newKeyUserProfile)>(this, "SEND_ChangeProfile", ChangeProfile);
            MessagingCenter.Subscribe<object, List<GroupMember>>(this, "SEND_UpdateMembers", UpdateMembers);
            MessagingCenter.Subscribe<object, (string keyGroup, string keyGroup2, GroupTypeOperation operationNew)>(this, "SEND_OperationGroupObj", OperationGroupObj);
            // A picture chosen in the library is sent at once as an image message, with a sync.
            MessagingCenter.Subscribe<LibraryViewModel, string>(this, "LibraryImageSelected", ImageSelected);
        }
        /// <summary>
        /// Besides dropping the subscriptions, this leaves forward mode through the IsForward
        /// setter, which also removes the SEND_GROUPSSELECTED subscription. Row check marks are
        /// left as they are.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (Message msgNew, MessageTypeOperation)>(this, SEND_ADDMESSAGEOBJ);
            MessagingCenter.Unsubscribe<object, (string keyGroup, string keyMessage, int stateNew)>(this, SEND_UPDATESTATEMSG_KG_KM_S);
            MessagingCenter.Unsubscribe<object, string>(this, SEND_CLEARCHAT);
            MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey");
            MessagingCenter.Unsubscribe<object, (string keyMember, string newKeyUser, string newKeyUserProfile)>(this, "SEND_ChangeProfile");
            MessagingCenter.Unsubscribe<object, List<GroupMember>>(this, "SEND_UpdateMembers");
            MessagingCenter.Unsubscribe<object, (string keyGroup, string keyGroup2, GroupTypeOperation operationNew)>(this, "SEND_OperationGroupObj");
            MessagingCenter.Unsubscribe<LibraryViewModel, string>(this, "LibraryImageSelected");

            if (IsForward)
            {
                IsForward = false;
            }
        }

        /// <summary>
        /// Marks this group's unread messages as read. RegisterRead tells the server unless the
        /// group was deleted from the server. An empty reply counts as success, and only then is
        /// each message flagged read locally. For a deleted group resp stays empty, so messages are
        /// flagged locally without a server call. Any exception is swallowed.
        /// </summary>
        public async Task SendMessagesRead()
        {
            try
            {
                bool sent = false;
                List<IRead> listRead = _dataService.DataServiceMessages.GetMessagesNotRead(Group.KeyGroup, false);
                if (listRead != null && listRead.Count > 0)
                {
                    string resp = string.Empty;
                    if (!Group.IsDeletedFromServer)
                    {
                        resp = await _dataRest.RegisterRead(listRead);
                    }
                    if (string.IsNullOrEmpty(resp))
                    {
                        foreach (var read in listRead)
                        {
                            _dataService.DataServiceMessages.SetMessageRead(((Message)read).Key, true);
                        }
                        sent = true;
                    }
                    else
                    {
                        sent = false;
                    }
                }

                // Group counters are refreshed only when read flags were written and
                // CountNewMessages for the group is above zero. The group object's own count is
                // zeroed first.
                if (sent && _dataService.DataServiceGroups.CountNewMessages(Group.IdTypeGroup, Group.KeyGroup, string.Empty) > 0)
                {
                    Group.CountMessagesNew = 0;
                    GroupNewViewModel.SetCountMessages(this, _dataService, Group.IdTypeGroup, Group.KeyGroup);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static variant for alert messages that only touches local data. It calls
        /// GetMessagesNotRead with true instead of false and flags each message read without
        /// contacting the server. It refreshes group counters when CountNewMessages is above zero.
        /// sender is passed on to SetCountMessages, and exceptions are swallowed.
        /// </summary>
        public static void SendMessagesReadAlerts(object sender, IDataService ds, string idTypeGroup, string keyGroup)
        {
            try
            {
                List<IRead> listRead = ds.DataServiceMessages.GetMessagesNotRead(keyGroup, true);
                if (listRead != null && listRead.Count > 0)
                {
                    foreach (var read in listRead)
                    {
                        ds.DataServiceMessages.SetMessageRead(((Message)read).Key, true);
                    }
                    if (ds.DataServiceGroups.CountNewMessages(idTypeGroup, keyGroup, string.Empty) > 0)
                    {
                        GroupNewViewModel.SetCountMessages(sender, ds, idTypeGroup, keyGroup);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the cached colour of a known user. For a new user the counter advances only when
        /// the user differs from _senderLast. SetMessageProperties has already advanced it and set
        /// _senderLast for that message, so on that path the new user takes the current number.
        /// Trace A, B, A, C starting from 0: A gets 1 and B gets 2; A again moves the counter to 3
        /// but keeps 1; C gets 4.
        /// </summary>
        private int GetColorAuthor(string keyUser)
        {
            if (_colorAuthor.TryGetValue(keyUser, out int color))
            {
                return color;
            }
            else
            {
                if (keyUser != _senderLast)
                {
                    _senderLast = keyUser;
                    _colorNumber += 1;
                    if (_colorNumber > 8)
                    {
                        _colorNumber = 1;
                    }
                }
                _colorAuthor.Add(keyUser, _colorNumber);
                return _colorNumber;
            }
        }
        /// <summary>
        /// Chooses the row template from content type and author. Messages by others use the Left
        /// variants and the current user's use the Right ones. Only text from others is checked for
        /// alerts. Documents reuse the text templates, and audio, video links and audio links share
        /// the audio templates. Any other TypeMessage keeps its existing IdTypeMessage.
        /// </summary>
        private void SetInterface(Message msgNew)
        {
            switch (msgNew.TypeMessage)
            {
                case MessageEnum.Label:
                    {
                        msgNew.IdTypeMessage = TypeMessageEnum.Label;
                        break;
                    }
                case MessageEnum.Date:
                    {
                        msgNew.IdTypeMessage = TypeMessageEnum.Date;
                        break;
                    }
                case MessageEnum.Text:
                    {
                        if (_dataService.CurrentUser.KeyUser != msgNew.KeyUserAuthor)
                        {
                            if (msgNew.IsAlert)
                            {
                                msgNew.IdTypeMessage = TypeMessageEnum.LeftAlert;
                            }
                            else
                            {
                                msgNew.IdTypeMessage = TypeMessageEnum.TextLeft;
                            }
                        }
                        else
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.TextRight;
                        }
                        break;
                    }
                case MessageEnum.Image:
                    {
                        if (_dataService.CurrentUser.KeyUser != msgNew.KeyUserAuthor)
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.ImageLeft;
                        }
                        else
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.ImageRight;
                        }
                        break;
                    }
                case MessageEnum.Document:
                    {
                        if (_dataService.CurrentUser.KeyUser != msgNew.KeyUserAuthor)
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.TextLeft;
                        }
                        else
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.TextRight;
                        }
                        break;
                    }
                case MessageEnum.Location:
                    {
                        if (_dataService.CurrentUser.KeyUser != msgNew.KeyUserAuthor)
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.MapLeft;
                        }
                        else
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.MapRight;
                        }
                        break;
                    }
                case MessageEnum.Audio:
                case MessageEnum.VideoLink:
                case MessageEnum.AudioLink:
                    {
                        if (_dataService.CurrentUser.KeyUser != msgNew.KeyUserAuthor)
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.AudioLeft;
                        }
                        else
                        {
                            msgNew.IdTypeMessage = TypeMessageEnum.AudioRight;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Prepares a stored message for display. It must run in the order rows are built, because
        /// colour and first-of-run fields depend on the previously decorated message through
        /// _senderLast, _lastAuthor and _colorNumber.
        /// </summary>
        private void SetMessageProperties(Message msgNew)
        {
            msgNew.Parent = this;
            msgNew.IsForward = false;
            msgNew.IsForwardChecked = false;
            SetInterface(msgNew);

            // Time text for the bubble; the day itself goes in the separate date header rows.
            msgNew.When = DateText.ToTextTime(msgNew.WhenDateTime);
            msgNew.IdTypeGroupWithSubType = _idTypeGroupWithSubType;

            // Advancing here on every change of author is what lets GetColorAuthor give a new user
            // the current number; the trace there shows the effect.
            if (msgNew.KeyUserAuthor != _senderLast)
            {
                _senderLast = msgNew.KeyUserAuthor;
                _colorNumber += 1;
                if (_colorNumber > 8)
                {
                    _colorNumber = 1;
                }
            }

            msgNew.AuthorColor = GetColorAuthor(msgNew.KeyUserAuthor);
            msgNew.IsVisibleAuthor = _isVisibleAuthor;

            // Within a run of one author, only the first message shows the name. For A, A, B the
            // first A starts a run with its author visible, the second A hides it, and B starts a
            // new run.
            if (_lastAuthor == msgNew.KeyUserAuthor)
            {
                msgNew.IsFirstMessage = false;
                msgNew.IsVisibleAuthor = false;
            }
            else
            {
                msgNew.IsFirstMessage = true;
                _lastAuthor = msgNew.KeyUserAuthor;
                msgNew.IsVisibleAuthor = true;
            }

            msgNew.MessageTappedCommand = _messageTappedCommand;

            msgNew.ContentTappedCommand = _messageContentTappedCommand;

            // Stored messages keep only a file name. The full path is rebuilt in the group's
            // message folder, the same folder SendImageAsync copies into.
            if (!string.IsNullOrEmpty(msgNew.ImageSource))
            {
                msgNew.ImageSourceLocal = Path.Combine(MessageActionsViewModel.DirectoryImagesMessagesGroup(msgNew.KeyGroup), msgNew.ImageSource);
            }

            // Location messages keep their data in VideoSource. GetBodyMessage yields the display
            // body and a second value, which goes into ImageSourceLocal and replaces any path set
            // just above.
            if (msgNew.TypeMessage == MessageEnum.Location)
            {
                (string, string) bodyLoc = LocationPelican.GetBodyMessage(msgNew.VideoSource);
                msgNew.Body = bodyLoc.Item1;
                msgNew.ImageSourceLocal = bodyLoc.Item2;
            }
        }

        /// <summary>
        /// Queues a message notice, but only for this group. While visible, Add and AddNow both
        /// become AddNow, which inserts without an unread marker and then sends read receipts, and
        /// the queue is flushed at once. While hidden they stay Add, so the next flush may give the
        /// message the unread marker. Other operations are queued unchanged.
        /// </summary>
        private void AddMessageObj(object objDb, (Message msgNew, MessageTypeOperation daNowyReplaceOrAlert) op)
        {
            if (op.msgNew == null || Messages == null || Group == null || op.msgNew.KeyGroup != Group.KeyGroup)
            {
                return;
            }

            if (IsVisibleViewModel)
            {
                if (op.daNowyReplaceOrAlert == MessageTypeOperation.Add || op.daNowyReplaceOrAlert == MessageTypeOperation.AddNow)
                {
                    AddListToUpdate(op.msgNew.Key, MessageTypeOperation.AddNow);
                }
                else
                {
                    AddListToUpdate(op.msgNew.Key, op.daNowyReplaceOrAlert);
                }
                UpdateLoad();
            }
            else
            {
                if (op.daNowyReplaceOrAlert == MessageTypeOperation.Add || op.daNowyReplaceOrAlert == MessageTypeOperation.AddNow)
                {
                    AddListToUpdate(op.msgNew.Key, MessageTypeOperation.Add);
                }
                else
                {
                    AddListToUpdate(op.msgNew.Key, op.daNowyReplaceOrAlert);
                }
            }
        }

        /// <summary>
        /// Records the newest delivery state for a message of this group and flushes if visible.
        /// While hidden the state waits in _listToUpdateState.
        /// </summary>
        private void UpdateStateMessageObj(object objDb, (string keyGroup, string keyMessage, int stateNew) state)
        {
            if (state.keyGroup != Group.KeyGroup)
            {
                return;
            }

            if (_listToUpdateState.TryGetValue(state.keyMessage, out _))
            {
                _listToUpdateState[state.keyMessage] = state.stateNew.ToString();
            }
            else
            {
                _listToUpdateState.Add(state.keyMessage, state.stateNew.ToString());
            }

            if (IsVisibleViewModel)
            {
                UpdateLoad();
            }
        }

        /// <summary>
        /// Acts only for this conversation; the group key fills the key part of the queue entry.
        /// </summary>
        private void ClearChat(object objDB, string keyGroup)
        {
            if (Messages != null && Group != null && keyGroup == Group.KeyGroup)
            {
                AddListToUpdate(keyGroup, MessageTypeOperation.ClearChat);
                if (IsVisibleViewModel)
                {
                    UpdateLoad();
                }
            }
        }

        /// <summary>
        /// Empties the visible list; stored messages are untouched.
        /// </summary>
        private void ClearChatUpdateLoad()
        {
            if (Messages != null && Group != null)
            {
                try
                {
                    Messages.Clear();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stamps the outgoing message and stores it together with its POST operation. It returns
        /// whether the message was stored, the second value from SetLastMessage, and the two
        /// strings and number from AddImagePersonalFolder; those last three stay empty and 0 when
        /// no copy was made. On failure every value is false, empty or 0, and the cause is logged
        /// under code 28.
        /// </summary>
        private async Task<(bool, bool, string, string, int)> SendElement(Message msgLocal, string paramOperation)
        {
            bool transInit = false;
            try
            {
                msgLocal.KeyUserAuthor = _dataService.CurrentUser.KeyUser;
                msgLocal.IsRead = false;
                msgLocal.WhenDateTime = DateTime.Now;
                msgLocal.State = 0;
                msgLocal.IdTypeGroup = Group.IdTypeGroup;
                msgLocal.AuthorText = _authorNow.Description;

                msgLocal.KeyMembers = Group.KeyMembers;

                // Callers clear the reply bar with SetReplyOff after a successful send, so the
                // next message starts without a quote.
                if (!string.IsNullOrEmpty(ReplyMessage.KeyReplyMessage))
                {
                    msgLocal.KeyReplyMessage = ReplyMessage.KeyReplyMessage;
                }
                else
                {
                    msgLocal.KeyReplyMessage = string.Empty;
                }

                // The entry-server key is left empty for folders, private membership lists and
                // groups where only admins can write. Every other group gets
                // GroupNewViewModel.KEYENTRYSERVER.
                if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER ||
                    Group.MembershipListIsPrivate ||
                    Group.OnlyAdminCanWrite)
                {
                    msgLocal.KeyEntryServer = string.Empty;
                }
                else
                {
                    msgLocal.KeyEntryServer = GroupNewViewModel.KEYENTRYSERVER;
                }

                // Folder groups always get the "2" parameter: an empty value becomes "2", and a
                // value from SendImageAsync such as "1;a.jpg" becomes "1;a.jpg#2".
                if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    if (string.IsNullOrEmpty(paramOperation))
                    {
                        paramOperation = "2";
                    }
                    else
                    {
                        paramOperation += "#2";
                    }
                }

                // The JSON is taken now, so the queued operation carries IsRead false and the
                // entry-server key set above.
                OperationToSend opSend = new OperationToSend
                {
                    JsonOperation = JsonConvert.SerializeObject(msgLocal),
                    ObjectName = "Messages",
                    TypeOperation = "POST",
                    KeyMembers = Group.KeyMembers,
                    KeyObject = msgLocal.Key,
                    IdTypeGroup = Group.IdTypeGroup,
                    ParametersToSend = paramOperation
                };
                opSend.SetKey(msgLocal.KeyGroup, _dataService);

                // These changes come after serialization: the local row is stored as read with an
                // empty entry-server key, while the queued payload keeps the earlier values.
                msgLocal.KeyEntryServer = string.Empty;
                msgLocal.IsRead = true;

                // Inicio de la transaccion en la Base de datos
                await _dataService.TransactionInit();
                transInit = true;

                // Four writes commit or roll back together: the message row, the queued operation,
                // the group's last-message fields and, for images and documents outside folders,
                // the personal-folder copy. The copy is awaited while the transaction is open.
                _dataService.Insert<Message>(msgLocal);
                _dataService.Insert<OperationToSend>(opSend);
                (string, bool) groupResult = _dataService.DataServiceMessages.SetLastMessage(TypeGroupViewModel.GetNameTable(Group.IdTypeGroup), msgLocal, _authorNow.KeyUser, _authorNow.Nickname, _dataService.CurrentUser.KeyUser);

                (string, string, int) resultImgs = (string.Empty, string.Empty, 0);
                if (msgLocal.TypeMessage == MessageEnum.Image || msgLocal.TypeMessage == MessageEnum.Document)
                {
                    if (msgLocal.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                    {
                        resultImgs = await FolderEditionViewModel.AddImagePersonalFolder(_dataService, msgLocal);
                    }
                }

                _dataService.TransactionCommit();
                transInit = false;
                // Fin de la transaccion en la Base de datos

                return (true, groupResult.Item2, resultImgs.Item1, resultImgs.Item2, resultImgs.Item3);
            }
            catch (Exception ex)
            {
                // Rolls back only when TransactionInit succeeded; an exception during
                // serialization or key setup leaves nothing to undo. CleanDirectoryAppGroup runs
                // on every failure.
                if (transInit)
                {
                    _dataService.TransactionRollback();
                }
                _dataService.AddException("28", ex.Message);
                GroupNewViewModel.CleanDirectoryAppGroup();
                return (false, false, string.Empty, string.Empty, 0);
            }
        }

        /// <summary>
        /// Stores an edited body or location and queues a PUT with parameter "2" in one
        /// transaction. Returns 1 when UpdateMessage reported a change and 0 when it reported none;
        /// the PUT is still queued and committed in that case. Returns 2 after an exception, with
        /// the transaction rolled back if it had begun.
        /// </summary>
        private async Task<int> SendElementUpdate(Message msgLocal)
        {
            bool transInit = false;
            try
            {
                OperationToSend opSend = new OperationToSend
                {
                    JsonOperation = JsonConvert.SerializeObject(msgLocal),
                    ObjectName = "Messages",
                    TypeOperation = "PUT",
                    KeyMembers = Group.KeyMembers,
                    KeyObject = msgLocal.Key,
                    IdTypeGroup = Group.IdTypeGroup,
                    ParametersToSend = "2"
                };
                opSend.SetKey(msgLocal.KeyGroup, _dataService);

                // Inicio de la transaccion en la Base de datos
                await _dataService.TransactionInit();
                transInit = true;

                bool upd = _dataService.DataServiceMessages.UpdateMessage(TypeGroupViewModel.GetNameTable(Group.IdTypeGroup), msgLocal.Key, msgLocal.Body, msgLocal.VideoSource);
                _dataService.Insert<OperationToSend>(opSend);

                _dataService.TransactionCommit();
                transInit = false;
                // Fin de la transaccion en la Base de datos
                if (upd)
                {
                    return 1;
                } 
                else 
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback();
                }
                return 2;
            }
        }

        /// <summary>
        /// Sends the typed text as a new message, or writes it into _updateMessage when editing.
        /// Guards run in order: empty text (allowed only when editing a Location), a contact that
        /// hasn't accepted, then IsBusy. Returns true only after the store and, when syncLocal is
        /// set, the sync have succeeded.
        /// </summary>
        public async Task<bool> SendMessageAsync(bool withWindow, bool syncLocal)
        {
            // Tracks whether this call set IsBusy, so the finally block never clears the flag of
            // another operation that made this call return early.
            bool ownsBusy = false;
            try
            {
                if (string.IsNullOrEmpty(_textToSend.Trim()) && (_updateMessage == null || _updateMessage.TypeMessage != MessageEnum.Location))
                {
                    return false;
                }

                if ((Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT) && (_otherMember != null && !_otherMember.Accepted))
                {
                    DialogService.MessageSimple(Title, string.Format(AppResources.GroupDialog2Blocked, AppResources.Contact.ToLower(), Group.Name));
                    return false;
                }

                // IsBusy is shared with UpdateLoad, DeleteMessage and LoadMoreMessages, so a send
                // during a flush is refused and returns false without a dialog.
                if (IsBusy)
                {
                    return false;
                }
                IsBusy = true;
                ownsBusy = true;

                if (_updateMessage == null)
                {
                    // CONSTRUIR EL ELEMENTO MESSAGE
                    Message msgLocal = new Message
                    {
                        Body = _textToSend,
                        TypeMessage = MessageEnum.Text
                    };
                    msgLocal.SetKey(Group.KeyGroup, _dataService);

                    // Text containing a hyperlink gets Link "0:0". MessageActionAsync later checks
                    // Link with HasLink to route content taps to link handling.
                    if (FuncUtil.HasHyperlink(_textToSend))
                    {
                        msgLocal.Link = "0:0";
                    }

                    // GUARDAR EN LA DB Y CREAR U OBJETO OPERACION DE OPERACION
                    (bool, bool, string, string, int) resultInsert = await SendElement(msgLocal, string.Empty);
                    // A failed store leaves the typed text and the reply bar in place, so the user
                    // can send again.
                    if (!resultInsert.Item1)
                    {
                        IsBusy = false;
                        DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "28"));
                        return false;
                    }

                    // LIMPIAR
                    TextToSend = string.Empty;
                    // The text box was just cleared and the reply bar follows, both only after a
                    // successful store. Clearing the text also nulls _updateMessage.
                    SetReplyOff();

                    // Reset before broadcasting because MessagingCenter delivers synchronously.
                    // While IsBusy is still true, AddMessageObj's UpdateLoad would return early
                    // and delay the new row until the next flush.
                    IsBusy = false;
                    // ACTUALIZAR OBJETOS VISUALES
                    if (withWindow)
                    {
                        // withWindow is false when forwarding through a temporary view model for
                        // another group, which is never shown.
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(this, SEND_ADDMESSAGEOBJ, (msgLocal, MessageTypeOperation.Add));
                    }

                    // The second value from SetLastMessage decides whether the group lists get
                    // UpdateGroupCountMessageObj or UpdateGroupMessageObj.
                    if (resultInsert.Item2)
                    {
                        GroupNewViewModel.UpdateGroupCountMessageObj(this, Group.IdTypeGroup, Group.KeyGroup);
                    }
                    else
                    {
                        GroupNewViewModel.UpdateGroupMessageObj(this, Group.IdTypeGroup, Group.KeyGroup);
                    }
                }
                else
                {
                    // The edit is written into the _updateMessage object itself before it is
                    // stored.
                    _updateMessage.Body = _textToSend;
                    if (FuncUtil.HasHyperlink(_textToSend))
                    {
                        _updateMessage.Link = "0:0";
                    }

                    // Cleared before SendElementUpdate serializes the object, so the PUT payload
                    // carries an empty entry-server key.
                    _updateMessage.KeyEntryServer = string.Empty;

                    // CONSTRUIR EL ELEMENTO MESSAGE VIA UPDATE
                    int result = await SendElementUpdate(_updateMessage);
                    // Only 2 is a failure. A result of 0 (no row changed) still counts as sent but
                    // skips the group-list refresh below.
                    if (result == 2)
                    {
                        IsBusy = false;
                        DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "28"));
                        return false;
                    }

                    IsBusy = false;

                    // ACTUALIZAR OBJETOS VISUALES
                    if (withWindow)
                    {
                        // Broadcast as Update, which UpdateLoad turns into UpdateMessageInterface;
                        // that rereads the body from the store for the row with this key.
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(this, SEND_ADDMESSAGEOBJ, (_updateMessage, MessageTypeOperation.Update));
                    }

                    // The text is cleared after the broadcast; clearing also nulls _updateMessage
                    // and ends edit mode.
                    TextToSend = string.Empty;
                    SetReplyOff();
                    if (result == 1)
                    {
                        GroupNewViewModel.UpdateGroupMessageObj(this, Group.IdTypeGroup, Group.KeyGroup);
                    }
                }

                // Forwarding passes false and syncs once after the whole batch.
                if (syncLocal)
                {
                    await _dataRest.SyncAllLocalAsync(false);
                }

                return true;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "28"));
                GroupNewViewModel.CleanDirectoryAppGroup();
                _dataService.AddException("28", ex.Message);
            }
            finally
            {
                if (ownsBusy)
                {
                    IsBusy = false;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends a non-text message of type Image, Audio, Document or Location; any other type
        /// returns false. Image and audio bodies come from resources, document and location bodies
        /// from body, and audio and location keep extraInfo in VideoSource. With a file path, the
        /// file is first copied into the group's message folder. Location passes an empty path, so
        /// nothing is copied.
        /// </summary>
        public async Task<bool> SendImageAsync(string pathNewImage, MessageEnum typeMessage, string body, string extraInfo, bool withWindow, bool syncLocal)
        {
            bool ownsBusy = false;
            try
            {
                if ((Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT) && (_otherMember != null && !_otherMember.Accepted))
                {
                    DialogService.MessageSimple(Title, string.Format(AppResources.GroupDialog2Blocked, AppResources.Contact.ToLower(), Group.Name));
                    return false;
                }

                if (IsBusy)
                {
                    return false;
                }
                IsBusy = true;
                ownsBusy = true;

                // CONSTRUIR EL ELEMENTO MESSAGE
                Message msgLocal;
                if (typeMessage == MessageEnum.Image)
                {
                    msgLocal = new Message
                    {
                        Body = AppResources.MessageAttachmentImage,
                        TypeMessage = MessageEnum.Image
                    };
                }
                else if (typeMessage == MessageEnum.Audio)
                {
                    msgLocal = new Message
                    {
                        Body = AppResources.MessageAttachmentAudio,
                        TypeMessage = MessageEnum.Audio,
                        VideoSource = extraInfo
                    };
                }
                else if (typeMessage == MessageEnum.Document)
                {
                    msgLocal = new Message
                    {
                        Body = body,
                        TypeMessage = MessageEnum.Document
                    };
                }
                else if (typeMessage == MessageEnum.Location)
                {
                    msgLocal = new Message
                    {
                        Body = body,
                        VideoSource = extraInfo,
                        TypeMessage = MessageEnum.Location
                    };
                }
                else
                {
                    return false;
                }
                // The key must exist before the copy, because CopyImageMessages receives it along
                // with the group key.
                msgLocal.SetKey(Group.KeyGroup, _dataService);

                string valueMessageOperationAux = string.Empty;
                if (!string.IsNullOrEmpty(pathNewImage))
                {
                    // COPIAR IMAGEN A CARPETA MENSAJES
                    (string, bool) newFilenameWithCopy = await MessageActionsViewModel.CopyImageMessages(pathNewImage, msgLocal.Key, Group.KeyGroup, msgLocal.TypeMessage);
                    // A failed copy returns false without a dialog; the finally block releases
                    // IsBusy.
                    if (!newFilenameWithCopy.Item2)
                    {
                        return false;
                    }
                    msgLocal.ImageSource = newFilenameWithCopy.Item1;

                    // The file travels as the parameter "1;" plus the copied file name, and
                    // SendElement may still append "#2" for folders.
                    valueMessageOperationAux = "1;" + msgLocal.ImageSource;
                }

                // GUARDAR EN LA DB Y CREAR U OBJETO OPERACION DE OPERACION
                (bool, bool, string, string, int) resultInsert = await SendElement(msgLocal, valueMessageOperationAux);
                if (!resultInsert.Item1)
                {
                    IsBusy = false;
                    DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "28"));
                    return false;
                }
                // Only the reply bar is cleared. The text box is left untouched because the body
                // did not come from it.
                SetReplyOff();

                IsBusy = false;

                // ACTUALIZAR OBJETOS VISUALES
                if (withWindow)
                {
                    MessagingCenter.Send<object, (Message, MessageTypeOperation)>(this, SEND_ADDMESSAGEOBJ, (msgLocal, MessageTypeOperation.Add));
                }

                if (resultInsert.Item2)
                {
                    GroupNewViewModel.UpdateGroupCountMessageObj(this, Group.IdTypeGroup, Group.KeyGroup);
                }
                else
                {
                    GroupNewViewModel.UpdateGroupMessageObj(this, Group.IdTypeGroup, Group.KeyGroup);
                }

                // The number from AddImagePersonalFolder selects the group-list notice: 1 sends
                // AddGroupObj and 2 sends UpdateGroupObj, each with the two strings. 0, the value
                // when nothing was copied, sends neither.
                if (resultInsert.Item5 == 1)
                {
                    GroupNewViewModel.AddGroupObj(this, resultInsert.Item3, resultInsert.Item4);
                }
                else if (resultInsert.Item5 == 2)
                {
                    GroupNewViewModel.UpdateGroupObj(this, resultInsert.Item3, resultInsert.Item4);
                }

                if (syncLocal)
                {
                    await _dataRest.SyncAllLocalAsync(false);
                }

                return true;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "28"));
                GroupNewViewModel.CleanDirectoryAppGroup();
                _dataService.AddException("28", ex.Message);
            }
            finally
            {
                if (ownsBusy)
                {
                    IsBusy = false;
                }
            }
            return false;
        }
        /// <summary>
        /// Enters forward mode with every row unchecked.
        /// </summary>
        public void SetForwardVisible()
        {
            CancelOrActiveForward(true);
        }

        /// <summary>
        /// Fills the reply bar from the message being answered. Own messages show the MessageYou
        /// resource as the author. Text and documents show their body, images a resource label plus
        /// the image, and audio a resource label. Locations show the two parts from GetBodyMessage
        /// on two lines. Other types leave the previous body and flags.
        /// </summary>
        public void SetReplyMessage(Message msg)
        {
            ReplyMessage.ReplyVisible = true;
            ReplyMessage.KeyReplyMessage = msg.Key;
            ReplyMessage.IdTypeGroup = msg.IdTypeGroup;
            ReplyMessage.KeyGroup = msg.KeyGroup;

            if (msg.KeyUserAuthor == _dataService.CurrentUser.KeyUser)
            {
                ReplyMessage.AuthorText = AppResources.MessageYou;
            }
            else
            {
                ReplyMessage.AuthorText = msg.AuthorText;
            }

            switch (msg.TypeMessage)
            {
                case MessageEnum.Text:
                    {
                        ReplyMessage.Body = msg.Body;
                        ReplyMessage.IsImageVisible = false;
                        ReplyMessage.IsMapVisible = false;
                        ReplyMessage.IsImageOrMapVisible = false;
                        ReplyMessage.ImageSourceLocal = string.Empty;
                        break;
                    }
                case MessageEnum.Image:
                    {
                        ReplyMessage.Body = AppResources.MessageAttachmentImage;
                        ReplyMessage.ImageSourceLocal = msg.ImageSourceLocal;
                        ReplyMessage.IsImageVisible = true;
                        ReplyMessage.IsMapVisible = false;
                        ReplyMessage.IsImageOrMapVisible = true;
                        break;
                    }
                case MessageEnum.Audio:
                    {
                        ReplyMessage.Body = AppResources.MessageAttachmentAudio;
                        ReplyMessage.IsImageVisible = false;
                        ReplyMessage.IsMapVisible = false;
                        ReplyMessage.IsImageOrMapVisible = false;
                        ReplyMessage.ImageSourceLocal = string.Empty;
                        break;
                    }
                case MessageEnum.Document:
                    {
                        ReplyMessage.Body = msg.Body;
                        ReplyMessage.IsImageVisible = false;
                        ReplyMessage.IsMapVisible = false;
                        ReplyMessage.IsImageOrMapVisible = false;
                        ReplyMessage.ImageSourceLocal = string.Empty;
                        break;
                    }
                case MessageEnum.Location:
                    {
                        ReplyMessage.IsImageVisible = false;
                        ReplyMessage.IsMapVisible = true;
                        ReplyMessage.IsImageOrMapVisible = true;
                        ReplyMessage.ImageSourceLocal = string.Empty;
                        (string, string) bodyLoc = LocationPelican.GetBodyMessage(msg.VideoSource);
                        ReplyMessage.Body = bodyLoc.Item1 + Environment.NewLine + bodyLoc.Item2;
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the preview row placed directly above a message that quotes another. The quoted
        /// message is read from the store by KeyReplyMessage; if it no longer exists the result is
        /// null and callers add no preview. The preview takes the side of the answering message and
        /// the author of the quoted one. It carries the quoted key and group, so tapping it runs
        /// ReplyGotoMessage.
        /// </summary>
        public Message GetReplyMessage(Message answer)
        {
            Message messageRes = _dataService.DataServiceMessages.GetMessage(answer.KeyReplyMessage);
            if (messageRes == null)
            {
                return null;
            }

            Message msgReply = new Message();
            if (_dataService.CurrentUser.KeyUser != answer.KeyUserAuthor)
            {
                msgReply.IdTypeMessage = TypeMessageEnum.ReplyLeft;
            }
            else
            {
                msgReply.IdTypeMessage = TypeMessageEnum.ReplyRight;
            }

            if (messageRes.KeyUserAuthor == _dataService.CurrentUser.KeyUser)
            {
                msgReply.AuthorText = AppResources.MessageYou;
            }
            else
            {
                msgReply.AuthorText = messageRes.AuthorText;
            }

            switch (messageRes.TypeMessage)
            {
                case MessageEnum.Text:
                    {
                        msgReply.Body = messageRes.Body;
                        msgReply.IsImageVisible = false;
                        msgReply.IsMapVisible = false;
                        msgReply.IsImageOrMapVisible = false;
                        msgReply.ImageSourceLocal = string.Empty;
                        break;
                    }
                case MessageEnum.Image:
                    {
                        msgReply.Body = AppResources.MessageAttachmentImage;
                        // The path uses the quoted message's own group folder. That can be another
                        // group, as with a message quoted through the constructor's
                        // messageReplyPrivate.
                        msgReply.ImageSourceLocal = Path.Combine(MessageActionsViewModel.DirectoryImagesMessagesGroup(messageRes.KeyGroup), messageRes.ImageSource);
                        msgReply.IsImageVisible = true;
                        msgReply.IsMapVisible = false;
                        msgReply.IsImageOrMapVisible = true;
                        break;
                    }
                case MessageEnum.Audio:
                    {
                        msgReply.Body = AppResources.MessageAttachmentAudio;
                        msgReply.IsImageVisible = false;
                        msgReply.IsMapVisible = false;
                        msgReply.IsImageOrMapVisible = false;
                        msgReply.ImageSourceLocal = string.Empty;
                        break;
                    }
                case MessageEnum.Document:
                    {
                        msgReply.Body = messageRes.Body;
                        msgReply.IsImageVisible = false;
                        msgReply.IsMapVisible = false;
                        msgReply.IsImageOrMapVisible = false;
                        msgReply.ImageSourceLocal = string.Empty;
                        break;
                    }
                case MessageEnum.Location:
                    {
                        msgReply.IsImageVisible = false;
                        msgReply.IsMapVisible = true;
                        msgReply.IsImageOrMapVisible = true;
                        msgReply.ImageSourceLocal = string.Empty;
                        (string, string) bodyLoc = LocationPelican.GetBodyMessage(messageRes.VideoSource);
                        msgReply.Body = bodyLoc.Item1 + Environment.NewLine + bodyLoc.Item2;
                        break;
                    }
            }
            msgReply.IdTypeGroup = messageRes.IdTypeGroup;
            msgReply.KeyGroup = messageRes.KeyGroup;
            msgReply.KeyReplyMessage = messageRes.Key;
            msgReply.ReplyCommand = _messageReplyCommand;

            return msgReply;
        }

        /// <summary>
        /// Blanks every field SetReplyMessage writes, so the next SendElement sends an empty
        /// KeyReplyMessage and the bar is hidden.
        /// </summary>
        public void SetReplyOff()
        {
            ReplyMessage.ReplyVisible = false;
            ReplyMessage.KeyReplyMessage = string.Empty;
            ReplyMessage.IdTypeGroup = string.Empty;
            ReplyMessage.KeyGroup = string.Empty;
            ReplyMessage.Body = string.Empty;
            ReplyMessage.ImageSourceLocal = string.Empty;
            ReplyMessage.IsImageVisible = false;
            ReplyMessage.IsMapVisible = false;
            ReplyMessage.IsImageOrMapVisible = false;
            ReplyMessage.AuthorText = string.Empty;
        }

        /// <summary>
        /// Jumps to the quoted message. If it is in another conversation, this navigates back one
        /// level, stores the quoted key as a shell parameter and opens that group by its type. The
        /// new view model's constructor reads the key into _keyMessageGoto, so the parameter must
        /// be set before opening. Types other than normal group, meeting and task only navigate
        /// back. Within this conversation it targets the loaded row.
        /// </summary>
        public async Task ReplyGotoMessage(Message messageToGo)
        {
            if (messageToGo == null || Group == null || string.IsNullOrEmpty(messageToGo.KeyReplyMessage))
            {
                return;
            }

            if (messageToGo.KeyGroup != Group.KeyGroup)
            {
                await Shell.Current.GoToAsync("..");
                AppShellViewModel.SetParameterTxt2(messageToGo.KeyReplyMessage);

                if (messageToGo.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    await GroupsViewModel.SelectedItemAction(_dataService.DataServiceGroups.GetGroup(messageToGo.KeyGroup));
                }
                else if (messageToGo.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    await MeetingsViewModel.SelectedItemActionMeeting(_dataService.DataServiceGroups.GetMeeting(messageToGo.KeyGroup));
                }
                else if (messageToGo.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    await TasksViewModel.SelectedItemActionTaskObj(_dataService.DataServiceGroups.GetTaskObj(messageToGo.KeyGroup));
                }
            }
            else
            {
                ReplyGotoMessageInter(messageToGo.KeyReplyMessage);
            }
        }

        /// <summary>
        /// Searches only the rows already in Messages. A quoted message older than the loaded pages
        /// shows the not-loaded dialog instead of raising MessageAdded.
        /// </summary>
        private void ReplyGotoMessageInter(string keyMessageToGo)
        {
            Message messageToGo = Messages.Where(m => m.Key == keyMessageToGo).FirstOrDefault();
            if (messageToGo != null)
            {
                int indexNow = Messages.IndexOf(messageToGo);

                if (indexNow >= 0)
                {
                    MessageAdded?.Invoke(indexNow, null);
                }
                else
                {
                    DialogService.MessageSimple(Title, AppResources.MessageReplyNotLoaded);
                }
            }
            else
            {
                DialogService.MessageSimple(Title, AppResources.MessageReplyNotLoaded);
            }
        }

        /// <summary>
        /// Every row's check mark is reset in both directions, so entering or leaving forward mode
        /// starts with nothing selected.
        /// </summary>
        public void CancelOrActiveForward(bool activeForward)
        {
            IsForward = activeForward;

            foreach (var messShow in Messages)
            {
                messShow.IsForward = activeForward;
                messShow.IsForwardChecked = false;
            }
        }

        /// <summary>
        /// Only an Update of the exact profile held in _authorNow matters. The data is copied into
        /// the existing object, so references to it stay current.
        /// </summary>
        private void OperationProfileObj(object objSend, (string keyObj, ProfileTypeOperation operationObj) operationInfo)
        {
            if (operationInfo.operationObj != ProfileTypeOperation.Update)
            {
                return;
            }

            if (_authorNow != null && _authorNow.Key == operationInfo.keyObj)
            {
                UserProfile profile = _dataService.DataServiceUserProfile.GetUserProfile(operationInfo.keyObj);
                if (profile != null)
                {
                    _authorNow.CopyData(profile);
                }
            }
        }

        /// <summary>
        /// Reacts when the user behind the current profile switches to a different profile key: Key
        /// is blanked, then the new profile's data is copied in.
        /// </summary>
        private void ChangeProfile(object objSend, (string keyObjProfile, string newKeyUser, string newKeyUserProfile) operationInfo)
        {
            if (_authorNow != null && _authorNow.KeyUser == operationInfo.newKeyUser && _authorNow.Key != operationInfo.newKeyUserProfile)
            {
                _authorNow.Key = string.Empty;
                UserProfile profile = _dataService.DataServiceUserProfile.GetUserProfile(operationInfo.newKeyUserProfile);
                _authorNow.CopyData(profile);
            }
        }

        /// <summary>
        /// Refreshes _otherMember in contact conversations when a member list for this group's
        /// KeyMembers arrives, matched on its first element. The fresh copy carries the current
        /// Accepted flag that the send guards check.
        /// </summary>
        private void UpdateMembers(object objSend, List<GroupMember> members)
        {
            if (_otherMember == null || members == null || members.Count == 0)
            {
                return;
            }

            if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT && Group.KeyMembers == members[0].KeyMembers)
            {
                GroupMember memberNew = members.Where(m => _otherMember.Key == m.Key).FirstOrDefault();
                if (memberNew != null)
                {
                    _otherMember = memberNew;
                }
            }
        }

        /// <summary>
        /// Adds an entry unless the same (key, operation) pair is already queued.
        /// </summary>
        private void AddListToUpdate(string keyMessage, MessageTypeOperation operation)
        {
            if (!_listToUpdate.TryGetValue((keyMessage, operation), out _))
            {
                _listToUpdate.Add((keyMessage, operation), keyMessage);
            }
        }

        /// <summary>
        /// Applies all queued work on the main thread. It returns at once while hidden or busy,
        /// leaving entries for a later call. Inside the flush IsBusy stays set throughout, so
        /// handlers that call UpdateLoad again only queue their work.
        /// </summary>
        private void UpdateLoad()
        {
            if (!IsVisibleViewModel || IsBusy)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    IsBusy = true;

                    do
                    {
                        // Iterates a snapshot because the awaits below can let MessagingCenter
                        // handlers add entries, and changing the dictionary during enumeration
                        // would throw.
                        foreach (KeyValuePair<(string, MessageTypeOperation), string> keyOp in _listToUpdate.ToList())
                        {
                            _listToUpdate.Remove(keyOp.Key);
                            switch (keyOp.Key.Item2)
                            {
                                // Init loads and shows the first page, then subscribes to events;
                                // notices raised before this point are never received.
                                case MessageTypeOperation.Init:
                                    LoadDataInit();
                                    OperationInit();
                                    SubcribedEvents();

                                    break;

                                case MessageTypeOperation.Add:
                                    await InsertMessage(keyOp.Key.Item1, false);
                                    break;

                                // AddNow inserts without an unread marker and then sends read
                                // receipts, since the view was visible when the message arrived.
                                case MessageTypeOperation.AddNow:
                                    await InsertMessage(keyOp.Key.Item1, true);
                                    break;

                                case MessageTypeOperation.Update:
                                    UpdateMessageInterface(keyOp.Key.Item1);
                                    break;

                                case MessageTypeOperation.ClearChat:
                                    ClearChatUpdateLoad();
                                    break;

                                case MessageTypeOperation.Delete:
                                    DeleteMessageObj(keyOp.Key.Item1);
                                    break;
                            }
                        }
                    } while (_listToUpdate.Count > 0);
                    // Each entry leaves the queue as it runs, and entries queued during an await
                    // run in the next round. If an entry throws, the ones not yet run stay queued
                    // for the next flush.

                    foreach (var item in _listToUpdateState)
                    {
                        // States are applied after the operations, so a state for a row inserted
                        // in this same flush finds it.
                        Message message = Messages.Where(m => m.Key == item.Key).FirstOrDefault();
                        if (message != null)
                        {
                            message.State = Convert.ToInt32(item.Value);
                        }
                    }
                    _listToUpdateState.Clear();
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    // Logged and shown under code 27, the code that LoadDataInit, OperationInit
                    // and LoadMoreMessages also use.
                    _dataService.AddException("27", ex.Message);
                    DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "27"));
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Fetches the first page (offset 0, up to LIMIT_MESSAGES_INIT) and the total count. On
        /// failure a dialog is shown, and if the fetch itself failed _listInit stays null.
        /// </summary>
        private void LoadDataInit()
        {
            try
            {
                _listInit = _dataService.DataServiceMessages.GetMessages(Group.KeyGroup, LIMIT_MESSAGES_INIT, 0);
                _countMessagesLoaded = _listInit.Count;
                _countMessages = _dataService.DataServiceMessages.CountMessages(Group.KeyGroup);
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "27"));
            }
        }

        /// <summary>
        /// Decorates the first page, adds the extra rows and replaces Messages, then raises
        /// MessageAdded. The target is _keyMessageGoto when a reply jump opened this view;
        /// otherwise it is Messages.Count - indexGoto. Trace rows Date, M1, marker, M2, M3, final
        /// label with M2 and M3 unread: indexGoto is 4, so the index is 6 - 4 = 2, the marker. With
        /// nothing unread indexGoto stays 1 and the index is the last row.
        /// </summary>
        private void OperationInit()
        {
            if (_listInit == null)
            {
                return;
            }

            try
            {
                // Decorated in list order before the extra rows are added, since colours and
                // first-of-run flags depend on order.
                foreach (Message messageAux in _listInit)
                {
                    SetMessageProperties(messageAux);
                }

                (List<Message> listWithHead, int indexGoto) = GetListWithHeads(_listInit, false);

                try
                {
                    IsBusy = true;

                    Messages.Clear();

                    foreach (Message messageAux in listWithHead)
                    {
                        Messages.Add(messageAux);
                    }

                    if (!string.IsNullOrEmpty(_keyMessageGoto))
                    {
                        ReplyGotoMessageInter(_keyMessageGoto);
                        _keyMessageGoto = string.Empty;
                    }
                    else if (listWithHead.Count > indexGoto)
                    {
                        MessageAdded?.Invoke(Messages.Count - indexGoto, null);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsBusy = false;
                    _listInit = null;
                }
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "27"));
            }
        }

        /// <summary>
        /// Adds the extra rows to a decorated list. On the initial load it starts with a load-more
        /// label when more messages are stored than loaded. A date header goes wherever the day
        /// differs from _dateTimeLast, the single unread marker before the first unread message,
        /// and a reply preview just above each answer. A trailing empty label ends the initial
        /// load. indexGoto is 1, plus one for the marker, plus one for each message from the first
        /// unread one on.
        /// </summary>
        private (List<Message>, int) GetListWithHeads(List<Message> listAux, bool loadMore)
        {
            List<Message> listWithHead = new List<Message>();
            int indexGoto = 1;
            bool hasNotReader = false;
            if (_countMessages > _countMessagesLoaded && !loadMore)
            {
                // Its tap command loads older messages. This row is the only one given Link
                // "BUTTON".
                Message messageMoreLoad = new Message
                {
                    Body = AppResources.MessagesLoadMore,
                    Link = "BUTTON",
                    IdTypeGroup = Group.IdTypeGroup,
                    IdTypeMessage = TypeMessageEnum.Label,
                    TypeMessage = MessageEnum.Label,
                    IdTypeGroupWithSubType = _idTypeGroupWithSubType,
                    MessageTappedCommand = new Command(() =>
                    {
                        LoadMoreMessages();
                    })
                };

                listWithHead.Add(messageMoreLoad);
            }

            foreach (Message messageAux in listAux)
            {
                // Truncates to midnight, so 09:10 and 22:45 on the same day share one header.
                DateTime dateConvert = new DateTime(messageAux.WhenDateTime.Year, messageAux.WhenDateTime.Month, messageAux.WhenDateTime.Day, 0, 0, 0);
                if (_dateTimeLast != dateConvert)
                {
                    Message messageDate = new Message
                    {
                        Body = DateText.ToTextDate(messageAux.WhenDateTime),
                        IdTypeGroup = Group.IdTypeGroup,
                        IdTypeMessage = TypeMessageEnum.Date,
                        TypeMessage = MessageEnum.Date,
                        IdTypeGroupWithSubType = _idTypeGroupWithSubType
                    };
                    listWithHead.Add(messageDate);
                    _dateTimeLast = dateConvert;
                }

                if (!messageAux.IsRead && !_isNotReadAdded)
                {
                    Message messageRead = new Message
                    {
                        Body = AppResources.MessagesNotRead,
                        IdTypeGroup = Group.IdTypeGroup,
                        IdTypeMessage = TypeMessageEnum.Label,
                        TypeMessage = MessageEnum.Label,
                        IdTypeGroupWithSubType = _idTypeGroupWithSubType
                    };
                    listWithHead.Add(messageRead);
                    _isNotReadAdded = true;
                    indexGoto++;
                    hasNotReader = true;
                }

                // The preview goes immediately before its answer; DeleteMessageObj and
                // DeleteMessage rely on that position.
                if (!string.IsNullOrEmpty(messageAux.KeyReplyMessage))
                {
                    Message msgReply = GetReplyMessage(messageAux);
                    if (msgReply != null)
                    {
                        listWithHead.Add(msgReply);
                    }
                }

                listWithHead.Add(messageAux);

                if (hasNotReader)
                {
                    indexGoto++;
                }
            }

            if (!loadMore)
            {
                Message messageFinal = new Message
                {
                    Body = string.Empty,
                    IdTypeGroup = string.Empty,
                    IdTypeMessage = TypeMessageEnum.LabelEmpty,
                    TypeMessage = MessageEnum.Label,
                    IdTypeGroupWithSubType = string.Empty
                };
                listWithHead.Add(messageFinal);
            }

            return (listWithHead, indexGoto);
        }

        /// <summary>
        /// Removes a row for a delete notice. When the message quotes another, the row directly
        /// above it also goes, since GetListWithHeads and InsertMessage put the preview there.
        /// Exceptions from the collection are swallowed.
        /// </summary>
        private void DeleteMessageObj(string keyMessage)
        {
            if (Messages == null)
            {
                return;
            }

            Message message = Messages.Where(m => m.Key == keyMessage).FirstOrDefault();
            if (message != null)
            {
                Message mesReply = null;
                if (!string.IsNullOrEmpty(message.KeyReplyMessage))
                {
                    int index = Messages.IndexOf(message);
                    if (index > 0)
                    {
                        mesReply = Messages[index - 1];
                    }
                }

                try
                {
                    if (mesReply != null)
                    {
                        Messages.Remove(mesReply);
                    }

                    Messages.Remove(message);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Refreshes a loaded row from the store after an edit. Text rows get the new body;
        /// location rows get the new VideoSource, body and second GetBodyMessage value. Other types
        /// and messages that are not loaded are ignored.
        /// </summary>
        private void UpdateMessageInterface(string keyMessage)
        {
            if (Messages == null)
            {
                return;
            }

            Message message = Messages.Where(m => m.Key == keyMessage).FirstOrDefault();
            if (message == null)
            {
                return;
            }

            Message messageDb = _dataService.DataServiceMessages.GetMessage(keyMessage);
            if (messageDb != null)
            {
                if (messageDb.TypeMessage == MessageEnum.Text)
                {
                    message.Body = messageDb.Body;
                }
                else 
                {
                    if (messageDb.TypeMessage == MessageEnum.Location)
                    {
                        (string, string) locationAux = LocationPelican.GetBodyMessage(messageDb.VideoSource);
                        message.VideoSource = messageDb.VideoSource;
                        message.Body = locationAux.Item1;
                        message.ImageSourceLocal = locationAux.Item2;
                    }
                }
            }
        }

        /// <summary>
        /// Appends a stored message of this group above the trailing empty label. A date header
        /// comes first when the day changed, then the unread marker when none exists yet and isNow
        /// is false, then a reply preview. Each row goes to countMess + i - 1, keeping order: three
        /// rows into ten go to 9, 10 and 11, pushing the label to 12. MessageAdded then carries
        /// Count - indexGoto, here 13 - 2 = 11, the message itself.
        /// </summary>
        private async Task InsertMessage(string keyMessage, bool isNow)
        {
            Message messageDb = _dataService.DataServiceMessages.GetMessage(keyMessage);
            if (messageDb == null || messageDb.KeyGroup != Group.KeyGroup)
            {
                return;
            }

            List<Message> messageHeads = new List<Message>();

            SetMessageProperties(messageDb);

            DateTime dateConvert = new DateTime(messageDb.WhenDateTime.Year, messageDb.WhenDateTime.Month, messageDb.WhenDateTime.Day, 0, 0, 0);
            if (_dateTimeLast != dateConvert)
            {
                Message messageDate = new Message
                {
                    Body = DateText.ToTextDate(messageDb.WhenDateTime),
                    IdTypeGroup = Group.IdTypeGroup,
                    IdTypeMessage = TypeMessageEnum.Date,
                    TypeMessage = MessageEnum.Date,
                    IdTypeGroupWithSubType = _idTypeGroupWithSubType
                };
                messageHeads.Add(messageDate);
                _dateTimeLast = dateConvert;
            }
            int indexGoto = 1;
            if (!messageDb.IsRead && !_isNotReadAdded && !isNow)
            {
                Message messageRead = new Message
                {
                    Body = AppResources.MessagesNotRead,
                    IdTypeGroup = Group.IdTypeGroup,
                    IdTypeMessage = TypeMessageEnum.Label,
                    TypeMessage = MessageEnum.Label,
                    IdTypeGroupWithSubType = _idTypeGroupWithSubType
                };
                messageHeads.Add(messageRead);
                _isNotReadAdded = true;
                indexGoto++;
            }

            if (!string.IsNullOrEmpty(messageDb.KeyReplyMessage))
            {
                Message msgReply = GetReplyMessage(messageDb);
                if (msgReply != null)
                {
                    messageHeads.Add(msgReply);
                    indexGoto++;
                }
            }

            messageHeads.Add(messageDb);

            try
            {
                IsBusy = true;

                int countMess = Messages.Count;
                for (int i = 0; i < messageHeads.Count; i++)
                {
                    Messages.Insert((countMess + i - 1) < 0 ? 0 : (countMess + i - 1), messageHeads[i]);
                }

                if (messageHeads.Count > 0 && Messages.Count > indexGoto)
                {
                    MessageAdded?.Invoke(Messages.Count - indexGoto, null);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                _listInit = null;
            }

            // Read receipts follow only for AddNow, when the view was visible as the message
            // arrived.
            if (isNow)
            {
                await SendMessagesRead();
            }
        }

        /// <summary>
        /// Deletes a message locally. When forAll is set, it also queues a DELETE operation with
        /// parameter "2" in the same transaction and syncs afterwards. Then the local file is
        /// deleted and the row, with its preview, is removed on the main thread. A busy view model
        /// ignores the call; that check sits outside try, so finally cannot clear another
        /// operation's IsBusy.
        /// </summary>
        public async Task DeleteMessage(Message msg, bool forAll)
        {
            OperationToSend opSend = null;
            bool enTrans = false;
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;

                if (forAll)
                {
                    opSend = new OperationToSend
                    {
                        JsonOperation = string.Empty,
                        ObjectName = "Messages",
                        TypeOperation = "DELETE",
                        KeyMembers = Group.KeyMembers,
                        KeyObject = msg.Key,
                        IdTypeGroup = Group.IdTypeGroup,
                        ParametersToSend = "2"
                    };
                    opSend.SetKey(msg.KeyGroup, _dataService);
                }

                await _dataService.TransactionInit();
                enTrans = true;

                // A returned count above zero triggers the group-list refresh further down.
                int countNew = _dataService.DataServiceMessages.DeleteMessage(msg.Key, TypeGroupViewModel.GetNameTable(msg.IdTypeGroup));

                if (opSend != null)
                {
                    _dataService.Insert<OperationToSend>(opSend);
                }

                _dataService.TransactionCommit();
                enTrans = false;

                // ELIMINAR LA IMAGEN DE LA CARPETA SI CORRESPONDE
                if (!string.IsNullOrEmpty(msg.ImageSourceLocal))
                {
                    // The file is deleted only after commit, so a rolled-back delete keeps it.
                    File.Delete(msg.ImageSourceLocal);
                }

                // ELIMINAR DE LA LISTA DE MENSAJES
                Message mesReply = null;
                if (!string.IsNullOrEmpty(msg.KeyReplyMessage))
                {
                    // The preview index is read now; the removal itself is queued to the main
                    // thread.
                    int index = Messages.IndexOf(msg);
                    if (index > 0)
                    {
                        mesReply = Messages[index - 1];
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        if (mesReply != null)
                        {
                            Messages.Remove(mesReply);
                        }

                        Messages.Remove(msg);
                    }
                    catch (Exception)
                    {
                    }
                });

                if (countNew > 0)
                {
                    GroupNewViewModel.UpdateGroupMessageObj(this, Group.IdTypeGroup, Group.KeyGroup);
                }

                if (opSend != null)
                {
                    await _dataRest.SyncAllLocalAsync(false);
                }

                return;
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "28"));
                return;
            }
            finally
            {
                // enTrans is still true here only when an exception came between TransactionInit
                // and the commit.
                if (enTrans)
                {
                    _dataService.TransactionRollback();
                    enTrans = false;
                }
                IsBusy = false;
            }
        }
        /// <summary>
        /// Static delete that only touches the store: no operation is queued and no file or row is
        /// touched. Returns (0, null) when the key is unknown; otherwise it returns DeleteMessage's
        /// count and the message as it was read before deletion.
        /// </summary>
        public static (int, Message) DeleteMessage2(IDataService ds, string keyMessageToDelete)
        {
            Message msg = ds.DataServiceMessages.GetMessage(keyMessageToDelete);
            if (msg == null)
            {
                return (0, null);
            }

            int countNew = ds.DataServiceMessages.DeleteMessage(msg.Key, TypeGroupViewModel.GetNameTable(msg.IdTypeGroup));

            return (countNew, msg);
        }

        /// <summary>
        /// Checked rows captured when the user confirms forwarding, kept until the group selection
        /// reaches ForwardMessages.
        /// </summary>
        private List<Message> _listMessagesSelected = null;

        /// <summary>
        /// Captures the checked rows and starts group selection through CopyListFolderItems. Fewer
        /// than 1 or more than 10 rows show an error and keep forward mode on. When the returned
        /// text equals the AppResources.Folders string, forward mode ends here; otherwise it lasts
        /// until ForwardMessages runs. Exceptions are logged under code 118.
        /// </summary>
        private async Task ForwardSelectGroups()
        {
            try
            {
                if (_listMessagesSelected != null)
                {
                    _listMessagesSelected.Clear();
                    _listMessagesSelected = null;
                }

                _listMessagesSelected = Messages.Where(m => m.IsForwardChecked).ToList();
                if (_listMessagesSelected.Count < 1)
                {
                    DialogService.MessageSimple(Title, AppResources.MessagesForwardError1);
                    return;
                }

                if (_listMessagesSelected.Count > 10)
                {
                    DialogService.MessageSimple(Title, AppResources.MessagesForwardError2);
                    return;
                }

                string resultForward = await GroupNewViewModel.CopyListFolderItems(null, _listMessagesSelected, Group.IdTypeGroup, Group.KeyGroup);
                if (resultForward == AppResources.Folders)
                {
                    CancelOrActiveForward(false);
                }
            }
            catch (Exception ex)
            {
                _dataService.AddException("118", ex.Message);
            }
        }

        /// <summary>
        /// Handles the chosen groups. It leaves forward mode, then sends each captured message to
        /// each group in order. The current group is sent through this instance with view refresh.
        /// Each other group gets a new view model created here, whose queue this code never
        /// flushes, used only for its send methods. Each send skips its own sync; the first
        /// failure, including a message of an unhandled type, syncs what was stored and stops.
        /// </summary>
        private async void ForwardMessages(IGroupSelectViewModel arg1, List<IGroup> listGroups)
        {
            try
            {
                // The 1-to-10 limit is checked again because this runs from a MessagingCenter
                // notice, separately from the check in ForwardSelectGroups.
                if (_listMessagesSelected == null || _listMessagesSelected.Count < 1 || _listMessagesSelected.Count > 10)
                {
                    return;
                }

                CancelOrActiveForward(false);

                foreach (IGroup group in listGroups)
                {
                    GroupMessagesViewModel vmMessages;
                    bool withWindows;
                    if (group.KeyGroup == Group.KeyGroup)
                    {
                        vmMessages = this;
                        withWindows = true;
                    }
                    else
                    {
                        vmMessages = new GroupMessagesViewModel(group, null);
                        withWindows = false;
                    }

                    foreach (Message messToSend in _listMessagesSelected)
                    {
                        bool resultSend = false;
                        if (messToSend.TypeMessage == MessageEnum.Text)
                        {
                            // The forwarded prefix is added only once. A body that already starts
                            // with it gets only a leading newline, which TextToSend's trimming
                            // removes, so it goes out unchanged.
                            int lenTitle = AppResources.MessageFrowarded.Length;
                            if (messToSend.Body.Length > lenTitle && messToSend.Body.Substring(0, lenTitle) == AppResources.MessageFrowarded)
                            {
                                vmMessages.TextToSend = Environment.NewLine + messToSend.Body;
                            }
                            else
                            {
                                vmMessages.TextToSend = AppResources.MessageFrowarded + Environment.NewLine + messToSend.Body;
                            }

                            resultSend = await vmMessages.SendMessageAsync(withWindows, false);
                        }
                        else if (messToSend.TypeMessage == MessageEnum.Image)
                        {
                            resultSend = await vmMessages.SendImageAsync(messToSend.ImageSourceLocal, MessageEnum.Image, string.Empty, string.Empty, withWindows, false);
                        }
                        else if (messToSend.TypeMessage == MessageEnum.Document)
                        {
                            resultSend = await vmMessages.SendImageAsync(messToSend.ImageSourceLocal, MessageEnum.Document, messToSend.Body, string.Empty, withWindows, false);
                        }
                        else if (messToSend.TypeMessage == MessageEnum.Audio)
                        {
                            resultSend = await vmMessages.SendImageAsync(messToSend.ImageSourceLocal, MessageEnum.Audio, string.Empty, messToSend.VideoSource, withWindows, false);
                        }
                        else if (messToSend.TypeMessage == MessageEnum.Location)
                        {
                            resultSend = await vmMessages.SendImageAsync(string.Empty, MessageEnum.Location, messToSend.Body, messToSend.VideoSource, withWindows, false);
                        }

                        if (!resultSend)
                        {
                            await _dataRest.SyncAllLocalAsync(false);
                            return;
                        }
                    }
                } // end for group

                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends folder items into this conversation by type, refreshing the view for each. It
        /// syncs once at the end, or at the first failure; an item of another type counts as a
        /// failure. Text items get the forwarded prefix the same way ForwardMessages adds it.
        /// </summary>
        public async void ForwardFolderItem(List<FolderItem> listFolderItem)
        {
            try
            {
                foreach (FolderItem item in listFolderItem)
                {
                    bool resultSend = false;

                    if (item.TypeItem == FolderItemEnum.GetFolderItemTextId())
                    {
                        int lenTitle = AppResources.MessageFrowarded.Length;
                        if (item.ItemSource.Length > lenTitle && item.ItemSource.Substring(0, lenTitle) == AppResources.MessageFrowarded)
                        {
                            TextToSend = Environment.NewLine + item.ItemSource;
                        }
                        else 
                        {
                            TextToSend = AppResources.MessageFrowarded + Environment.NewLine + item.ItemSource;
                        }

                        resultSend = await SendMessageAsync(true, false);
                    }
                    else if (item.TypeItem == FolderItemEnum.GetFolderItemImageId())
                    {
                        resultSend = await SendImageAsync(item.ItemSourceLocal, MessageEnum.Image, string.Empty, string.Empty, true, false);
                    }
                    else if (item.TypeItem == FolderItemEnum.GetFolderItemDocumentId())
                    {
                        resultSend = await SendImageAsync(item.ItemSourceLocal, MessageEnum.Document, item.ItemSourceComplement, string.Empty, true, false);
                    }
                    else if (item.TypeItem == FolderItemEnum.GetFolderItemAudioId())
                    {
                        resultSend = await SendImageAsync(item.ItemSourceLocal, MessageEnum.Audio, string.Empty, item.ItemSourceComplement, true, false);
                    }
                    else if (item.TypeItem == FolderItemEnum.GetFolderItemLocationId())
                    {
                        resultSend = await SendImageAsync(string.Empty, MessageEnum.Location, item.ItemSource, item.ItemSourceComplement, true, false);
                    }

                    if (!resultSend)
                    {
                        await _dataRest.SyncAllLocalAsync(false);
                        return;
                    }
                }

                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
                GroupNewViewModel.CleanDirectoryAppGroup();
            }
        }

        /// <summary>
        /// Enters edit mode. A text message puts its body in the box, which keeps _updateMessage
        /// set as long as the body is not empty. A location message opens the location picker with
        /// its key, and the result comes back through SaveLocation.
        /// </summary>
        public async Task UpdateMessage(Message message)
        {
            if (message != null)
            {
                _updateMessage = message;

                if (message.TypeMessage == MessageEnum.Text)
                {
                    TextToSend = message.Body;
                }
                else if (message.TypeMessage == MessageEnum.Location)
                {
                    List<string> listLocation = new List<string>
                    {
                        message.VideoSource
                    };
                    await MessageActionsViewModel.LocationAttachmentAsync(this, listLocation, 0, false, message.Key);
                }
            }
        }

        /// <summary>
        /// Receives a picked location. When keyChanged matches the message being edited, it updates
        /// that message; otherwise it sends a new Location message with a sync.
        /// </summary>
        public async Task SaveLocation(LocationPelican locationPelican, string keyChanged)
        {
            if (_updateMessage != null && keyChanged == _updateMessage.Key)
            {
                _updateMessage.VideoSource = locationPelican.GetLocation();
                // Bypasses the TextToSend setter, so an empty place body doesn't null
                // _updateMessage. SendMessageAsync lets empty text through for a Location edit.
                _textToSend = locationPelican.GetPlaceBody();
                await SendMessageAsync(true, true);
            }
            else 
            {
                await SendImageAsync(string.Empty, MessageEnum.Location, locationPelican.GetPlaceBody(), locationPelican.GetLocation(), true, true);
            }
        }

        /// <summary>
        /// Keeps Group current after an Update of this group, matched on keyGroup2, by copying the
        /// stored object into the existing one. This covers normal groups, meetings and folders;
        /// other types, and records the store doesn't return, leave it unchanged.
        /// </summary>
        private void OperationGroupObj(object objSend, (string keyGroup, string keyGroup2, GroupTypeOperation operationNew) operationInfo)
        {
            if (Group != null && operationInfo.operationNew == GroupTypeOperation.Update && Group.KeyGroup == operationInfo.keyGroup2)
            {
                if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    Group group = _dataService.DataServiceGroups.GetGroup(Group.KeyGroup);
                    if (group != null)
                    {
                        (Group as Group).CopyData(group);
                        return;
                    }
                }
                else if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    Meeting meeting = _dataService.DataServiceGroups.GetMeeting(Group.KeyGroup);
                    if (meeting != null)
                    {
                        (Group as Meeting).CopyData(meeting, false);
                        return;
                    }
                }
                else if (Group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    Folder group = _dataService.DataServiceGroups.GetFolder(Group.KeyGroup);
                    if (group != null)
                    {
                        (Group as Folder).CopyData(group, false);
                    }
                }
            }
        }

        /// <summary>
        /// Raised with the tab index as the sender argument and null args; OpenFolders passes 3.
        /// </summary>
        public event EventHandler TabChangedEvent;

        public void OpenFolders()
        {
            TabChangedEvent?.Invoke(3, null);
        }

        /// <summary>
        /// Handles a tap on a row's content. Images open the viewer, documents open through
        /// OpenDocument, and text with a link recognised by HasLink goes to ProcessLink. Anything
        /// else falls back to the row action menu. Exceptions are swallowed.
        /// </summary>
        private async Task MessageActionAsync(Message message)
        {
            try 
            {
                if (message == null)
                {
                    return;
                }

                if (message.TypeMessage == MessageEnum.Image)
                {
                    await _messagesActions.ViewContent(message);
                    return;
                }

                if (message.TypeMessage == MessageEnum.Document)
                {
                    await MessageActionsViewModel.OpenDocument(message.ImageSourceLocal, "Pelican");
                    return;
                }

                if (message.TypeMessage == MessageEnum.Text && MessageActionsViewModel.HasLink(message.Link).Item1)
                {
                    await _messagesActions.ProcessLink(message);
                    return;
                }

                await _messagesActions.ProcessActionMessage(message);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// async void because it is a MessagingCenter callback; SendImageAsync reports its own
        /// errors.
        /// </summary>
        private async void ImageSelected(LibraryViewModel sender, string image)
        {
            await SendImageAsync(image, MessageEnum.Image, string.Empty, string.Empty, true, true);
        }

        /// <summary>
        /// Fetches the next older page at offset _countMessagesLoaded and inserts it at the top.
        /// The extra rows are built with _dateTimeLast reset to MinValue, so the page opens with
        /// its own date header. The value is restored afterwards, so live inserts still compare
        /// with the newest day. The page gets no load-more label or trailing label.
        /// </summary>
        private void LoadMoreMessages()
        {
            (List<Message>, int) listEnd;
            if (IsBusy)
            {
                return;
            }
            try
            {
                IsBusy = true;

                List<Message> listAux = _dataService.DataServiceMessages.GetMessages(Group.KeyGroup, LIMIT_MESSAGES_LOADEXT, _countMessagesLoaded);
                _countMessagesLoaded = listAux.Count + _countMessagesLoaded;
                foreach (Message messageAux in listAux)
                {
                    SetMessageProperties(messageAux);
                }

                DateTime dateConvert = _dateTimeLast;
                _dateTimeLast = DateTime.MinValue;
                listEnd = GetListWithHeads(listAux, true);
                _dateTimeLast = dateConvert;

                // INSERTAR MENSAJES
                Device.BeginInvokeOnMainThread(() =>
                {
                    int indexStart = 0;
                    // When every message is now loaded, the load-more label at index 0 is removed
                    // and rows start at 0; otherwise they go after it, starting at 1.
                    if (_countMessages <= _countMessagesLoaded)
                    {
                        Messages.RemoveAt(0);
                        indexStart = 0;
                    }
                    else 
                    {
                        indexStart = 1;
                    }

                    // Removes the first header already on screen whose text matches the page's
                    // last header, because that day continues into the existing rows. Example with
                    // 55 stored and all loaded: a page of Date D1, two messages, Date D2 and two
                    // messages fills 0 to 5, and the search from 6 drops the old D2 header.
                    string lastDate = string.Empty;
                    foreach (Message messageAux in listEnd.Item1)
                    {
                        Messages.Insert(indexStart, messageAux);
                        indexStart++;
                        if (messageAux.TypeMessage == MessageEnum.Date)
                        {
                            lastDate = messageAux.Body;
                        }
                    }

                    for (int i = listEnd.Item1.Count; i < Messages.Count; i++)
                    {
                        if (Messages[i].TypeMessage == MessageEnum.Date)
                        {
                            if (Messages[i].Body == lastDate)
                            {
                                Messages.RemoveAt(i);
                                break;
                            }
                        }
                    }

                    IsBusy = false;
                    // Index 0 is the first of the newly inserted rows.
                    MessageAdded?.Invoke(0, null);
                });
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Group.Name, string.Format(AppResources.ErrorMessage, "27"));
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Considers only rows already loaded into Messages.
        /// </summary>
        public bool HasImages()
        {
            return Messages.Where(m =>
            m.TypeMessage == MessageEnum.Image
            ).Count() > 0;
        }
    }
}
