/*
 * Holds and edits the member rows of one object, found by its members key. The rows come from the
 * local database, or, for an object not yet saved, from a list handed over by the edition page.
 * Two pending lists record the members invited and removed on the members page. Save turns them,
 * and AnswerRequest turns a single answer to a join request, into one queued OperationToSend,
 * written in a database transaction together with the local rows, before a sync starts.
 * SetItemInterface computes how each row looks and reads the admin flag, so that flag is set
 * before rows are built. Member changes announced through MessagingCenter refresh single rows on
 * the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// Members of a group, meeting, task, dialog or folder. The members page edits them: for a
    /// new object it returns the list to the edition page, for an existing one the admin's
    /// invitations and removals are queued for the server. The members tab of an object shows
    /// them, and there the admin answers subscription requests.
    /// </summary>
    public class GroupMembersViewModel : BaseViewModelList
    {
        /// <summary>
        /// Only the members-page constructor creates these two commands, so on the members tab
        /// AddCommand and AddPersonsCommand return null.
        /// </summary>
        private readonly Command _addCommand;
        private readonly Command _addPersonsCommand;
        /// <summary>
        /// Only the members-tab constructor creates this command; on the members page it stays
        /// null.
        /// </summary>
        private readonly Command _changeCommand;
        private readonly Command<GroupMember> _iconCommand;
        private readonly Command<GroupMember> _acceptMemberCommand;
        private readonly IGroup _group;
        private readonly string _idTypeGroup;
        /// <summary>
        /// Stays empty for a new object. ChangeRol, AddMembers and both message handlers treat an
        /// empty value as having no stored members.
        /// </summary>
        private readonly string _keyMembers = string.Empty;
        /// <summary>
        /// Members invited in this session of a stored object and not yet queued. RefreshMember
        /// leaves these rows alone, and in tasks they may still switch between assigned and
        /// informed.
        /// </summary>
        private readonly List<GroupMember> _membersAdded = new List<GroupMember>();
        /// <summary>
        /// Stored members removed in this session and not yet queued for removal. AddMembers takes
        /// a member back out of this list when the same user is added again.
        /// </summary>
        private readonly List<GroupMember> _membersDeleted = new List<GroupMember>();
        /// <summary>
        /// Set by any add or remove and cleared on save or on a confirmed exit; CanExit reads it.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// False until the rows are loaded; it gates the lazy load and the message handlers.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Whether the current user administers these members, which decides request rows and the
        /// remove icon. It starts true on the members page and is recomputed from the database for
        /// a stored object.
        /// </summary>
        private bool _isAdmin;
        private bool _isVisibleViewModel;
        private string _stateMemberMe = string.Empty;
        private bool _isVisibleChangeAnswer;
        private string _labelCount1 = string.Empty;
        private string _labelCount2 = string.Empty;
        private string _labelCount3 = string.Empty;
        private string _labelCount4 = string.Empty;

        /// <summary>Members shown.</summary>
        public ObservableCollection<GroupMember> Members { get; set; } = new ObservableCollection<GroupMember>();
        /// <summary>True on the members tab, where nobody is added or removed.</summary>
        public bool IsReadOnly { get; private set; }
        /// <summary>True when the members of an object not yet saved are edited.</summary>
        public bool IsNewObject { get; private set; }
        /// <summary>Text of the button that saves the members.</summary>
        public string ButtonAction { get; private set; }
        /// <summary>Text of the button that adds contacts.</summary>
        public string ButtonAddPersons { get; } = AppResources.Persons;
        /// <summary>Text of the button that adds the users of profiles.</summary>
        public string ButtonAddProfiles { get; } = AppResources.Profiles;
        /// <summary>Text of the button that adds the members of groups.</summary>
        public string ButtonAddGroups { get; } = AppResources.Groups;
        /// <summary>Saves the members.</summary>
        public ICommand AddCommand => _addCommand;
        /// <summary>Adds members: "1" contacts, "2" members of groups, "3" users of profiles.</summary>
        public ICommand AddPersonsCommand => _addPersonsCommand;
        /// <summary>Opens the change of the current user's answer to a meeting.</summary>
        public ICommand ChangeCommand => _changeCommand;

        /// <summary>
        /// Loads the members from the database the first time the view is shown.
        /// </summary>
        public bool IsVisibleViewModel
        {
            get => _isVisibleViewModel;
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                // The rows are read the first time the view becomes visible, and later toggles
                // reuse them. A new object is marked loaded in its constructor, so it is not read
                // here.
                if (_isVisibleViewModel && !_isLoaded)
                {
                    LoadData();
                }
            }
        }

        /// <summary>Answer of the current user to the meeting.</summary>
        public string StateMemberMe
        {
            get => _stateMemberMe;
            set => SetPropertyInterface(ref _stateMemberMe, value);
        }

        /// <summary>True when the current user has answered and may change the answer.</summary>
        public bool IsVisibleChangeAnswer
        {
            get => _isVisibleChangeAnswer;
            set => SetPropertyInterface(ref _isVisibleChangeAnswer, value);
        }

        /// <summary>Number of members who accepted.</summary>
        public string LabelCount1
        {
            get => _labelCount1;
            set => SetPropertyInterface(ref _labelCount1, value);
        }

        /// <summary>Number of members in doubt.</summary>
        public string LabelCount2
        {
            get => _labelCount2;
            set => SetPropertyInterface(ref _labelCount2, value);
        }

        /// <summary>Number of members who declined.</summary>
        public string LabelCount3
        {
            get => _labelCount3;
            set => SetPropertyInterface(ref _labelCount3, value);
        }

        /// <summary>Number of members who have not answered.</summary>
        public string LabelCount4
        {
            get => _labelCount4;
            set => SetPropertyInterface(ref _labelCount4, value);
        }

        /// <summary>
        /// Members page. The object comes from AppShellViewModel.GetGroup; the edition page of a
        /// new object hands over its member list as the parameter object.
        /// </summary>
        public GroupMembersViewModel()
        {
            (string idTypeGroup, string keyGroup, string _) = AppShellViewModel.GetGroup();
            _idTypeGroup = idTypeGroup;
            _iconCommand = new Command<GroupMember>(async (m) => await IconAction(m));
            _acceptMemberCommand = new Command<GroupMember>(async (m) => await AnswerRequest(m, true));
            _addCommand = new Command(async () => await Save());
            _addPersonsCommand = new Command<string>(async (p) => await AddPersons(p));
            Title = GetTitleMembers(idTypeGroup);

            // The edition page of a new object passes its member list. Any other parameter, or
            // none, makes the cast yield null, and the object is then read from the database.
            List<GroupMember> members = AppShellViewModel.GetParameterObject() as List<GroupMember>;
            IsNewObject = members != null;
            // The creator of a new object administers it. For a stored object, LoadData replaces
            // this value with the stored admin check.
            _isAdmin = true;
            if (IsNewObject)
            {
                ButtonAction = AppResources.ButtonAccept;
                // The rows come only from the handed list. Because _keyMembers stays empty,
                // members added later get no key and are not tracked as pending.
                SetList(members);
                _isLoaded = true;
            }
            else
            {
                ButtonAction = AppResources.ButtonSave;
                _group = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                // Without a stored object the constructor stops here: no rows are loaded and no
                // messages are subscribed.
                if (_group == null)
                {
                    return;
                }
                _keyMembers = _group.KeyMembers;
                LoadData();
            }
            // Assigned to the field, which skips the setter and its load check.
            _isVisibleViewModel = true;
            SubcribedEvents();
        }

        /// <summary>
        /// Members tab of an object; isReadOnly hides the adding and removing of members.
        /// </summary>
        public GroupMembersViewModel(IGroup group, bool isReadOnly)
        {
            _group = group;
            _idTypeGroup = group.IdTypeGroup;
            _keyMembers = group.KeyMembers;
            // Here _isLoaded and _isAdmin stay false, so both the rows and the admin check come
            // from LoadData once IsVisibleViewModel is first set to true.
            IsReadOnly = isReadOnly;
            Title = GetTitleMembers(_idTypeGroup);
            _iconCommand = new Command<GroupMember>(async (m) => await IconAction(m));
            _acceptMemberCommand = new Command<GroupMember>(async (m) => await AnswerRequest(m, true));
            _changeCommand = new Command(async () => await ChangeAnswer());
            SubcribedEvents();
        }

        public override void SubcribedEvents()
        {
            // Only an editable list listens for users chosen to be added.
            if (!IsReadOnly)
            {
                MessagingCenter.Subscribe<object, List<UserProfile>>(this, ContactsViewModel.SEND_ADDMEMBERS, AddMembers);
            }
            MessagingCenter.Subscribe<object, (string, string, GroupMemberTypeOperation)>(this, GroupNewViewModel.SEND_OperationGroupMemberObjKeys, OperationGroupMemberObj);
            MessagingCenter.Subscribe<object, (string, string, string)>(this, ProfileChangeViewModel.SEND_ChangeProfile, ChangeProfile);
        }

        public override void UnsubcribedEvents()
        {
            // Removes the three subscriptions made in SubcribedEvents.
            MessagingCenter.Unsubscribe<object, List<UserProfile>>(this, ContactsViewModel.SEND_ADDMEMBERS);
            MessagingCenter.Unsubscribe<object, (string, string, GroupMemberTypeOperation)>(this, GroupNewViewModel.SEND_OperationGroupMemberObjKeys);
            MessagingCenter.Unsubscribe<object, (string, string, string)>(this, ProfileChangeViewModel.SEND_ChangeProfile);
        }

        #region Static
        /// <summary>
        /// Text of the action that adds members to an object of this type; oneMember asks for a
        /// single member.
        /// </summary>
        public static string TitleAddMembers(string idTypeGroup, bool oneMember)
        {
            if (oneMember)
            {
                return AppResources.GroupMemberPlusOne;
            }
            // Example: for a task the text is the add-button text, a space, then the task members
            // title in lower case.
            return AppResources.ButtonAdd + " " + GetTitleMembers(idTypeGroup).ToLower();
        }

        /// <summary>
        /// Role shown for a member: administrator, pending request or, in a task, assigned or
        /// informed.
        /// </summary>
        public static string GetRolDescription(GroupMember member, string idTypeGroup)
        {
            // The checks run in order: admin comes before a pending request, and a pending request
            // before the task role. Members of other types that match neither get an empty role.
            if (member.IsAdmin)
            {
                return AppResources.Administrator;
            }
            if (!member.Accepted && member.StateAccepted == StateMemberTextAndColor.WAITING_ACCEPTED)
            {
                return AppResources.MembersWaiting;
            }
            if (idTypeGroup == TypeGroupViewModel.TYPE_TASK)
            {
                return member.IsInformed ? AppResources.TaskInformed : AppResources.TaskParticipant;
            }
            return string.Empty;
        }

        /// <summary>
        /// The current user leaves the object: the departure is queued for the server and the
        /// object is deleted here. An admin with other members must first hand over the role.
        /// Returns the keys of the folders and repeated tasks deleted with it.
        /// </summary>
        public static async Task<(bool Ok, List<string> ListKeyGroupFolders, List<string> ListKeyGroupTasksToDelete)> QuitGroup(IDataREST dataRest, IDataService ds, IGroup group)
        {
            // Records whether a transaction is open, so the catch rolls back only in that case.
            bool transInit = false;
            try
            {
                // Looks up the current user's own member row; without one nothing is changed.
                GroupMember member = ds.DataServiceGroups.GetGroupMember(group.KeyMembers, ds.CurrentUser.KeyUser);
                if (member == null)
                {
                    return (false, null, null);
                }
                // An admin may leave only when alone. With a count of 1 the check passes; with 2
                // or more the user is told to assign the role first.
                if (member.IsAdmin && ds.DataServiceGroups.GetGroupMembersCount(group.KeyMembers) > 1)
                {
                    DialogService.MessageSimple(group.Name, AppResources.GroupMemberQuitGroupAssigned);
                    return (false, null, null);
                }

                // The member is marked as declined with TypeOperation 3 and serialized into the
                // operation now, before the local rows are deleted.
                member.Accepted = false;
                member.StateAccepted = StateMemberTextAndColor.REJECT_INVITATION;
                member.TypeOperation = 3;
                OperationToSend operationToSend = GetOperationMembers(ds, group, new List<GroupMember> { member });

                // Unread messages are reported as read before the local object is deleted, but not
                // for an object already deleted from the server.
                if (group.CountMessagesNew > 0 && !group.IsDeletedFromServer)
                {
                    GroupMessagesViewModel gmvmTemp = new GroupMessagesViewModel(group, null);
                    await gmvmTemp.SendMessagesRead();
                }

                // The local deletion and the queued departure are committed together, or both
                // rolled back in the catch.
                await ds.TransactionInit();
                transInit = true;
                var resultTrans = GroupNewViewModel.DeleteGroupOperationTransaction(ds, group, false);
                // An object deleted from the server gets no departure queued; it is only removed
                // locally.
                if (!group.IsDeletedFromServer)
                {
                    ds.Insert(operationToSend);
                }
                ds.TransactionCommit();
                transInit = false;

                // Phone alarms and calendar entries are removed after the commit, using the lists
                // returned by the deletion. The fourth item holds the alarms, and the third is
                // passed to the calendar service.
                AlarmsViewModel.DeleteAlarmFromPhone(resultTrans.Item4.ToArray());
                await CalendarMainService.DeleteFromCalendar(ds, group, false, resultTrans.Item3);

                return (true, resultTrans.Item1, resultTrans.Item2);
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }
                // The error is logged under code 72 and the same code is shown to the user.
                ds.AddException("72", "QuitGroup: " + ex.Message);
                DialogService.MessageSimple(group.Name, string.Format(AppResources.ErrorMessage, "72"));
                return (false, null, null);
            }
        }

        /// <summary>
        /// Queues the invitation of a member who has not accepted yet again. Returns true when it
        /// was queued.
        /// </summary>
        public static async Task<bool> ResendInvitation(IDataService ds, IGroup group, GroupMember member)
        {
            // A null member returns false and nothing is written.
            if (member == null)
            {
                return false;
            }
            bool transInit = false;
            try
            {
                // Resets the member to an unanswered invitation: not accepted, TypeOperation 1 and
                // State 0, serialized in that state.
                member.Accepted = false;
                member.TypeOperation = 1;
                member.State = 0;
                OperationToSend operationToSend = GetOperationMembers(ds, group, new List<GroupMember> { member });

                // The updated local row and the queued operation are written in one transaction.
                await ds.TransactionInit();
                transInit = true;
                ds.DataServiceGroups.UpdateGroupMember(member);
                ds.Insert(operationToSend);
                ds.TransactionCommit();
                transInit = false;

                // After the commit, the change of state is reported through GroupNewViewModel,
                // with a fresh instance as sender.
                GroupNewViewModel.UpdateStateGroupMemberObj(new GroupNewViewModel(), member.KeyMembers, member.KeyUser);
                return true;
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    ds.TransactionRollback();
                }
                ds.AddException("76", "ResendInvitation: " + ex.Message);
                DialogService.MessageSimple(group.Name, string.Format(AppResources.ErrorMessage, "76"));
                return false;
            }
        }

        /// <summary>
        /// Builds the request of the current user, with the chosen profile, to join a channel;
        /// it waits for the admin when the channel needs acceptance.
        /// </summary>
        public static OperationToSend AddMemberSubscription(IDataService ds, UserProfile profile, IGroup group)
        {
            // Example: a channel with NeedAcceptance true gives Accepted false and
            // WAITING_ACCEPTED, which GetRolDescription and SetItemInterface show as a request. A
            // channel with false gives an accepted member at once.
            GroupMember member = new GroupMember
            {
                KeyUserProfile = profile.Key,
                IsAdmin = false,
                Accepted = !group.NeedAcceptance,
                StateAccepted = group.NeedAcceptance ? StateMemberTextAndColor.WAITING_ACCEPTED : StateMemberTextAndColor.ACCEPT_INVITATION,
                TypeOperation = 1,
                IsParticipant = true,
                IsInformed = false,
            };
            // The member key is built from the channel's members key and the current user. The
            // operation is returned and not stored, so the caller must queue it.
            member.SetKey(group.KeyMembers, ds.CurrentUser.KeyUser);
            return GetOperationMembers(ds, group, new List<GroupMember> { member });
        }

        /// <summary>
        /// Member answers sent to the server: TypeOperation 1 accepts or invites, 3 removes.
        /// </summary>
        private static OperationToSend GetOperationMembers(IDataService ds, IGroup group, List<GroupMember> members)
        {
            // All member operations share this envelope, and each member's TypeOperation says what
            // happens to it. The list is serialized to a JSON string here, so later changes to
            // those objects do not alter the queued text.
            OperationToSend operationToSend = new OperationToSend
            {
                JsonOperation = JsonConvert.SerializeObject(members),
                ObjectName = "GroupMembers",
                TypeOperation = "ACCEPT",
                IdTypeGroup = group.IdTypeGroup,
                KeyMembers = group.KeyMembers,
            };
            operationToSend.SetKey(group.KeyGroup, ds);
            return operationToSend;
        }

        private static string GetTitleMembers(string idTypeGroup)
        {
            // Meetings and tasks have their own titles; every other type uses the generic members
            // title.
            if (idTypeGroup == TypeGroupViewModel.TYPE_MEETING)
            {
                return AppResources.MeetingGuests;
            }
            if (idTypeGroup == TypeGroupViewModel.TYPE_TASK)
            {
                return AppResources.TaskMembers;
            }
            return AppResources.TitleMembers;
        }
        #endregion

        /// <summary>
        /// Applies a change of administrator of these members (keyMembers) to the list. Returns
        /// false when it concerns other members; setInterface redraws the rows.
        /// </summary>
        public bool ChangeRol(string keyMembers, string keyUserNewAdmin, string keyUserOldAdmin, bool setInterface)
        {
            // Messages about other members change nothing, and so does any call on a new object,
            // whose key is empty.
            if (string.IsNullOrEmpty(_keyMembers) || keyMembers != _keyMembers)
            {
                return false;
            }
            // Only the two named users change; every other row keeps its flag.
            foreach (GroupMember member in Members)
            {
                if (member.KeyUser == keyUserNewAdmin)
                {
                    member.IsAdmin = true;
                }
                else if (member.KeyUser == keyUserOldAdmin)
                {
                    member.IsAdmin = false;
                }
            }
            // The admin flag is read again from the database, because it decides request rows and
            // remove icons for the current user.
            _isAdmin = _dataService.DataServiceGroups.GetAdminKeyUser(_keyMembers) == _dataService.CurrentUser.KeyUser;
            if (setInterface)
            {
                foreach (GroupMember member in Members)
                {
                    // Rows are rebuilt with their own stored colour, so the alternation is kept.
                    SetItemInterface(member, member.IsSelectedItem);
                }
            }
            return true;
        }

        /// <summary>
        /// True when no member was added or removed since the page opened.
        /// </summary>
        public bool CanExit()
        {
            return !_hasChanges;
        }

        /// <summary>
        /// Leaves the page, dropping the changes, if the user confirms.
        /// </summary>
        public async Task CanExitQuestion()
        {
            // _hasChanges is cleared before leaving, so CanExit returns true when the page closes.
            if (await DialogService.MessageDontSaveCancel(Title, AppResources.ExitForm))
            {
                _hasChanges = false;
                await Shell.Current.GoToAsync("..");
            }
        }

        public override async Task SelectedItemAction()
        {
            GroupMember member = _selectedItem as GroupMember;
            // Rows without a profile are ignored.
            if (member == null || member.Member == null)
            {
                return;
            }
            // The current user's own row opens the change of their profile for this object, with a
            // separate page for meetings. Any other row opens that member's profile, and on a new
            // object, where _group is null, the own row does too.
            if (member.KeyUser == _dataService.CurrentUser.KeyUser && _group != null)
            {
                AppShellViewModel.SetParameterObject(_group);
                await Shell.Current.GoToAsync(_idTypeGroup == TypeGroupViewModel.TYPE_MEETING ? "ProfileChangeMeetingPage" : "ProfileChangePage");
            }
            else
            {
                AppShellViewModel.SetKeyObject(member.Member.Key);
                await Shell.Current.GoToAsync("ProfilePage");
            }
        }

        private void LoadData()
        {
            try
            {
                IsRefreshing = true;
                // The admin flag is computed before SetList, because SetItemInterface reads it for
                // every row.
                _isAdmin = _dataService.DataServiceGroups.GetAdminKeyUser(_keyMembers) == _dataService.CurrentUser.KeyUser;
                SetList(_dataService.DataServiceGroups.GetGroupMembers(_keyMembers));
                _isLoaded = true;
            }
            catch (Exception ex)
            {
                _dataService.AddException("18", ex.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "18"));
            }
            finally
            {
                // Cleared even on failure. In that case _isLoaded stays false, so the next time
                // the view becomes visible the load is tried again.
                IsRefreshing = false;
            }
        }

        private void SetList(List<GroupMember> members)
        {
            // Admins come first: ordering a bool descending puts true before false, and LINQ keeps
            // the order among equal rows.
            List<GroupMember> list = members.OrderByDescending(m => m.IsAdmin).ToList();
            // Colours alternate between "1" and "2" per row, and IsSelected keeps the colour the
            // next added row gets. Example: three rows get 1, 2, 1 and IsSelected ends as "2".
            string color = "1";
            foreach (GroupMember member in list)
            {
                SetItemInterface(member, color);
                color = color == "1" ? "2" : "1";
            }
            IsSelected = color;

            // The bound collection is refilled on the main thread, while the row setup above runs
            // on the caller's thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Members.Clear();
                    foreach (GroupMember member in list)
                    {
                        Members.Add(member);
                    }
                    SetCounts();
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Prepares a row: profile, role, template and the actions the current user may take on
        /// it.
        /// </summary>
        private void SetItemInterface(GroupMember member, string color)
        {
            // IsSelectedItem keeps the row colour that ChangeRol, AnswerRequest and RefreshMember
            // reuse when they rebuild a row.
            member.IsSelected = color;
            member.IsSelectedItem = color;
            // The profile is read only when the row has none, so profiles set by AddMembers are
            // kept.
            if (member.Member == null)
            {
                member.Member = _dataService.DataServiceUserProfile.GetUserProfile(member.KeyUserProfile);
            }
            member.Member?.AssignPhotoUserLocal(false);
            member.Role = GetRolDescription(member, _idTypeGroup);

            // The row counts as the current user's when either the member key or the profile's
            // user key matches.
            bool isMe = member.KeyUser == _dataService.CurrentUser.KeyUser || (member.Member != null && member.Member.KeyUser == _dataService.CurrentUser.KeyUser);
            bool isRequest = !member.Accepted && member.StateAccepted == StateMemberTextAndColor.WAITING_ACCEPTED;
            // Template 3, a pending request, is used only for an admin on a stored object. Other
            // rows in a task use template 2, and everything else uses template 1.
            if (isRequest && _isAdmin && !IsNewObject)
            {
                member.TypeInterfaz = "3";
            }
            else if (_idTypeGroup == TypeGroupViewModel.TYPE_TASK)
            {
                member.TypeInterfaz = "2";
                // Only members added now may still choose between assigned and informed.
                member.IsManager = member.IsAdmin || IsReadOnly || !(IsNewObject || _membersAdded.Contains(member));
            }
            else
            {
                member.TypeInterfaz = "1";
            }

            member.IconEdit = StateMemberTextAndColor.REJECT_INVITATION_ICON;
            member.IconCommand = _iconCommand;
            member.AcceptMemberCommand = _acceptMemberCommand;
            // The icon action is offered only to an admin on an editable list, and never on the
            // current user's own row.
            member.ButtonIconCommandVisible = !IsReadOnly && _isAdmin && !isMe;
        }

        /// <summary>
        /// Counts the answers to a meeting and the answer of the current user.
        /// </summary>
        private void SetCounts()
        {
            // The first three counts include only accepted members, by state. LabelCount4 counts
            // every member not accepted, whatever the state. Example: rows (accepted, accept),
            // (accepted, doubt), (not accepted, waiting) give 1, 1, 0, 1.
            LabelCount1 = Members.Count(m => m.Accepted && m.StateAccepted == StateMemberTextAndColor.ACCEPT_INVITATION).ToString();
            LabelCount2 = Members.Count(m => m.Accepted && m.StateAccepted == StateMemberTextAndColor.DOUBT_INVITATION).ToString();
            LabelCount3 = Members.Count(m => m.Accepted && m.StateAccepted == StateMemberTextAndColor.REJECT_INVITATION).ToString();
            LabelCount4 = Members.Count(m => !m.Accepted).ToString();

            // The change-answer button appears only when the current user is an accepted member of
            // a stored object that is still on the server.
            GroupMember me = Members.FirstOrDefault(m => m.KeyUser == _dataService.CurrentUser.KeyUser);
            StateMemberMe = me != null ? me.StateAccepted : string.Empty;
            IsVisibleChangeAnswer = me != null && me.Accepted && _group != null && !_group.IsDeletedFromServer;
        }

        private async Task AddPersons(string option)
        {
            // A new object has no group key, so the pickers are given an empty one.
            string keyGroup = _group != null ? _group.KeyGroup : string.Empty;
            if (option == "1")
            {
                AppShellViewModel.SetGroup(_idTypeGroup, keyGroup);
                // The check mode is switched back off once the navigation call returns.
                AppShellViewModel.SetWithCheck(true);
                await Shell.Current.GoToAsync("ContactsSelectPage");
                AppShellViewModel.SetWithCheck(false);
            }
            else if (option == "2")
            {
                AppShellViewModel.SetGroup(_idTypeGroup, keyGroup);
                AppShellViewModel.SetParameterTxt("1");
                await Shell.Current.GoToAsync("IGroupSelectPage");
            }
            else if (option == "3")
            {
                AppShellViewModel.SetGroup(_idTypeGroup, keyGroup);
                await Shell.Current.GoToAsync("ProfileMembersPage");
            }
        }

        /// <summary>
        /// Adds as invited members the chosen users who are not members yet.
        /// </summary>
        private void AddMembers(object sender, List<UserProfile> profiles)
        {
            // Runs on the main thread because it edits the bound collection.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    foreach (UserProfile profile in profiles)
                    {
                        // Users already listed are skipped, matched by member key or by the
                        // profile's user key, so a user chosen twice is added once.
                        if (Members.Any(m => m.KeyUser == profile.KeyUser || (m.Member != null && m.Member.KeyUser == profile.KeyUser)))
                        {
                            continue;
                        }
                        // A user removed in this session and chosen again comes back as the same
                        // stored row and leaves the pending removals, so nothing is queued for
                        // that user.
                        GroupMember member = _membersDeleted.FirstOrDefault(m => m.KeyUser == profile.KeyUser);
                        if (member != null)
                        {
                            _membersDeleted.Remove(member);
                        }
                        else
                        {
                            // New invitees start unaccepted with TypeOperation 1, so SetCounts
                            // counts them as not answered.
                            member = new GroupMember
                            {
                                Accepted = false,
                                Member = profile,
                                KeyUserProfile = profile.Key,
                                IsAdmin = false,
                                StateAccepted = StateMemberTextAndColor.DOUBT_INVITATION,
                                Role = string.Empty,
                                IsParticipant = true,
                                IsInformed = false,
                                TypeOperation = 1,
                            };
                            // Only on a stored object does the row get a member key and join the
                            // pending invitations. On a new object it lives only in Members until
                            // Save hands the list back.
                            if (!string.IsNullOrEmpty(_keyMembers))
                            {
                                member.SetKey(_keyMembers, profile.KeyUser);
                                _membersAdded.Add(member);
                            }
                        }
                        SetItemInterface(member, IsSelected);
                        // Moves IsSelected to the colour the next row will get.
                        IsSelected = IsSelected == "1" ? "2" : "1";
                        Members.Add(member);
                        _hasChanges = true;
                    }
                    SetCounts();
                }
                catch (Exception ex)
                {
                    _dataService.AddException("4", ex.Message);
                }
            });
        }

        /// <summary>
        /// Removes a member from the page's list, or declines a subscription request.
        /// </summary>
        private async Task IconAction(GroupMember member)
        {
            if (member == null)
            {
                return;
            }
            // On a request row the icon declines the request at once instead of editing the list.
            if (member.TypeInterfaz == "3")
            {
                await AnswerRequest(member, false);
                return;
            }
            if (IsReadOnly)
            {
                return;
            }
            // The admin row cannot be removed from the list.
            if (member.IsAdmin)
            {
                DialogService.MessageSimple(Title, AppResources.GroupNotDeleteAdmin);
                return;
            }
            // A row invited in this session is simply dropped, and nothing is queued for it. A
            // stored row is queued for removal. On a new object nothing is queued.
            if (!_membersAdded.Remove(member) && !IsNewObject)
            {
                _membersDeleted.Add(member);
            }
            Members.Remove(member);
            ResetColor(Members);
            SetCounts();
            _hasChanges = true;
        }

        /// <summary>
        /// The admin accepts or declines a request to join, at once.
        /// </summary>
        private async Task AnswerRequest(GroupMember member, bool accept)
        {
            // IsBusy blocks a second answer while one is being written. Without a stored object
            // there is nothing to answer.
            if (member == null || _group == null || IsBusy)
            {
                return;
            }
            bool transInit = false;
            try
            {
                IsBusy = true;
                member.Accepted = accept;
                member.StateAccepted = accept ? StateMemberTextAndColor.ACCEPT_INVITATION : StateMemberTextAndColor.REJECT_INVITATION;
                // Accepting stores the member as accepted with TypeOperation 1. Declining deletes
                // the local row and queues TypeOperation 3.
                member.TypeOperation = accept ? 1 : 3;
                OperationToSend operationToSend = GetOperationMembers(_dataService, _group, new List<GroupMember> { member });

                await _dataService.TransactionInit();
                transInit = true;
                if (accept)
                {
                    _dataService.DataServiceGroups.UpdateGroupMember(member);
                }
                else
                {
                    _dataService.Delete(member);
                }
                _dataService.Insert(operationToSend);
                _dataService.TransactionCommit();
                transInit = false;

                // The list changes only after the commit, so a failed write keeps the row in the
                // list.
                if (accept)
                {
                    SetItemInterface(member, member.IsSelectedItem);
                    GroupNewViewModel.UpdateGroupMemberObj(this, member.KeyMembers, member.KeyUser);
                }
                else
                {
                    Members.Remove(member);
                    GroupNewViewModel.DeleteGroupMemberObj(this, member.KeyMembers, member.KeyUser);
                }
                SetCounts();
                // The member count for these members is announced, then the local sync starts.
                MessagingCenter.Send<object, string>(this, MessageService.SEND_GroupMemberChangedCount, _keyMembers);
                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback();
                }
                _dataService.AddException("77", ex.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "77"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the list to the edition page of a new object, or queues the invitations and
        /// removals of an existing one.
        /// </summary>
        private async Task Save()
        {
            // A second tap while saving is ignored.
            if (IsBusy)
            {
                return;
            }
            // A new object only returns its list: the page is left first, and the list is sent
            // afterwards under "SEND_UpdateMembers".
            if (IsNewObject)
            {
                _hasChanges = false;
                await Shell.Current.GoToAsync("..");
                MessagingCenter.Send<object, List<GroupMember>>(this, "SEND_UpdateMembers", Members.ToList());
                return;
            }
            // With nothing pending, or no stored object, the page is just left.
            if (!_hasChanges || _group == null || (_membersAdded.Count == 0 && _membersDeleted.Count == 0))
            {
                _hasChanges = false;
                await Shell.Current.GoToAsync("..");
                return;
            }

            bool transInit = false;
            try
            {
                IsBusy = true;
                List<GroupMember> toSend = new List<GroupMember>();
                // Invitations go out with State 0 and the KEYENTRYSERVER marker, and removals with
                // Accepted false and TypeOperation 3. All of them are serialized into one
                // operation.
                foreach (GroupMember member in _membersAdded)
                {
                    member.State = 0;
                    member.KeyEntryServer = GroupNewViewModel.KEYENTRYSERVER;
                    toSend.Add(member);
                }
                foreach (GroupMember member in _membersDeleted)
                {
                    member.Accepted = false;
                    member.TypeOperation = 3;
                    toSend.Add(member);
                }
                OperationToSend operationToSend = GetOperationMembers(_dataService, _group, toSend);

                await _dataService.TransactionInit();
                transInit = true;
                // The marker is cleared after the JSON was serialized, so only the queued
                // operation carries it and not the stored rows. Swapping these steps would either
                // store the marker or leave it out of the JSON.
                foreach (GroupMember member in _membersAdded)
                {
                    member.KeyEntryServer = string.Empty;
                    _dataService.InsertOrReplace(member);
                }
                foreach (GroupMember member in _membersDeleted)
                {
                    // Removals are deleted locally in the same transaction as the insertions and
                    // the queued operation.
                    _dataService.Delete(member);
                }
                _dataService.Insert(operationToSend);
                _dataService.TransactionCommit();
                transInit = false;

                _hasChanges = false;
                // The page is left before other views are notified and the pending lists are
                // cleared. If the transaction fails, it is rolled back and the pending lists and
                // _hasChanges are kept.
                await Shell.Current.GoToAsync("..");

                foreach (GroupMember member in _membersAdded)
                {
                    GroupNewViewModel.AddGroupMemberObj(this, member.KeyMembers, member.KeyUser);
                }
                foreach (GroupMember member in _membersDeleted)
                {
                    GroupNewViewModel.DeleteGroupMemberObj(this, member.KeyMembers, member.KeyUser);
                }
                _membersAdded.Clear();
                _membersDeleted.Clear();
                MessagingCenter.Send<object, string>(this, MessageService.SEND_GroupMemberChangedCount, _keyMembers);
                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback();
                }
                _dataService.AddException("80", ex.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "80"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ChangeAnswer()
        {
            // Opens the meeting answer page for the stored object; nothing happens without one.
            if (_group == null)
            {
                return;
            }
            AppShellViewModel.SetParameterObject(_group);
            await Shell.Current.GoToAsync("ProfileChangeMeetingPage");
        }

        /// <summary>
        /// Keeps the list in step with the member changes saved elsewhere.
        /// </summary>
        private void OperationGroupMemberObj(object sender, (string keyMembers, string keyUser, GroupMemberTypeOperation operation) memberChanged)
        {
            // Ignored before loading, on a new object, for other members, and when this view sent
            // the message itself, since it already shows its own change.
            if (!_isLoaded || string.IsNullOrEmpty(_keyMembers) || memberChanged.keyMembers != _keyMembers || sender == this)
            {
                return;
            }
            // A delete removes the row without reading the database; any other operation reads the
            // member again.
            RefreshMember(memberChanged.keyUser, memberChanged.operation == GroupMemberTypeOperation.Delete);
        }

        private void ChangeProfile(object sender, (string keyMembers, string keyUser, string keyUserProfile) profileChanged)
        {
            // Profile changes have no sender check; the row is always read again from the
            // database.
            if (!_isLoaded || string.IsNullOrEmpty(_keyMembers) || profileChanged.keyMembers != _keyMembers)
            {
                return;
            }
            RefreshMember(profileChanged.keyUser, false);
        }

        private void RefreshMember(string keyUser, bool deleted)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Rows invited in this session and not yet saved are left as they are.
                    GroupMember row = Members.FirstOrDefault(m => m.KeyUser == keyUser);
                    if (row != null && _membersAdded.Contains(row))
                    {
                        return;
                    }
                    GroupMember stored = deleted ? null : _dataService.DataServiceGroups.GetGroupMember(_keyMembers, keyUser);
                    // With no stored member the row is removed. A stored member not yet listed is
                    // appended with the next colour; otherwise the existing row is replaced in
                    // place.
                    if (stored == null)
                    {
                        if (row != null)
                        {
                            Members.Remove(row);
                        }
                    }
                    else if (row == null)
                    {
                        SetItemInterface(stored, IsSelected);
                        IsSelected = IsSelected == "1" ? "2" : "1";
                        Members.Add(stored);
                    }
                    else
                    {
                        // The row is replaced, so its template shows the new profile and state.
                        SetItemInterface(stored, row.IsSelectedItem);
                        Members[Members.IndexOf(row)] = stored;
                    }
                    SetCounts();
                }
                catch (Exception) { }
            });
        }
    }
}
