/*
 * Loads contact profiles from the local data service into ContactsList, an ordered master list,
 * and copies it, filtered by TextToSearch, into the bound Contacts collection on the main thread.
 * The constructor reads WithCheck before LoadData runs, because LoadData uses it to choose the
 * profile set and subscribes to profile-change messages only once the list is built. Incoming
 * changes go into the _listToUpdateProfile queue, and UpdateLoad applies them whenever
 * IsVisibleViewModel is true. In check mode, AddMembers navigates back and sends the checked
 * profiles under SEND_ADDMEMBERS.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZaltaZo.Common;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// Contact list view model; with WithCheck it picks members to add to a group, otherwise
    /// tapping opens a profile.
    /// </summary>
    public class ContactsViewModel : BaseViewModelList
    {
        /// <summary>
        /// Message key for the checked-members list, sent with a List&lt;UserProfile&gt; payload
        /// and this view model as sender.
        /// </summary>
        public const string SEND_ADDMEMBERS = "AddMembers";
        private readonly Command _newContactCommand;
        private readonly Command _addCommand;

        /// <summary>
        /// Bound to the view and rebuilt only inside SearchFunction's main-thread callbacks;
        /// ContactsList is the source it is filled from.
        /// </summary>
        public ObservableCollection<UserProfile> Contacts { get; set; } = new ObservableCollection<UserProfile>();
        /// <summary>
        /// Set once in the constructor from the group type the opener passed.
        /// </summary>
        public string ButtonAction { get; set; }
        /// <summary>
        /// Sorted by InsertInOrder and changed by queued updates; AddMembers reads checks from
        /// here, so a checked contact hidden by the current filter is still sent.
        /// </summary>
        private List<UserProfile> ContactsList { get; set; } = new List<UserProfile>();

        public System.Windows.Input.ICommand NewContactCommand => _newContactCommand;
        public System.Windows.Input.ICommand AddCommand => _addCommand;

        /// <summary>
        /// Read once in the constructor; it decides what a tap does, which profiles LoadData asks
        /// for and whether UnsubcribedEvents drops the subscription.
        /// </summary>
        public bool WithCheck
        {
            get => _withCheck;
            set => SetPropertyInterface(ref _withCheck, value);
        }

        private bool _withCheck;

        /// <summary>
        /// The setter calls UpdateLoad whenever the stored value is true, even when true is set
        /// again, so re-setting it also flushes the queue.
        /// </summary>
        public bool IsVisibleViewModel
        {
            get => _isVisibleViewModel;
            // Becoming visible applies the queued changes at once.
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel)
                {
                    UpdateLoad();
                }
            }
        }
        private bool _isVisibleViewModel;

        public string TextToSearch
        {
            get => _textToSearch;
            set
            {
                // Example: "  Ana " and "ana" both become "ana", so typing a trailing space does
                // not re-run the filter.
                string fixedValue = value == null ? string.Empty : value.Trim().ToLower();
                if (_textToSearch != fixedValue)
                {
                    SetPropertyInterface(ref _textToSearch, fixedValue);
                    SearchFunction();
                }
            }
        }

        /// <summary>
        /// Without checks a tap opens the profile; with checks it only toggles IsChecked.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            if (!_withCheck)
            {
                // The key is stored before navigating so that the profile page can read it when it
                // opens.
                AppShellViewModel.SetKeyObject(((UserProfile)_selectedItem).Key);
                await Shell.Current.GoToAsync("ProfilePage");
            }
            else
            {
                UserProfile user = (UserProfile)_selectedItem;
                // Non-default profiles never become checked, so AddMembers never sends them.
                if (user.IsProfileDefault)
                {
                    user.IsChecked = !user.IsChecked;
                }
            }
        }
        /// <summary>
        /// Profile changes queued by key and operation, applied only while the view is visible; the
        /// key is a tuple, so one profile can have both an Update and a Delete waiting.
        /// </summary>
        public Dictionary<(string, ProfileTypeOperation), string> _listToUpdateProfile = new Dictionary<(string, ProfileTypeOperation), string>();

        private string _textToSearch = string.Empty;

        public ContactsViewModel()
        {
            // Must come before LoadData, which passes !WithCheck to the data service.
            WithCheck = AppShellViewModel.GetWithCheck();

            _newContactCommand = new Xamarin.Forms.Command(async () => { await NewContactPage(); });
            _addCommand = new Xamarin.Forms.Command(async () => { await AddMembers(); });

            Title = AppResources.TitleContacts;

            (string, string, string) group = AppShellViewModel.GetGroup();
            // group.Item1 is the group type given by the opening page; false is passed as the
            // second argument.
            ButtonAction = GroupMembersViewModel.TitleAddMembers(group.Item1, false);

            // Runs last, after the commands and title exist; it also subscribes to profile
            // messages.
            LoadData();
        }

        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey", OperationProfileObj);
        }

        public override void UnsubcribedEvents()
        {
            // Without checks the subscription is kept while the page is hidden, so changes keep
            // queueing for the next UpdateLoad.
            if (WithCheck)
            {
                MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey");
            }
        }

        private async Task AddMembers()
        {
            try
            {
                List<UserProfile> contacts = ContactsList.Where(c => c.IsChecked == true).ToList();
                // ToList never returns null, so only the empty case matters: a message is shown
                // and the page stays open.
                if (contacts == null || contacts.Count() == 0)
                {
                    string txtfield = AppResources.Members.ToLower();
                    DialogService.MessageSimple(Title, string.Format(AppResources.FieldRequiredSelect, txtfield));
                    return;
                }

                await Shell.Current.GoToAsync("..");
                // Navigates back first, then sends the checked contacts to the page that is now
                // showing.
                MessagingCenter.Send<object, List<UserProfile>>(this, SEND_ADDMEMBERS, contacts);

            }
            catch (Exception)
            {
               
                // Unlike the other handlers, this one uses the error title instead of the page
                // title.
                DialogService.MessageSimple(AppResources.ErrorTitle, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.ContactsAddMembers).ToString()));
            }
        }
        private void LoadData()
        {
            try
            {
                IsRefreshing = true;
                // Set through the field so the setter does not run UpdateLoad while loading.
                _isVisibleViewModel = true;

                // The second argument is the opposite of WithCheck, so the plain list and the
                // picker ask the data service for different profile sets.
                List<UserProfile> contacts = _dataService.DataServiceUserProfile.GetUserProfiles(false, !WithCheck, _dataService.CurrentUser.KeyUser);

                // Every loaded item is unchecked and its selection values reset before ordering,
                // so no checks carry over from earlier use of the same objects.
                foreach (UserProfile item in contacts)
                {
                    SetItemInterface(item, "1");
                }

                // Each insertion scans the list built so far; the result does not depend on the
                // order in which the data service returns profiles only as far as InsertInOrder's
                // rules reach.
                foreach (UserProfile contact in contacts)
                {
                    InsertInOrder(contact);
                }

                // Contacts is filled later on the main thread, so it may still be empty when the
                // constructor returns.
                SearchFunction();

                SubcribedEvents();

            }
            catch (Exception)
            {
                
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.LoadContacts).ToString()));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Same ordering as ContactSelectViewModel; the count is read once, which is fine because
        /// the insert happens only after the loop.
        /// </summary>
        private int InsertInOrder(UserProfile contact)
        {
            int index = 0;
            int totalItems = ContactsList.Count;
            for (; index < totalItems; index++)
            {
                UserProfile itemCompare = ContactsList[index];

                // The first profile of the same KeyUser starts a scan inside that user's block.
                if (itemCompare.KeyUser == contact.KeyUser)
                {
                    while (index < totalItems)
                    {
                        itemCompare = ContactsList[index];
                        // IdProfile must parse as an integer, or Convert.ToInt32 throws and
                        // LoadData reports the error. Example: block IdProfiles 1, 2, 5 and new
                        // IdProfile 3 stops at the 5, so 3 is inserted before it.
                        if (Convert.ToInt32(itemCompare.IdProfile) > Convert.ToInt32(contact.IdProfile) || index >= totalItems)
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
                // string.CompareTo is culture-sensitive, so Nickname order follows the current
                // culture.
                if (itemCompare.Nickname.CompareTo(contact.Nickname) > 0 && itemCompare.IdProfile == "1" && contact.IdProfile == "1")
                {
                    break;
                }
            }

            ContactsList.Insert(index < 0 ? 0 : index, contact);
            // Returns the position the contact was inserted at.
            return index;
        }

        /// <summary>
        /// Resets a profile for display: both selection values are set, the photo is re-assigned
        /// and the check is cleared.
        /// </summary>
        public static void SetItemInterface(UserProfile item, string selected)
        {
            item.IsSelected = selected;
            item.IsSelectedItem = selected;
            item.AssignPhotoUserLocal(false);
            item.IsChecked = false;
        }

        /// <summary>
        /// Unlike ContactSelectViewModel.NewContactPage, no group type is stored before navigating
        /// here.
        /// </summary>
        public async Task NewContactPage()
        {
            await Shell.Current.GoToAsync("ContactAddPage");
        }
        private void UpdateLoad()
        {
            // Does nothing while hidden; the queue keeps its entries until the view becomes
            // visible.
            if (!IsVisibleViewModel) return;

            try
            {
                IsRefreshing = true;

                // OperationProfileObjUpdateLoad must not add to or remove from
                // _listToUpdateProfile, or this enumeration throws.
                foreach (KeyValuePair<(string, ProfileTypeOperation), string> item in _listToUpdateProfile)
                {
                    OperationProfileObjUpdateLoad(item.Key);
                }

                // Cleared only after all entries have been applied; an exception skips the clear,
                // so the entries stay queued.
                _listToUpdateProfile.Clear();

                SearchFunction();
            }
            catch (Exception)
            {
                
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.OperationProfi).ToString()));
            }
            finally
            {
                IsRefreshing = false;
            }

        }
        private void OperationProfileObj(object objDb, (string keyUserProfile, ProfileTypeOperation profileOperation) profileNew)
        {
            // An operation already queued for the same profile is not added twice.
            if (!_listToUpdateProfile.TryGetValue(profileNew, out string _))
            {
                // The value only repeats the profile key; lookups use the tuple key.
                _listToUpdateProfile.Add(profileNew, profileNew.keyUserProfile);
            }

            if (IsVisibleViewModel)
            {
                UpdateLoad();
            }
        }

        /// <summary>
        /// Applies one queued change; no IsRefreshing guard is needed here because UpdateLoad sets
        /// IsRefreshing around the whole batch.
        /// </summary>
        private void OperationProfileObjUpdateLoad((string keyUserProfile, ProfileTypeOperation profileOperation) profileNew)
        {
            if (profileNew.profileOperation == ProfileTypeOperation.Delete)
            {
                if (ContactsList != null)
                {
                    UserProfile delete = ContactsList.Where(x => x.Key == profileNew.keyUserProfile).FirstOrDefault();
                    // A delete for a profile that is not in the list is ignored.
                    if (delete != null)
                    {
                        ContactsList.Remove(delete);
                    }
                }
            }
            else
            {
                // The queue holds keys only, so the profile is re-read here and the latest stored
                // data is applied even after a long wait.
                UserProfile profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.keyUserProfile);

                //En caso de que el servidor tenga borrado al usuario
                if (profileObj != null)
                {
                    if (ContactsList != null)
                    {
                        // Profiles of the current user are never listed, even when an Add or
                        // Update arrives for them.
                        if (profileObj.KeyUser != _dataService.CurrentUser.KeyUser)
                        {
                            UserProfile contact = ContactsList.Where(x => x.Key == profileObj.Key).FirstOrDefault();

                            if (contact == null)
                            {
                                //Es nuevo
                                if (profileNew.profileOperation == ProfileTypeOperation.Add || profileNew.profileOperation == ProfileTypeOperation.Update)
                                {
                                    // A profile not yet listed is reset and inserted at its
                                    // ordered position, for Update as well as Add.
                                    SetItemInterface(profileObj, "1");
                                    InsertInOrder(profileObj);
                                }
                            }
                            else
                            {
                                if (profileNew.profileOperation == ProfileTypeOperation.Add || profileNew.profileOperation == ProfileTypeOperation.Update)
                                {
                                    // A listed profile is updated in place, so its position is not
                                    // recalculated after a Nickname change.
                                    contact.CopyData(profileObj);
                                }
                            }


                        }

                    }

                }


            }
        }

        /// <summary>
        /// Rebuilds Contacts from ContactsList, either all items or those matching TextToSearch.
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
                        // Colours are reset only on the unfiltered list; filtered results keep the
                        // colours they already have.
                        ResetColorUP(Contacts);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            else
            {
                // The query is deferred and is only run inside the main-thread callback, so it
                // reads ContactsList as it is then. Example: text "an" matches Nickname "Ana" or
                // any Identifier containing "an".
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
