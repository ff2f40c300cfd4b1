/*
 * Shows the current user's own profiles as a list that can either open each profile or, in check
 * mode, pick one and send it back to the previous page. The constructor loads the list once and
 * subscribes to profile operations broadcast through MessagingCenter. Incoming operations are
 * queued in a dictionary and applied only while the view model is visible, either right away or
 * when IsVisibleViewModel is next set to true. Collection changes are posted to the main thread,
 * and new items are inserted in Nickname order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class ProfilesViewModel : BaseViewModelList
    {
        #region Variables

        /// <summary>
        /// Message name used to return the profile picked in check mode to whoever subscribed.
        /// </summary>
        public const string SEND_UpdateUserProfileSelected = "UpdateUserProfileSelected";

        public ObservableCollection<UserProfile> Profiles { get; set; } = new ObservableCollection<UserProfile>();

        private readonly Command _newProfileCommand;

        private bool _withCheck = false;

        private bool _isVisibleViewModel;

        /// <summary>
        /// Pending operations keyed by profile key and operation type, so an operation repeated
        /// before it is applied is stored only once; the value is the profile key again.
        /// </summary>
        public Dictionary<(string, ProfileTypeOperation), string> _listToUpdateProfile = new Dictionary<(string, ProfileTypeOperation), string>();

        private readonly Command _viewCommand;

        #endregion

        #region Commands Get

        public System.Windows.Input.ICommand NewProfileCommand => _newProfileCommand;

        #endregion

        #region Properties

        /// <summary>
        /// When true the page is a picker: selecting a row toggles its check instead of opening the
        /// profile.
        /// </summary>
        public bool WithCheck
        {
            get { return _withCheck; }
            set { SetPropertyInterface(ref _withCheck, value, nameof(WithCheck)); }
        }

        public bool IsVisibleViewModel
        {
            get { return _isVisibleViewModel; }
            // Any assignment of true drains the pending operations through UpdateLoad, even when
            // the value was already true.
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value, nameof(IsVisibleViewModel));
                if (_isVisibleViewModel)
                {
                    UpdateLoad();
                }
            }
        }

        #endregion

        #region Constructors

        public ProfilesViewModel()
        {
            // Check mode is read from AppShellViewModel, where the caller set it before navigating
            // here.
            _withCheck = AppShellViewModel.GetWithCheck();

            _newProfileCommand = new Command(async () =>
            {
                await NewProfilePage();
            });

            _viewCommand = new Command<UserProfile>(
               async (u) =>
               {
                   await ViewUserProfile(u);
               });
            Title = ZaltaZo.Resx.AppResources.TitleProfiles;
            LoadData();
        }
        #endregion

        #region Public Methods

        #region Events

        public override void SubcribedEvents()
        {
            MessagingCenter.Subscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey", OperationProfileObj);
        }

        /// <summary>
        /// In normal mode this opens the selected profile's page. In check mode it flips the row's
        /// check; only when the row becomes checked does it go back and send the profile under
        /// SEND_UpdateUserProfileSelected.
        /// </summary>
        public override async System.Threading.Tasks.Task SelectedItemAction()
        {
            if (!_withCheck)
            {
                AppShellViewModel.SetKeyObject(((UserProfile)SelectedItem).Key);
                await Shell.Current.GoToAsync("ProfilePage");
            }
            else
            {
                var user = (UserProfile)_selectedItem;
                user.IsChecked = !user.IsChecked;
                if (user.IsChecked)
                {
                    await Shell.Current.GoToAsync("..");
                    MessagingCenter.Send<object, UserProfile>(this, SEND_UpdateUserProfileSelected, user);
                }
            }
        }

        public override void UnsubcribedEvents()
        {
            if (_withCheck)
            {
                MessagingCenter.Unsubscribe<object, (string, ProfileTypeOperation)>(this, "SEND_OperationProfileObjKey");
            }
        }
        #endregion

        #region Load Data 
        /// <summary>
        /// Assigns alternating "2"/"1" markers to the rows in order; for three profiles the rows
        /// get "2", "1", "2" and IsSelected is left at "1", the value the next row would get. The
        /// backing field is set to visible directly, so the setter's UpdateLoad does not run here.
        /// Rows are added on the main thread after this method has returned, and the subscription
        /// is made here rather than by the page.
        /// </summary>
        private void LoadData()
        {
            List<UserProfile> profiles;
            try
            {
                IsRefreshing = true;
                _isVisibleViewModel = true;
                profiles = _dataService.DataServiceUserProfile.GetUserProfiles(_dataService.CurrentUser.KeyUser);
                string selected = "2";
                foreach (var p in profiles)
                {
                    SetItemInterface(p, selected);
                    if (selected == "1")
                    {
                        selected = "2";
                    }
                    else
                    {
                        selected = "1";
                    }
                }
                IsSelected = selected;
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        foreach (var u in profiles)
                        {
                            Profiles.Add(u);
                        }
                    }
                    catch (Exception) { }
                });

                SubcribedEvents();
            }
            catch (Exception)
            {
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "35"));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Prepares a row for display: marker values, resolved local photo and the shared view
        /// command.
        /// </summary>
        private void SetItemInterface(UserProfile item, string selected)
        {
            item.IsSelected = selected;
            item.IsSelectedItem = selected;
            item.AssignPhotoUserLocal(false);
            item.ViewCommand = _viewCommand;
        }
        #endregion

        #region New profile
        /// <summary>
        /// Allows at most 10 profiles; an empty key tells the edition page to create a new profile.
        /// </summary>
        public async System.Threading.Tasks.Task NewProfilePage()
        {
            if (Profiles.Count >= 10)
            {
                DialogService.MessageSimple(Title, ZaltaZo.Resx.AppResources.ProfileListLimit);
                return;
            }

            AppShellViewModel.SetKeyObject(string.Empty);
            await Shell.Current.GoToAsync("ProfileEditionPage");
        }
        #endregion

        #region Events
        /// <summary>
        /// Applies every queued operation and then empties the queue. If one throws, Clear is
        /// skipped, so the remaining entries stay queued for the next visible refresh.
        /// </summary>
        private void UpdateLoad()
        {
            if (!IsVisibleViewModel)
                return;
            try
            {
                IsRefreshing = true;
                foreach (var kp in _listToUpdateProfile)
                {
                    OperationProfileObjUpdateLoad(kp.Key);
                }
                _listToUpdateProfile.Clear();
            }
            catch (Exception)
            {
                IsRefreshing = false;
                DialogService.MessageSimple(Title, string.Format(ZaltaZo.Resx.AppResources.ErrorMessage, "31"));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Queues the operation without duplicating it, then applies the queue only if the list is
        /// currently visible.
        /// </summary>
        private void OperationProfileObj(object objDb, (string, ProfileTypeOperation) profileNew)
        {
            if (!_listToUpdateProfile.TryGetValue(profileNew, out var s))
            {
                _listToUpdateProfile.Add(profileNew, profileNew.Item1);
            }

            if (IsVisibleViewModel)
            {
                UpdateLoad();
            }
        }

        private void OperationProfileObjUpdateLoad((string, ProfileTypeOperation) profileNew)
        {
            // Called from UpdateLoad while IsRefreshing is true, so queued changes are applied
            // regardless of that flag.
            if (profileNew.Item2 == ProfileTypeOperation.Delete && Profiles != null)
            {
                // The match is found on the calling thread and removed later on the main thread;
                // when no row has the key, null is passed to Remove.
                var first = Profiles.Where(x => x.Key == profileNew.Item1).FirstOrDefault();
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Profiles.Remove(first);
                        ResetColor(Profiles);
                    }
                    catch (Exception) { }
                });
            }
            else
            {
                var profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.Item1);
                if (profileObj != null && Profiles != null)
                {
                    // Only the current user's own profiles belong in this list; profiles of other
                    // users are ignored.
                    if (profileObj.KeyUser == _dataService.CurrentUser.KeyUser)
                    {
                        var first = Profiles.Where(x => x.Key == profileObj.Key).FirstOrDefault();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                if (first == null)
                                {
                                    if (profileNew.Item2 == ProfileTypeOperation.Add || profileNew.Item2 == ProfileTypeOperation.Update)
                                    {
                                        // A missing row is added on Add or Update with the "1"
                                        // marker and placed by nickname; an existing row gets the
                                        // new data copied in instead.
                                        SetItemInterface(profileObj, "1");
                                        InsertInOrder(profileObj);
                                        ResetColor(Profiles);
                                    }
                                }
                                else
                                {
                                    if (profileNew.Item2 == ProfileTypeOperation.Add || profileNew.Item2 == ProfileTypeOperation.Update)
                                    {
                                        first.CopyData(profileObj);
                                    }
                                }
                            }
                            catch (Exception) { }
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Inserts before the first row whose Nickname compares greater, using culture-sensitive
        /// CompareTo. For rows "Ana", "Luis" and a new "Bea", the loop stops at "Luis" with index
        /// 1, giving "Ana", "Bea", "Luis". With no greater name the row goes at the end.
        /// </summary>
        private void InsertInOrder(UserProfile contact)
        {
            int index = 0;

            foreach (var item in Profiles)
            {
                if (item.Nickname.CompareTo(contact.Nickname) > 0)
                    break;

                index++;
            }
            Profiles.Insert(index < 0 ? 0 : index, contact);
        }
        #endregion

        #region View
        /// <summary>
        /// In check mode the row's view command opens the edition page instead of the profile page;
        /// navigation errors are swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task ViewUserProfile(UserProfile user)
        {
            try
            {
                AppShellViewModel.SetKeyObject(user.Key);
                if (_withCheck)
                {
                    await Shell.Current.GoToAsync("ProfileEditionPage");
                }
                else
                {
                    await Shell.Current.GoToAsync("ProfilePage");
                }

            }
            catch (Exception) { }
        }
        #endregion
        #endregion
    }
}
