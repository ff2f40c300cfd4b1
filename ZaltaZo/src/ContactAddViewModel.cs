/*
 * Lets the user search the service for new contacts, check some of the results and add them.
 * Identifier and Description feed SearchAsync, which first runs IsValidSearch and then fills
 * Contacts on the main thread. Tapping a row only toggles IsChecked, and AddContact acts on the
 * checked rows. The group type id that ContactSelectViewModel passes through the shell parameter
 * decides whether, after adding a single contact, the flow goes back one more page and reports
 * that contact through SEND_UpdateContactSelected.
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
    public class ContactAddViewModel : BaseViewModelList
    {
        protected Command _searchCommand;
        private Command _addCommand;

        /// <summary>
        /// Only SearchAsync fills this list, and always on the main thread; AddContact reads
        /// IsChecked from its items.
        /// </summary>
        public ObservableCollection<UserProfile> Contacts { get; set; } = new ObservableCollection<UserProfile>();
        public string ButtonAction { get; set; } = string.Empty;

        private string _identifier = string.Empty;

        public string Identifier
        {
            get { return _identifier; }
            // The value is trimmed and lowercased, and null becomes empty, so IsValidSearch
            // compares it with CurrentUser.Identifier in that form and the search request receives
            // that form too.
            set { SetPropertyInterface(ref _identifier, value == null ? string.Empty : value.Trim().ToLower()); }
        }

        private string _description = string.Empty;

        public string Description
        {
            get { return _description; }
            set { SetPropertyInterface(ref _description, value == null ? string.Empty : value.Trim()); }
        }

        private string _listEmpty = string.Empty;

        public string ListEmpty
        {
            get { return _listEmpty; }
            set { SetPropertyInterface(ref _listEmpty, value); }
        }

        /// <summary>
        /// The group type id read once in the constructor, as set by
        /// ContactSelectViewModel.NewContactPage; AddContact compares it with the Contact group
        /// type.
        /// </summary>
        private string _idTypeGroup = string.Empty;

        public System.Windows.Input.ICommand SearchCommand => _searchCommand;
        public System.Windows.Input.ICommand AddCommand => _addCommand;

        public override Task SelectedItemAction()
        {
            // A tap only flips the check mark; AddContact later collects the rows that are
            // checked.
            UserProfile user = (UserProfile)_selectedItem;
            user.IsChecked = !user.IsChecked;
            return Task.CompletedTask;
        }

        public ContactAddViewModel()
        {
            _addCommand = new Xamarin.Forms.Command(async () => { await AddContact(); });
            _searchCommand = new Xamarin.Forms.Command(async () => { await SearchAsync(); });

            Title = AppResources.ContactNew;
            ButtonAction = AppResources.ContactAdd;
            Identifier = string.Empty;
            ListEmpty = string.Empty;
            _idTypeGroup = AppShellViewModel.GetParameterTxt();
        }


        /// <summary>
        /// Returns an empty string when the search may run, otherwise the message to show. At least
        /// one of Identifier or Description is required. An identifier equal to the user's own, or
        /// one already stored locally, is refused, and the message names the stored nickname or a
        /// placeholder text when the nickname is empty. A search by Description alone skips the
        /// identifier checks.
        /// </summary>
        private string IsValidSearch()
        {
            if (string.IsNullOrEmpty(Identifier) && string.IsNullOrEmpty(Description))
            {
                return string.Format(AppResources.FieldRequired, $"{AppResources.UserName}/{AppResources.ProfileText}");
            }

            if (!string.IsNullOrEmpty(Identifier))
            {
                if (Identifier == _dataService.CurrentUser.Identifier)
                {
                    return AppResources.ContactAddAlreadyAddedYou;
                }

                UserProfile userLocal = _dataService.DataServiceUserProfile.GetUserProfileByIdentifier(Identifier);
                if (userLocal != null)
                {
                    if (string.IsNullOrEmpty(userLocal.Nickname))
                    {
                        return string.Format(AppResources.ContactAddAlreadyAdded, AppResources.ProfileWithoutText);
                    }
                    else
                    {
                        return string.Format(AppResources.ContactAddAlreadyAdded, userLocal.Nickname);
                    }
                }
            }
            return string.Empty;
        }

        private async Task SearchAsync()
        {
            try
            {
                string message = IsValidSearch();
                // Any non-empty message stops the search before IsRefreshing is raised.
                if (message != string.Empty)
                {
                    DialogService.MessageSimple(Title, message);
                    return;
                }

                IsRefreshing = true;

                (string, List<UserProfile>) result = await _dataRest.ContactSearchAsync(Identifier, Description);

                // A non-empty first item is text returned by the service; it becomes the
                // empty-list text and the list is cleared.
                if (!string.IsNullOrEmpty(result.Item1))
                {
                    //No se encontro
                    ListEmpty = result.Item1;
                    // Contacts is bound to the page, so the change is posted to the main thread;
                    // exceptions inside the callback are swallowed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Contacts.Clear();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                else
                {
                    // Items get alternating values starting with "2". With three results they
                    // receive "2", "1", "2", and numOne ends as "1", which is then assigned to
                    // IsSelected.
                    string numOne = "2";// lo invertimos
                    foreach (var item in result.Item2)
                    {
                        item.AssignPhotoUserLocal(false);

                        item.IsSelected = numOne;
                        item.IsSelectedItem = numOne;

                        if (numOne == "1")
                        {
                            numOne = "2";
                        }
                        else
                        {
                            numOne = "1";
                        }
                    }
                    IsSelected = numOne;
                    // Replaces the whole list with the results in the order the service returned
                    // them.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Contacts.Clear();
                            foreach (var item in result.Item2)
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
            catch (Exception ex)
            {
               
                IsRefreshing = false;
                // Any failure shows a generic error with the ContactAddSearch call code; finally
                // sets IsRefreshing to false on every path, the early return included.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.ContactAddSearch).ToString()));
            }
            finally
            {
                IsRefreshing = false;
            }
        }
       
        private async Task AddContact()
        {
            try
            {
                // If no row is checked, a hint is shown and the page stays open.
                List<UserProfile> contacts = Contacts.Where(c => c.IsChecked == true).ToList();
                if (contacts == null || contacts.Count == 0)
                {
                    DialogService.MessageSimple(Title, AppResources.ContactAddSelectOne);
                    return;
                }

                foreach (UserProfile contact in contacts)
                {
                    (bool, UserProfile) resultGetUser = await _dataRest.GetUserProfileAsync(contact.Key);
                    if (!(resultGetUser.Item1))
                    {
                        //Error
                        DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.ContactAddAdd).ToString()));
                    }
                }

                // Pops this page.
                await Shell.Current.GoToAsync("..");

                //Cuando se agrega un contacto nuevo sólo se puede seleccionar un contacto,
                if (contacts.Count == 1 && _idTypeGroup == ((int)GroupTypeEnum.Contact).ToString())
                {
                    // When exactly one contact was added in a Contact-type group, a second pop
                    // leaves the previous page too. The contact is then sent with the same message
                    // that ContactSelectViewModel uses, carrying the group type id.
                    await Shell.Current.GoToAsync("..");
                    MessagingCenter.Send<object, (string, UserProfile)>(this, ContactSelectViewModel.SEND_UpdateContactSelected, (_idTypeGroup, contacts[0]));
                }
            }
            catch (Exception)
            {
                
                // Errors from the fetch loop or from navigation end here with the ContactAddAddR
                // call code.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, ((int)CallInfoEnum.ContactAddAddR).ToString()));
            }
        }
       
    }
}
