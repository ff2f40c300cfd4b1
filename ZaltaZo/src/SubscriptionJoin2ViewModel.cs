/*
 * Shows a group in read-only form next to two profiles, the group's admin and the current user's
 * chosen profile, and sends a request to join that group. The constructor copies the given group
 * into a new Group held by a GroupParams, loads the local photos and copies in the current user's
 * profile. OpenProfilePageCommand opens a page for choosing a profile. A
 * "UpdateUserProfileSelected" message can swap the profile used for the request. SubscribedTo
 * checks that profile and the local group store, queues a member operation, pops three pages and
 * then syncs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Holds its state in Subscription, which every command and the message handler read from or
    /// write to after the constructor has filled it.
    /// </summary>
    public class SubscriptionJoin2ViewModel : BaseViewModel
    {
        private Command _addCommand;
        protected Command _contactCommand;
        protected Command _openProfilePageCommand;

        public ICommand AddCommand
        {
            get { return _addCommand; }
        }

        public ICommand ContactCommand
        {
            get { return _contactCommand; }
        }

        public ICommand OpenProfilePageCommand
        {
            get { return _openProfilePageCommand; }
        }

        public GroupParams Subscription { get; set; }

        public SubscriptionJoin2ViewModel(Group group , UserProfile profileAdmin) : base()
        {
            Title = AppResources.SubscribeTo;
            Subscription = new GroupParams();
            Subscription.InitServicies(_dataService , _dataRest);
            Subscription.IsReadOnly = true;
            // A fresh Group is used rather than the passed instance, and both key and data are
            // copied into it.
            Subscription.Group = new Group();
            Subscription.Group.CopyDataKey(group);
            Subscription.Group.CopyData(group);
            Subscription.Group.SetThemesInterface();
            Subscription.Group.AssignPhotoGroupLocal(false);
            Subscription.IsAdmin = false;
            Subscription.Group.Accepted = false;
            Subscription.ImageGroup = Subscription.Group.PhotoGroupLocal;
            Subscription.ProfileAdmin = profileAdmin;
            // Both profiles get the same IsSelected value and local photos are loaded for each.
            Subscription.ProfileAdmin.IsSelected = "2";
            Subscription.ProfileAdmin.AssignPhotoUserLocal(true);
            Subscription.UserProfileSelected.CopyData(_dataService.CurrentUserProfile);
            Subscription.UserProfileSelected.IsSelected = "2";
            Subscription.UserProfileSelected.AssignPhotoUserLocal(true);
            _addCommand = new Command(async () => await SubscribedTo());
            _contactCommand = new Command(async () => await ViewContact());
            _openProfilePageCommand = new Command(async () => await OpenProfilePage());

            // This call goes to the GroupParams instance, not to this view model's own
            // SubcribedEvents override.
            Subscription.SubcribedEvents();
        }

        public override void SubcribedEvents()
        {
            // Routes the "UpdateUserProfileSelected" message to UpdateUserProfileSelected;
            // UnsubcribedEvents must use the same message name and type arguments to remove it.
            MessagingCenter.Subscribe<object, UserProfile>(this, "UpdateUserProfileSelected", UpdateUserProfileSelected);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, UserProfile>(this, "UpdateUserProfileSelected");
        }

        private async Task ViewContact()
        {
            try
            {
                // The admin's key is stored on AppShellViewModel before navigation, and errors
                // during navigation are ignored.
                AppShellViewModel.SetKeyObject(Subscription.ProfileAdmin.Key);
                await Shell.Current.GoToAsync($"{nameof(ProfilePage)}");
            }
            catch
            (Exception)
            {
            }
        }

        private async Task OpenProfilePage()
        {
            // SetWithCheck is true while the select page is being navigated to and is set back to
            // false once GoToAsync returns.
            AppShellViewModel.SetWithCheck(true);
            await Shell.Current.GoToAsync($"{AppShellRoutes.ProfilesSelectPage}");
            AppShellViewModel.SetWithCheck(false);                    
        }

        private void UpdateUserProfileSelected(object obj, UserProfile userProfileNew)
        {
            // Choosing a profile with the same Key leaves the current data as it is. Otherwise Key
            // is emptied first, and CopyData then brings in the new profile's data.
            if (Subscription.UserProfileSelected.Key != userProfileNew.Key)
            {
                Subscription.UserProfileSelected.Key = string.Empty;
                Subscription.UserProfileSelected.CopyData(userProfileNew);
            }
        }

        private async Task SubscribedTo()
        {
            try
            {
                // The checks run in order: missing profile key, missing profile description, then
                // a group with this KeyGroup already in the local store. Each shows a dialog and
                // returns before IsBusy is set.
                if (string.IsNullOrEmpty(Subscription.UserProfileSelected.Key))
                {
                    DialogService.MessageSimple(Title, string.Format(AppResources.FieldRequired, AppResources.Profile));
                    return;
                }
                if (string.IsNullOrEmpty(Subscription.UserProfileSelected.Description))
                {
                    DialogService.MessageSimple(Title, string.Format(AppResources.FieldRequired, AppResources.Profile + " -> " + AppResources.ProfileText));
                    return;
                }
                if (_dataService.DataServiceGroups.GetGroup(Subscription.Group.KeyGroup) != null)
                {
                    DialogService.MessageSimple(Title, AppResources.SubscriptionAreAlreadySubscribed);
                    return;
                }

                IsBusy = true;

                OperationToSend operationMember = GroupMembersViewModel.AddMemberSubscription(_dataService,
                                                                                              Subscription.UserProfileSelected,
                                                                                              Subscription.Group);
                // The operation is inserted into the local data service. The confirmation dialog
                // appears before navigation and before SyncAllAsync runs.
                _dataService.Insert(operationMember);
                DialogService.MessageSimple(Title, AppResources.SubscriptionSend);
                // Each ".." pops one page, so the three calls close three levels of the navigation
                // stack.
                await Shell.Current.GoToAsync($"..");
                await Shell.Current.GoToAsync($"..");
                await Shell.Current.GoToAsync($"..");
                await _dataRest.SyncAllAsync();
                return;
            }                
            catch (Exception)
            {
                IsBusy = false;
                // Error code "21" is filled into the shared ErrorMessage format; the finally block
                // clears IsBusy in every case.
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "21"));    
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
