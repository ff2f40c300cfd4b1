/*
 * Models a task, appointment or reminder both as one row of the TaskObjs SQLite table and as a
 * bindable object whose setters go through helpers of its ObservableObject base. Attributes divide
 * the properties into three kinds. Properties with no attribute are stored and serialized to JSON.
 * JsonIgnore ones stay in the local table only. Those marked with both Ignore and JsonIgnore are
 * display values that are never persisted. CopyData fills the display values from another
 * instance, while CopyDataKey and CopyDataMessage copy identity and message fields separately.
 * Computed getters read TypeWF, IsParticipant and Place, so the setters of those inputs name the
 * dependents in NotifyPropertyChanged calls; static helpers build keys and localized phrases per
 * task type.
 */
using ZaltaZo.Common;
using ZaltaZo.Resx;
using SQLite;
using System;
using System.IO;

namespace ZaltaZo
{
    /// <summary>
    /// Maps the class to the TaskObjs table; NameTable repeats the same name as a string, so the
    /// two must change together.
    /// </summary>
    [SQLite.Table("TaskObjs")]
    public class TaskObj : ObservableObject, IGroup, ISelected
    {
        /// <summary>
        /// A const is static, so it never becomes a column or a JSON field whatever its attributes
        /// say.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public const string NameTable = "TaskObjs";
        /// <summary>
        /// No attributes, so sqlite-net stores it and Newtonsoft serializes it; a new object starts
        /// out needing acceptance.
        /// </summary>
        public bool NeedAcceptance { get; set; } = true;
        /// <summary>
        /// Text backing fields start as empty strings rather than null, so bindings read empty text
        /// until CopyData or a setter fills them.
        /// </summary>
        private string _name = string.Empty;
        private string _description = string.Empty;
        private TaskTypeWFEnum _typeWF = TaskTypeWFEnum.SimpleTask;
        private TaskSubTypeEnum _typeSubWF = TaskSubTypeEnum.None;
        private DateTime? _whenStart = null;
        private string _duration = string.Empty;
        /// <summary>
        /// A new object starts in the Proposal state with the Priority4 priority and the default
        /// repetition; _priorityText and _repeatTypeText further down start with the matching
        /// texts, so a fresh object shows labels consistent with its ids.
        /// </summary>
        private string _stateTaskObj = StateTaskObjEnum.GetStateProposalId();
        private string _priority = PriorityEnum.GetStatePriority4Id();
        private string _assignedTo = string.Empty;
        private string _createdBy = string.Empty;
        private string _finishedBy = string.Empty;
        private string _comments = string.Empty;
        private bool _finishAutomatic = false;
        private bool _finishAssigned = false;
        private string _place = string.Empty;
        private string _address = string.Empty;
        private DateTime? _whenCreated = null;
        private DateTime? _whenFinished = null;
        private string _jsonSubTasks = string.Empty;
        private string _repeatType = RepetitionViewModel.GetRepetitionDefault();
        private string _repeatOriginalKeyGroup = string.Empty;
        private DateTime? _whenIsWasArchived = null;
        private bool _acceptedNotAlert = false;
        private int _countMessagesNew = 0;
        private DateTime? _dateLastMessage = null;
        private bool _isParticipant = false;
        /// <summary>
        /// Left at default(DateTime) until CopyData sets it to the start day or hour, or to today
        /// when there is no start.
        /// </summary>
        private DateTime _whenDay;
        private bool _canFinish = false;
        private bool _isChecked = false;
        private bool _hasSubTasksChanges = false;
        /// <summary>
        /// Builds a group key by joining the installation code, the literal "_g" and
        /// NumberText.NextId of keyNum; for codInstallation "X" the key is "X_g" followed by
        /// whatever NextId returns for that number.
        /// </summary>
        public static string FormatKey(string codInstallation, long keyNum)
	    {
            return codInstallation + "_g" + NumberText.NextId(keyNum);
	    }
        public string IdTypeGroup { get; set; }
        /// <summary>
        /// Primary key of the table. Whether it is empty also selects the branch the TypeWF setter
        /// takes.
        /// </summary>
        [PrimaryKey]
        public string KeyGroup { get; set; }
        public string KeyMembers { get; set; }
        /// <summary>
        /// Stored locally but left out of JSON; IsMessageEnabled and StateArchived both read it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDeletedFromServer { get; set; } = false;
        public string Name
        {
            get { return _name; }
            set
            {
                // The check compares the raw incoming value with the stored, already trimmed one,
                // so " a " over "a" passes and stores "a" again; null is stored as empty.
                // NameToSearch is recomputed from the trimmed name, so the search text always
                // follows the name held here.
                if (_name != value)
                {
                    SetProperty(ref _name, value == null ? string.Empty : value.Trim());
                    NameToSearch = FuncUtil.GetDescriptionToLower(_name);
                }
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                SetProperty(ref _description, value);
            }
        }
        public string PhotoGroup { get; set; }
        public TaskTypeWFEnum TypeWF
        {
            get { return _typeWF; }
            set
            {
                // With no KeyGroup yet, the value goes through SetChange and no dependents are
                // notified. Once the object has a key, the value is stored only when it differs,
                // and each getter listed below that reads TypeWF is notified so bound views
                // refresh.
                if (string.IsNullOrEmpty(KeyGroup))
                    SetChange(ref _typeWF, value);
                else if (_typeWF != value)
                {
                    SetProperty(ref _typeWF, value);
                    NotifyPropertyChanged("TaskDateFontFamily");
                    NotifyPropertyChanged("TaskDateIcon");
                    NotifyPropertyChanged("AssingedOrPlace");
                    NotifyPropertyChanged("AssingedOrPlaceIconFontFamily");
                    NotifyPropertyChanged("AssingedOrPlaceIconFontSize");
                    NotifyPropertyChanged("AssingedOrPlaceIcon");
                    NotifyPropertyChanged("IsTaskSimple");
                }
            }
        }
        public TaskSubTypeEnum TypeSubWF
        {
            // Undefined is reported as None, so callers never receive Undefined from the getter.
            get { return _typeSubWF == TaskSubTypeEnum.Undefined ? TaskSubTypeEnum.None : _typeSubWF; }
            set
            {
                SetChange(ref _typeSubWF, value);
            }
        }
        public DateTime? WhenStart
        {
            get { return _whenStart; }
            set
            {
                SetProperty(ref _whenStart, value);
            }
        }
        public string Duration 
	    { 
            get { return _duration; } 
            set 
            {
                // Setters here use either SetProperty or SetChange from the base class. These are
                // different base helpers, so switching a property from one to the other can change
                // how its updates behave.
                SetChange(ref _duration, value);
            } 
	    }
        public string StateTaskObj
        {
            get { return _stateTaskObj; }
            set
            {
                SetProperty(ref _stateTaskObj, value);
            }
        }
        public string Priority
        {
            get { return _priority; }
            set
            {
                SetChange(ref _priority, value);
            }
        }
        public string AssignedTo
        {
            get { return _assignedTo; }
            set
            {
                SetChange(ref _assignedTo, value);
            }
        }
        public string CreatedBy
        {
            get { return _createdBy; }
            set
            {
                SetChange(ref _createdBy, value);
            }
        }
        public string FinishedBy
        {
            get { return _finishedBy; }
            set
            {
                SetChange(ref _finishedBy, value);
            }
        }
        public string Comments
        {
            get { return _comments; }
            set
            {
                SetProperty(ref _comments, value);
            }
        }
        public bool FinishAutomatic
        {
            get { return _finishAutomatic; }
            set
            {
                SetProperty(ref _finishAutomatic, value);
            }
        }
        public bool FinishAssigned
	    {
            get { return _finishAssigned; }
            set
            {
                SetProperty(ref _finishAssigned, value);
            }
	    }
        [Newtonsoft.Json.JsonIgnore]
        public bool SendMessages { get; set; } = true;
        [Newtonsoft.Json.JsonIgnore]
        public bool SendFolders { get; set; } = true;
        [Newtonsoft.Json.JsonIgnore]
        public bool SendMeetings { get; set; } = true;
        public string Place
        {
            get { return _place; }
            set
            {
                // Null or empty becomes empty and other input is trimmed before the comparison, so
                // a change that only adds surrounding whitespace is ignored and "   " is stored as
                // empty.
                string newValue = (string.IsNullOrEmpty(value) ? string.Empty : value.Trim());
                if (newValue != _place)
                {
                    SetProperty(ref _place, newValue);
                    // The AssingedOrPlace getters read Place only for appointments, so only then
                    // do they need refreshing.
                    if (TypeWF == TaskTypeWFEnum.Appointment)
                    {
                        NotifyPropertyChanged("AssingedOrPlace");
                        NotifyPropertyChanged("AssingedOrPlaceIconFontFamily");
                        NotifyPropertyChanged("AssingedOrPlaceIconFontSize");
                        NotifyPropertyChanged("AssingedOrPlaceIcon");
                    }
                }
            }
        }
        public string Address
        {
            get { return _address; }
            set
            {
                // Same null-to-empty and trim rule as Place, but without a change check or extra
                // notifications.
                SetProperty(ref _address, (string.IsNullOrEmpty(value) ? string.Empty : value.Trim()));
            }
        }
        public DateTime? WhenCreated
        {
            get { return _whenCreated; }
            set
            {
                SetProperty(ref _whenCreated, value);
            }
        }
        public DateTime? WhenFinished
        {
            get { return _whenFinished; }
            set
            {
                SetProperty(ref _whenFinished, value);
            }
        }
        public string JsonSubTasks
	    {
            get { return _jsonSubTasks; }
            set
            {
                SetProperty(ref _jsonSubTasks, value);
            }
	    }
        public string RepeatType
	    { 
            get { return _repeatType; } 
            set { SetChange(ref _repeatType, value); } 
	    }
        /// <summary>
        /// Indexed in SQLite, so queries filtering on it can use the index; CopyData copies it
        /// together with RepeatType.
        /// </summary>
        [Indexed]
        public string RepeatOriginalKeyGroup
	    {
            get { return _repeatOriginalKeyGroup; }
            set { SetChange(ref _repeatOriginalKeyGroup, value); }
	    }
        public DateTime? WhenIsWasArchived
	    {
            get { return _whenIsWasArchived; }
            set { SetChange(ref _whenIsWasArchived, value); }
	    }
        public bool OnlyAdminCanWrite { get; set; } = false;
        public bool MembershipListIsPrivate { get; set; } = false;
        public bool IsPublic { get; set; } = false;
        /// <summary>
        /// Lower-case search form of Name, written by the Name setter; kept in the local table but
        /// not in JSON.
        /// </summary>
        private string _nameToSearch = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string NameToSearch
        {
            get { return _nameToSearch; }
            set { SetChange(ref _nameToSearch, value); }
        }
        /// <summary>
        /// KeyMessage, Accepted, CountMessagesNew, StateMessage, DateLastMessage and LastMessage
        /// are local-only columns that CopyDataMessage copies as one set.
        /// </summary>
        private string _keyMessage = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string KeyMessage
        {
            get { return _keyMessage; }
            set { SetChange(ref _keyMessage, value); }
        }
        private bool _accepted = true;
        [Newtonsoft.Json.JsonIgnore]
        public bool Accepted
	    {
            get { return _accepted; }
            set 
            {
                // AcceptedText reads Accepted, so it is notified only when the flag actually
                // changes; new objects start accepted.
                if (_accepted != value)
                {
                    SetPropertyInterface(ref _accepted, value);
                    NotifyPropertyChanged("AcceptedText");
                }
            }
	    }
        /// <summary>
        /// Initialized to the day on which the object is constructed.
        /// </summary>
        private DateTime _acceptedDateAlert = DateTime.Today;
        [Newtonsoft.Json.JsonIgnore]
        public DateTime AcceptedDateAlert
        {
            get { return _acceptedDateAlert; }
            set { SetPropertyInterface(ref _acceptedDateAlert, value); }
        }
        [Newtonsoft.Json.JsonIgnore]
        public bool AcceptedNotAlert
        {
            get { return _acceptedNotAlert; }
            set { SetPropertyInterface(ref _acceptedNotAlert, value); }
        }
        [Newtonsoft.Json.JsonIgnore]
        public int CountMessagesNew
        {
            get { return _countMessagesNew; }
            set { SetPropertyInterface(ref _countMessagesNew, value); }
        }
        private string _stateMessage = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string StateMessage
        {
            get { return _stateMessage; }
            set { SetPropertyInterface(ref _stateMessage, value); }
        }
        /// <summary>
        /// Indexed in SQLite, so queries filtering or ordering on it can use the index.
        /// </summary>
        [Indexed]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? DateLastMessage
        {
            get { return _dateLastMessage; }
            set { SetPropertyInterface(ref _dateLastMessage, value); }
        }
        private string _lastMessage = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string LastMessage
        {
            get { return _lastMessage; }
            set { SetPropertyInterface(ref _lastMessage, value); }
        }
        private string _alarmsStartIds = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string AlarmsStartIds { get { return _alarmsStartIds; } set { SetChangeLocal(ref _alarmsStartIds, value); } }
        private string _topicPersonalIds = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string TopicPersonalIds { get { return _topicPersonalIds; } set { SetChangeLocal(ref _topicPersonalIds, value); } }
        private string _calendarId = string.Empty;
        [Newtonsoft.Json.JsonIgnore]
        public string CalendarId { get { return _calendarId; } set { SetChangeLocal(ref _calendarId, value); } }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsParticipant 
        {
            get { return _isParticipant; } 
            set 
            {
                // The AssingedOrPlace getters consult IsParticipant only together with the
                // Appointment type, so notifications go out only for an appointment whose flag
                // changes; in every other case the value is still stored.
                if (TypeWF == TaskTypeWFEnum.Appointment && _isParticipant != value)
                {
                    SetChangeLocal(ref _isParticipant, value);

                    NotifyPropertyChanged("AssingedOrPlace");
                    NotifyPropertyChanged("AssingedOrPlaceIconFontFamily");
                    NotifyPropertyChanged("AssingedOrPlaceIconFontSize");
                    NotifyPropertyChanged("AssingedOrPlaceIcon");
                }
                else SetChangeLocal(ref _isParticipant, value);
            } 
        }
        private string _dateLastMessageText = string.Empty;
        /// <summary>
        /// From here on, properties carrying both Ignore and JsonIgnore are display state: they are
        /// neither columns nor JSON fields, and CopyData or other callers fill them.
        /// </summary>
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string DateLastMessageText
        {
            get { return _dateLastMessageText; }
            set { SetPropertyInterface(ref _dateLastMessageText, value); }
        }
        private string _photGroupLocal = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string PhotoGroupLocal
        {
            get { return _photGroupLocal; }
            set { SetPropertyInterface(ref _photGroupLocal, value); }
        }
        private string _addressView = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AddressView
        {
            get { return _addressView; }
            set
            {
                // Same null-to-empty and trim rule as Address; CopyData fills it from the address
                // half of LocationPelican.GetBodyField.
                SetProperty(ref _addressView, (string.IsNullOrEmpty(value) ? string.Empty : value.Trim()));
            }
        }
        /// <summary>
        /// Resolves PhotoGroup to a full path under GroupNewViewModel.DirectoryImages and falls
        /// back to IMAGE_DEFAULT when no file exists at that path; with no PhotoGroup the local
        /// path is empty. Both branches reassign PhotoGroupLocal, so reinit only passes an empty
        /// value through the setter first. For PhotoGroup "p.jpg" the result is DirectoryImages
        /// joined with "p.jpg" if that file is on disk.
        /// </summary>
        public void AssignPhotoGroupLocal(bool reinit)
	    {
            if (reinit)
                PhotoGroupLocal = string.Empty;
            if (!string.IsNullOrEmpty(PhotoGroup))
            {
                PhotoGroupLocal = Path.Combine(GroupNewViewModel.DirectoryImages(), PhotoGroup);
                // Touches the file system on every call, so CopyData pays this check each time it
                // runs.
                if (!File.Exists(PhotoGroupLocal))
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT;
            }
            else PhotoGroupLocal = string.Empty;
	    }
        /// <summary>
        /// Selection flags are held as strings, and both start as "1".
        /// </summary>
        private string _isSelected = "1";
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string IsSelected
        {
            get { return _isSelected; }
            set { SetPropertyInterface(ref _isSelected, value); }
        }
        private string _isSelectedItem = "1";
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string IsSelectedItem
        {
            get { return _isSelectedItem; }
            set { SetPropertyInterface(ref _isSelectedItem, value); }
        }
        private string _stateTaskObjText = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string StateTaskObjText
        {
            get { return _stateTaskObjText; }
            set { SetPropertyInterface(ref _stateTaskObjText, value); }
        }
        private string _priorityText = PriorityEnum.GetStatePriority4Text();
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string PriorityText
        {
            get { return _priorityText; }
            set { SetPropertyInterface(ref _priorityText, value); }
        }
        private string _when = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string When
        {
            get { return _when; }
            set { SetPropertyInterface(ref _when, value); }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime WhenDay
        {
            get { return _whenDay; }
            set { SetPropertyInterface(ref _whenDay, value); }
        }
        private string _assinedToText = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AssingedToText
        {
            get { return _assinedToText; }
            set 
            {
                // Notifications go out only on a real change; besides the AssingedOrPlace group,
                // AcceptedText is named here, as it is from the IconTask and CanFinish setters.
                if (_assinedToText != value)
                {
                    SetPropertyInterface(ref _assinedToText, value);
                    NotifyPropertyChanged("AssingedOrPlace");
                    NotifyPropertyChanged("AssingedOrPlaceIcon");
                    NotifyPropertyChanged("AssingedOrPlaceIconFontFamily");
                    NotifyPropertyChanged("AssingedOrPlaceIconFontSize");
                    NotifyPropertyChanged("AcceptedText");
                }
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AssingedOrPlace
	    {
            get
            {
                // Shows the place for an appointment the user takes part in and the assignee's
                // display name otherwise; the icon, font family and font size getters below test
                // the same condition and must stay in step with it.
                if (TypeWF == TaskTypeWFEnum.Appointment && IsParticipant)
	    	        return Place;
                else
		            return AssingedToText;
            }
	    }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AssingedOrPlaceIcon
        {
            get
            {
                // The else glyph is rendered with the MaterialCommunityIcons family returned by
                // the next getter, so the glyph and the family change as a pair.
                if (TypeWF == TaskTypeWFEnum.Appointment && IsParticipant)
                    return PelicanFonts.MapMarker;
                else
                    return "\uF2C7";
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AssingedOrPlaceIconFontFamily
        {
            get
            {
                if (TypeWF == TaskTypeWFEnum.Appointment && IsParticipant)
                    return "PelicanFonts";
                else
                    return "MaterialCommunityIcons";
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public double AssingedOrPlaceIconFontSize
        {
            get
            {
                // Appointment-participant rows use size 16 and all others 20; TaskDateFontSize
                // below uses the same two sizes.
                if (TypeWF == TaskTypeWFEnum.Appointment && IsParticipant)
                    return Convert.ToDouble(16);
                else
                    return Convert.ToDouble(20);
            }
        }
        private string _iconTask = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string IconTask
        {
            get { return _iconTask; }
            set 
            {
                if (_iconTask != value)
                {
                    SetPropertyInterface(ref _iconTask, value);
                    NotifyPropertyChanged("AcceptedText");
                }
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool CanFinish 
        {
            get { return _canFinish; }
            set 
            {
                if (_canFinish != value)
                {
                    SetPropertyInterface(ref _canFinish, value);
                    NotifyPropertyChanged("AcceptedText");
                }
            }
        }
        private string _alarmsStartText = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AlarmsStartText
        {
            get { return _alarmsStartText; }
            set { SetPropertyInterface(ref _alarmsStartText, value); }
        }
        private string _durationText = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string DurationText
        {
            get { return _durationText; }
            set { SetPropertyInterface(ref _durationText, value); }
        }
        private string _idTypeGroupWithSubType = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string IdTypeGroupWithSubType
        {
            get
            {
                // Built on first read as IdTypeGroup, an underscore and the TypeWF name, then
                // cached, so later changes to either input are not reflected. With IdTypeGroup "G"
                // and an appointment the value is "G_Appointment"; a null IdTypeGroup yields
                // "_Appointment".
                if (string.IsNullOrEmpty(_idTypeGroupWithSubType))
                    _idTypeGroupWithSubType = IdTypeGroup + "_" + TypeWF.ToString();
                return _idTypeGroupWithSubType;
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetPropertyInterface(ref _isChecked, value); }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool HasSubTasksChanges
        {
            get { return _hasSubTasksChanges; }
            set { SetPropertyInterface(ref _hasSubTasksChanges, value); }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string TaskDateFontFamily
        {
            get
            {
                // The date icon, its family and its size depend on TypeWF alone, unlike the
                // AssingedOrPlace set, which also needs IsParticipant.
                if (TypeWF == TaskTypeWFEnum.Appointment)
                    return "PelicanFonts";
                else
                    return "MaterialCommunityIcons";
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string TaskDateIcon
        {
            get
            {
                if (TypeWF == TaskTypeWFEnum.Appointment)
                    return PelicanFonts.CalendarMonth;
                else
                    return "\uF02A";
            }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public double TaskDateFontSize
        {
            get
            {
                if (TypeWF == TaskTypeWFEnum.Appointment)
                    return Convert.ToDouble(16);
                else
                    return Convert.ToDouble(20);
            }
        }
        private string _repeatTypeText = RepetitionViewModel.GetRepetitionTextDefault();
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string RepeatTypeText
        {
            get { return _repeatTypeText; }
            set { SetPropertyInterface(ref _repeatTypeText, value); }
        }
        private string _acceptPending = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AcceptPending 
        {
            get { return _acceptPending; }
            set { SetPropertyInterface(ref _acceptPending, value); }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string AcceptedText 
	    {
            get
            {
                // An unaccepted item always reads as an invitation, whatever its state. An
                // accepted one shows TaskInControlForMe only when its state is InControl, a
                // database instance exists and the current user's key equals AssignedTo; otherwise
                // the text is empty. The null check on DatabaseInstance lets this getter run
                // before a database is open.
                if (Accepted)
                {
                    if (StateTaskObj == StateTaskObjEnum.GetStateInControlId()
                        && AppShellViewModel.DatabaseInstance != null
                        && AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser == AssignedTo)
                        return AppResources.TaskInControlForMe;
                    else return string.Empty;
                }
                else
		            return AppResources.Invitation;
            }
	    }
        private string _topicPersonalText = string.Empty;
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string TopicPersonalText
        {
            get { return _topicPersonalText; }
            set { SetPropertyInterface(ref _topicPersonalText, value); }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsMessageEnabled
        {
            // Messaging stays enabled until the server side has deleted the item.
            get { return (!IsDeletedFromServer); }
        }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsTaskSimple
	    {
            // The TypeWF setter notifies this getter, so bindings follow type changes once the
            // object has a key.
            get { return this.TypeWF == TaskTypeWFEnum.SimpleTask; }
	    }
        [Ignore]
        [Newtonsoft.Json.JsonIgnore]
        public string StateArchived 
	    {
            get 
            {
                // Returns the deleted-from-server text only for cancelled or ended items that the
                // server has deleted; every other combination gives an empty string.
                if (StateTaskObj == StateTaskObjEnum.GetStateCancelId() ||
                    StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                {
                    if (IsDeletedFromServer)
                        return AppResources.DeletedFromServer;
                    else
                        return string.Empty;                    
                }
                else return string.Empty;
            }
	    }
        /// <summary>
        /// Copies the displayable fields of taskObj and computes the derived texts, day grouping,
        /// icon, finish flag and local photo path. Keys, creator, creation time and message fields
        /// are not touched; CopyDataKey and CopyDataMessage handle those. Each derived text is
        /// computed after its source value has been copied onto this object, so keep those pairs in
        /// order when adding fields.
        /// </summary>
        public void CopyData(TaskObj taskObj, IDataService ds, bool groupHour = false)
        {
            this.Name = taskObj.Name;
            this.Description = taskObj.Description;
            this.PhotoGroup = taskObj.PhotoGroup;
            this.WhenStart = taskObj.WhenStart;
            this.StateTaskObj = taskObj.StateTaskObj;
            this.StateTaskObjText = StateTaskObjEnum.GetText(taskObj.StateTaskObj);
            this.AssignedTo = taskObj.AssignedTo;
            // When and WhenDay read this.WhenStart, which was copied just above. A start at 14:35
            // groups to 14:00 of the same day when groupHour is true and to midnight otherwise;
            // with no start the item groups under today.
            if (WhenStart.HasValue)
            {
                this.When = DateText.ToTextDateTimeComplete(WhenStart);
                if (groupHour)
                    this.WhenDay = new DateTime(WhenStart.Value.Year, WhenStart.Value.Month, WhenStart.Value.Day, WhenStart.Value.Hour, 0, 0);
                else
                    this.WhenDay = new DateTime(WhenStart.Value.Year, WhenStart.Value.Month, WhenStart.Value.Day);
            }
            else
            { 
                this.When = string.Empty;
                this.WhenDay = DateTime.Today;
            }
            this.AlarmsStartIds = taskObj.AlarmsStartIds;
            // AlarmsText reads this object's AlarmsStartIds, so the ids must be copied first; the
            // same holds for PriorityText, DurationText, RepeatTypeText and TopicPersonalText
            // further down.
            this.AlarmsStartText = AlarmsViewModel.AlarmsText(AlarmsStartIds);
            this.Priority = taskObj.Priority;
            this.PriorityText = PriorityEnum.GetText(Priority);
            this.Address = taskObj.Address;
            // Address is copied as stored, but Place and AddressView come from GetBodyField
            // applied to the source's place and address, so Place here is taken from that result
            // rather than straight from taskObj.Place.
            var data = LocationPelican.GetBodyField(taskObj.Place, taskObj.Address);
            this.Place = data.place;
            this.AddressView = data.address;
            this.FinishAssigned = taskObj.FinishAssigned;
            this.FinishAutomatic = taskObj.FinishAutomatic;
            this.Comments = taskObj.Comments;
            // TypeWF is set after Place, so the Place setter's appointment check above sees this
            // object's previous type. It is set before IsParticipant, whose setter reads the new
            // type to decide on notifications.
            this.TypeWF = taskObj.TypeWF;
            this.TypeSubWF = taskObj.TypeSubWF;
            // The assignee's nickname is looked up through the data service from the source's
            // member list and assignee key.
            this.AssingedToText = ds.GetMemberUserProfile(taskObj.KeyMembers, taskObj.AssignedTo).Nickname;
            // GetCanFinish is evaluated on the source object and returns both the finish icon and
            // the flag, which are applied together.
            var result = TaskWF.GetCanFinish(taskObj);
            this.IconTask = result.iconFinish;
            this.CanFinish = result.canFinish;
            this.Duration = taskObj.Duration;
            this.DurationText = DurationEnum.GetText(Duration);
            this.FinishedBy = taskObj.FinishedBy;
            this.WhenFinished = taskObj.WhenFinished;
            this.JsonSubTasks = taskObj.JsonSubTasks;
            this.RepeatType = taskObj.RepeatType;
            // Uses this object's RepeatType and WhenStart, both already copied.
            this.RepeatTypeText = RepetitionViewModel.GetRepetitionText(RepeatType, WhenStart);
            this.RepeatOriginalKeyGroup = taskObj.RepeatOriginalKeyGroup;
            this.IsDeletedFromServer = taskObj.IsDeletedFromServer;
            this.WhenIsWasArchived = taskObj.WhenIsWasArchived;
            this.TopicPersonalIds = taskObj.TopicPersonalIds;
            this.TopicPersonalText = TopicsViewModel.GetTexts(TopicPersonalIds);
            this.CalendarId = taskObj.CalendarId;
            this.IsParticipant = taskObj.IsParticipant;
            // Runs last because it reads PhotoGroup, which was copied near the top; reinit clears
            // any stale path first.
            AssignPhotoGroupLocal(true);
        }
        /// <summary>
        /// Copies identity, type and creation data. KeyGroup is assigned before TypeWF, so when the
        /// source has a key the TypeWF setter takes its keyed branch and notifies the dependent
        /// getters.
        /// </summary>
        public void CopyDataKey(TaskObj taskObj)
        {
            this.IdTypeGroup = taskObj.IdTypeGroup;
            this.KeyGroup = taskObj.KeyGroup;
            this.KeyMembers = taskObj.KeyMembers;
            this.TypeWF = taskObj.TypeWF;
            this.CreatedBy = taskObj.CreatedBy;
            this.WhenCreated = taskObj.WhenCreated;
        }
        /// <summary>
        /// Copies the message-related fields; assigning Accepted here refreshes AcceptedText only
        /// when the value differs.
        /// </summary>
        public void CopyDataMessage(TaskObj taskObj)
        {
            this.KeyMessage = taskObj.KeyMessage;
            this.Accepted = taskObj.Accepted;
            this.CountMessagesNew = taskObj.CountMessagesNew;
            this.StateMessage = taskObj.StateMessage;
            this.DateLastMessage = taskObj.DateLastMessage;
            this.LastMessage = taskObj.LastMessage;
        }
        /// <summary>
        /// Picks a numeric list bucket from the state, the priority filter and the topic. Open
        /// states (Proposal, Pending, InControl) give 1 without a topic and 3 with one. Expired
        /// gives 1 whenever priority is non-empty; with an empty priority it gives 2 without a
        /// topic and 3 with one. Ended or Cancel gives 5, and any other state 4. For example, an
        /// expired item with priority "x" and topic "t" lands in 1, because the priority test comes
        /// before the topic test.
        /// </summary>
        public int GetIdList(IDataService ds, string priority, string idTopic)
        {
            if (StateTaskObj == StateTaskObjEnum.GetStateProposalId() ||
                StateTaskObj == StateTaskObjEnum.GetStatePendingId() ||
                StateTaskObj == StateTaskObjEnum.GetStateInControlId())
            {
                if (string.IsNullOrEmpty(idTopic))
                    return 1;
                else
                    return 3;
            }
            else if (StateTaskObj == StateTaskObjEnum.GetStateExpiredId())
            {
                if (string.IsNullOrEmpty(priority))
                {
                    if (string.IsNullOrEmpty(idTopic))
                        return 2;
                    else
                        return 3;
                }
                else
                    return 1;
            }
            else if (StateTaskObj == StateTaskObjEnum.GetStateEndedId() ||
                     StateTaskObj == StateTaskObjEnum.GetStateCancelId())
                return 5;
            else 
                return 4;
        }
        /// <summary>
        /// Items starting today or later are scheduled, by topic or in general; those with no start
        /// or an earlier start are historical. The comparison is against midnight today, so a start
        /// at 08:00 today still counts as scheduled in the afternoon.
        /// </summary>
        public MeetingsTasksTypeViewEnum GetIdList2(string idTopic)
        {
            if (WhenStart.HasValue && WhenStart.Value >= DateTime.Today)
            {
                if (string.IsNullOrEmpty(idTopic))
                    return MeetingsTasksTypeViewEnum.ScheduleGeneral;
                else
                    return MeetingsTasksTypeViewEnum.ScheduleTopic;
            }
            else 
                return MeetingsTasksTypeViewEnum.HistoricalTasks;
        }
        /// <summary>
        /// Maps an enum name to a type with sub-type None and reads no instance state. The match is
        /// exact and case-sensitive: "Reminder" gives Reminder, while "reminder", null or any
        /// unknown text falls back to SimpleTask.
        /// </summary>
        public (TaskTypeWFEnum typeTask, TaskSubTypeEnum typeSub) GetTypeTask(string type)
	    {
            if (type == TaskTypeWFEnum.Appointment.ToString())
                return (TaskTypeWFEnum.Appointment, TaskSubTypeEnum.None);
            else if (type == TaskTypeWFEnum.SimpleTask.ToString())
                return (TaskTypeWFEnum.SimpleTask, TaskSubTypeEnum.None);
            else if (type == TaskTypeWFEnum.Reminder.ToString())
                return (TaskTypeWFEnum.Reminder, TaskSubTypeEnum.None);
            else 
                return (TaskTypeWFEnum.SimpleTask, TaskSubTypeEnum.None);
        }
        /// <summary>
        /// Returns the localized phrase for the type. With firstWord the first character is
        /// upper-cased and the rest lower-cased; otherwise the whole phrase is lower-cased. An
        /// unknown type returns empty before any casing. When firstWord is true the resource text
        /// must be non-empty, because Substring(0, 1) throws on an empty string.
        /// </summary>
        public static string GetTheTaskText(TaskTypeWFEnum typeTask, bool firstWord)
	    {
            string text = string.Empty;
            switch (typeTask)
            {
                case TaskTypeWFEnum.Appointment:
                    text = AppResources.TaskTheActivity;
                    break;
                case TaskTypeWFEnum.SimpleTask:
                    text = AppResources.TaskTheTask;
                    break;
                case TaskTypeWFEnum.Reminder:
                    text = AppResources.TaskTheReminder;
                    break;
                default: return string.Empty;
            }
            if (firstWord)
                text = text.Substring(0, 1).ToUpper() + text.Substring(1).ToLower();
            else
                text = text.ToLower();
            return text;
        }
        /// <summary>
        /// Prefixes the lower-cased type name with the indefinite article for Spanish and French,
        /// choosing the gender per type; for example Spanish with Reminder gives "un " plus
        /// TaskReminder in lower case. Other cultures get the bare lower-cased name, and unknown
        /// types give an empty string.
        /// </summary>
        public static string GetTaskText(TaskTypeWFEnum typeTask)
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "una " + AppResources.TaskAppointment.ToLower();
                        case TaskTypeWFEnum.SimpleTask: return "una " + AppResources.Task.ToLower();
                        case TaskTypeWFEnum.Reminder: return "un " + AppResources.TaskReminder.ToLower();
                        default: return string.Empty;
                    }
                case "fr":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "une " + AppResources.TaskAppointment.ToLower();
                        case TaskTypeWFEnum.SimpleTask: return "une " + AppResources.Task.ToLower();
                        case TaskTypeWFEnum.Reminder: return "un " + AppResources.TaskReminder.ToLower();
                        default: return string.Empty;
                    }
                default:
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return AppResources.TaskAppointment.ToLower();
                        case TaskTypeWFEnum.SimpleTask: return AppResources.Task.ToLower();
                        case TaskTypeWFEnum.Reminder: return AppResources.TaskReminder.ToLower();
                        default: return string.Empty;
                    }
            }
        }
        /// <summary>
        /// Returns the type name exactly as stored in the resources, without changing its case;
        /// unknown types give an empty string.
        /// </summary>
        public static string GetTitleTaskText(TaskTypeWFEnum typeTask)
        {
            switch (typeTask)
            {
                case TaskTypeWFEnum.Appointment: return AppResources.TaskAppointment;
                case TaskTypeWFEnum.SimpleTask: return AppResources.Task;
                case TaskTypeWFEnum.Reminder: return AppResources.TaskReminder;
                default: return string.Empty;
            }
        }
        /// <summary>
        /// The texts are literals chosen by AppResources.CultureTxt rather than resource entries,
        /// so a new language needs a new case here; any unmatched culture gets the English texts.
        /// </summary>
        public static string GetRejectedTaskText(TaskTypeWFEnum typeTask)
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "Actividad rechazada";
                        case TaskTypeWFEnum.SimpleTask: return "Tarea rechazada.";
                        case TaskTypeWFEnum.Reminder: return "Recordatorio rechazado.";
                        default: return string.Empty;
                    }
                case "fr":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "Activité rejectée.";
                        case TaskTypeWFEnum.SimpleTask: return "Tâche rejectée";
                        case TaskTypeWFEnum.Reminder: return "Rappel rejectée";
                        default: return string.Empty;
                    }
                default:
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "Rejected activity.";
                        case TaskTypeWFEnum.SimpleTask: return "Rejected task.";
                        case TaskTypeWFEnum.Reminder: return "Rejected reminder.";
                        default: return string.Empty;
                    }
            }
        }
        /// <summary>
        /// Builds "this" plus the lower-cased type name, choosing the demonstrative's gender per
        /// type for Spanish and French; unmatched cultures use English.
        /// </summary>
        public static string GetThisTaskText(TaskTypeWFEnum typeTask)
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "esta " + AppResources.TaskAppointment.ToLower();
                        case TaskTypeWFEnum.SimpleTask: return "esta " + AppResources.Task.ToLower();
                        case TaskTypeWFEnum.Reminder: return "este " + AppResources.TaskReminder.ToLower();
                        default: return string.Empty;
                    }
                case "fr":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "cette " + AppResources.TaskAppointment.ToLower();
                        case TaskTypeWFEnum.SimpleTask: return "cette " + AppResources.Task.ToLower();
                        case TaskTypeWFEnum.Reminder: return "ce " + AppResources.TaskReminder.ToLower();
                        default: return string.Empty;
                    }
                default:
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "this " + AppResources.TaskAppointment.ToLower();
                        case TaskTypeWFEnum.SimpleTask: return "this " + AppResources.Task.ToLower();
                        case TaskTypeWFEnum.Reminder: return "this " + AppResources.TaskReminder.ToLower();
                        default: return string.Empty;
                    }
            }
        }
        /// <summary>
        /// Literal per-culture labels for a repeating item, selected like GetRejectedTaskText, with
        /// English for any unmatched culture and empty for unknown types.
        /// </summary>
        public static string GetRepetitiveText(TaskTypeWFEnum typeTask)
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "Actividad repetitiva";
                        case TaskTypeWFEnum.SimpleTask: return "Tarea repetitiva";
                        case TaskTypeWFEnum.Reminder: return "Recordatorio repetitivo";
                        default: return string.Empty;
                    }
                case "fr":
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "Activité répétitive";
                        case TaskTypeWFEnum.SimpleTask: return "Tâche répétitive";
                        case TaskTypeWFEnum.Reminder: return "Rappel répétitif";
                        default: return string.Empty;
                    }
                default:
                    switch (typeTask)
                    {
                        case TaskTypeWFEnum.Appointment: return "Repetitive activity.";
                        case TaskTypeWFEnum.SimpleTask: return "Repetitive task.";
                        case TaskTypeWFEnum.Reminder: return "Repetitive reminder.";
                        default: return string.Empty;
                    }
            }
        }
    }
}
