/*
 * Lists the users assigned to one profile, which is passed in as a navigation object, and lets
 * them be removed from it. Load asks the REST service for the profile's users, sorts them, gives
 * each row a delete command and fills the bound Users collection on the main thread.
 * DeleteProfileFromContact updates the profile through ProfileViewModel.ChangeProfile, syncs when
 * needed, removes the user on the server and in the local store, then reuses
 * OperationProfileObjUpdateLoad to drop the row. That method also handles
 * SEND_OperationProfileObjKey messages, removing a row on delete or refreshing it from the local
 * store otherwise.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class UsersProfileViewModel : BaseViewModelList
    {
        #region Fields/Properties/Actions

        public string TitleProfile { get => string.Format(AppResources.ProfileGroupsUsers,
                                                            AppResources.Persons);
        }

        private Command _searchCommand;

        private Command _deleteProfileCommand;

        public ICommand SearchCommand => _searchCommand;

        public ObservableCollection<UserProfile> Users { get; set; } = new ObservableCollection<UserProfile>();

        /// <summary>
        /// Starts as an empty profile and is filled from the navigation object in the constructor;
        /// Load and the delete flow both use its Key.
        /// </summary>
        public UserProfile UserProfileAssignedSelected { get; set; } = new UserProfile();

        private string _listEmpty = string.Empty;
        public string ListEmpty
        {
            get { return _listEmpty; }
            set { SetPropertyInterface(ref _listEmpty, value); }
        }
        #endregion

        #region Constructor
        public UsersProfileViewModel()
        {
            // When no UserProfile was passed, the selected profile stays as newly created and Load
            // queries with whatever Key it holds.
            var u = AppShellViewModel.GetParameterObject() as UserProfile;
            if (u != null)
            {
                UserProfileAssignedSelected.Key = string.Empty;
                UserProfileAssignedSelected.CopyData(u);
            }

            Title = AppResources.Persons;

            // Shown until a search runs, and replaced only when the search finds nobody.
            ListEmpty = AppResources.ProfileUsePersonsSearch;

            // Nothing is loaded on construction; the list fills only when SearchCommand runs.
            _searchCommand = new Command(async () => await Load());
            _deleteProfileCommand = new Command<UserProfile>(async (UserProfile u) =>
                        await DeleteProfileFromContact(u));

            SubcribedEvents();
        }
        #endregion


        #region Methods
        public override void SubcribedEvents()
        {
            // Accepts the message from any sender type, with a key and an operation as a tuple
            // payload.
            MessagingCenter.Subscribe<object, (string objKey, ProfileTypeOperation typeOperation)>
                                    (this, "SEND_OperationProfileObjKey", OperationProfileObjUpdateLoad);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string objKey, ProfileTypeOperation typeOperation)>
                                    (this, "SEND_OperationProfileObjKey");
        }

        public async Task Load()
        {
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                // A null result returns at once; finally still clears IsBusy and the list stays as
                // it was.
                List<UserProfile> contactos = await _dataRest.GetUsersFromProfile(UserProfileAssignedSelected.Key);
                if (contactos == null) return;

                List<UserProfile> contacts = new List<UserProfile>();
                // Alternates between "1" and "2" for each row in sorted order, e.g. rows A, B, C
                // get 1, 2, 1, passed to ContactsViewModel.SetItemInterface.
                string c = "1";

                var order = contactos.OrderBy(u => u.DescriptionText).ToList();

                foreach (var u in order)
                {
                    ContactsViewModel.SetItemInterface(u, c);
                    u.DeleteCommand = _deleteProfileCommand;
                    // Rows are checked when the profile's IdProfile is "1", the same case in which
                    // DeleteProfileFromContact does nothing.
                    u.IsChecked = UserProfileAssignedSelected.IdProfile == "1";
                    if (c == "1") c = "2"; else c = "1";
                    contacts.Add(u);
                }

                // The collection is bound to the UI, so it is replaced on the main thread from the
                // list built above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Users.Clear();
                        foreach (var u in contacts)
                            Users.Add(u);
                        if (contacts.Count == 0)
                            ListEmpty = AppResources.ProfileUserPersonsNotFound;
                    }
                    catch (Exception)
                    {
                    }
                });

                // On iOS the method blocks for 200 ms before returning, with IsBusy still set
                // during that pause.
                if (Device.RuntimePlatform == Device.iOS)
                    Task.Delay(200).Wait();
            }
            catch (Exception)
            {
                IsBusy = false;
                // Code 94 identifies this failure in the generic error message.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "94"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task SelectedItemAction()
        {
            // Passes the tapped row's Key to ProfilePage through the shared key parameter.
            AppShellViewModel.SetKeyObject(((UserProfile)_selectedItem).Key);
            await Shell.Current.GoToAsync("ProfilePage");
        }

        private async Task DeleteProfileFromContact(UserProfile u)
        {
            if (IsBusy) return;
            try
            {
                // Profiles with IdProfile "1" cannot lose members here; the call returns before
                // any dialog.
                if (UserProfileAssignedSelected.IdProfile == "1") return;

                if (!await DialogService.MessageQuestionYesNo(Title,
                        string.Format(AppResources.ProfileDeleteFromUser,
                                        UserProfileAssignedSelected.Name,
                                        u.DescriptionText)))
                    return;

                IsBusy = true;

                // Receives the profile owner, the profile key and the user being removed; a
                // non-empty result means local objects changed, and they are synced before the
                // server delete.
                var objs = await ProfileViewModel.ChangeProfile(_dataService,
                                    UserProfileAssignedSelected.KeyUser,
                                    UserProfileAssignedSelected.Key,
                                    u.KeyUser);

                if (objs.Count > 0)
                {
                    var (Item1, Item2) = await _dataRest.SyncAllLocalAsync(false);
                    if (!Item1)
                    {
                        _dataService.AddException("115", Item2);
                        DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "115"));
                        return;
                    }
                }

                // The first tuple item is true on success; false logs code 115 and stops before
                // the local delete.
                var (error, msg) = await _dataRest.DeleteProfileFromContact(UserProfileAssignedSelected, u.KeyUser);
                if (!error)
                {
                    _dataService.AddException("115", msg);
                    DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "115"));
                    return;
                }
                // The local link row is keyed by profile key and user key joined with an
                // underscore, e.g. "P1" and "U7" give "P1_U7".
                _dataService.DataServiceUserProfile.DeleteUserProfileUser(UserProfileAssignedSelected.Key + "_" + u.KeyUser);

                // Cleared before the call below because OperationProfileObjUpdateLoad removes rows
                // only while IsBusy is false.
                IsBusy = false;

                OperationProfileObjUpdateLoad(this, (u.Key, ProfileTypeOperation.Delete));
            }
            catch (Exception ex)
            {
                _dataService.AddException("115", ex.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "115"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OperationProfileObjUpdateLoad(object objDb, (string objKey, ProfileTypeOperation typeOperation) profileNew)
        {
            // A delete while idle removes the row with that Key and re-runs ResetColor on the
            // remaining rows; any other operation, or a delete while busy or refreshing, takes the
            // update branch.
            if (profileNew.typeOperation == ProfileTypeOperation.Delete && Users != null && !IsRefreshing && !IsBusy)
            {
                UserProfile selected = Users.Where(x => x.Key == profileNew.objKey).FirstOrDefault();
                if (selected != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Users.Remove(selected);
                            ResetColor(Users);
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
            else
            {
                // Re-reads the profile from the local store and copies it into the matching row on
                // the main thread; a key that is missing locally or absent from the list changes
                // nothing.
                UserProfile profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.objKey);
                if (profileObj != null)
                {
                    if (Users != null && !IsRefreshing)
                    {
                        UserProfile selected = Users.Where(x => x.Key == profileObj.Key).FirstOrDefault();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                if (selected != null)
                                    selected.CopyData(profileObj);
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                }
            }
        }

        #endregion
    }
}
