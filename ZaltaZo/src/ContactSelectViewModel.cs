/*
 * Shows the user's stored profiles as a list that can be searched, and sends the chosen one back
 * to the calling page. The constructor reads the group type from the shell, chooses the title and
 * the source list, and calls LoadData. LoadData builds the ordered ContactsList, fills the bound
 * Contacts through SearchFunction and only then subscribes to profile notifications. Those
 * notifications then keep ContactsList current. SearchFunction rebuilds Contacts from ContactsList
 * each time the search text changes.
 */
using ZaltaZo.Common;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class ContactSelectViewModel : BaseViewModelList
    {
        /// <summary>
        /// Message key sent by this class and by ContactAddViewModel; the payload is (group type
        /// id, chosen profile).
        /// </summary>
        public const string SEND_UpdateContactSelected = "SEND_UpdateContactSelected";
        private readonly Command _newContactCommand;

        /// <summary>
        /// False when a task passes its own list, and in the search-filter case.
        /// </summary>
        public bool CanAddContacts { get; private set; } = true;
        public ObservableCollection<UserProfile> Contacts { get; set; } = new ObservableCollection<UserProfile>();
        /// <summary>
        /// The full ordered list; Contacts is the filtered copy that SearchFunction rebuilds from
        /// it.
        /// </summary>
        private List<UserProfile> ContactsList { get; set; } = new List<UserProfile>();
        public System.Windows.Input.ICommand NewContactCommand => _newContactCommand;

        private List<UserProfile> _listToLoad;
        private string _textToSearch = string.Empty;
        private string _idTypeGroup = string.Empty;
        public bool IsTextHelpPresent { get; set; } = false;

        public string TextToSearch
        {
            get => _textToSearch;
            set
            {
                // The text is normalized like the stored text, and an unchanged value does not
                // trigger a refilter.
                string fixedValue = value == null ? string.Empty : value.Trim().ToLower();
                if (_textToSearch != fixedValue)
                {
                    SetPropertyInterface(ref _textToSearch, fixedValue);
                    SearchFunction();
                }
            }
        }

        public override async Task SelectedItemAction()
        {
            UserProfile user = (UserProfile)_selectedItem;
            // Only rows with IsProfileDefault react. Checking one closes the page and sends it
            // with the group type id; unchecking does nothing further.
            if (user.IsProfileDefault)
            {
                user.IsChecked = !user.IsChecked;
                if (user.IsChecked)
                {
                    await Shell.Current.GoToAsync("..");
                    MessagingCenter.Send<object, (string, UserProfile)>(this, SEND_UpdateContactSelected, (_idTypeGroup, user));
                }
            }
        }

        public ContactSelectViewModel()
        {
            (string, string, string) parameter = AppShellViewModel.GetGroup();
            _idTypeGroup = parameter.Item1;

            _newContactCommand = new Xamarin.Forms.Command(async () => { await NewContactPage(); });

            if (_idTypeGroup == ((int)GroupTypeEnum.Task).ToString())
            {
                Title = AppResources.TaskAssignedTo;

                // A task can pass its own list through the shell parameter. That list is then
                // shown as given, adding contacts is disabled and the help text appears.
                _listToLoad = (List<UserProfile>)AppShellViewModel.GetParameterObject();
                if (_listToLoad == null)
                {
                    _listToLoad = _dataService.DataServiceUserProfile.GetUserProfiles(true, false, _dataService.CurrentUser.KeyUser);
                    LoadData();
                }
                else
                {
                    CanAddContacts = false;
                    IsTextHelpPresent = true;
                    LoadData();
                }
            }
            else if (_idTypeGroup == ((int)GroupTypeEnum.Contact).ToString())
            {
                Title = AppResources.ContactTo;
                // The Contact case passes false as the first flag, where the other two cases pass
                // true.
                _listToLoad = _dataService.DataServiceUserProfile.GetUserProfiles(false, false, _dataService.CurrentUser.KeyUser);
                LoadData();
            }
            else
            {
                Title = AppResources.SearchFilters;
                _listToLoad = _dataService.DataServiceUserProfile.GetUserProfiles(true, false, _dataService.CurrentUser.KeyUser);
                CanAddContacts = false;
                LoadData();
            }
        }

        public override void SubcribedEvents()
        {
            // Notifications arrive as (profile key, operation) and are handled by
            // OperationProfileObj.
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey", OperationProfileObj);
        }
        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey");
        }

        /// <summary>
        /// Resets every item, builds ContactsList by ordered insertion, recomputes its colors and
        /// fills Contacts, then subscribes, so notifications start only after the list exists. Any
        /// error shows the LoadContactsSelect code.
        /// </summary>
        private void LoadData()
        {
            try
            {
                IsRefreshing = true;

                foreach (UserProfile item in _listToLoad)
                {
                    SetItemInterface(item, "1");
                }

                IsSelected = "1";

                foreach (UserProfile contact in _listToLoad)
                {
                    InsertInOrder(contact);
                }

                ResetColorUP(ContactsList);

                SearchFunction();

                SubcribedEvents();

            }
            catch (Exception)
            {
                
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.LoadContactsSelect).ToString()));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Inserts without re-sorting the list. If an entry with the same KeyUser exists, the new
        /// profile goes after that user's consecutive entries whose IdProfile is numerically not
        /// greater, so one user's profiles stay together in IdProfile order; IdProfile must parse
        /// as an integer. Otherwise it goes before the first entry whose nickname sorts after its
        /// own, but only when both IdProfile values are "1". If nothing stops the scan, it is
        /// appended.
        /// </summary>
        private void InsertInOrder(UserProfile contact)
        {
            int index = 0;
            for (; index < ContactsList.Count; index++)
            {
                UserProfile itemCompare = ContactsList[index];

                if (itemCompare.KeyUser == contact.KeyUser)
                {
                    // Example: entries (u1,"1"), (u1,"3") and a new (u1,"2"). Index 0 matches; 1
                    // is not greater than 2, so the index moves to 1; 3 is greater, so the loop
                    // stops and the profile is inserted at 1.
                    while (index < ContactsList.Count)
                    {
                        itemCompare = ContactsList[index];
                        if (Convert.ToInt32(itemCompare.IdProfile) > Convert.ToInt32(contact.IdProfile) || index >= ContactsList.Count)
                        {
                            break;
                        }
                        else
                        {
                            if (itemCompare.KeyUser == contact.KeyUser)
                            {
                                index++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    break;
                }
                if (itemCompare.Nickname.CompareTo(contact.Nickname) > 0 && itemCompare.IdProfile == "1" && contact.IdProfile == "1")
                {
                    break;
                }
            }

            ContactsList.Insert(index < 0 ? 0 : index, contact);
        }

        /// <summary>
        /// IsChecked starts as false, so in SelectedItemAction the first tap on a default profile
        /// checks it and sends it.
        /// </summary>
        private void SetItemInterface(UserProfile item, string selected)
        {
            item.IsSelected = selected;
            item.IsSelectedItem = selected;
            item.AssignPhotoUserLocal(false);
            item.IsChecked = false;
        }

        private void OperationProfileObj(object objDb, (string keyUserProfile, ProfileTypeOperation profileOperation) profileNew)
        {
            // Deletion is by Key, and a key that is not in the list removes nothing. While
            // IsRefreshing is set, the notification is ignored.
            if (profileNew.profileOperation == ProfileTypeOperation.Delete)
            {
                if (ContactsList != null && !IsRefreshing)
                {
                    UserProfile delete = ContactsList.Where(x => x.Key == profileNew.keyUserProfile).FirstOrDefault();
                    ContactsList.Remove(delete);

                    ResetColorUP(ContactsList);
                    SearchFunction();
                }
            }
            else
            {
                // Other operations read the profile again from the local store; a null result ends
                // the handling.
                UserProfile profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.keyUserProfile);

                //En caso de que el servidor tenga borrado al usuario
                if (profileObj != null)
                {
                    if (ContactsList != null && !IsRefreshing)
                    {
                        // Profiles that belong to the current user are never added or updated
                        // here.
                        if (profileObj.KeyUser != _dataService.CurrentUser.KeyUser)
                        {
                            UserProfile contact = ContactsList.Where(x => x.Key == profileObj.Key).FirstOrDefault();

                            if (contact == null)
                            {
                                //Es nuevo
                                if (profileNew.profileOperation == ProfileTypeOperation.Add || profileNew.profileOperation == ProfileTypeOperation.Update)
                                {
                                    SetItemInterface(profileObj, "1");
                                    // A new profile is placed by the same ordered insertion as in
                                    // LoadData, and the colors are recomputed.
                                    InsertInOrder(profileObj);

                                    ResetColorUP(ContactsList);
                                    SearchFunction();
                                }
                            }
                            else
                            {
                                if (profileNew.profileOperation == ProfileTypeOperation.Add || profileNew.profileOperation == ProfileTypeOperation.Update)
                                {
                                    // An existing entry is updated in place; its position and
                                    // colors are not recomputed.
                                    contact.CopyData(profileObj);

                                    SearchFunction();
                                }
                            }
                        }
                    }
                }
            }
        }

        public async Task NewContactPage()
        {
            // ContactAddViewModel reads this value in its constructor through GetParameterTxt.
            AppShellViewModel.SetParameterTxt(_idTypeGroup);
            await Shell.Current.GoToAsync("ContactAddPage");
        }

        /// <summary>
        /// Rebuilds Contacts on the main thread. Empty text copies all of ContactsList; otherwise
        /// it keeps entries whose lowercased nickname contains the text or whose Identifier
        /// contains it.
        /// </summary>
        private void SearchFunction()
        {
            if (string.IsNullOrEmpty(_textToSearch))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Contacts.Clear();
                        foreach (UserProfile item in ContactsList)
                        {
                            Contacts.Add(item);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            else
            {
                // The query is deferred, so it runs when the callback enumerates it and sees
                // ContactsList as it is at that moment.
                IEnumerable<UserProfile> _results2 = ContactsList.Where(c => c.Nickname.GetDescriptionToLower().Contains(_textToSearch.GetDescriptionToLower()) || c.Identifier.Contains(_textToSearch));

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Contacts.Clear();
                        foreach (UserProfile item in _results2)
                        {
                            Contacts.Add(item);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
    }



}
