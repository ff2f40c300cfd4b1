/*
 * Holds one meeting or channel as a SQLite row in the Meetings table and as a JSON object,
 * together with display state for binding. Synced fields come first. Properties marked JsonIgnore
 * stay local, and those also marked SQLite.Ignore are never stored and are filled for the screen,
 * mostly by CopyData, which copies another Meeting's synced fields and derives texts from them.
 * Some getters compute on every read: AcceptedText and IsMessageEnabled query
 * AppShellViewModel.DatabaseInstance for the current user's membership, and DaysLeft compares
 * WhenDateTime with today. The setters of WhenDateTime, StateMeeting, Accepted, CountAccepted and
 * OnlyAdminCanWrite raise change notices for those computed properties by name, so bound views
 * refresh.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    [SQLite.Table("Meetings")]
    public class Meeting : ObservableObject, IGroup, ISelected
    {
        [JsonIgnore]
        public const string NameTable = "Meetings";
        /// <summary>
        /// Builds a group key from the installation code, the literal "_g" and NumberText.NextId's
        /// text for keyNum, so the installation code leads every key made here; the result is meant
        /// for KeyGroup, the primary key.
        /// </summary>
        public static string FormatKey(string codInstallation, long keyNum)
        {
            return codInstallation + "_g" + NumberText.NextId(keyNum);
        }

        /// <summary>
        /// Defaults to the empty string rather than null, so a meeting with no parent never holds a
        /// null key.
        /// </summary>
        public string KeyGroupParent { get; set; } = string.Empty;

        public string IdTypeGroup { get; set; }

        /// <summary>
        /// Primary key of the Meetings table; CopyDataKey copies it together with IdTypeGroup and
        /// KeyMembers, while CopyData leaves it alone.
        /// </summary>
        [SQLite.PrimaryKey]
        public string KeyGroup { get; set; }

        /// <summary>
        /// Key passed to DataServiceGroups by AcceptedText and IsMessageEnabled to find the current
        /// user's GroupMember row and the admin.
        /// </summary>
        public string KeyMembers { get; set; }

        private string _name = string.Empty;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The check compares the raw incoming value, so stored "Team" and incoming "Team "
                // pass it; the trimmed result is again "Team" and NameToSearch is simply
                // recomputed from the same name.
                if (_name != value)
                {
                    SetProperty(ref _name, value == null ? string.Empty : value.Trim(), "Name");
                    // NameToSearch is derived from the trimmed name through
                    // FuncUtil.GetDescriptionToLower, so it changes only when Name does or when
                    // its own setter is used.
                    NameToSearch = FuncUtil.GetDescriptionToLower(_name);
                }
            }
        }


        private string _description = string.Empty;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Unlike Name, Place and Address, the description is passed through untrimmed and
                // null is not replaced.
                SetProperty(ref _description, value, "Description");
            }
        }

        public string PhotoGroup { get; set; }

        private DateTime? _whenDateTime;
        public DateTime? WhenDateTime
        {
            get
            {
                return _whenDateTime;
            }
            set
            {
                if (_whenDateTime != value)
                {
                    SetProperty(ref _whenDateTime, value, "WhenDateTime");
                    // DaysLeft is computed from WhenDateTime, so its binding is told to re-read as
                    // well.
                    NotifyPropertyChanged("DaysLeft");
                }
            }
        }

        private string _duration = string.Empty;
        public string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // Goes through SetChange with no property name, unlike the SetProperty setters
                // around it; DurationText is the bound text and is set separately in CopyData.
                SetChange(ref _duration, value);
            }
        }

        /// <summary>
        /// Starts at the confirmed state id, while StateMeetingText starts at the proposed text
        /// until CopyData sets both from the same copied state.
        /// </summary>
        private string _stateMeeting = StateMeetingEnum.GetStateConfirmedId();
        public string StateMeeting
        {
            get
            {
                return _stateMeeting;
            }
            set
            {
                if (_stateMeeting != value)
                {
                    SetProperty(ref _stateMeeting, value, "StateMeeting");
                    // Cancelled and finished states make DaysLeft return empty or the deleted
                    // text, so a state change must refresh it.
                    NotifyPropertyChanged("DaysLeft");
                }
            }
        }

        private string _place = string.Empty;
        public string Place
        {
            get
            {
                return _place;
            }
            set
            {
                // Null and empty both become empty and anything else is trimmed, so "  Hall " is
                // stored as "Hall".
                SetProperty(ref _place, string.IsNullOrEmpty(value) ? string.Empty : value.Trim(), "Place");
            }
        }

        private string _address = string.Empty;
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, string.IsNullOrEmpty(value) ? string.Empty : value.Trim(), "Address");
            }
        }
        /// <summary>
        /// Plain auto-property: it starts true and raises no change notice.
        /// </summary>
        public bool NeedAcceptance { get; set; } = true;

        private DateTime? _whenIsWasArchived;
        public DateTime? WhenIsWasArchived
        {
            get
            {
                return _whenIsWasArchived;
            }
            set
            {
                SetChange(ref _whenIsWasArchived, value);
            }
        }

        private bool _onlyAdminCanWrite = false;
        public bool OnlyAdminCanWrite
        {
            get
            {
                return _onlyAdminCanWrite;
            }
            set
            {
                if (_onlyAdminCanWrite != value)
                {
                    SetProperty(ref _onlyAdminCanWrite, value, "OnlyAdminCanWrite");
                    // IsMessageEnabled reads OnlyAdminCanWrite, so its binding is refreshed
                    // whenever the flag actually changes.
                    SetNotifyIsMessageEnabled();
                }
            }
        }

        private bool _membershipListIsPrivate = false;
        public bool MembershipListIsPrivate
        {
            get
            {
                return _membershipListIsPrivate;
            }
            set
            {
                SetProperty(ref _membershipListIsPrivate, value, "MembershipListIsPrivate");
            }
        }
        public bool IsPublic { get; set; } = false;

        /// <summary>
        /// Starts at 1; the value 2 is the case IsChannel reports, and it selects the channel
        /// default images and the "_2" suffix in IdTypeGroupWithSubType.
        /// </summary>
        private int _typeGroup = 1;
        public int TypeGroup
        {
            get
            {
                return _typeGroup;
            }
            set
            {
                SetProperty(ref _typeGroup, value, "TypeGroup");
            }
        }

        private string _createdBy = string.Empty;
        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                SetChange(ref _createdBy, value);
            }
        }

        private DateTime? _whenCreated;
        public DateTime? WhenCreated
        {
            get
            {
                return _whenCreated;
            }
            set
            {
                SetProperty(ref _whenCreated, value, "WhenCreated");
            }
        }

        private string _nameToSearch = string.Empty;
        /// <summary>
        /// From here on, JsonIgnore properties are kept in the local table but left out of JSON;
        /// those that also carry SQLite.Ignore are display-only and are never stored.
        /// </summary>
        [JsonIgnore]
        public string NameToSearch
        {
            get
            {
                return _nameToSearch;
            }
            set
            {
                SetChange(ref _nameToSearch, value);
            }
        }

        private string _keyMessage = string.Empty;
        [JsonIgnore]
        public string KeyMessage
        {
            get
            {
                return _keyMessage;
            }
            set
            {
                SetChange(ref _keyMessage, value);
            }
        }

        private bool _accepted = true;
        /// <summary>
        /// Starts true, so a newly built Meeting shows its real date and place in CopyData until
        /// something marks it as an unaccepted invitation.
        /// </summary>
        [JsonIgnore]
        public bool Accepted
        {
            get
            {
                return _accepted;
            }
            set
            {
                if (_accepted != value)
                {
                    SetPropertyInterface(ref _accepted, value, "Accepted");
                    NotifyPropertyChanged("AcceptedText");
                }
            }
        }

        private DateTime _acceptedDateAlert = DateTime.Today;
        [JsonIgnore]
        public DateTime AcceptedDateAlert
        {
            get
            {
                return _acceptedDateAlert;
            }
            set
            {
                SetPropertyInterface(ref _acceptedDateAlert, value, "AcceptedDateAlert");
            }
        }

        private bool _acceptedNotAlert = false;
        [JsonIgnore]
        public bool AcceptedNotAlert
        {
            get
            {
                return _acceptedNotAlert;
            }
            set
            {
                SetPropertyInterface(ref _acceptedNotAlert, value, "AcceptedNotAlert");
            }
        }

        private int _countMessagesNew = 0;
        [JsonIgnore]
        public int CountMessagesNew
        {
            get
            {
                return _countMessagesNew;
            }
            set
            {
                SetPropertyInterface(ref _countMessagesNew, value, "CountMessagesNew");
            }
        }

        private string _stateMessage = string.Empty;
        [JsonIgnore]
        public string StateMessage
        {
            get
            {
                return _stateMessage;
            }
            set
            {
                SetPropertyInterface(ref _stateMessage, value, "StateMessage");
            }
        }


        private DateTime? _dateLastMessage = null;
        [JsonIgnore]
        [SQLite.Indexed]
        public DateTime? DateLastMessage
        {
            get
            {
                return _dateLastMessage;
            }
            set
            {
                SetPropertyInterface(ref _dateLastMessage, value, "DateLastMessage");
            }
        }

        private string _lastMessage = string.Empty;
        [JsonIgnore]
        public string LastMessage
        {
            get
            {
                return _lastMessage;
            }
            set
            {
                SetPropertyInterface(ref _lastMessage, value, "LastMessage");
            }
        }
        private string _alarmsIds = string.Empty;
        [JsonIgnore]
        public string AlarmsIds
        {
            get
            {
                return _alarmsIds;
            }
            set
            {
                // Stored locally through SetChangeLocal, as are TopicPersonalIds and CalendarId;
                // CopyData derives AlarmsText from it after copying.
                SetChangeLocal(ref _alarmsIds, value);
            }
        }
        [JsonIgnore]
        public bool SendMessages { get; set; } = true;
        [JsonIgnore]
        public bool SendFolders { get; set; } = true;
        [JsonIgnore]
        public bool SendMeetings { get; set; } = true;

        private string _topicPersonalIds = string.Empty;
        [JsonIgnore]
        public string TopicPersonalIds
        {
            get
            {
                return _topicPersonalIds;
            }
            set
            {
                SetChangeLocal(ref _topicPersonalIds, value);
            }
        }

        private string _calendarId = string.Empty;
        [JsonIgnore]
        public string CalendarId
        {
            get
            {
                return _calendarId;
            }
            set
            {
                SetChangeLocal(ref _calendarId, value);
            }
        }
        /// <summary>
        /// Plain auto-property with no change notice, although DaysLeft and IsMessageEnabled read
        /// it; their bindings see a new value only when some other notice for them is raised.
        /// </summary>
        [JsonIgnore]
        public bool IsDeletedFromServer { get; set; } = false;

        private string _alarmsText = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string AlarmsText
        {
            get
            {
                return _alarmsText;
            }
            set
            {
                SetPropertyInterface(ref _alarmsText, value, "AlarmsText");
            }
        }

        private string _dateLastMessageText = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string DateLastMessageText
        {
            get
            {
                return _dateLastMessageText;
            }
            set
            {
                SetPropertyInterface(ref _dateLastMessageText, value, "DateLastMessageText");
            }
        }

        private string _photGroupLocal = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string PhotoGroupLocal
        {
            get
            {
                return _photGroupLocal;
            }
            set
            {
                SetPropertyInterface(ref _photGroupLocal, value, "PhotoGroupLocal");
            }
        }

        /// <summary>
        /// Resolves the image path to show: the stored photo file in the images directory when it
        /// exists on disk, otherwise the meeting or channel default chosen by TypeGroup.
        /// </summary>
        public void AssignPhotoGroupLocal(bool reinit)
        {
            // Every branch below assigns PhotoGroupLocal, so clearing it first makes the final
            // assignment a change from empty even when the resolved path is the same string.
            if (reinit)
                PhotoGroupLocal = string.Empty;
            if (!string.IsNullOrEmpty(PhotoGroup))
            {
                PhotoGroupLocal = Path.Combine(GroupNewViewModel.DirectoryImages(), PhotoGroup);
                // A photo name that is set but whose file is absent on this device also falls back
                // to the default image instead of a broken path.
                if (!File.Exists(PhotoGroupLocal))
                {
                    if (TypeGroup == 2)
                        PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_MEETING_CHANNEL;
                    else
                        PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_MEETING;
                }
            }
            else
            {
                if (TypeGroup == 2)
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_MEETING_CHANNEL;
                else
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT_MEETING;
            }
        }

        private string _isSelected = "1";
        [JsonIgnore]
        [SQLite.Ignore]
        public string IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetPropertyInterface(ref _isSelected, value, "IsSelected");
            }
        }

        private string _isSelectedItem = "1";
        [JsonIgnore]
        [SQLite.Ignore]
        public string IsSelectedItem
        {
            get
            {
                return _isSelectedItem;
            }
            set
            {
                SetPropertyInterface(ref _isSelectedItem, value, "IsSelectedItem");
            }
        }

        private string _stateMeetingText = StateMeetingEnum.GetStateProposedText();
        [JsonIgnore]
        [SQLite.Ignore]
        public string StateMeetingText
        {
            get
            {
                return _stateMeetingText;
            }
            set
            {
                SetPropertyInterface(ref _stateMeetingText, value, "StateMeetingText");
            }
        }

        private string _durationText = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string DurationText
        {
            get
            {
                return _durationText;
            }
            set
            {
                SetPropertyInterface(ref _durationText, value, "DurationText");
            }
        }

        private string _when = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string When
        {
            get
            {
                return _when;
            }
            set
            {
                SetPropertyInterface(ref _when, value, "When");
            }
        }

        private DateTime _whenDay;
        [JsonIgnore]
        [SQLite.Ignore]
        public DateTime WhenDay
        {
            get
            {
                return _whenDay;
            }
            set
            {
                SetPropertyInterface(ref _whenDay, value, "WhenDay");
            }
        }

        /// <summary>
        /// Appends "_2" for channels only, so IdTypeGroup "x" becomes "x_2" when TypeGroup is 2 and
        /// stays "x" otherwise.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public string IdTypeGroupWithSubType
        {
            get
            {
                if (TypeGroup == 2)
                    return IdTypeGroup + "_2";
                else
                    return IdTypeGroup;
            }
        }


        private bool _isChecked = false;
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetPropertyInterface(ref _isChecked, value, "IsChecked");
            }
        }

        private int _countAccepted = 0;
        [JsonIgnore]
        [SQLite.Ignore]
        public int CountAccepted
        {
            get
            {
                return _countAccepted;
            }
            set
            {
                if (_countAccepted != value)
                {
                    SetPropertyInterface(ref _countAccepted, value, "CountAccepted");
                    NotifyPropertyChanged("AcceptedText");
                }
            }
        }

        private string _topicPersonalText = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string TopicPersonalText
        {
            get
            {
                return _topicPersonalText;
            }
            set
            {
                SetPropertyInterface(ref _topicPersonalText, value, "TopicPersonalText");
            }
        }
        /// <summary>
        /// The checks run in a fixed order: an invitation not yet accepted shows the Invitation
        /// text even when cancelled; a cancelled or finished meeting shows nothing; only then does
        /// the current user's GroupMember row decide. Example: Accepted true, confirmed state and
        /// StateAccepted "3" give MeetingRejectAssistance.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public string AcceptedText
        {
            get
            {
                if (!Accepted) // Não foi aceito
                {
                    return AppResources.Invitation;
                }
                if (StateMeeting == StateMeetingEnum.GetStateCancelledId() || StateMeeting == StateMeetingEnum.GetStateFinishedId())  // cancelado ou encerrado - aceito
                {
                    return string.Empty;
                }
                // With no open database the text falls back to Invitation, whereas a user with no
                // member row gets the empty string.
                if (AppShellViewModel.DatabaseInstance != null)
                {
                    GroupMember groupMember = AppShellViewModel.DatabaseInstance.DataServiceGroups.GetGroupMember(KeyMembers, AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser);
                    if (groupMember != null)
                    {
                        if (groupMember.StateAccepted == "1")
                        { // confirmado
                            return AppResources.MeetingConfirmAssistance;
                        }
                        // Rejeitado - diferente de 1 e mudou o state para 3 Nao comparecera
                        if (groupMember.StateAccepted == "3")
                        {
                            return AppResources.MeetingRejectAssistance;
                        }
                        // Nao confirmou - diferente de 1 e 3
                        return string.Empty;
                    }
                    else
                        return string.Empty;
                }
                else
                    return AppResources.Invitation;
            }
        }

        /// <summary>
        /// AcceptedText depends on a GroupMember row held outside this object, so no setter here
        /// fires when that row changes; this raises the notice directly.
        /// </summary>
        public void AcceptedTextNotify()
        {
            NotifyPropertyChanged("AcceptedText");
        }

        /// <summary>
        /// Recomputed on each read; it reaches bindings only through the notices raised by the
        /// WhenDateTime and StateMeeting setters.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public string DaysLeft
        {
            get
            {
                if (StateMeeting == StateMeetingEnum.GetStateCancelledId() || StateMeeting == StateMeetingEnum.GetStateFinishedId())
                {
                    // For a closed meeting that was removed on the server, the deleted text
                    // replaces the days count.
                    if (IsDeletedFromServer)
                        return AppResources.DeletedFromServer;
                    else
                        return string.Empty;
                }
                // A missing date is treated as now, so it lands on today and shows a count of 0
                // through the singular text.
                DateTime when = WhenDateTime != null && WhenDateTime.HasValue ? WhenDateTime.Value : DateTime.Now;
                DateTime dateReference = new DateTime(when.Year, when.Month, when.Day, 0, 0, 0);
                // Time of day is dropped, and dates before today count as finished.
                if (dateReference < DateTime.Today)
                    return StateMeetingEnum.GetStateFinishedText();
                // Both operands are midnights, so Days counts whole calendar days: tomorrow at
                // 23:00 becomes tomorrow at midnight and gives exactly 1.
                TimeSpan ts = dateReference - DateTime.Today;
                // The singular text covers 1 and 0: a meeting two days ahead shows "2" through
                // the plural text, tomorrow shows "1" through the singular text.
                if (ts.Days <= 1)
                    return string.Format(AppResources.MeetingDayLeft, ts.Days);
                else
                    return string.Format(AppResources.MeetingDaysLeft, ts.Days);
            }
        }

        /// <summary>
        /// Messaging is off for meetings deleted on the server; with OnlyAdminCanWrite set, only
        /// the admin found under KeyMembers may write, and everyone may otherwise.
        /// </summary>
        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsMessageEnabled
        {
            get
            {
                if (IsDeletedFromServer)
                    return false;
                if (OnlyAdminCanWrite)
                {
                    // When OnlyAdminCanWrite is true this requires
                    // AppShellViewModel.DatabaseInstance and its CurrentUser to be set.
                    if (AppShellViewModel.DatabaseInstance.DataServiceGroups.GetAdminKeyUser(KeyMembers) == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser)
                        return true;
                    else
                        return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Also called by the OnlyAdminCanWrite setter; callers use it when membership or admin
        /// data that this property reads changes outside this object.
        /// </summary>
        public void SetNotifyIsMessageEnabled()
        {
            NotifyPropertyChanged("IsMessageEnabled");
        }




        private string _addressView = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string AddressView
        {
            get
            {
                return _addressView;
            }
            set
            {
                // Trimmed like Address; CopyData fills it with the address part returned by
                // LocationPelican.GetBodyField rather than the raw Address.
                SetProperty(ref _addressView, string.IsNullOrEmpty(value) ? string.Empty : value.Trim(), "AddressView");
            }
        }

        private string _placeView = string.Empty;
        [JsonIgnore]
        [SQLite.Ignore]
        public string PlaceView
        {
            get
            {
                return _placeView;
            }
            set
            {
                SetProperty(ref _placeView, string.IsNullOrEmpty(value) ? string.Empty : value.Trim(), "PlaceView");
            }
        }

        [JsonIgnore]
        [SQLite.Ignore]
        public bool IsChannel
        {
            get
            {
                // Derived from TypeGroup on each read and raises no notice of its own.
                return TypeGroup == 2;
            }
        }

        /// <summary>
        /// Copies only the identity keys, which CopyData does not touch, so the two are used
        /// together when a meeting takes over another's identity and data.
        /// </summary>
        public void CopyDataKey(Meeting groupNew)
        {
            IdTypeGroup = groupNew.IdTypeGroup;
            KeyGroup = groupNew.KeyGroup;
            KeyMembers = groupNew.KeyMembers;
        }

        /// <summary>
        /// Copies the synced fields from groupNew and rebuilds the display texts; Accepted,
        /// TypeGroup and the key fields stay as they are on this object.
        /// </summary>
        public void CopyData(Meeting groupNew, bool groupHour = false)
        {
            Name = groupNew.Name;
            Description = groupNew.Description;
            PhotoGroup = groupNew.PhotoGroup;
            WhenDateTime = groupNew.WhenDateTime;
            // Derived from the value just copied, so WhenDateTime must be assigned before it; a
            // missing date falls back to now.
            DateTime when = WhenDateTime != null && WhenDateTime.HasValue ? WhenDateTime.Value : DateTime.Now;
            // With groupHour the time is cut to the hour (14:35 becomes 14:00), otherwise to
            // midnight, the same truncation MeetingTaskGrouping.GetDateTimeGroup applies.
            if (groupHour)
                WhenDay = new DateTime(when.Year, when.Month, when.Day, when.Hour, 0, 0);
            else
                WhenDay = new DateTime(when.Year, when.Month, when.Day);
            Duration = groupNew.Duration;
            // Each display text is built right after its source value is copied, so the text
            // always matches the value on this object.
            DurationText = DurationEnum.GetText(Duration);
            StateMeeting = groupNew.StateMeeting;
            StateMeetingText = StateMeetingEnum.GetText(StateMeeting);
            // Address keeps groupNew's raw text, while Place and AddressView take the two parts
            // GetBodyField returns from the copied place and address.
            Address = groupNew.Address;
            (string place, string address) = LocationPelican.GetBodyField(groupNew.Place, groupNew.Address);
            Place = place;
            AddressView = address;
            // Uses this object's Accepted, not groupNew's, so Accepted must be set before CopyData
            // for the real date and place to show; otherwise both read as the invitation
            // placeholder.
            if (Accepted)
            {
                When = DateText.ToTextDateTimeComplete(WhenDateTime);
                // Assigned after Place so the view shows the split, trimmed place rather than
                // groupNew's raw value.
                PlaceView = Place;
            }
            else
            {
                When = AppResources.MeetingViewInvitation;
                PlaceView = AppResources.MeetingViewInvitation;
            }
            AlarmsIds = groupNew.AlarmsIds;
            AlarmsText = AlarmsViewModel.AlarmsText(AlarmsIds);
            IsDeletedFromServer = groupNew.IsDeletedFromServer;
            WhenIsWasArchived = groupNew.WhenIsWasArchived;
            MembershipListIsPrivate = groupNew.MembershipListIsPrivate;
            // Goes through the OnlyAdminCanWrite setter, which refreshes IsMessageEnabled when the
            // flag changes.
            OnlyAdminCanWrite = groupNew.OnlyAdminCanWrite;
            TopicPersonalIds = groupNew.TopicPersonalIds;
            TopicPersonalText = TopicsViewModel.GetTexts(TopicPersonalIds);
            CalendarId = groupNew.CalendarId;
            // Runs last because it needs the PhotoGroup copied above; it uses this object's
            // TypeGroup, which is not copied.
            AssignPhotoGroupLocal(true);
        }
        /// <summary>
        /// Chooses the list a meeting belongs to: dated today or later (any time today counts,
        /// since Today is midnight) goes to a schedule list, general or topic by whether idTopic is
        /// empty, or the group list; earlier dates go to history. A null WhenDateTime makes the
        /// lifted comparison false, so it is filed as historical.
        /// </summary>
        public MeetingsTasksTypeViewEnum GetIdList(string idTopic, bool isGroup = false)
        {
            // Eventos ou Grupo futuros
            if (WhenDateTime >= DateTime.Today)
            {
                if (!isGroup)
                {
                    if (string.IsNullOrEmpty(idTopic))
                        return MeetingsTasksTypeViewEnum.ScheduleGeneral;
                    return MeetingsTasksTypeViewEnum.ScheduleTopic;
                }
                else
                    return MeetingsTasksTypeViewEnum.ScheduleEventsGroup;
            }
            // Eventos ou Grupo Historico
            if (!isGroup)
                return MeetingsTasksTypeViewEnum.HistoricalEvents;
            return MeetingsTasksTypeViewEnum.HistoricalEventsGroup;
        }
    }
}
