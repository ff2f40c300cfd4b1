/*
 * Searches groups on the server by key, and by name combined with two themes, and shows the groups
 * it finds. Each result pairs a group with a user profile. The groups go into Groups and the
 * profiles into _listAdmins at the same positions, so SelectedItemAction can find a selected
 * group's profile by its index. CreateCommand opens the group edition page for a new group
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class SubscriptionJoinViewModel : BaseViewModelList
    {
        private string _keyGroup = string.Empty;
        private string _name = string.Empty;
        private string _listEmpty = string.Empty;
        protected Command _searchCommand;
        protected Command _createCommand;

        /// <summary>
        /// Input is trimmed and lowercased, and null becomes empty, so "  MyGroup " is stored as
        /// "mygroup".
        /// </summary>
        public string KeyGroup 
        { 
            get => _keyGroup; 
            set => SetPropertyInterface(ref _keyGroup , value == null ? string.Empty : value.Trim().ToLower()); 
        }

        public string Name 
        { 
            get => _name; 
            set => SetPropertyInterface(ref _name , value == null ? string.Empty : value.Trim().ToLower()); 
        }

        public string ListEmpty { get => _listEmpty; set => SetPropertyInterface(ref _listEmpty , value); }

        public ObservableCollection<Group> Groups { get; set; } = new ObservableCollection<Group>();

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
        }

        public ICommand CreateCommand
        {
            get { return _createCommand; }
        }

        /// <summary>
        /// Kept index-aligned with Groups: entry i is the profile returned with the group at
        /// Groups[i].
        /// </summary>
        private List<UserProfile> _listAdmins = new List<UserProfile>();
        private string _theme1 = string.Empty;
        private string _theme2 = string.Empty;

        public string Theme1 { get => _theme1; set => SetPropertyInterface(ref _theme1 , value); }
        public string Theme2 { get => _theme2; set => SetPropertyInterface(ref _theme2 , value); }
        public SubscriptionJoinViewModel() : base()
        {
            Title = AppResources.SubscribeTo;
            _searchCommand = new Command(async () => await SearchAsync());
            ListEmpty = AppResources.SubscriptionListEmpty;
            _createCommand = new Command(async () => await NewGroup());
        }

        private async Task SearchAsync()
        {
            try
            {
                IsBusy = true;
                // The search text joins Name, Theme1 and Theme2 with spaces and trims only the
                // ends. "chess", "" and "club" give "chess  club", and three empty values give "".
                var (Msg , list) = await _dataRest.GroupSearchAsync2(KeyGroup, (Name + " " + Theme1 + " " + Theme2).Trim());
                // A non-empty message from the server ends the search and leaves the previous
                // Groups list in place.
                if (!string.IsNullOrEmpty(Msg))
                {
                    IsBusy = false;
                    DialogService.MessageSimple(Title, Msg);
                    return;
                }
                _listAdmins.Clear();
                // An empty result clears the list and changes the placeholder text to the
                // not-found message.
                if (list.Count == 0)
                {
                    Groups.Clear();
                    ListEmpty = AppResources.SubscriptionNotFound;
                    return;
                }
                // The collection is refilled on the main thread; Item1 goes to Groups and Item2 to
                // _listAdmins in the same loop, which keeps the two lists aligned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Groups.Clear();
                    foreach (var subscription in list)
                    {
                        GroupsViewModel.SetInterfaceGroup(_dataService, subscription.Item1);

                        Groups.Add(subscription.Item1);
                        _listAdmins.Add(subscription.Item2);
                    }
                });
            }
            catch (Exception e)
            {
                IsBusy = false;
                // The exception text becomes the list placeholder, while the dialog shows only
                // error code "21".
                ListEmpty = e.Message;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "21"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task NewGroup()
        {
            try
            {
                // This path passes 3 to SetCountClose; SubscriptionsViewModel.NewGroup passes 1
                // before opening the same page. Both pass the same SetGroup arguments.
                AppShellViewModel.SetCountClose (3);
                AppShellViewModel.SetGroup ("1" , string.Empty , string.Empty);
                await Shell.Current.GoToAsync($"{nameof (SubscriptionEditionPage)}");
            }
            catch
            (Exception)
            {
            }
        }

        public override async Task SelectedItemAction()
        {
            if (SelectedItem != null)
            {
                Group group = SelectedItem as Group;
                // The group's position in Groups picks its profile from _listAdmins. Both objects
                // are handed over through AppShellViewModel before navigating to
                // SubscriptionPublicViewPage.
                int index = Groups.IndexOf(group);
                UserProfile profileAdmin = _listAdmins[index];
                AppShellViewModel.SetParameterObject(group);
                AppShellViewModel.SetParameterObject2(profileAdmin);
                await Shell.Current.GoToAsync($"{nameof(SubscriptionPublicViewPage)}");
            }
        }
    }
}
