/*
 * Represents a one-to-one chat in two ways: as a row of the GroupDialog2s SQLite table, and as an
 * observable object the UI binds to. The stored keys tie it to its two members. KeyMembers selects
 * the member rows, and KeyUsers holds both user keys in sorted order, so a pair of users gives the
 * same value whichever order they are passed in. SetData reads the two members, picks the one who
 * is not the current user and hands that user's profile to ResetProfile. ResetProfile copies
 * nickname, photo and block flag into the dialog and then resolves a local photo path. Properties
 * marked [Ignore] are not table columns and are rebuilt in memory.
 */
using ZaltaZo.Common;
using ZaltaZo.Resx;
using Plugin.LocalNotification.AndroidOption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using SQLite;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace ZaltaZo
{
    /// <summary>
    /// Properties marked [Ignore] are not columns of this table, and [JsonIgnore] ones are left out
    /// of JSON; several are both, so they live only in memory.
    /// </summary>
    [Table("GroupDialog2s")]
    public class GroupDialog2 : ObservableObject, IGroup, ISelected
    {

        #region Keys
        [JsonIgnore]
        public const string NameTable = "GroupDialog2s";
        public string IdTypeGroup { get; set; }

        [PrimaryKey]
        public string KeyGroup { get; set; }

        public string KeyMembers { get; set; }

        /// <summary>
        /// Indexed so a dialog can be looked up by the pair key that MakeKeyUsers builds.
        /// </summary>
        [Indexed]
        public string KeyUsers { get; set; }

        /// <summary>
        /// Stored but not sent in JSON; together with IsBlockedContact it decides IsMessageEnabled.
        /// </summary>
        [JsonIgnore]
        public bool IsDeletedFromServer { get; set; }

        /// <summary>
        /// Stores the order-independent pair key, so either user can be passed first.
        /// </summary>
        public void SetKeyUsers(string keyUser1, string keyUser2)
        {
            KeyUsers = MakeKeyUsers(keyUser1, keyUser2);
        }

        /// <summary>
        /// Builds a key that does not depend on argument order: the two keys are sorted with the
        /// default string comparer and joined with '_', so ("b7", "a3") and ("a3", "b7") both give
        /// "a3_b7".
        /// </summary>
        public static string MakeKeyUsers(string keyUser1, string keyUser2)
        {
            List<string> b = new List<string>();
            b.Add(keyUser1);
            b.Add(keyUser2);
            b = b.OrderBy(a => a).ToList();
            return b[0] + '_' + b[1];
        }
        #endregion

        #region Properties
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                SetProperty(ref _description, value);
            }
        }


        public bool NeedAcceptance { get; set; } = true;
        private string _description = string.Empty;

        //Los mensajes no se envían 
        public bool OnlyAdminCanWrite { get; set; }

        //Ocultar Miembros
        public bool MembershipListIsPrivate { get; set; }

        //Se puede acceder por nombre o #Link o cualquier persona que se une
        public bool IsPublic { get; set; }

        /// <summary>
        /// Photo file name of the other user, neither stored nor serialized; ResetProfile fills it
        /// from the profile and AssignPhotoGroupLocal turns it into a path.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string PhotoGroup { get; set; }

        private string _name = string.Empty;

        #endregion

        #region Properties for search

        /// <summary>
        /// Not stored; ResetProfile fills it from the other user's nickname.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The check compares the raw value, but what is stored is trimmed, with null
                // becoming empty; NameToSearch is then recomputed by
                // FuncUtil.GetDescriptionToLower from the stored trimmed name, not from the raw
                // value.
                if (_name != value)
                {

                    SetPropertyInterface(ref _name, value == null ? string.Empty : value.Trim());
                    NameToSearch = FuncUtil.GetDescriptionToLower(_name);
                }
            }
        }
        private string _nameToSearch = string.Empty;

        [Ignore]
        [JsonIgnore]
        public string NameToSearch
        {
            get
            {
                return _nameToSearch;
            }
            set
            {
                SetPropertyInterface(ref _nameToSearch, value);
            }
        }

        /// <summary>
        /// Profile key of the other member, set by SetData; ResetProfile ignores any profile whose
        /// key differs from it.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string KeyProfileShowed { get; set; } = string.Empty;

        #endregion
        #region Properties for member
        private bool _isBlockedContact;

        /// <summary>
        ///  Si en la parqueja los miembros
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsBlockedContact
        {
            get
            {
                return _isBlockedContact;
            }
            set
            {
                // Only a real change notifies, and IsMessageEnabled is notified as well because
                // its getter reads this flag.
                if (value != _isBlockedContact)
                {
                    SetPropertyInterface(ref _isBlockedContact, value);
                    NotifyPropertyChanged("IsMessageEnabled");
                }
            }
        }
        #endregion
        #region Properties for acceptedn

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

        /// <summary>
        /// New instances start accepted.
        /// </summary>
        private bool _accepted = true;
        [JsonIgnore]
        public bool Accepted
        {
            get
            {
                return _accepted;
            }
            set
            {
                SetPropertyInterface(ref _accepted, value);
            }
        }
        /// <summary>
        /// For a new instance this starts at today's date at midnight.
        /// </summary>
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
                SetPropertyInterface(ref _acceptedDateAlert, value);
            }
        }

        private bool _acceptedNotAlert;
        [JsonIgnore]
        public bool AcceptedNotAlert
        {
            get
            {
                return _acceptedNotAlert;
            }
            set
            {
                SetPropertyInterface(ref _acceptedNotAlert, value);
            }
        }

        private int _countMessagesNew;
        [JsonIgnore]
        public int CountMessagesNew
        {
            get
            {
                return _countMessagesNew;
            }
            set
            {
                SetPropertyInterface(ref _countMessagesNew, value);
            }
        }

        private string _stateMessage = string.Empty;
        //State of last message sending = "0", received = "1", read = "2"
        //Para el chat compani "", sending="0", recibido= "1", read="2" 
        [JsonIgnore]
        public string StateMessage
        {
            get
            {
                return _stateMessage;
            }
            set
            {

                SetPropertyInterface(ref _stateMessage, value);
            }
        }
        private DateTime? _dateLastMessage;

        /// <summary>
        /// Indexed so that dialogs can be ordered or filtered by the date of their last message.
        /// </summary>
        [Indexed]
        [JsonIgnore]
        public DateTime? DateLastMessage
        {
            get
            {
                return _dateLastMessage;
            }
            set
            {
                SetPropertyInterface(ref _dateLastMessage, value);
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
                SetPropertyInterface(ref _lastMessage, value);
            }
        }

        #endregion

        #region Properties for colletion position behavior o typegroup

        //  0 admin and user, 1 grupo propio propio. 2 grupo inlcuido. 3 no grupo mio y animando.
        // -1 no asignado
        private int _stateGroup;
        [JsonIgnore]
        public int StateGroup
        {
            get
            {
                return _stateGroup;
            }
            set
            {
                SetPropertyInterface(ref _stateGroup, value);
            }
        }

        //Normalmente todos los mensajes los envía SendMessages en true, pero con esta propiedad se puede cambiar.
        [JsonIgnore]
        public bool SendMessages { get; set; } = true;
        //Normalmente todos los mensajes los envía SendMessages en true, pero con esta propiedad se puede cambiar.
        [JsonIgnore]
        public bool SendFolders { get; set; } = true;
        //Normalmente todos los mensajes los envía SendMessages en true, pero con esta propiedad se puede cambiar.
        [JsonIgnore]
        public bool SendMeetings { get; set; } = true;

        /// <summary>
        /// Stored list of topic ids; CopyData rebuilds TopicPersonalText from it.
        /// </summary>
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
                SetChange(ref _topicPersonalIds, value);
            }
        }

        private string _dateLastMessageText = string.Empty;
        [Ignore]
        [JsonIgnore]
        public string DateLastMessageText
        {
            get
            {
                return _dateLastMessageText;
            }
            set
            {

                SetPropertyInterface(ref _dateLastMessageText, value);
            }
        }

        /// <summary>
        /// Full path or default image chosen by AssignPhotoGroupLocal; kept only in memory.
        /// </summary>
        private string _photGroupLocal = string.Empty;
        [Ignore]
        [JsonIgnore]
        public string PhotoGroupLocal
        {
            get
            {
                return _photGroupLocal;
            }
            set
            {

                SetPropertyInterface(ref _photGroupLocal, value);
            }
        }

        /// <summary>
        ///  Recibir mensaje
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool IsMessageEnabled
        {
            // True only while the dialog is neither deleted from the server nor blocked.
            get
            {
                return !IsDeletedFromServer && !IsBlockedContact;
            }
        }
        #endregion

        #region for edit
        /// <summary>
        /// Picks the image to show from three cases. If PhotoGroup names a file that exists, the
        /// path is that file under GroupNewViewModel.DirectoryImages(). If it names a missing file,
        /// GroupNewViewModel.IMAGE_DEFAULT is used. If PhotoGroup is null or empty,
        /// UserPhotoViewModel.IMAGE_DEFAULT is used.
        /// </summary>
        public void AssignPhotoGroupLocal(bool reinit)
        {
            // With reinit the property is first set to empty, so it passes through an empty value
            // before the final one is assigned.
            if (reinit)
            {
                PhotoGroupLocal = string.Empty;
            }
            if (!string.IsNullOrEmpty(PhotoGroup))
            {
                PhotoGroupLocal = Path.Combine(GroupNewViewModel.DirectoryImages(), PhotoGroup);
                // The combined path is assigned first and then replaced by the default if no file
                // is found there.
                if (!File.Exists(PhotoGroupLocal))
                {
                    PhotoGroupLocal = GroupNewViewModel.IMAGE_DEFAULT;
                }
            }
            else
            {
                PhotoGroupLocal = UserPhotoViewModel.IMAGE_DEFAULT;
            }
        }
        #endregion

        #region ISelected
        /// <summary>
        /// Selection state is a string that defaults to "1"; it is UI-only and not stored.
        /// </summary>
        private string _isSelected = "1";
        [Ignore]
        [JsonIgnore]
        public string IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetPropertyInterface(ref _isSelected, value);
            }
        }

        private string _isSelectedItem = "1";
        [Ignore]
        [JsonIgnore]
        public string IsSelectedItem
        {
            get
            {
                return _isSelectedItem;
            }
            set
            {
                SetPropertyInterface(ref _isSelectedItem, value);
            }
        }
        #endregion

        #region ISelectedDay
        private DateTime _whenDay;
        [Ignore]
        [JsonIgnore]
        public DateTime WhenDay
        {
            get
            {
                return _whenDay;
            }
            set
            {
                SetPropertyInterface(ref _whenDay, value);
            }
        }

        [Ignore]
        [JsonIgnore]
        public string IdTypeGroupWithSubType
        {
            get
            {
                // There is no subtype to add, so IdTypeGroup is returned unchanged.
                return IdTypeGroup;
            }
        }
        #endregion

        #region selec for whatsapp
        private bool _isChecked;
        [Ignore]
        [JsonIgnore]
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetPropertyInterface(ref _isChecked, value);
            }
        }

        /// <summary>
        /// Display text built from TopicPersonalIds by CopyData; not stored.
        /// </summary>
        private string _topicPersonalText = string.Empty;
        [Ignore]
        [JsonIgnore]
        public string TopicPersonalText
        {
            get
            {
                return _topicPersonalText;
            }
            set
            {
                SetPropertyInterface(ref _topicPersonalText, value);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Takes the server-driven state fields from another instance and leaves keys, name and
        /// photo untouched.
        /// </summary>
        public void CopyData(GroupDialog2 groupNew)
        {
            IsDeletedFromServer = groupNew.IsDeletedFromServer;
            StateGroup = groupNew.StateGroup;
            // Goes through the setter, so IsMessageEnabled is notified when the block flag
            // actually changes.
            IsBlockedContact = groupNew.IsBlockedContact;
            TopicPersonalIds = groupNew.TopicPersonalIds;
            // TopicPersonalIds must be assigned first, because TopicsViewModel.GetTexts reads the
            // new ids to rebuild the text.
            TopicPersonalText = TopicsViewModel.GetTexts(TopicPersonalIds);
        }

        /// <summary>
        /// Copies only the identifying keys; KeyUsers is left as it was.
        /// </summary>
        public void CopyDataKey(GroupDialog2 groupNew)
        {
            IdTypeGroup = groupNew.IdTypeGroup;
            KeyGroup = groupNew.KeyGroup;
            KeyMembers = groupNew.KeyMembers;
        }

        /// <summary>
        /// Fills the display fields from the other member of the dialog.
        /// </summary>
        public void SetData(IDataService ds)
        {
            var members = ds.DataServiceGroups.GetGroupMembers(KeyMembers);
            // Only a dialog with exactly two member rows is handled; for any other count nothing
            // changes, including KeyProfileShowed.
            if (members.Count != 2)
            {
                return;
            }
            // If the first member is the current user, the second is shown. Otherwise the first is
            // shown, which is also the result when neither member matches the current user.
            if (members[0].KeyUser == ds.CurrentUser.KeyUser)
            {
                KeyProfileShowed = members[1].KeyUserProfile;
            }
            else
            {
                KeyProfileShowed = members[0].KeyUserProfile;
            }
            // If this lookup gives null, ResetProfile leaves the dialog unchanged.
            var profile = ds.DataServiceUserProfile.GetUserProfile(KeyProfileShowed);
            // resetPhoto is false, so PhotoGroupLocal is not cleared before being resolved.
            ResetProfile(ds, profile, false);
        }

        /// <summary>
        /// Can be given any profile: one that is null, or whose Key differs from KeyProfileShowed,
        /// is ignored.
        /// </summary>
        public void ResetProfile(IDataService ds, UserProfile profile, bool resetPhoto)
        {
            if (profile != null && profile.Key == KeyProfileShowed)
            {
                // Also resolves the profile's own local photo, without reinitialising it.
                profile.AssignPhotoUserLocal(false);
                Name = profile.Nickname;
                // PhotoGroup must be set before AssignPhotoGroupLocal, which derives
                // PhotoGroupLocal from it.
                PhotoGroup = profile.PhotoUser;
                IsBlockedContact = profile.IsBlockedContact;
                AssignPhotoGroupLocal(resetPhoto);
            }
        }
        #endregion
    }
}
