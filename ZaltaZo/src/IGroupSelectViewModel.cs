/*
 * Runs a search-and-pick screen over groups, contacts, meetings, appointments, tasks, reminders
 * and folders, with behaviour chosen by the TypeSearch code and by whether a folder item list was
 * supplied. The constructors pick the title, button label and add command, and subscribe to
 * MessagingCenter. Some modes then run SearchFunction at once. SearchFunction fills a local list
 * from the data service under a shared cap of 100, decorates each item, and publishes it to Groups
 * on the main thread. A tap either opens the item, or toggles it in _groupsSelected and updates
 * the counter in the title; AddCommand then turns that selection into a member list, an export or
 * a forward.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Works in two modes. With an empty TypeSearch or codes "5" through "12", a tap opens the
    /// item. With any other code, a tap toggles the item in a multi-select set that AddCommand
    /// consumes.
    /// </summary>
    public class IGroupSelectViewModel : BaseViewModelList
    {
        /// <summary>
        /// These MessagingCenter keys are sent by ExportFolder. Receivers match on the string
        /// values, not on the constant names.
        /// </summary>
        public const string SEND_GROUPSSLECTED = "SEND_GROUPSSELECTED";
        /// <summary>
        /// This key is sent only when a folder item list was given and TypeSearch is "4". Its
        /// payload is a tuple of the selected groups and that list.
        /// </summary>
        public const string SEND_GROUPSSLECTED_FOLDERITEM = "SEND_GROUPSSELECTED_FOLDERITEM";

        #region Properties
        /// <summary>
        /// Assigned only by the second constructor, and only in its first four branches. AddCommand
        /// is null after the parameterless constructor or the fallback branch.
        /// </summary>
        readonly Command _addCommand;
        public ICommand AddCommand => _addCommand;
        /// <summary>
        /// Set only when a folder item list was given or in the folder/"3" branch. It navigates
        /// back one level.
        /// </summary>
        readonly Command _cancelCommand;
        public ICommand CancelCommand => _cancelCommand;
        /// <summary>
        /// When non-null, titles use the Folder label instead of Groups, and ExportFolder routes
        /// the selection to folder-item handling.
        /// </summary>
        List<FolderItem> _listFolderItems;
        public string ButtonAction { get; set; }

        readonly Command _performSearchCommand;
        public ICommand PerformSearchCommand => _performSearchCommand;

        readonly Command _cancelSearchCommand;
        public ICommand CancelSearchCommand => _cancelSearchCommand;

        /// <summary>
        /// Both constructors assign this to OpenFilter.
        /// </summary>
        protected Command _tappedFilterCommand;
        public ICommand TappedFilterCommand => _tappedFilterCommand;

        /// <summary>
        /// Starts as the empty-list placeholder. CancelSearch restores it, and SearchFunction
        /// replaces it with a no-results message.
        /// </summary>
        string _textToSearch = AppResources.SearchListEmpty;
        public string TextToSearch
        {
            get => _textToSearch;
            set => SetPropertyInterface(ref _textToSearch, value, nameof(TextToSearch));
        }

        /// <summary>
        /// Built from TypeSearch in each constructor. SearchFunction reads every source flag, the
        /// date range and the user filters from it.
        /// </summary>
        public IGroupSelectFilterViewModel Filters { get; set; }

        /// <summary>
        /// Compared with TYPEGROUP_FOLDER when choosing the constructor branch, and passed to
        /// TitleAddMembers for the "1" mode.
        /// </summary>
        string _idTypeGroup = string.Empty;
        string _keyGroup = string.Empty;
        public string TypeSearch { get; set; } = string.Empty;
        /// <summary>
        /// Bound list of results. Every change is made on the main thread, either through
        /// BeginInvokeOnMainThread or inside a handler already marshalled there.
        /// </summary>
        public ObservableCollection<IGroup> Groups { get; set; } = new ObservableCollection<IGroup>();

        /// <summary>
        /// Keyed by KeyGroup, so a group is held at most once. It stays null after the
        /// parameterless constructor, which is why CancelSearch and SetInterfaceGroup check for
        /// null.
        /// </summary>
        Dictionary<string, IGroup> _groupsSelected;
        #endregion

        #region Constructors
        /// <summary>
        /// Search-only constructor. TypeSearch is empty, so taps open items. No selection
        /// dictionary or add and cancel commands are created, and no search runs until
        /// PerformSearchCommand fires.
        /// </summary>
        public IGroupSelectViewModel()
        {
            TypeSearch = string.Empty;

            Title = AppResources.SearchTitle;
            // Asigna los comandos 
            _performSearchCommand = new Command(() => {
                // Runs the search synchronously on the thread that invokes the command.
                SearchFunction();
            });

            _cancelSearchCommand = new Command(() => {
                CancelSearch();
            });

            _tappedFilterCommand = new Command(async () => {
                await OpenFilter();
            });

            // Created after TypeSearch is set, so the filter view model is built for the current
            // mode.
            Filters = new IGroupSelectFilterViewModel(TypeSearch, false);

            SubcribedEvents();
        }

        /// <summary>
        /// Picker constructor. The branches are tested in order, so a non-null listFolderItem wins
        /// over every TypeSearch code. For example, a folder item list with typeSearch "2" gets the
        /// export label and a cancel command rather than the forward label. ExportFolder still
        /// routes on "2" later.
        /// </summary>
        public IGroupSelectViewModel(string idTypeGroup, string keyGroup, List<FolderItem> listFolderItem, string typeSearch)
        {
            _idTypeGroup = idTypeGroup;
            _keyGroup = keyGroup;
            _listFolderItems = listFolderItem;
            // TypeSearch must be set before the branches below, before Filters is created, and
            // before the automatic search.
            TypeSearch = typeSearch;


            // Asigna los comandos 
            _performSearchCommand = new Command(
                () =>
                {
                    SearchFunction();
                });

            _cancelSearchCommand = new Command(
                () =>
                {
                    CancelSearch();
                });

            #region Search User SendDocumen
            if (listFolderItem != null)
            {
                // Titile group
                Title = AppResources.Folder + " (0)";

                ButtonAction = AppResources.FolderExport;
                _addCommand = new Command(async () => await ExportFolder());

                _cancelCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
            }
            else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER && TypeSearch == "3")
            {
                // Reached only for the folder group type under code "3" when no folder item list
                // was given. It uses the Groups counter title with export and cancel.
                Title = AppResources.Groups + " (0)";

                ButtonAction = AppResources.FolderExport;
                _addCommand = new Command(async () => await ExportFolder());

                _cancelCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
            }
            else if (TypeSearch == "2" || TypeSearch == "15")
            {
                // Codes "2" and "15" share ExportFolder with a forward label, but no cancel
                // command is created.
                Title = AppResources.Groups + " (0)";

                ButtonAction = AppResources.MessageActionForward;
                _addCommand = new Command(async () => await ExportFolder());
            }
            else if (TypeSearch == "1")
            {
                Title = AppResources.Groups + " (0)";

                // The label comes from GroupMembersViewModel for the current group type, and the
                // command collects members from the selected groups.
                ButtonAction = GroupMembersViewModel.TitleAddMembers(_idTypeGroup, false);
                _addCommand = new Command(async () => await AddMembers());
            }
            else
            {
                // Titile search
                Title = AppResources.SearchTitle;
            }
            #endregion

            // Created before SearchFunction runs below, so SetInterfaceGroup can look items up in
            // it during the first search.
            _groupsSelected = new Dictionary<string, IGroup>();

            _tappedFilterCommand = new Command(async () => {
                await OpenFilter();
            });

            // Must exist before the automatic search, because SearchFunction dereferences Filters
            // throughout.
            Filters = new IGroupSelectFilterViewModel(TypeSearch, false);

            SubcribedEvents();

            // Solo hay busqueda automatica para correo y mensaje
            if (TypeSearch == "1" || TypeSearch == "2" || TypeSearch == "3"
                || TypeSearch == "4" || TypeSearch == "15")
            {
                // These are exactly the codes for which SearchFunction sets onlySearchName, so
                // every auto-searching mode also narrows its queries.
                SearchFunction();
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Hands the Filters instance over as the shell parameter object, then pushes the filter
        /// page by route name. Edited filters come back through SEND_FILTERNEW.
        /// </summary>
        private async Task OpenFilter()
        {
           AppShellViewModel.SetParameterObject(Filters);
           await Shell.Current.GoToAsync(nameof(IGroupSelectFiltersPage));
        }

        /// <summary>
        /// Resets filters and the placeholder text and empties Groups. In picker modes it also
        /// clears the selection and resets the counter title to "(0)".
        /// </summary>
        public void CancelSearch()
        {
            Filters.CancelFilters();

            // Expediente con propiedades
            if (string.IsNullOrEmpty(TypeSearch) || TypeSearch == "5" || TypeSearch == "6" ||
                TypeSearch == "7" || TypeSearch == "8" || TypeSearch == "9"
                || TypeSearch == "10" || TypeSearch == "11" || TypeSearch == "12")
            {
                // Titile search
                Title = AppResources.SearchTitle;
            }
            else if (_groupsSelected != null)
            {
                // IsChecked lives on the item objects, so each one is unchecked before the
                // dictionary forgets it. Otherwise a still-referenced item would keep its mark.
                foreach (var item in _groupsSelected)
                {
                    item.Value.IsChecked = false;
                }
                _groupsSelected.Clear();

                if (_listFolderItems != null)
                {
                    Title = AppResources.Folder + " (0)";
                }
                else
                {
                    Title = AppResources.Groups + " (0)";
                }
            }

            TextToSearch = AppResources.SearchListEmpty;
            // Groups is bound to the view, so it is cleared on the main thread. Any exception
            // during the clear is swallowed.
            Device.BeginInvokeOnMainThread(() => {
                try
                {
                    Groups.Clear();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Both constructors call this with this view model as subscriber. UnsubcribedEvents
        /// removes the same two subscriptions.
        /// </summary>
        public override void SubcribedEvents()
        {
            // The sender is typed as object, so notifications from any sender type with this tuple
            // payload and key arrive here.
            MessagingCenter.Subscribe<object, (string idTypeGroup, string keyGroup, GroupTypeOperation groupTypeOperation)>(this, "SEND_OperationGroupObj", (obj, group) => {
                OperationGroupObj(obj, group);
            });

            MessagingCenter.Subscribe<IGroupSelectFilterViewModel>(this, "SEND_FILTERNEW", (filters) => {
                FilterChanged(filters);
            });
        }

        /// <summary>
        /// Copies the new values into the existing Filters object instead of replacing the
        /// reference. It does not start a search.
        /// </summary>
        private void FilterChanged(IGroupSelectFilterViewModel obj)
        {
            Filters.CopyFilter(obj);
        }

        /// <summary>
        /// MessagingCenter removes a subscription only when the type arguments and key match the
        /// Subscribe call, so these must mirror SubcribedEvents exactly.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string idTypeGroup, string keyGroup, GroupTypeOperation groupTypeOperation)>(this, "SEND_OperationGroupObj");
            MessagingCenter.Unsubscribe<IGroupSelectFilterViewModel>(this, "SEND_FILTERNEW");
        }

        /// <summary>
        /// Returns false only for a restricted group whose admin key is not the current user's. A
        /// group counts as restricted when only admins can write, or when its membership list is
        /// private and TypeSearch is "3" or "4". For example, an admin-only group administered by
        /// someone else is excluded; an unrestricted group always returns true.
        /// </summary>
        private bool IsEnabledUser(IGroup group)
        {
            // Validar si el usuario tiene permitido enviar mensajes
            if (group.OnlyAdminCanWrite || (group.MembershipListIsPrivate &&
                (TypeSearch == "3" || TypeSearch == "4")))
            {
                if (_dataService.DataServiceGroups.GetAdminKeyUser(group.KeyMembers) != _dataService.CurrentUser.KeyUser)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Queries up to eight sources in a fixed order into a local list, decorates the results,
        /// then swaps them into Groups on the main thread. IsRefreshing is set true during the work
        /// and always cleared in finally.
        /// </summary>
        private void SearchFunction()
        {
            try
            {
                // No se envia mensaje
                var onlySearchName = TypeSearch == "1" || TypeSearch == "2" || TypeSearch == "3"
                    || TypeSearch == "4" || TypeSearch == "15";

                // Muestra la ventana de 'Cargando'
                IsRefreshing = true;
                // Results collect here off the UI, so Groups changes only once, at the end.
                List<IGroup> groups = new List<IGroup>();

                #region Groups
                // Setting IsFolder suppresses every source except the folder query.
                if (Filters.IsGroup && Filters.IsFolder == false)
                {
                    // The first source may take the full 100. A separate flag is passed that is
                    // true only when TypeSearch is "5".
                    foreach (Group group in _dataService.DataServiceGroups.SearchTextGroups(Filters.Name, Filters.DateStart, Filters.DateEnd, Filters.TopicPersonalIds, 100,
                        onlySearchName, TypeSearch == "5", Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                    {
                        if (IsEnabledUser(group))
                        {
                            // Under code "1", items whose TypeGroup is 2 are dropped. For example,
                            // one excluded group means the next source gets one more slot.
                            if (!(TypeSearch == "1" && group.TypeGroup == 2))
                            {
                                groups.Add(group);
                            }
                        }
                    }
                }
                #endregion Groups

                #region GroupDialogs
                // Each later source asks only for the remainder of the cap. For example, 70 groups
                // leave a limit of 30 for contacts, and at 100 the source is skipped.
                if (groups.Count < 100)
                {
                    if (Filters.IsContact && Filters.IsFolder == false)
                    {
                        // Contacts also pass the current user's key and skip the IsEnabledUser
                        // check that groups and meetings get.
                        foreach (GroupDialog2 group in _dataService.DataServiceGroups.SearchTextGroupDialogs(Filters.Name, Filters.DateStart, Filters.DateEnd, _dataService.CurrentUser.KeyUser, Filters.TopicPersonalIds, 100 - groups.Count,
                            onlySearchName, TypeSearch == "5", Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                        {
                            groups.Add(group);
                        }
                    }
                }
                #endregion GroupDialogs

                #region Meetings
                if (groups.Count < 100)
                {
                    if (Filters.IsMeeting && Filters.IsFolder == false)
                    {
                        foreach (Meeting meeting in _dataService.DataServiceGroups.SearchTextMeetings(Filters.Name, Filters.DateStart, Filters.DateEnd, Filters.TopicPersonalIds, 100 - groups.Count,
                            onlySearchName, Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                        {
                            // Meetings get the same write-permission check and the same code "1"
                            // TypeGroup rule as normal groups.
                            if (IsEnabledUser(meeting))
                            {
                                if (!(TypeSearch == "1" && meeting.TypeGroup == 2))
                                {
                                    groups.Add(meeting);
                                }
                            }
                        }
                    }
                }
                #endregion Meetings

                #region Appointments
                if (groups.Count < 100)
                {
                    if (Filters.IsAppointment && Filters.IsFolder == false)
                    {
                        // Appointments, simple tasks and reminders use one query with a different
                        // TaskTypeWFEnum value. They run in that order, each taking the remainder.
                        foreach (TaskObj taskObj in _dataService.DataServiceGroups.SearchTextTaskObj(Filters.Name, Filters.DateStart, Filters.DateEnd, TaskTypeWFEnum.Appointment, Filters.TopicPersonalIds, 100 - groups.Count,
                            onlySearchName, Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                        {
                            groups.Add(taskObj);
                        }
                    }
                }
                #endregion Appointments

                #region Tasks
                if (groups.Count < 100)
                {
                    if (Filters.IsTask && Filters.IsFolder == false)
                    {
                        foreach (TaskObj taskObj in _dataService.DataServiceGroups.SearchTextTaskObj(Filters.Name, Filters.DateStart, Filters.DateEnd, TaskTypeWFEnum.SimpleTask, Filters.TopicPersonalIds, 100 - groups.Count,
                            onlySearchName, Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                        {
                            groups.Add(taskObj);
                        }
                    }
                }
                #endregion Tasks

                #region Reminders
                if (groups.Count < 100)
                {
                    if (Filters.IsReminder && Filters.IsFolder == false)
                    {
                        foreach (TaskObj taskObj in _dataService.DataServiceGroups.SearchTextTaskObj(Filters.Name, Filters.DateStart, Filters.DateEnd, TaskTypeWFEnum.Reminder, Filters.TopicPersonalIds, 100 - groups.Count,
                            onlySearchName, Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                        {
                            groups.Add(taskObj);
                        }
                    }
                }
                #endregion Reminders

                #region Publications
                if (groups.Count < 100)
                {
                    // Publications are searched only with no topic filter and outside the
                    // auto-search codes. An empty owner key is passed, unlike the folder query.
                    if (Filters.IsPublication && Filters.IsFolder == false && string.IsNullOrEmpty(Filters.TopicPersonalIds) && onlySearchName == false)
                    {
                        foreach (var folder in _dataService.DataServiceGroups.SearchTextFolder(Filters.Name, string.Empty, Filters.DateStart, Filters.DateEnd, 100 - groups.Count,
                            Filters.IdTypeGroupsSelected, onlySearchName, Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                        {
                            groups.Add(folder);
                        }
                    }
                }
                #endregion Publications

                #region Folders
                if (Filters.IsFolder && groups.Count < 100)
                {
                    // Solo el dueño de la carptea puede encirtarlo
                    foreach (var folder in _dataService.DataServiceGroups.SearchTextFolder(Filters.Name, _dataService.CurrentUser.KeyUser, Filters.DateStart, Filters.DateEnd, 100 - groups.Count,
                        Filters.IdTypeGroupsSelected, onlySearchName, Filters.UserProfileCreatedBy.KeyUser, Filters.UserProfileAssignedSelected.KeyUser))
                    {
                        groups.Add(folder);
                    }
                }
                #endregion Folders

                // Each item is decorated on the calling thread, before the main-thread swap, so
                // the view receives ready items.
                foreach (var item in groups)
                {
                    SetInterfaceGroup(item);
                }

                if (groups.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Groups.Clear();

                            #region Carpetas
                            // Folder results keep the order the query returned.
                            if (Filters.IsFolder)
                            {
                                foreach (var item in groups)
                                {
                                    Groups.Add(item);
                                }
                            }
                            #endregion Carpetas
                            else if (TypeSearch == "15") // Necesita ordenarse de acuerdo a la fecha de último mensaje
                            {
                                // Code "15" lists the most recent DateLastMessage first. Every
                                // other non-folder mode sorts ascending, oldest first.
                                foreach (var item in groups.OrderByDescending(g => g.DateLastMessage))
                                {
                                    Groups.Add(item);
                                }
                            }
                            else
                            {
                                foreach (var item in groups.OrderBy(g => g.DateLastMessage))
                                {
                                    Groups.Add(item);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                else
                {

                    // No hay busqueda por nombre
                    if (string.IsNullOrEmpty(Filters.Name))
                    {
                        // Without a name filter a generic message is shown. Otherwise the
                        // SearchEmpty template is formatted with the searched name.
                        TextToSearch = AppResources.SearchEmpty2;
                    }
                    else
                    {
                        TextToSearch = string.Format(AppResources.SearchEmpty, Filters.Name);
                    }
                    // Clears stale results from a previous search, so an empty search never leaves
                    // old rows visible.
                    Device.BeginInvokeOnMainThread(() => { try { Groups.Clear(); } catch (Exception) { } });
                }
            }
            catch (Exception)
            {
                // Any failure while querying or decorating shows the generic error message with
                // code "102". IsRefreshing is still cleared below.
                DialogService.MessageSimple("Pelican", string.Format(AppResources.ErrorMessage, "102"));
            }
            finally
            {
                // Oculta la ventana de 'Cargando'
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Dispatches on IdTypeGroup to the list helpers of each type. The casts assume IdTypeGroup
        /// matches the concrete class, and other type ids get no decoration.
        /// </summary>
        private void SetInterfaceGroup(IGroup item)
        {
            if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                GroupsViewModel.SetInterfaceGroup(_dataService, (Group)item);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                GroupDialog2sViewModel.SetInterfaceGroup(_dataService, (GroupDialog2)item);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                MeetingsViewModel.SetInterfaceMeeting(_dataService, (Meeting)item, false);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                TasksViewModel.SetInterfaceTaskObj((TaskObj)item, _dataService, false);
            }
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            {
                GroupFoldersViewModel.SetInterfaceFolder(_dataService, (Folder)item, null, null);
                // Folders get IsSelected "2" under code "12" and "1" in every other mode.
                item.IsSelected = TypeSearch == "12" ? "2" : "1";
            }


            // Si existe en la lista de seleccionados el grupo ponerlo como seleccionado
            if (_groupsSelected != null && _groupsSelected.TryGetValue(item.KeyGroup, out IGroup groupSelect))
            {
                // A new search returns fresh objects, so items are matched by KeyGroup to restore
                // their marks. For example, a group picked before the filter changed still shows
                // checked.
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// In open-on-tap modes the tapped item is opened. Otherwise its check state flips, and the
        /// selection dictionary and counter title follow it.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            // The cast is unchecked. A non-IGroup item throws here.
            IGroup group = (IGroup)_selectedItem;

            #region SearchWindowsFolder
            if (string.IsNullOrEmpty(TypeSearch) || TypeSearch == "5" || TypeSearch == "6" ||
               TypeSearch == "7" || TypeSearch == "8" || TypeSearch == "9"
                || TypeSearch == "10" || TypeSearch == "11" || TypeSearch == "12")
            {
                // OpenGroup returns immediately for a null item.
                await OpenGroup(group);
            }
            #endregion SearchWindowsFolder
            else
            {
                if (group != null)
                {
                    // MARCAR O DESMARCAR
                    group.IsChecked = !group.IsChecked;

                    if (group.IsChecked)
                    {
                        // TryGetValue guards Add, which would throw on a duplicate key.
                        if (!_groupsSelected.TryGetValue(group.KeyGroup, out IGroup groupSelect))
                        {
                            _groupsSelected.Add(group.KeyGroup, group);
                        }
                    }
                    else if (_groupsSelected.TryGetValue(group.KeyGroup, out IGroup groupSelect2))
                    {
                        _groupsSelected.Remove(group.KeyGroup);
                    }

                    if (_listFolderItems != null)
                    {
                        // The counter reflects the dictionary, not the visible rows. For example,
                        // three picks give "Groups (3)" even after the list is cleared.
                        Title = $"{AppResources.Folder} ({_groupsSelected.Count})";
                    }
                    else
                    {
                        Title = $"{AppResources.Groups} ({_groupsSelected.Count})";
                    }
                }
            }
        }

        /// <summary>
        /// Static, so other pages can reuse it. Null or an unrecognised IdTypeGroup does nothing;
        /// otherwise it awaits the matching view model's open action.
        /// </summary>
        public static async Task OpenGroup(IGroup group)
        {
            if (group == null)
            {
                return;
            }

            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                await GroupsViewModel.SelectedItemAction((Group)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
            {
                await GroupDialog2sViewModel.SelectedItemAction((GroupDialog2)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                await MeetingsViewModel.SelectedItemActionMeeting((Meeting)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                await TasksViewModel.SelectedItemActionTaskObj((TaskObj)group);
            }
            else if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            {
                await GroupFoldersViewModel.SelectedItemActionFolder((Folder)group);
            }
        }

        /// <summary>
        /// Needs at least one selection. It gathers each member of every selected group once,
        /// excluding the current user, then navigates back and sends the list under "AddMembers".
        /// </summary>
        async Task AddMembers()
        {
            try
            {
                if (_groupsSelected == null || _groupsSelected.Count() == 0)
                {
                    DialogService.MessageSimple("Pelican", string.Format(AppResources.FieldRequiredSelect, AppResources.Members.ToLower()));
                    return;
                }

                List<UserProfile> listToAdd = new List<UserProfile>();

                foreach (var groupSelected in _groupsSelected)
                {
                    // Obtiene los usuarios del grupo
                    var usersGroup = _dataService.DataServiceGroups.GetGroupMembers(groupSelected.Value.KeyMembers);
                    if (usersGroup != null)
                    {
                        foreach (var member in usersGroup)
                        {
                            // Deduplication is a linear scan of listToAdd. A member shared by two
                            // groups is added once, on first encounter.
                            if (member.KeyUser != _dataService.CurrentUser.KeyUser && listToAdd.FirstOrDefault(u => u.KeyUser == member.KeyUser) == null)
                            {
                                // Obtiene parte de la información del usuario
                                var userInfo = _dataService.DataServiceUserProfile.GetUserProfile(member.KeyUserProfile);
                                // Members whose profile cannot be loaded are skipped silently.
                                if (userInfo != null)
                                {
                                    // Each profile's local photo is assigned before it is added to
                                    // the list.
                                    userInfo.AssignPhotoUserLocal(false);
                                    listToAdd.Add(userInfo);
                                }
                            }
                        }
                    }
                }

                // Cierra la ventana
                await Shell.Current.GoToAsync("..");

                // Agrega la lista
                MessagingCenter.Send<object, List<UserProfile>>(this, "AddMembers", listToAdd);
            }
            catch (Exception)
            {
                // Any failure while gathering members or navigating shows the generic error with
                // code "4".
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "4"));
            }
        }

        /// <summary>
        /// Notifications about folder-type items are ignored. Delete and Update are applied to
        /// Groups on the main thread, and every other operation is a no-op.
        /// </summary>
        private void OperationGroupObj(object objDb, (string idTypeGroup, string keyGroup, GroupTypeOperation groupTypeOperation) groupNew)
        {
            // User Folders No se conoce su operación
            if (groupNew.idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            {
                return;
            }

            // Marshalled because both handlers modify the bound Groups collection.
            Device.BeginInvokeOnMainThread(() => {
                switch (groupNew.groupTypeOperation)
                {
                    case GroupTypeOperation.Delete:
                        DeleteGroup(groupNew.keyGroup);
                        break;
                    case GroupTypeOperation.Update:
                        UpdateDataGroup(groupNew.idTypeGroup, groupNew.keyGroup);
                        break;
                    case GroupTypeOperation.UpdateCountMessage:
                    case GroupTypeOperation.UpdateGroupMessage:
                    case GroupTypeOperation.UpdateGroupCountMessage:
                    case GroupTypeOperation.Add:
                    case GroupTypeOperation.None:
                        break;
                }
            });
        }

        /// <summary>
        /// Removes the first listed item with the key. It returns true whenever one was found, even
        /// if Remove threw.
        /// </summary>
        bool DeleteGroup(string keyGroup)
        {
            // Verificar si el grupo existe
            var groupUpdate = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (groupUpdate != null)
            {
                try
                {
                    Groups.Remove(groupUpdate);
                }
                catch (Exception)
                {
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refreshes the listed item in place through CopyData, so the bound instance survives. It
        /// returns false when the key is not listed or the data service returns null. For a type
        /// without a branch, nothing is copied but true is still returned.
        /// </summary>
        bool UpdateDataGroup(string idTypeGroup, string keyGroup)
        {
            // Verificar si el grupo existe
            var groupUpdate = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (groupUpdate != null)
            {
                // Obtengo los datos actualizados
                var groupNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                if (groupNew == null)
                {
                    return false;
                }

                #region ActualizarInterfaz
                if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                {
                    ((Group)groupUpdate).CopyData((Group)groupNew);
                }
                else if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                {
                    ((GroupDialog2)groupUpdate).CopyData((GroupDialog2)groupNew);
                }
                else if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    ((Meeting)groupUpdate).CopyData((Meeting)groupNew, false);
                }
                else if (groupNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    ((TaskObj)groupUpdate).CopyData((TaskObj)groupNew, _dataService, false);
                }
                #endregion ActualizarInterfaz

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the current selection onward. With a folder item list, TypeSearch picks the route;
        /// otherwise the groups go out under SEND_GROUPSSLECTED.
        /// </summary>
        async Task ExportFolder()
        {
            try
            {
                List<IGroup> groups = new List<IGroup>();
                foreach (var groupSelected in _groupsSelected)
                {
                    groups.Add(groupSelected.Value);
                }

                // Between one and five selections are required. For example, zero or six picks
                // show a message and keep the page open.
                if (groups.Count < 1 || groups.Count > 5)
                {
                    DialogService.MessageSimple("Pelican", AppResources.FolderExportSelectCount);
                    return;
                }

                // The page is left before the selection is sent or forwarded.
                await Shell.Current.GoToAsync("..");

                if (_listFolderItems != null)
                {
                    // Folders
                    if (TypeSearch == "4")
                    {
                        // Code "4" publishes the groups together with the folder items as one
                        // tuple.
                        MessagingCenter.Send(this, SEND_GROUPSSLECTED_FOLDERITEM, (groups, _listFolderItems));
                    }
                    // Mensajes
                    else if (TypeSearch == "2" || TypeSearch == "15")
                    {
                        // Enviar mensajes
                        foreach (var group in groups)
                        {
                            // A fresh GroupMessagesViewModel per group forwards the items. One
                            // confirmation follows after all groups are handled.
                            GroupMessagesViewModel group2 = new GroupMessagesViewModel(group, null);
                            group2.ForwardFolderItem(_listFolderItems);
                        }
                        DialogService.MessageSimple("Pelican", AppResources.FolderItemExportMessage);
                    }
                }
                else
                {
                    MessagingCenter.Send(this, SEND_GROUPSSLECTED, groups);
                }
            }
            catch (Exception)
            {
                // On failure the app group directory is cleaned, then the generic error with code
                // "4" is shown.
                GroupNewViewModel.CleanDirectoryAppGroup();
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, "4"));
            }
        }

        #endregion
    }
}
