/*
 * Lets the current member set their answer to a group as one of four mutually exclusive choices.
 * The constructor preselects a choice from the state stored on the member's record. The override
 * SaveInfoExtra turns the chosen flag into a state value and writes it to the record only when it
 * differs from the stored value or IsReject2 is chosen. IsReject and IsReject2 both map to the
 * Rejected state.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class ProfileChangeMeetingViewModel : ProfileChangeViewModel
    {
        
        /// <summary>
        /// Setting any of the four flags to true sets the other three to false through their
        /// setters. Setting a flag to false clears only that flag, so after any setter runs at most
        /// one flag is true.
        /// </summary>
        public bool IsReject 
        { 
            get => _isReject;
            set 
            {
                if (_isReject != value)
                {
                    SetPropertyInterface(ref _isReject, value);
                    if (value)
                    {
                        IsDoubt = false;
                        IsAccept = false;
                        IsReject2 = false;
                    }
                } 
            }
        }
        /// <summary>
        /// IsReject2 stores the Rejected state like IsReject, but it always triggers a save, is
        /// refused for admins and is reported in the third item of SaveInfoExtra's result.
        /// </summary>
        public bool IsReject2
        {
            get => _isReject2;
            set
            {
                if (_isReject2 != value)
                {
                    SetPropertyInterface(ref _isReject2, value);
                    if (value)
                    {
                        IsDoubt = false;
                        IsAccept = false;
                        IsReject = false;
                    }
                }
            }
        }
        public bool IsDoubt 
        { 
            get => _isDoubt;
            set 
            {
                if (_isDoubt != value)
                {
                    SetPropertyInterface(ref _isDoubt, value);
                    if (value)
                    {
                        IsReject = false;
                        IsAccept = false;
                        IsReject2 = false;
                    }
                }
            }
        }
        public bool IsAccept 
        { 
            get => _isAccept;
            set 
            {
                if (_isAccept != value)
                {
                    SetPropertyInterface(ref _isAccept, value);
                    if (value)
                    {
                        IsDoubt = false;
                        IsReject = false;
                        IsReject2 = false;
                    }
                }
            }
        }

        private bool _isReject;
        private bool _isReject2;
        private bool _isDoubt;
        private bool _isAccept;

        /// <summary>
        /// If the current user has no member record in Group, all flags stay false. A stored
        /// Rejected state turns on IsReject, never IsReject2.
        /// </summary>
        public ProfileChangeMeetingViewModel()
        {
            Title = Group.Name;
            GroupMember groupMember = _dataService.DataServiceGroups.GetGroupMember(Group.KeyMembers, _dataService.CurrentUser.KeyUser);

            if (groupMember != null)
            {
                string stateAccepted = groupMember.StateAccepted;
                if (stateAccepted == ((int)StateGroupTypeEnum.Accepted).ToString())
                {
                    IsAccept = true;
                }
                else if (stateAccepted == ((int)StateGroupTypeEnum.Rejected).ToString())
                {
                    IsReject = true;
                }
                else if (stateAccepted == ((int)StateGroupTypeEnum.Doubt).ToString())
                {
                    IsDoubt = true;
                }


            }
        }
        /// <summary>
        /// Returns (save needed, message, IsReject2 chosen). The checks run in the order Accept,
        /// Reject, Doubt, Reject2; with no flag set, the state is empty.
        /// </summary>
        protected override (bool, string, bool) SaveInfoExtra(GroupMember groupMember)
        {
            string StateAccepted = string.Empty;
            if (IsAccept)
            {
                StateAccepted = ((int)StateGroupTypeEnum.Accepted).ToString();
            }
            else if (IsReject)
            {
                StateAccepted = ((int)StateGroupTypeEnum.Rejected).ToString();
            }
            else if (IsDoubt)
            {
                StateAccepted = ((int)StateGroupTypeEnum.Doubt).ToString();
            }
            else if (IsReject2)
            {
                StateAccepted = ((int)StateGroupTypeEnum.Rejected).ToString();
            }
            // Nothing is saved when the chosen state equals the stored one, including when no flag
            // is set and the stored state is empty, unless IsReject2 is chosen.
            if (StateAccepted != groupMember.StateAccepted || IsReject2)
            {
                // An admin who chooses IsReject2 is refused with a message, and the member record
                // is left unchanged.
                if (groupMember.IsAdmin && IsReject2)
                {
                    return (false, AppResources.GroupMemberChangeStateAdmin,false);
                }

                // Only this line changes the member record; the caller receives IsReject2 as the
                // third item.
                groupMember.StateAccepted = StateAccepted;
                return (true, string.Empty, IsReject2);
            }
            return (false, string.Empty, false);
        }
    }
}
