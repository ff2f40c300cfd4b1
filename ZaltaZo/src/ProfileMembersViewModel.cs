/*
 * Shows the current user's own profiles as a checkable list, each with its member count, and turns
 * the checked ones into a list of users to add to a group. The constructor loads profiles from the
 * local data service, tags each row through SetItemInterface, fills the bound collection on the
 * main thread, then subscribes to profile-edit messages so OperationProfileObj can add or refresh
 * rows later. Taps toggle check state. The save command walks the checked profiles, asks the REST
 * service for each member's profile, navigates back and sends the collected users under
 * "AddMembers". While IsBusy or IsRefreshing is set, incoming profile messages are ignored.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Lets the user tick several of their profiles and add every member of them to a group.
    /// </summary>
    public class ProfileMembersViewModel : BaseViewModelList
    {
        private readonly Command _saveCommand;
        private readonly Command _viewCommand;

        public System.Windows.Input.ICommand SaveCommand => _saveCommand;

        /// <summary>
        /// Multiple choice: each tap toggles only the tapped profile.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            // With no selected item the tap changes nothing and the method completes at once.
            if (_selectedItem != null)
            {
                UserProfile profile = (UserProfile)_selectedItem;

                profile.IsChecked = !profile.IsChecked;
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// idTypeGroup is used only to build the button text; no group or shell parameter object is
        /// read here.
        /// </summary>
        public ProfileMembersViewModel(string idTypeGroup)
        {
            _viewCommand = new Command<UserProfile>(async (UserProfile o) => await ViewUserProfile(o));

            Title = AppResources.TitleProfiles;
            // The button text depends on the group type passed in.
            ButtonSaveText = GroupMembersViewModel.TitleAddMembers(idTypeGroup, false);

            _saveCommand = new Command(async () => await SaveProfileChange());

            LoadData();
        }

        public ObservableCollection<UserProfile> Profiles { get; set; } = new ObservableCollection<UserProfile>();

        public string ButtonSaveText { get; set; } = string.Empty;

        private void LoadData()
        {
            List<UserProfile> profiles;

            try
            {
                IsRefreshing = true;
                // The profile query and the member counts run on the calling thread; only filling
                // the bound collection is deferred to the main thread.
                profiles = _dataService.DataServiceUserProfile.GetUserProfiles(_dataService.CurrentUser.KeyUser);

                foreach (UserProfile prof in profiles)
                {
                    // All initial rows share "1", and IsSelected is left at "2" for the first row
                    // that OperationProfileObj adds later.
                    SetItemInterface(prof, "1");
                }

                IsSelected = "2";

                // Rows are added later on the main thread, so Profiles can still be empty when the
                // constructor returns, and IsRefreshing is already false by then.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        foreach (UserProfile prof in profiles)
                        {
                            Profiles.Add(prof);
                            ResetColor(Profiles);
                        }
                    }
                    catch (Exception) { }
                });

                // Only reached if loading did not throw.
                SubcribedEvents();
            }
            catch (Exception)
            {
                IsRefreshing = false;

                // If the query or a member count throws, no rows are queued and no subscription is
                // made; the user sees error code "84".
                _ = DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "84"));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private void SetItemInterface(UserProfile item, string selected)
        {
            item.IsSelected = selected;
            item.IsSelectedItem = selected;
            item.AssignPhotoUserLocal(false);
            item.ViewCommand = _viewCommand;

            // Member counts are read per profile from the local store each time an item is
            // prepared.
            item.Members = _dataService.DataServiceUserProfile.CountProfileMembers(item.Key);
            // For example, a profile with 3 members gets Members = 3, and MembersTxt is
            // ProfileCountMembers formatted with 3.
            item.MembersTxt = string.Format(AppResources.ProfileCountMembers, item.Members);
        }

        /// <summary>
        /// Same merge as the profile change list; new rows also get their member count from
        /// SetItemInterface.
        /// </summary>
        private void OperationProfileObj(object objDb, (string, ProfileTypeOperation) profileNew)
        {
            UserProfile profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.Item1);

            // Messages that arrive during loading or saving are dropped, not queued, and Delete
            // operations fall through both branches.
            if (profileObj != null && Profiles != null && !IsRefreshing && !IsBusy && profileObj.KeyUser == _dataService.CurrentUser.KeyUser)
            {
                if (profileNew.Item2 == ProfileTypeOperation.Add || profileNew.Item2 == ProfileTypeOperation.Update)
                {
                    UserProfile profileTemp = Profiles.Where(x => x.Key == profileObj.Key).FirstOrDefault();

                    if (profileTemp == null)
                    {
                        SetItemInterface(profileObj, IsSelected);

                        if (IsSelected == "1")
                        {
                            IsSelected = "2";
                        }
                        else
                        {
                            IsSelected = "1";
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                Profiles.Add(profileObj);
                            }
                            catch (Exception) { }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Existing rows go through CopyData, and CountProfileMembers is
                                // not called again for them here.
                                profileTemp.CopyData(profileObj);
                            }
                            catch (Exception) { }
                        });
                    }
                }
            }
        }

        private async Task ViewUserProfile(UserProfile user)
        {
            try
            {
                AppShellViewModel.SetKeyObject(user.Key);

                await Shell.Current.GoToAsync("ProfilePage");
            }
            catch (Exception) { }
        }

        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, ProfileEditionViewModel.SEND_OperationProfileObjKey, OperationProfileObj);
        }

        public override void UnsubcribedEvents()
        {
            MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, ProfileEditionViewModel.SEND_OperationProfileObjKey);
        }

        /// <summary>
        /// Collects members of all checked profiles, fetching each user's "_1" profile from the
        /// server once, and sends them with "AddMembers".
        /// </summary>
        private async Task SaveProfileChange()
        {
            if (IsBusy) return;

            // IsBusy is set before the first await, so a second tap during the server requests
            // returns at once.
            IsBusy = true;

            try
            {
                var listToAdd = new List<UserProfile>();

                foreach (UserProfile prof in Profiles)
                {
                    // Unchecked profiles contribute nothing; with none checked the loop ends with
                    // an empty list.
                    if (prof.IsChecked)
                    {
                        var users = _dataService.DataServiceUserProfile.GetUsersFromProfile(prof.Key);

                        foreach (UserProfileUser user in users)
                        {
                            // Users shared by several checked profiles are fetched and added only
                            // once.
                            if (listToAdd.Where(x => x.Key == user.KeyUser + "_1").FirstOrDefault() == null)
                            {
                                // Requests are awaited one after another, so the save takes longer
                                // as the number of distinct members grows.
                                var (exist, userProfile) = await _dataRest.GetUserProfileAsync(user.KeyUser + "_1");

                                // Users whose profile the server does not return are skipped.
                                if (exist)
                                {
                                    // Fetched profiles get the same "1" tag, photo setup and view
                                    // command as local rows, and a member count read from the
                                    // local store.
                                    SetItemInterface(userProfile, "1");
                                    listToAdd.Add(userProfile);
                                }
                            }
                        }
                    }
                }

                // The page closes before the send, even when nothing will be sent, so the list
                // reaches the page shown after going back.
                await Shell.Current.GoToAsync("..");

                // Nothing is sent when no member was found, so the receiving page needs no
                // empty-list case.
                if (listToAdd.Count > 0)
                {
                    MessagingCenter.Send<object, List<UserProfile>>(this, "AddMembers", listToAdd);
                }
            }
            catch (Exception)
            {
                IsBusy = false;

                // Any failure in a lookup, request or navigation shows error "85", and because the
                // send comes last, a failure before it means nothing is sent.
                _ = DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "85"));
            }
            finally
            {
                // Clearing IsBusy here on both paths re-enables the save command and the handling
                // of profile messages.
                IsBusy = false;
            }
        }
    }
}
