/*
 * View model that lists every group-like item linked to one user profile: normal groups, contact
 * dialogs, meetings, tasks and public folders. The constructor copies the profile passed as a
 * navigation parameter and subscribes to two message channels. The search command loads the five
 * kinds from the data service, prepares each for display, sorts them by name and fills the bound
 * collection on the main thread. Later messages update or remove single entries, and an entry
 * stays only while its member record for the profile's user points at this profile.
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
    public class IGroupsProfileViewModel : BaseViewModelList
    {
        /// <summary>
        /// Text shown while Groups is empty. It starts as the search prompt and changes to the
        /// not-found text after a load with no results.
        /// </summary>
        String _listEmpty = string.Empty;
        /// <summary>
        /// Created in the constructor. It runs RefreshInbox on the thread that executes the
        /// command.
        /// </summary>
        private Command _searchCommand;
        public string TitleProfile
        {
            // Fills the resource template with the groups label. The value is recomputed on each
            // read and raises no change notification.
            get { return String.Format(AppResources.ProfileGroupsUsers, AppResources.Groups); }
        }
       
        public ICommand SearchCommand { get { return _searchCommand; } }

        public string ListEmpty
        {
            get
            {
                return _listEmpty;
            }
            set
            {
                // The literal "ListEmpty" passed here must match the property name if the property
                // is renamed.
                SetPropertyInterface(ref _listEmpty, value, "ListEmpty");
            }
        }

        /// <summary>
        /// The constructor, RefreshInbox and DeleteGroup change the bound collection only inside
        /// BeginInvokeOnMainThread.
        /// </summary>
        public ObservableCollection<IGroup> Groups { get; set; } = new ObservableCollection<IGroup>();
        /// <summary>
        /// Objeto del perfil de usuario que se va a configurar
        /// </summary>
        public UserProfile UserProfileAssignedSelected { get; set; } = new UserProfile();
        public IGroupsProfileViewModel()
        {
            // If the parameter is not a UserProfile, the default empty profile stays, and later
            // queries use its keys.
            var userProf = AppShellViewModel.GetParameterObject() as UserProfile;
            if (userProf != null)
            {
                UserProfileAssignedSelected.Key = string.Empty;
                UserProfileAssignedSelected.CopyData(userProf);
            }

            Title = AppResources.Groups;
            ListEmpty = AppResources.ProfileUseGroupsSearch;
            // Nothing is loaded here. The list stays empty, showing the search prompt, until
            // SearchCommand runs.
            _searchCommand = new Command(() => { RefreshInbox(); });
            // UnsubcribedEvents removes the same two subscriptions. Message names and tuple types
            // must match exactly for a message to be delivered.
            SubcribedEvents();
        }

        public override void SubcribedEvents()
        {
            // Payload is (type code, group key, operation), as read by OperationGroupObj.
            MessagingCenter.Subscribe<object, ValueTuple<string, string, GroupTypeOperation>>(this, "SEND_OperationGroupObj", OperationGroupObj);
            // Payload is read by ChangeProfile. Item1 is matched against KeyMembers, and all three
            // items must be non-empty.
            MessagingCenter.Subscribe<object, ValueTuple<String, String, String>>(this, "SEND_ChangeProfile", ChangeProfile);
        }
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, ValueTuple<string, string, GroupTypeOperation>>(this, "SEND_OperationGroupObj");
            MessagingCenter.Unsubscribe<object, ValueTuple<String, String, String>>(this, "SEND_ChangeProfile");
        }

        /// <summary>
        /// Any exception in the queries or in preparing an item is swallowed, which abandons the
        /// load. The finally block always clears IsRefreshing.
        /// </summary>
        void RefreshInbox()
        {
            try
            {
                IsRefreshing = true;

                // Items are gathered in this order: groups, dialogs, meetings, tasks, folders.
                // Each query is filtered by the profile's user key and the profile key.
                var listResult = new List<IGroup>();
                foreach (var item in _dataService.DataServiceGroups.GetAllGroupsFromProfile(UserProfileAssignedSelected.KeyUser, UserProfileAssignedSelected.Key))
                {
                    SetInterfaceGroup(item);
                    listResult.Add(item);
                }

                foreach (var item in _dataService.DataServiceGroups.GetAllGroupDialog2sFromProfile(UserProfileAssignedSelected.KeyUser, UserProfileAssignedSelected.Key))
                {
                    SetInterfaceGroup(item);
                    listResult.Add(item);
                }

                foreach (var item in _dataService.DataServiceGroups.GetAllMeetingsFromProfile(UserProfileAssignedSelected.KeyUser, UserProfileAssignedSelected.Key))
                {
                    SetInterfaceGroup(item);
                    listResult.Add(item);
                }

                foreach (var item in _dataService.DataServiceGroups.GetAllTasksFromProfile(UserProfileAssignedSelected.KeyUser, UserProfileAssignedSelected.Key))
                {
                    SetInterfaceGroup(item);
                    listResult.Add(item);
                }
                foreach (var item in _dataService.DataServiceGroups.GetAllFoldersPubFromProfile(UserProfileAssignedSelected.KeyUser, UserProfileAssignedSelected.Key))
                {
                    SetInterfaceGroup(item);
                    listResult.Add(item);
                }

                // OrderBy is stable, so items with equal names keep the gathering order above.
                listResult = listResult.OrderBy(x => x.Name).ToList();

                // The UI update is only queued, and this thread goes on to the finally block
                // without waiting for it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Groups.Clear();
                        // The count check runs after each Add, so at most 501 items are shown.
                        // With 600 results, the loop breaks right after the 501st.
                        var count = 0;
                        foreach (var item in listResult)
                        {
                            Groups.Add(item);
                            count++;
                            //Se limita el numero de diálogos a 500 para evitar sobrecarga de objetos en memoria
                            if (count > 500)
                                break;
                        }
                        // ListEmpty is set back to the search prompt only by the constructor, so
                        // after an empty load a later non-empty load keeps the not-found text.
                        if(count == 0)
                            ListEmpty = AppResources.ProfileUserGroupsNotFound;

                    }
                    catch (Exception)
                    {
                        //No se hace nada
                    }
                });
                // On iOS the loading thread blocks for 200 ms before IsRefreshing is cleared.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Task.Delay(200).Wait();
                }
            }
            catch (Exception)
            {
                //No se hace nada
            }
            finally
            {
                IsRefreshing = false;
            }

        }

        /// <summary>
        /// Dispatches on IdTypeGroup and casts to the matching class. An unrecognised type code
        /// leaves the item untouched.
        /// </summary>
        private void SetInterfaceGroup(IGroup item)
        {
            if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                GroupsViewModel.SetInterfaceGroup(_dataService,  (Group)item);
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
            }
        }

        /// <summary>
        /// A null selection, or an unrecognised type code, does nothing.
        /// </summary>
        public async override Task SelectedItemAction()
        {
            var item = (IGroup)_selectedItem;
            if (item == null)
                return;
            if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                await GroupsViewModel.SelectedItemAction((Group)item);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                await GroupDialog2sViewModel.SelectedItemAction((GroupDialog2)item);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                await MeetingsViewModel.SelectedItemActionMeeting((Meeting)item);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                await TasksViewModel.SelectedItemActionTaskObj((TaskObj)item);
            else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                await GroupFoldersViewModel.SelectedItemActionFolder((Folder)item);
        }

        #region Eventos servicio

        /// <summary>
        /// Delete needs only the group key, Update needs the type code and key, and any other
        /// operation is ignored.
        /// </summary>
        void OperationGroupObj(object objDb, ValueTuple<string, string, GroupTypeOperation> groupNew)
        {
            switch (groupNew.Item3)
            {
                case GroupTypeOperation.Delete:
                    DeleteGroup(groupNew.Item2);
                    break;
                case GroupTypeOperation.Update:
                    UpdateDataGroup(groupNew.Item1, groupNew.Item2);
                    break;
            }
        }

        /// <summary>
        /// Elimina un grupo de la lista
        /// </summary>
        bool DeleteGroup(String keyGroup)
        {
            // The lookup runs on the calling thread while the removal is queued. True means the
            // removal was scheduled, not that it has finished.
            var grLocal = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (grLocal != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Groups.Remove(grLocal);
                    }
                    catch (Exception)
                    {
                        //No se hace nada
                    }
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Actualiza un grupo directamente de la base de datos
        /// </summary>
        bool UpdateDataGroup(string idTypeGroup, String keyGroup)
        {
            // Only items already in the list are refreshed. A group missing from the list is never
            // added by an update.
            var grLocal = Groups.Where(g => g.KeyGroup == keyGroup).FirstOrDefault();
            if (grLocal != null)
            {
                // The fresh copy's data is copied into the existing instance, so the same object
                // stays in the bound collection.
                var grNew = _dataService.DataServiceGroups.GetIGroup(idTypeGroup, keyGroup);
                if (grNew == null)
                    return false;
                if (grNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
                    ((Group)grLocal).CopyData((Group)grNew);
                else if (grNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                    ((GroupDialog2)grLocal).CopyData((GroupDialog2)grNew);
                else if (grNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                    ((Meeting)grLocal).CopyData((Meeting)grNew, false);
                else if (grNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    ((TaskObj)grLocal).CopyData((TaskObj)grNew, _dataService, false);
                else if (grNew.IdTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                    ((Folder)grLocal).CopyData((Folder)grNew, false);

                // After copying, membership is checked again. A group no longer tied to this
                // profile is removed and reported as false.
                if (!IsInInbox(grNew))
                {
                    DeleteGroup(grNew.KeyGroup);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Valida si el grupo pertenece al perfil de usuario seleccionado
        /// </summary>
        bool IsInInbox(IGroup group)
        {
            // Returns true only when a member record exists for the profile's user and its
            // KeyUserProfile equals this profile's Key.
            GroupMember member = _dataService.DataServiceGroups.GetGroupMember(group.KeyMembers, UserProfileAssignedSelected.KeyUser);
            if (member != null && UserProfileAssignedSelected.Key == member.KeyUserProfile)
                return true;
            return false;
        }

        /// <summary>
        /// Ignored while IsBusy is set or while any payload item is null or empty.
        /// </summary>
        void ChangeProfile(object objDb, ValueTuple<string, string, string> profileNew)
        {
            //vale si no hay datos
            if (Groups == null || IsBusy)
                return;
            if (string.IsNullOrEmpty(profileNew.Item1) || String.IsNullOrEmpty(profileNew.Item2) || string.IsNullOrEmpty(profileNew.Item3))
                return;
            //Eliminar aquellos grupos que no pertenecen al perfil
            foreach (var grLocal in Groups.Where(g => g.KeyMembers == profileNew.Item1).ToList())
            {
                // The loop runs over a ToList snapshot, so the removals DeleteGroup queues cannot
                // disturb it. Only groups whose KeyMembers equals Item1 are checked again.
                if(!IsInInbox(grLocal))
                {
                    DeleteGroup(grLocal.KeyGroup);
                }
            }
        }

        #endregion
    }
}
