/*
 * Maps one member of a group to a row of the GroupMembers table, keyed by the group's KeyMembers
 * joined with the user key, and exposes it as an observable item for member lists. Stored fields
 * record admin status, acceptance and a numeric State. StateText turns State into an icon string
 * only while the member has not accepted. IsInformed and IsParticipant exclude each other whenever
 * either is set true. Fields marked [Ignore], such as the linked profile, role, commands and
 * selection flags, exist only in memory.
 */
using ZaltaZo.Common;
using System.Windows.Input;
using Xamarin.Essentials;
using ZaltaZo.Resx;
using Newtonsoft.Json;
using SQLite;

namespace ZaltaZo
{
    [Table("GroupMembers")]
    public class GroupMember : ObservableObject, ISelected, IRead
    {
        #region Keys
        [JsonIgnore]
        public const string NameTable = "GroupMembers";

        /// <summary>
        /// Built by SetKey; assigning KeyMembers or KeyUser directly does not update it.
        /// </summary>
        [PrimaryKeyAttribute]
        public string Key { get; set; }

        /// <summary>
        /// Indexed; all members of one group share this value, which GroupDialog2.SetData passes to
        /// GetGroupMembers.
        /// </summary>
        [Indexed]
        public string KeyMembers { get; set; }
        public string KeyUserProfile { get; set; }
        public string KeyUser { get; set; }
        public int TypeOperation { get; set; }
        /// <summary>
        /// Sets both key parts and the composite key, e.g. ("g1", "u9") gives Key "g1_u9".
        /// </summary>
        public void SetKey(string keyMembers, string keyUser)
        {
            KeyMembers = keyMembers;
            KeyUser = keyUser;
            Key = KeyMembers + "_" + KeyUser;
        }
        public bool IsAdmin { get; set; }
        public string KeyAdminOld { get; set; } = string.Empty;
        #endregion

        #region Variables
        /// <summary>
        /// New members start accepted, participating, not informed and with State 0.
        /// </summary>
        private bool _accepted = true;

        private string _stateAccepted = "1";

        private bool _isInformed;
        private bool _isParticipant = true;
        private int _state;

        private string _isSelected = "1";

        private string _isSelectedItem = "1";

        #endregion

        #region Properties
        public bool Accepted
        {
            get
            {
                return _accepted;
            }
            set
            {
                // Only a real change notifies, and StateText is notified too because it depends on
                // Accepted.
                if (value != _accepted)
                {
                    SetProperty(ref _accepted, value);
                    NotifyPropertyChanged("StateText");
                }
            }
        }

        public string StateAccepted
        {
            get
            {
                return _stateAccepted;
            }
            set
            {
                SetProperty(ref _stateAccepted, value);
            }
        }


        //Does not receive messages, ignored but not informed to others
        public bool IsInformed
        {
            get
            {
                return _isInformed;
            }
            set
            {
                // The inequality check ends the chain: setting this true sets IsParticipant false,
                // and that setter does nothing further for false. Setting this false leaves
                // IsParticipant as it is, so both can end up false.
                if (_isInformed != value)
                {
                    SetProperty(ref _isInformed, value);
                    if (value)
                    {
                        IsParticipant = false;
                    }
                }
            }
        }

        //Eliminate the participant is not removed from the group but it is informed that it has been eliminated
        public bool IsParticipant
        {
            get
            {
                return _isParticipant;
            }
            set
            {
                // Mirror of IsInformed: setting true clears IsInformed, while setting false leaves
                // IsInformed unchanged.
                if (_isParticipant != value)
                {
                    SetProperty(ref _isParticipant, value);
                    if (value)
                    {
                        IsInformed = false;
                    }
                }
            }
        }

        public string KeyEntryServer { get; set; }

        //Only for messages where there is a unique answer 
        //0 - not received
        //1 - opened but not read in alert mode
        //2 - read on screen
        //3 - response sent
        //Possible adding, pregunta de didactico
        //0 -not received
        //1 - opened but not read in alert mode
        //2 - txtA
        //3 - txtB
        //4 - no answer
        [JsonIgnore]
        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                // Stored but not sent in JSON; a change also notifies StateText.
                if (_state != value)
                {
                    SetProperty(ref _state, value);
                    NotifyPropertyChanged("StateText");
                }
            }
        }

        [Ignore]
        [JsonIgnore]
        public string StateText
        {
            get
            {
                // An accepted member shows no state icon. Otherwise states 0 and 1 each have their
                // own glyph, 2 and 3 share one, and any other value, such as 4, gives an empty
                // string.
                if (!Accepted)
                {
                    switch (_state)
                    {
                        case 0:
                            return "\uF150";
                        case 1:
                            return "\uF12C";
                        case 2:
                            return "\uF12D";
                        case 3:
                            return "\uF12D";
                        default:
                            return string.Empty;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Profile of this member, attached in memory only.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public UserProfile Member { get; set; }

        private string _rol = string.Empty;
        [Ignore]
        [JsonIgnore]
        public string Role
        {
            get
            {
                return _rol;
            }
            set
            {

                SetPropertyInterface(ref _rol, value);
            }
        }

        //Para invitar, ponerse de administrador o expulsar
        private bool _buttonIconCommandVisible;
        [JsonIgnore]
        [Ignore]
        public bool ButtonIconCommandVisible
        {
            get
            {
                return _buttonIconCommandVisible;
            }
            set
            {
                SetPropertyInterface(ref _buttonIconCommandVisible, value);
            }
        }

        [JsonIgnore]
        [Ignore]
        public ICommand IconCommand { get; set; }

        [JsonIgnore]
        [Ignore]
        public ICommand AcceptMemberCommand { get; set; }
        #endregion

        #region Properties for edit
        private string _iconEdit = string.Empty;
        [Ignore]
        [JsonIgnore]
        public string IconEdit
        {
            get
            {
                return _iconEdit;
            }
            set
            {

                SetPropertyInterface(ref _iconEdit, value);
            }
        }

        private bool _isManager = false;
        [JsonIgnore]
        [Ignore]
        public bool IsManager
        {
            get
            {
                return _isManager;
            }
            set
            {
                SetPropertyInterface(ref _isManager, value);
            }
        }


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


        private string _typeInterfaz = "1";
        [Ignore]
        [JsonIgnore]
        public string TypeInterfaz
        {
            get
            {
                return _typeInterfaz;
            }
            set
            {
                SetPropertyInterface(ref _typeInterfaz, value);
            }
        }


        private int _stateOrder;
        [Ignore]
        [JsonIgnore]
        public int StateOrder
        {
            get
            {
                return _stateOrder;
            }
            set
            {
                SetPropertyInterface(ref _stateOrder, value);
            }
        }
        #endregion
    }
}
