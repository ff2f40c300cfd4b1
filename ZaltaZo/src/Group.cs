/*
 * Models a chat group or channel that is stored as a row of the SQLite "Groups" table, serialized
 * to JSON, and bound to Xamarin.Forms views through the change notifications of ObservableObject.
 * Properties marked JsonIgnore are kept in the local database but left out of JSON, and those also
 * marked Ignore are not stored at all and only hold display state. Several setters update related
 * values, so changing Name, IsPublic, OnlyAdminCanWrite, Accepted, Themes2 or LastMessage also
 * refreshes a derived property. SetThemes and SetThemesInterface convert between the four editable
 * Theme slots and the stored Themes and Themes2 strings. CopyData and CopyDataKey refresh an
 * existing instance in place from another Group.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace ZaltaZo
{
    [Table("Groups")]
    public class Group : ObservableObject, IGroup, ISelected
    {
        [JsonIgnore]
        public const string NameTable = "Groups";

        private string _name = string.Empty;
        private string _description = string.Empty;
        private bool _onlyAdminCanWrite;
        private bool _membershipListIsPrivate;
        private bool _isPublic;
        /// <summary>
        /// Starts true, and the IsPublic setter sets it back to true whenever a group is made
        /// private.
        /// </summary>
        private bool _needAcceptance = true;
        private int _typeGroup = 1;
        private string _themes = string.Empty;
        private string _themes2 = string.Empty;
        private string _institution = string.Empty;
        private string _createdBy = string.Empty;
        private DateTime? _whenCreated;
        private string _nameToSearch = string.Empty;
        private string _keyMessage = string.Empty;
        /// <summary>
        /// Starts true, so a new instance shows an empty AcceptedText until it is marked as not
        /// accepted.
        /// </summary>
        private bool _accepted = true;
        private bool _acceptedNotAlert;
        private DateTime _acceptedDateAlert = DateTime.Today;
        private int _countMessagesNew;
        private string _stateMessage = string.Empty;
        private DateTime? _dateLastMessage;
        private string _lastMessage = string.Empty;
        private int _stateGroup;
        private string _topicPersonalIds = string.Empty;
        private bool _sendMessages = true;
        private bool _sendFolders = true;
        private bool _sendMeetings = true;
        private string _dateLastMessageText = string.Empty;
        private string _photGroupLocal = string.Empty;
        /// <summary>
        /// These two flags are strings rather than bools; the summaries on IsSelected and
        /// IsSelectedItem describe the values "1" and "2".
        /// </summary>
        private string _isSelected = "1";
        private string _isSelectedItem = "1";
        private DateTime _whenDay;
        private bool _isChecked;
        private string _topicPersonalText = string.Empty;
        private string _keyGroupCode = string.Empty;
        private string _theme1 = string.Empty;
        private string _theme2 = string.Empty;
        private string _theme3 = string.Empty;
        private string _theme4 = string.Empty;

        /// <summary>
        /// Builds a group key from the installation code, the literal "_g" and the text that
        /// NumberText.NextId produces for keyNum.
        /// </summary>
        public static string FormatKey(string codInstallation, long keyNum)
        {
            return codInstallation + "_g" + NumberText.NextId(keyNum);
        }

        /// <summary>
        /// Splits a key on '_' and drops the first character of the second part before parsing it,
        /// so "ab_g15" gives ("ab", 15). A null, empty or underscore-free key gives (string.Empty,
        /// 0). Convert.ToInt64 throws if the remaining text is not numeric.
        /// </summary>
        public static (string Installation, long Key) GetInstallation(string keyGroup)
        {
            if (string.IsNullOrEmpty(keyGroup))
                return (string.Empty, 0);
            string[] items = keyGroup.Split('_');
            if (items != null && items.Length > 1)
            {
                // Only the first two parts are read, and any later underscore-separated parts are
                // ignored.
                return (items[0], Convert.ToInt64(items[1].Substring(1)));
            }
            else
            {
                return (string.Empty, 0);
            }
        }
        public string IdTypeGroup { get; set; } // owner idGroup

        [PrimaryKey]
        public string KeyGroup { get; set; } // GUID for group

        public string KeyMembers { get; set; } // GUID for group Members
        public string PhotoGroup { get; set; } // name of file photo

        [JsonIgnore]
        public bool IsDeletedFromServer { get; set; } //only server

        public string Name
        {
            get => _name;
            set
            {
                // The guard compares the untrimmed value, so a padded copy of the current name
                // still gets through and NameToSearch is computed again.
                if (_name != value)
                {
                    // A null name is stored as an empty string, which keeps _name non-null for the
                    // search-text call below.
                    var val = value == null ? string.Empty : value.Trim();
                    SetProperty(ref _name, val); // don't not ToLower to using IndexOf
                    NameToSearch = _name.GetDescriptionToLower();
                }
            }
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public bool OnlyAdminCanWrite
        {
            get => _onlyAdminCanWrite;
            set
            {
                // The notification for IsMessageEnabled is sent only on a real change, because
                // that property is computed from this flag.
                if (_onlyAdminCanWrite != value)
                {
                    SetProperty(ref _onlyAdminCanWrite, value);

                    SetNotifyIsMessageEnabled();
                }
            }
        }

        public bool MembershipListIsPrivate
        {
            get => _membershipListIsPrivate;
            set
            {
                SetProperty(ref _membershipListIsPrivate, value);
            }
        }

        /// <summary>
        /// Indicates that this is the Member group
        /// You can't change it the user or the administrator
        /// But you can be changed in other device Administrator, then we send messages "You are not more administrator"
        /// When you click it the click please process the selection of the member
        /// </summary>
        public bool IsPersonalGroup { get; set; }

        public bool IsPublic
        {
            get => _isPublic;
            set
            {
                if (_isPublic != value)
                {
                    SetProperty(ref _isPublic, value);

                    // Making a group private forces acceptance on. Making it public leaves
                    // NeedAcceptance unchanged, so a caller that wants it off must set it
                    // afterwards.
                    if (!value)
                    {
                        NeedAcceptance = true;
                    }
                }
            }
        }

        public bool NeedAcceptance
        {
            get => _needAcceptance;
            set => SetProperty(ref _needAcceptance, value); // public aceptance, used as sign out (Channel)
        }

        public int TypeGroup
        {
            get => _typeGroup;
            set => SetProperty(ref _typeGroup, value); // 1 - Group chat, 2 - channel
        }

        public string Themes
        {
            get => _themes;
            set => SetProperty(ref _themes, value);
        }

        /// <summary>
        /// Show into LastMessage
        /// Only for TypeGroup = 2
        /// </summary>
        public string Themes2
        {
            get => _themes2;
            set
            {
                // Channels show Themes2 in the list line through LastMessageUpdated, so only they
                // need the extra notification here.
                if (value != _themes2)
                {
                    SetProperty(ref _themes2, value);
                    if (TypeGroup == 2)
                        LastMessageUpdatedNotify();
                }
            }
        }

        public string Institution
        {
            get => _institution;
            set => SetProperty(ref _institution, value);
        }

        public string CreatedBy
        {
            get => _createdBy;
            set => SetChange(ref _createdBy, value);
        }

        public DateTime? WhenCreated
        {
            get => _whenCreated;
            set => SetProperty(ref _whenCreated, value);
        }

        /// <summary>
        /// Kept in SQLite but not in JSON, and rebuilt from Name whenever Name changes.
        /// </summary>
        [JsonIgnore]
        public string NameToSearch
        {
            get => _nameToSearch;
            set => SetChange(ref _nameToSearch, value);
        }

        [JsonIgnore]
        public string KeyMessage
        {
            get => _keyMessage;
            set => SetChange(ref _keyMessage, value);
        }

        [JsonIgnore]
        public bool Accepted
        {
            get => _accepted;
            set
            {
                if (value != _accepted)
                {
                    // AcceptedText depends on this flag, so its binding is refreshed along with
                    // it.
                    SetPropertyInterface(ref _accepted, value);
                    NotifyPropertyChanged(nameof(AcceptedText));
                }
            }
        }

        [JsonIgnore]
        public DateTime AcceptedDateAlert
        {
            get => _acceptedDateAlert;
            set => SetPropertyInterface(ref _acceptedDateAlert, value);
        }

        [JsonIgnore]
        public bool AcceptedNotAlert
        {
            get => _acceptedNotAlert;
            set => SetPropertyInterface(ref _acceptedNotAlert, value);
        }

        [JsonIgnore]
        public int CountMessagesNew
        {
            get => _countMessagesNew;
            set => SetPropertyInterface(ref _countMessagesNew, value);
        }

        [JsonIgnore]
        public string StateMessage
        {
            get => _stateMessage;
            set => SetPropertyInterface(ref _stateMessage, value);
        }

        /// <summary>
        /// Indexed creates a SQLite index on this column. JsonIgnore keeps it out of the JSON
        /// payload.
        /// </summary>
        [JsonIgnore, Indexed]
        public DateTime? DateLastMessage
        {
            get => _dateLastMessage;
            set => SetPropertyInterface(ref _dateLastMessage, value);
        }

        [JsonIgnore]
        public string LastMessage
        {
            get => _lastMessage;
            set
            {
                if (value != _lastMessage)
                {
                    SetPropertyInterface(ref _lastMessage, value);

                    // For channels the list line shows Themes2 instead, so a new message does not
                    // change what they display.
                    if (TypeGroup != 2)
                        LastMessageUpdatedNotify(); // Channel show Themes2
                }
            }
        }

        [JsonIgnore]
        public int StateGroup
        {
            get => _stateGroup;
            set => SetPropertyInterface(ref _stateGroup, value);
        }

        [JsonIgnore]
        public string TopicPersonalIds
        {
            get => _topicPersonalIds;
            set => SetChangeLocal(ref _topicPersonalIds, value);
        }

        [JsonIgnore]
        public bool SendMessages
        {
            get => _sendMessages;
            set => SetPropertyInterface(ref _sendMessages, value);
        }

        [JsonIgnore]
        public bool SendFolders
        {
            get => _sendFolders;
            set => SetPropertyInterface(ref _sendFolders, value);
        }

        [JsonIgnore]
        public bool SendMeetings
        {
            get => _sendMeetings;
            set => SetPropertyInterface(ref _sendMeetings, value);
        }

        [JsonIgnore, Ignore]
        public string DateLastMessageText
        {
            get
            {
                // Channels always display the subscription resource text, and the stored value is
                // returned only for other group types.
                if (TypeGroup == 2)
                    return AppResources.Subscription;
                return _dateLastMessageText;
            }
            set => SetPropertyInterface(ref _dateLastMessageText, value);
        }

        [JsonIgnore, Ignore]
        public string PhotoGroupLocal
        {
            get => _photGroupLocal;
            set => SetPropertyInterface(ref _photGroupLocal, value);
        }

        /// <summary>
        /// Verify the no exist file and assigns default value
        /// </summary>
        /// <param name="reinit"></param>
        public void AssignPhotoGroupLocal(bool reinit)
        {
            if (reinit)
                PhotoGroupLocal = string.Empty;
            // A named photo is looked up in the images directory. A missing file falls back to the
            // default image for the type, either channel or group.
            if (!string.IsNullOrEmpty(PhotoGroup))
            {
                PhotoGroupLocal = Path.Combine(GroupNewViewModel.DirectoryImages(), PhotoGroup);
                if (!File.Exists(PhotoGroupLocal))
                {
                    if (TypeGroup == 2)
                        PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_CHANNEL;
                    else
                        PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT;
                }
            }
            else //Default value when no Photo
            {
                // Without a photo, a personal group takes precedence over the channel type when
                // choosing a default image.
                if (IsPersonalGroup)
                {
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_PRIVATE;
                }
                else if (TypeGroup == 2)
                {
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_CHANNEL;
                }
                else
                {
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT;
                }
            }
        }

        /// <summary>
        /// IsSelected binding = 1 or 2, for trigger and change the value
        /// </summary>
        [JsonIgnore, Ignore]
        public string IsSelected
        {
            get => _isSelected;
            set => SetPropertyInterface(ref _isSelected, value);
        }

        /// <summary>
        /// IsSelected binding = 1 or 2, for trigger and change the value
        /// </summary>
        [JsonIgnore, Ignore]
        public string IsSelectedItem
        {
            get => _isSelectedItem;
            set => SetPropertyInterface(ref _isSelectedItem, value);
        }

        [JsonIgnore, Ignore]
        public DateTime WhenDay
        {
            get => _whenDay;
            set => SetPropertyInterface(ref _whenDay, value);
        }

        [JsonIgnore, Ignore]
        public string IdTypeGroupWithSubType
        {
            get
            {
                // Channels get a "_2" suffix, so an IdTypeGroup of "abc" yields "abc_2". Other
                // types return IdTypeGroup unchanged.
                if (TypeGroup == 2)
                {
                    return IdTypeGroup + "_2";
                }

                return IdTypeGroup;
            }
        }

        /// <summary>
        /// Only when TypeGroup == 1
        /// If TypeGroup == 1,
        ///  GroupPageByChannel: Allow to get messages
        ///  GroupPageGroupsList: Allow add to Folder
        /// </summary>
        [JsonIgnore, Ignore]
        public bool IsChecked
        {
            get => _isChecked;
            set => SetPropertyInterface(ref _isChecked, value);
        }

        /// <summary>
        /// Binding to a text into topics list
        /// </summary>
        [JsonIgnore, Ignore]
        public string TopicPersonalText
        {
            get => _topicPersonalText;
            set => SetPropertyInterface(ref _topicPersonalText, value);
        }

        [JsonIgnore, Ignore]
        public bool IsMessageEnabled
        {
            // Computed on every read with no cached value, so a binding sees a new result only
            // after SetNotifyIsMessageEnabled raises the change.
            get
            {
                if (IsDeletedFromServer)
                    return false;
                if (OnlyAdminCanWrite)
                {
                    // Admin-only groups allow writing only when the admin key stored for
                    // KeyMembers equals the current user's key. This makes a data-service lookup
                    // on each read.
                    var isAdmin = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser;
                    if (isAdmin)
                        return true;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Binding of KeyGroup in where Sent to...
        /// </summary>
        [JsonIgnore, Ignore]
        public string KeyGroupCode
        {
            get
            {
                // Filled lazily on the first read and cached in the field without a notification.
                // After that, a change to KeyGroup is not reflected unless the setter is called,
                // as CopyDataKey does.
                if (string.IsNullOrEmpty(_keyGroupCode))
                {
                    // A group without a key yet shows the resource text for a subscription
                    // assigned on creation.
                    if (string.IsNullOrEmpty(KeyGroup))
                        _keyGroupCode = AppResources.SubscriptionAssignedOnCreation;
                    else
                        _keyGroupCode = KeyGroup;
                }
                return _keyGroupCode;
            }
            set => SetPropertyInterface(ref _keyGroupCode, value);
        }

        [JsonIgnore, Ignore]
        public string AcceptedText
        {
            get
            {
                // Accepted groups show no label. A channel whose member record for the current
                // user has StateAccepted "4" shows the waiting text, and every other unaccepted
                // case shows the invitation text.
                if (Accepted == false)
                {
                    // TypeGroup Channel and StateAccepted = 4, Waiting
                    if (TypeGroup == 2)
                    {
                        var groupMember = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroupMember(KeyMembers, AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);
                        if (groupMember != null)
                        {
                            if (groupMember.StateAccepted == "4")
                                return AppResources.MemberWaiting;
                            return AppResources.Invitation;
                        }
                        else
                        {
                            return AppResources.Invitation;
                        }
                    }
                    else
                    {
                        return AppResources.Invitation;
                    }
                }
                return string.Empty;
            }

        }

        [JsonIgnore, Ignore]
        public string Theme1
        {
            get => _theme1;
            set => SetPropertyInterface(ref _theme1, value);
        }

        [JsonIgnore, Ignore]
        public string Theme2
        {
            get => _theme2;
            set => SetPropertyInterface(ref _theme2, value);
        }

        [JsonIgnore, Ignore]
        public string Theme3
        {
            get => _theme3;
            set => SetPropertyInterface(ref _theme3, value);
        }

        [JsonIgnore, Ignore]
        public string Theme4
        {
            get => _theme4;
            set => SetPropertyInterface(ref _theme4, value);
        }

        /// <summary>
        /// Only for GroupPageGroupsList
        /// Apply to TypeGroup == 2 Themes2 or TypeGroup <> 2 LastMessage
        /// </summary>
        [JsonIgnore, Ignore]
        public string LastMessageUpdated
        {
            // Chooses the list line by type: channels show their theme summary and other groups
            // show their last message. LastMessageUpdatedNotify refreshes it from both source
            // setters.
            get
            {
                if (TypeGroup == 2)
                    return Themes2;
                return LastMessage;
            }
        }

        public void LastMessageUpdatedNotify()
        {
            NotifyPropertyChanged(nameof(LastMessageUpdated));
        }

        /// <summary>
        /// Splits a theme on single spaces and uses the trimmed, lower-cased word as the dictionary
        /// key, so repeats in any casing are skipped and the first spelling is kept as the value.
        /// For example, "Math" and then "math club" add the keys math and club.
        /// </summary>
        private void AddTheme(Dictionary<string, string> list, string theme)
        {
            if (string.IsNullOrEmpty(theme))
                return;
            if (string.IsNullOrEmpty(theme.Trim()))
                return;
            var items = theme.Trim().Split(" ");
            foreach (var item in items)
            {
                if (!list.ContainsKey(item.Trim().ToLower()))
                {
                    list.Add(item.Trim().ToLower(), item.Trim());
                }
            }
        }

        /// <summary>
        /// Themes is used in for Search
        /// Themes2 is used in LastMessage for channel
        /// </summary>
        public void SetThemes()
        {
            // Words from the four theme slots come first and then words from Name. Themes receives
            // only the lower-cased keys joined with commas without spaces, in the dictionary's
            // enumeration order.
            Dictionary<string, string> list = new Dictionary<string, string>();
            AddTheme(list, Theme1);
            AddTheme(list, Theme2);
            AddTheme(list, Theme3);
            AddTheme(list, Theme4);
            AddTheme(list, Name);

            string itemTheme = string.Empty;
            string separator = string.Empty;
            foreach (var item in list)
            {
                itemTheme += separator + item.Key;
                separator = ",";
            }
            Themes = itemTheme;

            //New field no Sqlite
            itemTheme = string.Empty;
            // Themes2 holds the whole trimmed non-blank slots joined with ", ", leaving out Name.
            // Theme1 " Art ", an empty Theme2 and Theme3 "Music" give "Art, Music".
            separator = string.Empty;
            if (!string.IsNullOrEmpty(Theme1) && !string.IsNullOrEmpty(Theme1.Trim()))
            {
                itemTheme += separator + Theme1.Trim();
                separator = ", ";
            }
            if (!string.IsNullOrEmpty(Theme2) && !string.IsNullOrEmpty(Theme2.Trim()))
            {
                itemTheme += separator + Theme2.Trim();
                separator = ", ";
            }
            if (!string.IsNullOrEmpty(Theme3) && !string.IsNullOrEmpty(Theme3.Trim()))
            {
                itemTheme += separator + Theme3.Trim();
                separator = ", ";
            }
            if (!string.IsNullOrEmpty(Theme4) && !string.IsNullOrEmpty(Theme4.Trim()))
            {
                itemTheme += separator + Theme4.Trim();
                separator = ", ";
            }

            // Assigning through the property raises the channel list-line notification when the
            // text changes.
            Themes2 = itemTheme;
        }

        public void SetThemesInterface()
        {
            // All four slots are cleared first, so an empty Themes2 leaves no stale theme text
            // behind.
            Theme1 = string.Empty;
            Theme2 = string.Empty;
            Theme3 = string.Empty;
            Theme4 = string.Empty;
            if (!string.IsNullOrEmpty(Themes2))
            {
                // Each comma-separated part fills one slot after trimming, so "Art, Music" becomes
                // Theme1 "Art" and Theme2 "Music". A theme that itself contains a comma comes back
                // split across two slots.
                string[] items = Themes2.Split(',');
                if (items != null && items.Length > 0)
                {
                    // Slots beyond the number of parts stay empty.
                    // More than four parts are ignored.
                    if (items.Length > 0)
                        Theme1 = items[0].Trim();
                    if (items.Length > 1)
                        Theme2 = items[1].Trim();
                    if (items.Length > 2)
                        Theme3 = items[2].Trim();
                    if (items.Length > 3)
                        Theme4 = items[3].Trim();
                }
            }
        }

        public void AcceptedTextNotify()
        {
            NotifyPropertyChanged(nameof(AcceptedText));
        }

        public void SetNotifyIsMessageEnabled()
        {
            NotifyPropertyChanged(nameof(IsMessageEnabled));
        }

        public void CopyData(Group groupNew)
        {
            // Setting Name through its property also rebuilds NameToSearch for the copied name.
            this.Name = groupNew.Name;
            this.Description = groupNew.Description;
            this.PhotoGroup = groupNew.PhotoGroup;
            this.StateGroup = groupNew.StateGroup;

            this.IsDeletedFromServer = groupNew.IsDeletedFromServer;
            this.MembershipListIsPrivate = groupNew.MembershipListIsPrivate;
            this.OnlyAdminCanWrite = groupNew.OnlyAdminCanWrite;

            // IsPublic is copied before NeedAcceptance, because making the group private forces
            // acceptance on. The later copy then restores the source's actual NeedAcceptance
            // value.
            this.IsPublic = groupNew.IsPublic;
            this.NeedAcceptance = groupNew.NeedAcceptance;
            // TypeGroup is copied before Themes2 and before the photo is resolved, because both
            // Themes2 and AssignPhotoGroupLocal check the type.
            this.TypeGroup = groupNew.TypeGroup;
            this.SendFolders = groupNew.SendFolders;
            this.SendMeetings = groupNew.SendMeetings;
            this.SendMessages = groupNew.SendMessages;
            this.TopicPersonalIds = groupNew.TopicPersonalIds;
            // The display text is rebuilt from the topic ids that were just copied, not from
            // groupNew's own text.
            this.TopicPersonalText = TopicsViewModel.GetTexts(this.TopicPersonalIds);
            this.Themes = groupNew.Themes;
            this.Themes2 = groupNew.Themes2;
            // The Theme slots are rebuilt from the copied Themes2, and the local photo path is
            // resolved again from the new PhotoGroup. Keys are not copied here; CopyDataKey
            // handles them.
            SetThemesInterface();
            AssignPhotoGroupLocal(true);
        }

        public void CopyDataKey(Group groupNew)
        {
            this.IdTypeGroup = groupNew.IdTypeGroup; // owner IdGroup
            this.KeyGroup = groupNew.KeyGroup;
            this.KeyMembers = groupNew.KeyMembers;
            // Setting KeyGroupCode directly replaces the lazily cached display code, which would
            // otherwise keep showing the previous key.
            this.KeyGroupCode = groupNew.KeyGroup;
        }

    }
}
