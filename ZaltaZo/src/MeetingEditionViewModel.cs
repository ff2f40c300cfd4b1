/*
 * Backs the form that creates, edits or shows a meeting. Each of the three constructors picks a
 * mode, and Init fills a MeetingParams holder either from an existing meeting or with defaults for
 * a new one; for an existing meeting it also keeps a separate snapshot, and it wires the save
 * command and events. Load finishes setup the first time the view becomes visible, or right away
 * in the key-based constructor. SaveGroup validates through IsValid, then updates or creates the
 * meeting and navigates back through CloseMeeting, while SetExit and CanExit share the change
 * flags that decide whether leaving needs a confirmation. Static helpers build a localized
 * demonstration meeting and its first messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Params is the state holder every method reads; most of them assume Params.Meeting is set,
    /// and CanExit is the one that tolerates it missing.
    /// </summary>
    public class MeetingEditionViewModel : BaseViewModel
    {
        //  Backing fields
        private bool _isVisibleViewModel;
        /// <summary>
        /// Stays null when Params is read-only, because Init only builds the command for editable
        /// forms; SaveCommand then exposes null.
        /// </summary>
        protected Command _saveCommand;
        /// <summary>
        /// Meeting instance filled in Init for existing meetings only; SaveGroup reads it only on
        /// the branch taken when KeyGroup is non-empty, comparing its date, state and alarms with
        /// the edited values.
        /// </summary>
        private Meeting _meetingInit;

        //**************************************************
        // IsVisibleViewModel
        //**************************************************
        public bool IsVisibleViewModel
        {
            get => _isVisibleViewModel;
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                // Becoming visible triggers the deferred load; Load also checks IsFirstTime, so
                // later visibility changes do no extra work. When the key-based constructor finds
                // no meeting, IsFirstTime is already false and nothing loads.
                if (_isVisibleViewModel && Params.IsFirstTime)
                {
                    Load();
                }
            }
        }
      
        public ICommand SaveCommand => _saveCommand;

        public MeetingParams Params { get; set; }

        /// <summary>
        /// Read once when the instance is built, since field initializers run before any
        /// constructor body; later changes to the shell count are not seen by CloseMeeting.
        /// </summary>
        private int _countClosePages = AppShellViewModel.GetCountClose();
        /// <summary>
        /// Pops the current Shell page with the relative route '..' and pops a second one when the
        /// captured count is greater than one; a count of 2 goes back two levels, while 0 or 1 goes
        /// back one.
        /// </summary>
        private async Task CloseMeeting()
        {
            await Shell.Current.GoToAsync("..");
            if (_countClosePages > 1)
            {
                await Shell.Current.GoToAsync("..");
            }
        }

        /// <summary>
        /// Caption of the action button: Init sets a create caption for new meetings and Load
        /// replaces it with the save caption for existing ones; it stays empty until either runs.
        /// </summary>
        public string ButtonAction { get; set; } = string.Empty;
        
        //  Constructor
        private int _typeGroup = 1;
        /// <summary>
        /// Creation mode: the caller's type group is stored before Init reads it, and a value of 2
        /// makes Init take a parent group from the navigation parameter. Load is not called here;
        /// it waits for IsVisibleViewModel.
        /// </summary>
        public MeetingEditionViewModel(int typeGroup)
        {
            _typeGroup = typeGroup;
            Init(null, ParamsGeneral.OperationType.Creation);
        }

        /// <summary>
        /// If no meeting exists for keyGroup the constructor returns before Init, leaving an empty
        /// Params with no meeting and marked as already loaded.
        /// </summary>
        public MeetingEditionViewModel(string keyGroup, bool isReadOnly)
        {
            var mt = _dataService.DataServiceGroups.GetMeeting(keyGroup);
            if (mt is null)
            {
                Params = new MeetingParams();
                Params.IsFirstTime = false;
                return;
            }
            // The meeting's own type group replaces the default of 1 before Init reads it, and
            // Load runs at once instead of waiting for the view to become visible.
            _typeGroup = mt.TypeGroup;
            Init(mt, ParamsGeneral.OperationType.Edition);
            Load();            
        }

        //  Constructor
        public MeetingEditionViewModel(Meeting meeting, bool isReadOnly)
        {
            // Display mode: Init runs with the Visual operation type, and loading waits for
            // IsVisibleViewModel.
            _typeGroup = meeting.TypeGroup;
            Init(meeting, ParamsGeneral.OperationType.Visual);
        }
        
        //**************************************************
        // Init
        //**************************************************
        private void Init(Meeting meeting, ParamsGeneral.OperationType typeOp)
        {
            // Params is rebuilt here, so each constructor starts from a fresh holder; the members
            // key passed in is empty for a new meeting.
            Params = new MeetingParams();
            Params.Init(_dataService, _dataRest, "2", _typeGroup.ToString(), 
                                    meeting is null ? string.Empty : meeting.KeyMembers, typeOp);

            if (meeting != null)
            {
                Params.Meeting = meeting;
                Params.IsProfileVisible = false;
                // The member list is shown only for read-only forms of type group 1, and Load
                // reads this flag to decide whether to fetch members.
                Params.IsMembersVisible = Params.IsReadOnly && meeting.TypeGroup == 1;
                
                // 2020 09 14
                Params.Meeting.StateMeetingText = StateMeetingEnum.GetText(Params.Meeting.StateMeeting);
                // Display texts are filled from the stored ids; IsValid later requires the state
                // and duration texts to be non-empty.
                Params.Meeting.AlarmsText = AlarmsViewModel.AlarmsText(Params.Meeting.AlarmsIds);
                Params.Meeting.DurationText = DurationEnum.GetText(Params.Meeting.Duration);
                Params.Meeting.TopicPersonalText = TopicsViewModel.GetTexts(Params.Meeting.TopicPersonalIds);
                (string place, string address) = LocationPelican.GetBodyField(Params.Meeting.Place, Params.Meeting.Address);
                // The stored Place and Address are split into the editable place and the
                // AddressView shown on the form; SaveGroup merges them back into Address with
                // GetBodyFieldAfterEdit.
                Params.Meeting.Place = place;
                Params.Meeting.AddressView = address;

                // Key fields and data go into a separate Meeting instance, which SaveGroup
                // compares with the edited meeting and hands to UpdateGroup.
                _meetingInit = new Meeting();
                _meetingInit.CopyDataKey(meeting);
                _meetingInit.CopyData(meeting);

                LoadHistory();
                // The parent title is looked up only for type group 2 with a parent key; a parent
                // that cannot be found gives a fixed error title instead of an exception.
                if (Params.Meeting.TypeGroup == 2 && !string.IsNullOrEmpty(Params.Meeting.KeyGroupParent))
                {
                    Params.SubscriptionParent = _dataService.DataServiceGroups.GetGroup(Params.Meeting.KeyGroupParent);
                    if (Params.SubscriptionParent != null)
                    {
                        Params.TitleParent = Params.SubscriptionParent.Name;
                    }
                    else
                    {
                        Params.TitleParent = "Error Subscription";
                    }
                }

            }
            else
            {
                Params.Meeting = new Meeting();
                Params.Meeting.TypeGroup = _typeGroup;

                if (_typeGroup == 2)
                {
                   // The parent comes from the navigation parameter; anything that is not a Group
                   // becomes null through 'as', which leads to the 'Error' title.
                   Params.SubscriptionParent = AppShellViewModel.GetParameterObject() as Group;
                   if (Params.SubscriptionParent != null)
                   {
                       Params.TitleParent = Params.SubscriptionParent.Name;
                   }
                   else
                   {
                       Params.TitleParent = "Error";
                   }

                    Params.Meeting.IsPublic = false;
                    // When the navigation parameter is missing, these options are false and no
                    // admin profile is looked up.
                    Params.Meeting.NeedAcceptance = Params.SubscriptionParent?.NeedAcceptance == true;
                    Params.Meeting.MembershipListIsPrivate = true;
                    Params.Meeting.OnlyAdminCanWrite = Params.SubscriptionParent?.OnlyAdminCanWrite == true;

                    var up = Params.SubscriptionParent == null ? null : _dataService.GetAdminUserProfile(Params.SubscriptionParent.KeyMembers);
                    if (up != null && up.Key != Params.UserProfileSelected.Key)
                    {
                        Params.UserProfileSelected.CopyData(up);
                    }                    
                    Params.IsMembersVisible = false;
                }
                else
                {
                    // Without a parent, a new meeting is private, needs acceptance, keeps a
                    // visible member list and does not restrict writing to admins.
                    Params.Meeting.IsPublic = false;
                    Params.Meeting.NeedAcceptance = true;
                    Params.Meeting.MembershipListIsPrivate = false;
                    Params.Meeting.OnlyAdminCanWrite = false;
                    Params.IsMembersVisible = true;
                }
                Params.Meeting.AssignPhotoGroupLocal(false);
                Params.Meeting.IdTypeGroup = GroupBaseObj.TYPEGROUP_MEETING;

                // 2020 09 14
                Params.Meeting.StateMeeting = StateMeetingEnum.GetStateConfirmedId();
                Params.Meeting.StateMeetingText = StateMeetingEnum.GetText(Params.Meeting.StateMeeting);
                // The date starts unset, so IsValid rejects the form until the user picks one.
                Params.Meeting.WhenDateTime = null;
                Params.Meeting.Duration = DurationEnum.Get1HourId();
                Params.Meeting.DurationText = DurationEnum.GetText(Params.Meeting.Duration);
                (string sAlarmsId, string sAlarmsText) = AlarmsViewModel.GetAlarmsMeetingDefault();
                // Default alarm ids and their text are set together so the stored ids and the
                // shown text match.
                Params.Meeting.AlarmsIds = sAlarmsId;
                Params.Meeting.AlarmsText = sAlarmsText;

                Title = AppResources.ButtonNew2 + " " + AppResources.Meeting;
                ButtonAction = AppResources.ButtonCreate + " " + AppResources.Meeting;
                // The current user becomes the selected profile, marked with '2', and is added
                // below as the first member: an accepted administrator and participant.
                Params.UserProfileSelected.CopyData(_dataService.CurrentUserProfile);                
                Params.UserProfileSelected.IsSelected = "2";
                // Participants
                Params.Members = new List<GroupMember>();
                // The member holds the same UserProfileSelected object, so later changes to that
                // profile show through this member.
                var gm1 = new GroupMember
                {
                    Accepted = true,
                    Member = Params.UserProfileSelected,
                    IsAdmin = true,
                    StateAccepted = "2",
                    Role = AppResources.Administrator,
                    IsParticipant = true,
                    IsInformed = false
                };
                Params.Members.Add(gm1);
                Params.CountMembers = 1;
                Params.IsProfileVisible = true;

                // Parent members are invited only for type group 2 when acceptance is needed;
                // NeedAcceptance is false when no parent was passed, so SubscriptionParent is not
                // null inside this loop.
                if (_typeGroup == 2 && Params.Meeting.NeedAcceptance)
                {
                    foreach (var gm in _dataService.DataServiceGroups.GetGroupMembers(Params.SubscriptionParent.KeyMembers))
                    {
                        // Revisado 2021 04 27 agregado Accepted
                        if (gm.KeyUser != _dataService.CurrentUser.KeyUser && gm.Accepted)
                        {
                            // Each accepted parent member other than the current user joins as a
                            // pending participant with state '1' and no admin role. CountMembers
                            // is then recounted from the list; a parent with three accepted
                            // members, the user included, gives 1 + 2 = 3.
                            var gm2 = new GroupMember
                            {
                                Accepted = false,
                                Member = _dataService.DataServiceUserProfile.GetUserProfile(gm.KeyUserProfile),
                                IsAdmin = false,
                                StateAccepted = "1",
                                Role = string.Empty,                                
                                IsParticipant = true,
                                IsInformed = false,
                            };
                            Params.Members.Add(gm2);
                        }
                    }
                    Params.CountMembers = Params.Members.Count;
                }
                // Records the freshly filled defaults as the unchanged baseline, so CanExit lets
                // the user leave before editing anything.
                SetExit();
            }

            //**************************************************
            // SaveCommand
            //**************************************************
            if (!Params.IsReadOnly)
            {
                // The lambda awaits SaveGroup, which uses IsBusy to ignore a second run while one
                // is in progress.
                _saveCommand = new Command(async () => { await SaveGroup(); });
            }
            // Subscribes through Params on every Init path; UnsubcribedEvents undoes it through
            // the same holder.
            SubcribedEvents();
        }

        //**************************************************
        // Load
        //**************************************************
        private void Load()
        {
            // Runs once per instance: the flag is cleared at the end of a successful pass, so
            // later calls return here, while a failure leaves it set and the next call tries
            // again.
            if (!Params.IsFirstTime)
            {
                return;
            }
            try
            {
                IsBusy = true;
                // A meeting without a local photo gets one before ImageGroup copies it, so the
                // photo comparison in CanExit starts out equal.
                if (string.IsNullOrEmpty(Params.Meeting.PhotoGroupLocal))
                {
                    Params.Meeting.AssignPhotoGroupLocal(false);
                }

                Params.ImageGroup = Params.Meeting.PhotoGroupLocal;
                Title = Params.Meeting.Name;
                ButtonAction = AppResources.ButtonSave;

                // Records the loaded state as the baseline that CanExit compares against.
                SetExit();
                if (Params.IsMembersVisible)
                {
                    // The profile of the first member returned fills UserProfileSelected; if the
                    // list is empty, the index throws and the catch below reports error 32.
                    Params.Members = _dataService.DataServiceGroups.GetGroupMembers(Params.Meeting.KeyMembers);
                    Params.UserProfileSelected.CopyData(_dataService.DataServiceUserProfile.GetUserProfile(Params.Members[0].KeyUserProfile));
                    Params.SetMembers();
                }
                Params.IsFirstTime = false;
                return;
                
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // The error is shown with code 32 and recorded with the exception message under
                // the same code.
                DialogService.MessageSimple(Params.Meeting.Name, string.Format(AppResources.ErrorMessage, "32"));
                _dataService.AddException("32", ex.Message);
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

     
        //**************************************************
        // SubcribedEvents
        //**************************************************
        public override void SubcribedEvents()
        {
            // Params owns the event subscriptions, so both methods only delegate to it.
            Params.SubcribedEvents();
        }

        //**************************************************
        // UnsubcribedEvents
        //**************************************************
        public override void UnsubcribedEvents()
        {   
            Params.UnsubcribedEvents();
        }

        //**************************************************
        // IsValid
        //**************************************************
        private string IsValid()
        {
            // Checks run in a fixed order and the message of the first one that fails is returned;
            // an empty string means valid, which is what SaveGroup tests for.
            if (string.IsNullOrEmpty(Params.Meeting.Name))
            {
                return string.Format(AppResources.FieldRequired, AppResources.GroupName);
            }
            // 2020 09 14
            if (Params.Meeting.WhenDateTime == null)
            {
                return AppResources.MeetingDateRequired;
            }

            if (string.IsNullOrEmpty(Params.Meeting.StateMeetingText))
            {
                return string.Format(AppResources.FieldRequired, AppResources.MeetingState);
            }

            if (string.IsNullOrEmpty(Params.Meeting.DurationText))
            {
                return string.Format(AppResources.FieldRequired, AppResources.MeetingDuration);
            }

            // The profile description is required only while the profile section is shown, which
            // Init turns on for new meetings and off for existing ones.
            if (Params.IsProfileVisible && string.IsNullOrEmpty(Params.UserProfileSelected.Description))
            {
                return string.Format(AppResources.FieldRequired, AppResources.Profile + " -> " + AppResources.ProfileText);
            }

            // 2021 09 17 Blocked members can't be included
            if (string.IsNullOrEmpty(Params.Meeting.KeyGroup) && 
                        _dataService.DataServiceUserProfile.IsAnyMemberBlocked(_dataService.CurrentUser.KeyUser, Params.Members))
            {
                // Only new meetings, with an empty KeyGroup, have their member list checked for
                // blocked users.
                return AppResources.GroupMemberBlockedList;
            }

            // A finished state with a date still ahead is rejected; a meeting set for tomorrow
            // cannot be saved as finished, while one from yesterday can.
            if (Params.Meeting.WhenDateTime > DateTime.Now && Params.Meeting.StateMeeting == StateMeetingEnum.GetStateFinishedId())
            {
                return AppResources.MeetingErrorDateState;
            }

            return string.Empty;
        }

        //**************************************************
        // SaveGroup
        //**************************************************
        private async Task SaveGroup()
        {
            // Ignores the command while a save or a load is running.
            if (IsBusy)
            {
                return;
            }
            try
            {
                string ret = IsValid();
                if (ret != string.Empty)
                {
                    DialogService.MessageSimple(Title, ret);
                    return;
                }

                // The date is not null here because IsValid rejects null; a past date needs the
                // user's confirmation before anything is saved.
                if (Params.Meeting.WhenDateTime < DateTime.Now)
                {
                    if (!await DialogService.MessageQuestionYesNo(Title, AppResources.MeetingPast))
                    {
                        return;
                    }
                }

                // Busy from here on, with finally clearing it after every return below; Address is
                // then rebuilt from the edited place and AddressView before either save path uses
                // it.
                IsBusy = true;
                // 2021 06 11 update Place and Address between them (he first time To synchronize is necessary)
                Params.Meeting.Address = LocationPelican.GetBodyFieldAfterEdit(Params.Meeting.Place, Params.Meeting.AddressView, Params.Meeting.Address);

                // A non-empty KeyGroup marks an existing meeting and takes the update path;
                // otherwise control falls through to creation.
                if (!string.IsNullOrEmpty(Params.Meeting.KeyGroup))
                {
                    // This step doesn't include Members, additions and removes members use another steps
                    if (Params.Meeting.ThereWereChanges || Params.Meeting.PhotoGroupLocal != Params.ImageGroup || Params.Meeting.ThereWereChangesLocal)
                    {
                        // withDataChanges is true when the date or state differs from the
                        // snapshot, and it is passed to UpdateGroup.
                        bool withDataChanges = (_meetingInit.WhenDateTime != Params.Meeting.WhenDateTime || _meetingInit.StateMeeting != Params.Meeting.StateMeeting);
                        // Cancelled or finished meetings get an archive time of now, and any other
                        // state clears it, so reopening a meeting removes the stamp.
                        if (Params.Meeting.StateMeeting == StateMeetingEnum.GetStateCancelledId() || Params.Meeting.StateMeeting == StateMeetingEnum.GetStateFinishedId())
                        {
                            Params.Meeting.WhenIsWasArchived = DateTime.Now;
                        }
                        else
                        {
                            Params.Meeting.WhenIsWasArchived = null;
                        }
                        string ret2;
                        // Alarm data is sent only when the date, alarms or state differ from the
                        // snapshot; otherwise the plain update passes empty alarm fields.
                        if (_meetingInit.WhenDateTime != Params.Meeting.WhenDateTime || _meetingInit.AlarmsIds != Params.Meeting.AlarmsIds 
                                                                    || _meetingInit.StateMeeting != Params.Meeting.StateMeeting)
                        {
                            var alarmsUpdate = Params.Meeting.AlarmsIds;
                            // Si es el caso, pone en blanco las alarmas
                            if (Params.Meeting.StateMeeting == StateMeetingEnum.GetStateCancelledId() || Params.Meeting.StateMeeting == StateMeetingEnum.GetStateFinishedId())
                            {
                                // Cancelled or finished meetings are sent with no alarms, while
                                // Params.Meeting.AlarmsIds keeps its value.
                                alarmsUpdate = string.Empty;
                            }
                            ret2 = await GroupNewViewModel.UpdateGroup(_dataService, Params.Meeting, Params.ImageGroup, true, alarmsUpdate, 
                                                            Params.Meeting.WhenDateTime, "AlarmsIds", true, _meetingInit, 
                                                            withDataChanges);
                        }
                        else
                        {
                            ret2 = await GroupNewViewModel.UpdateGroup(_dataService, Params.Meeting, Params.ImageGroup, false, string.Empty, null, string.Empty, true, 
                                                            _meetingInit, withDataChanges);
                        }                            

                        // A non-empty result is an error text from UpdateGroup; the form stays
                        // open so the user can try again.
                        if (!string.IsNullOrEmpty(ret2))
                        {
                            IsBusy = false;
                            DialogService.MessageSimple(Title, ret2);
                            return;
                        }
                        // Flags are cleared before leaving so CanExit sees no pending changes; the
                        // page closes first, then the group object is refreshed and local data is
                        // synced.
                        SetExit();
                        await CloseMeeting();
                        
                        GroupNewViewModel.UpdateGroupObj(this, Params.Meeting.IdTypeGroup, Params.Meeting.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);
                        return;
                    }
                    else
                    {
                        // With no recorded changes nothing is sent, and the form just closes.
                        SetExit();
                        await CloseMeeting();
                        return;
                    }
                }

                // When it is new
                if (Params.Meeting.StateMeeting == StateMeetingEnum.GetStateCancelledId() || Params.Meeting.StateMeeting == StateMeetingEnum.GetStateFinishedId())
                {
                    Params.Meeting.WhenIsWasArchived = DateTime.Now;
                }
                else
                {
                    Params.Meeting.WhenIsWasArchived = null;
                }

                // The parent's KeyMembers is passed to CreateGroup, or an empty string when there
                // is no parent.
                string keyGroupParent = string.Empty;
                if (Params.SubscriptionParent != null)
                {
                    keyGroupParent = Params.SubscriptionParent.KeyMembers;
                }

                // The creator is the selected profile's user, which Init set from the current user
                // profile for new meetings.
                Params.Meeting.CreatedBy = Params.UserProfileSelected.KeyUser;
                Params.Meeting.WhenCreated = DateTime.Now;

                var alarmsDefault = Params.Meeting.AlarmsIds;
                // Si es el caso, pone en blanco las alarmas
                if (Params.Meeting.StateMeeting == StateMeetingEnum.GetStateCancelledId() || Params.Meeting.StateMeeting == StateMeetingEnum.GetStateFinishedId())
                {
                    alarmsDefault = string.Empty;
                }                

                // An empty result from CreateGroup means success; any other text is shown to the
                // user.
                var res = await GroupNewViewModel.CreateGroup(_dataService, Params.Meeting, Params.ImageGroup, Params.Members, true, alarmsDefault,
                                                            Params.Meeting.WhenDateTime, true, keyGroupParent);

                if (string.IsNullOrEmpty(res))
                {
                    SetExit();
                    await CloseMeeting();

                    GroupNewViewModel.AddGroupObj(this, Params.Meeting.IdTypeGroup, Params.Meeting.KeyGroup);
                    await _dataRest.SyncAllLocalAsync(false);
                    return;
                }
                DialogService.MessageSimple(Title, res);
                // Clearing KeyGroup makes the next SaveGroup call take the creation path again,
                // because the update path is chosen by a non-empty KeyGroup.
                Params.Meeting.KeyGroup = string.Empty;                
            }
            catch (Exception)
            {
                // Unexpected errors show code 33 and leave the form open with its edits.
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "33"));
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        //**************************************************
        // SetExit
        //**************************************************
        private void SetExit()
        {
            // Makes the current state the baseline: the meeting photo takes ImageGroup, and every
            // change flag that CanExit reads is cleared.
            Params.Meeting.PhotoGroupLocal = Params.ImageGroup;
            Params.HasChangesMembers = false;
            Params.Meeting.ThereWereChanges = false;
            Params.Meeting.ThereWereChangesLocal = false;
        }

        //**************************************************
        // CanExit  When the return button is clicked
        //**************************************************
        public bool CanExit()
        {
            // True when there is no meeting or nothing differs from the baseline; a changed field,
            // a changed local field, a changed member list or a different photo each makes it
            // false.
            if (Params.Meeting != null)
            {
                if (!Params.Meeting.ThereWereChanges && Params.Meeting.PhotoGroupLocal == Params.ImageGroup && 
                                                    !Params.HasChangesMembers && !Params.Meeting.ThereWereChangesLocal)
                {
                    return true;
                }
                return false;
            }
            return true;
        }


        //**************************************************
        // CanExitQuestion       When the return button is clicked
        //**************************************************
        public async Task CanExitQuestion()
        {
            // Only the don't-save answer discards the edits and closes; cancelling keeps the form
            // open as it is.
            if (await DialogService.MessageDontSaveCancel(Title, AppResources.ExitForm))
            {
                SetExit();
                await CloseMeeting();
            }
        }

        //**************************************************
        // CreateMeetingExample
        //**************************************************
        public static async Task CreateMeetingExample(IDataService ds)
        {
            // se debe generar la clave
            var grLocal = new Meeting
            {
                Name = GetMessageExample(1, AppResources.CultureTxt),
                IdTypeGroup = GroupBaseObj.TYPEGROUP_MEETING,
                PhotoGroup = string.Empty,
                IsPublic = false,
                OnlyAdminCanWrite = false,
                MembershipListIsPrivate = false,  // By Default: public group 
                NeedAcceptance = true,


                StateMeeting = StateMeetingEnum.GetStateConfirmedId(),
                WhenDateTime = DateTime.Now.AddDays(1),
                Duration = DurationEnum.Get1HourId(),
                AlarmsIds = AlarmsViewModel.GetAlarmsMeetingDefault().Item1,
                Place = GetMessageExample(7, AppResources.CultureTxt),
                CreatedBy = ds.CurrentUser.KeyUser,
                WhenCreated = DateTime.Now,
            };
            // The meeting is set one day ahead, and its key is built from the install code and the
            // next local id for Groups; KeyMembers reuses the same key.
            long nextIdGroup = ds.DataServiceSync.GetNextId("Groups", "Groups");
            grLocal.KeyGroup = Group.FormatKey(ds.CurrentUser.CodeInstall, nextIdGroup);
            grLocal.KeyMembers = grLocal.KeyGroup;

            // 2021 06 11 update Place and Address between them (he first time it is necessary to synchronize)
            grLocal.Address = LocationPelican.GetBodyFieldAfterEdit(grLocal.Place, string.Empty, string.Empty);

            // The current user is the only member, an accepted administrator whose key is built
            // from the meeting's KeyMembers and the user's key.
            var gmL = new GroupMember
            {
                IsAdmin = true,
                Accepted = true,
                StateAccepted = "2",  // '2' Accepted
                KeyUserProfile = ds.CurrentUserProfile.Key,
                TypeOperation = 1,
                IsInformed = false,
                IsParticipant = true,
            };
            gmL.SetKey(grLocal.KeyMembers, ds.CurrentUser.KeyUser);
            gmL.Member = ds.CurrentUserProfile;
            List<GroupMember> members = new List<GroupMember> { gmL };

            // Messages are added only when creation returns an empty result; they are posted as
            // the automatic user, in the order 2, 3, 6, 4, 5 of GetMessageExample.
            if (string.IsNullOrEmpty(await GroupNewViewModel.CreateGroup(ds, grLocal, string.Empty, members, true, string.Empty, null, false, string.Empty)))
            {
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(2, AppResources.CultureTxt), string.Empty, false, string.Empty,
                                    DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(3, AppResources.CultureTxt), string.Empty, false, string.Empty,
                                    DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(6, AppResources.CultureTxt), string.Empty, false, string.Empty,
                                    DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(4, AppResources.CultureTxt), string.Empty, false, string.Empty,
                                    DataServiceUserProfile.USER_AUTOMATIC2);
                ds.AddMessageStep1(grLocal.IdTypeGroup, grLocal.KeyGroup, GetMessageExample(5, AppResources.CultureTxt), string.Empty, false, string.Empty,
                                    DataServiceUserProfile.USER_AUTOMATIC2);
            }
        }

        //**************************************************
        // GetMessage
        //**************************************************
        public static string GetMessageExample(int num, string cultureTxt)
        {
            // num picks one of seven texts and cultureTxt picks Spanish for 'es', French for 'fr'
            // and English for anything else; for example (3, 'de') gives the English text, and any
            // num outside 1 to 7 gives an empty string.
            switch (num)
            {
                case 1:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "Evento de demostración";

                            case "fr":
                                return "Événement de démonstration";

                            default:
                                return "Demonstration event";
                        }
                    }

                case 2:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "Hola, este es un Evento de prueba donde tu eres el administrador, puedes modificarlo y utilizarlo o simplemente eliminarlo.";

                            case "fr":
                                return "Bonjour, ceci est un événement test dont vous êtes l'administrateur, vous pouvez le modifier et l'utiliser ou simplement le supprimer.";

                            default:
                                return "Hello, this is a test Event where you are the administrator, you can modify it and use it or just delete it.";
                        }
                    }

                case 3:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "El Evento utiliza para organizar una fiesta, reunión, evento, un encuentro entre un grupo de personas que tiene fecha y lugar.";

                            case "fr":
                                return "L'événement est utilisé pour organiser une fête, une réunion, un événement, une rencontre entre un groupe de personnes qui a une date et un lieu.";

                            default:
                                return "The Event is used to organise a party, meeting, event, a meeting between a group of people that has a date and a place.";
                        }
                    }

                case 4:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "En la primera página encuentras el chat, en la segunda la información del evento, la tercera sus invitados y la cuarta sus carpetas.";

                            case "fr":
                                return "Sur la première page, vous trouverez le chat, sur la deuxième page les informations sur l'événement, sur la troisième page vos invités et sur la quatrième page vos dossiers.";

                            default:
                                return "On the first page you find the chat, on the second page the event information, on the third page your guests and on the fourth page your folders.";
                        }
                    }

                case 5:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "Los '...' que están arriba y a la derecha en la segunda página, son para acceder al menú de diferentes acciones que puedes tomar.";

                            case "fr":
                                return "Le '...' en haut à droite de la deuxième page permet d'accéder au menu des différentes actions possibles.";

                            default:
                                return "The '...' at the top right of the second page is to access the menu of different actions you can take.";
                        }
                    }

                case 6:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "Las personas invitadas pueden responder si participarán o no.";

                            case "fr":
                                return "Les personnes invitées peuvent répondre si elles participeront ou non.";

                            default:
                                return "The invited people can answer if they will participate or not.";
                        }
                    }

                case 7:
                    {
                        switch (cultureTxt)
                        {
                            case "es":
                                return "En casa de Juana";
                            case "fr":
                                return "Chez Jeanne";
                            default:
                                return "At Jeanne's house";
                        }
                    }

                default:
                    {
                        return string.Empty;
                    }
            }
        }

        /// <summary>
        /// Builds the creation line stored in Params.History, which is left empty when no creator
        /// profile is found.
        /// </summary>
        private void LoadHistory()
        {
            string sH = string.Empty;
            if (Params.Meeting != null)
            {
                UserProfile up = null;
                // Without CreatedBy, the group's admin profile stands in for the creator;
                // otherwise the creator's member profile is used, falling back to the profile
                // keyed CreatedBy plus '_1', so 'u5' looks up 'u5_1'.
                if (string.IsNullOrEmpty(Params.Meeting.CreatedBy))
                {
                    up = _dataService.GetAdminUserProfile(Params.Meeting.KeyMembers);
                }
                else
                {
                    // Query Users
                    up = _dataService.GetMemberUserProfile(Params.Meeting.KeyMembers, Params.Meeting.CreatedBy);
                    if (up == null)
                    {
                        up = _dataService.DataServiceUserProfile.GetUserProfile(Params.Meeting.CreatedBy + "_1");
                    }
                }
                if (up != null)
                {
                    if (!Params.Meeting.WhenCreated.HasValue || !Params.Meeting.WhenCreated.HasValue)
                    {
                        sH = string.Format(AppResources.TaskHistory1, up.Nickname, string.Empty);
                        // With no creation date, the text is formatted with an empty date and the
                        // range [0..^3] drops its last three characters; for example 'abcdef'
                        // becomes 'abc'.
                        sH = sH[0..^3];
                    }
                    else
                    {
                        sH = string.Format(AppResources.TaskHistory1, up.Nickname, DateText.ToTextDateTimeComplete(Params.Meeting.WhenCreated.Value));
                    }                    
                }
            }
            Params.History = sH;
        }
    }
}
