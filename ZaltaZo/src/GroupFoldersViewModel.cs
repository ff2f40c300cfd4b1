/*
 * Shows the folders of one group, one user profile or the publications list, and keeps that list
 * in step with messages sent through MessagingCenter. Which constructor is used decides the mode,
 * and Group and UserProfileParent tell the modes apart in every later method. Incoming group
 * operations are queued in dictionaries while the view is hidden. UpdateLoad replays the queues on
 * the main thread once IsVisibleViewModel turns true. The Init entry loads the whole list through
 * LoadDataInit and OperationInit, while other entries insert, delete, move or refresh single
 * folders. Static helpers set folder icons from a shared cache and export folders, with their
 * items and text comments, into a zip file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class GroupFoldersViewModel : BaseViewModelList
    {
        /// <summary>
        /// Message name for the count of new folders, sent with an int payload. SendCountNewFolders
        /// sends it only when the count changes.
        /// </summary>
        public const string SEND_NEWS_CountNewNews = "SEND_NEWS_CountNewNews";

        /// <summary>
        /// Cache of source objects for inbox folders, shared by every instance of the view model.
        /// The key is the source key. The value holds the kind ("Profile", "Pub", a group type id
        /// such as "3") and the profile, task or group object. SetInterfaceFolder reads and fills
        /// it, and the profile handlers replace entries.
        /// </summary>
        private static readonly Dictionary<string, (string, object)> _cachedGroupsTitle = new Dictionary<string, (string, object)>();
        /// <summary>
        /// Column count, computed once by GetCountColumns and then reused by every caller; 0 means
        /// it has not been computed yet.
        /// </summary>
        private static int _countColumns = 0; // 0 = Automatic
        /// <summary>
        /// Screen width in device-independent units, cached by WidthWindow; 0 means it has not been
        /// measured yet.
        /// </summary>
        private static double _widthWindow = 0;

        private bool _isVisibleViewModel = false;
        /// <summary>
        /// Folders read by LoadDataInit and waiting for OperationInit. OperationInit resets it to
        /// null once they are copied into Folders.
        /// </summary>
        private List<Folder> _listInit;

        private Command _folderOptionsCommand;
        private Command _newFolderCommand;
        private bool _countNewFoldersBool = false;
        /// <summary>
        /// Last new-folder count stored by SendCountNewFolders; a new count is compared with it
        /// before anything is sent.
        /// </summary>
        private int _countNewFoldersInt = 0;

        private const string PRINT_FOLDERS = "PrintFolders";

        public event EventHandler UpdatePositionEvent;

        public bool IsVisibleViewModel
        {
            get { return _isVisibleViewModel; }
            // When the view becomes visible, any earlier stop request is cleared and queued
            // changes are applied at once. On iOS, the first time only, the setter blocks for 200
            // ms after queueing the reload.
            set
            {
                SetPropertyInterface(ref _isVisibleViewModel, value);
                if (_isVisibleViewModel)
                {
                    StopUpdate = false;
                    UpdateLoad();
                    if (_firstTime && Device.RuntimePlatform == Device.iOS)
                    {
                        Task.Delay(200).Wait(); // We need 200 in iOS
                        _firstTime = false;
                    }
                }
            }
        }

        public IGroup Group { get; private set; }
        public UserProfile UserProfileParent { get; private set; }

        public ObservableCollection<Folder> Folders { get; set; } = new ObservableCollection<Folder>();
        public ICommand FolderOptionsCommand => _folderOptionsCommand;
        public ICommand NewFolderCommand => _newFolderCommand;

        private bool _firstTime = true;
        public bool StopUpdate { get; set; } = false;
        /// <summary>
        /// Stores the new count whenever it differs from the last one, even when sendAlert is
        /// false. A later call with sendAlert true and the same count then sends nothing. For
        /// example, CountMessages(false) returning 4 followed by CountNewFoldersMain counting 4
        /// leaves subscribers without the 4.
        /// </summary>
        private void SendCountNewFolders(bool sendAlert, int newResult)
        {
            if (newResult != _countNewFoldersInt)
            {
                _countNewFoldersInt = newResult;
                if (sendAlert)
                {
                    MessagingCenter.Send(this, SEND_NEWS_CountNewNews, _countNewFoldersInt);
                }
            }

        }
        /// <summary>
        /// A folder counts as new if it has not been seen or has unread messages. With three
        /// folders, one unseen and one with 2 new messages, the count is 2. The count is always
        /// sent with the alert flag set.
        /// </summary>
        private void CountNewFoldersMain()
        {
            int countNewFolders = 0;
            foreach (Folder folder in Folders)
            {
                if (!folder.SawIt || folder.CountMessagesNew > 0)
                    countNewFolders++;
            }
            SendCountNewFolders(true, countNewFolders);
        }
        /// <summary>
        /// Returns 0 unless new-folder counting was enabled, which only the deferred Pubs
        /// constructor does. Otherwise it asks the data service for the number of unseen
        /// publications and returns 0 if that call throws.
        /// </summary>
        public int CountMessages(bool sendAlert)
        {
            int newResult = 0;
            try
            {
                if (!_countNewFoldersBool)
                    return 0;
                newResult = _dataService.DataServiceGroups.GetPublicationsCountNotSawIt();

                SendCountNewFolders(sendAlert, newResult);

                return newResult;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Pending list operations. The key is the folder type, the folder key and the operation,
        /// so a repeated event for the same folder and operation is stored once. The value is the
        /// folder key that UpdateLoad passes to the handlers.
        /// </summary>
        private Dictionary<(string idTypeGroup, string keyGroup, GroupTypeOperation operation), string> _listToUpdate = new Dictionary<(string idTypeGroup, string keyGroup, GroupTypeOperation operation), string>();
        /// <summary>
        /// Pending profile changes for the Pubs list. The key joins type, group key and contact
        /// key, and the newest change for a key replaces the older one.
        /// </summary>
        private Dictionary<string, (string, string, string)> _listToUpdateChangeProfile = new Dictionary<string, (string, string, string)>();
        /// <summary>
        /// Pending profile updates for the Pubs list, keyed by profile key; the first entry for a
        /// key is kept.
        /// </summary>
        private Dictionary<string, (string, ProfileTypeOperation)> _listToUpdateProfile = new Dictionary<string, (string, ProfileTypeOperation)>();

        /// <summary>
        /// Key of the Pubs list. A leading "u" matches folders by owner, other keys match by parent
        /// group, and an empty key disables that filter in IsInInbox.
        /// </summary>
        private string _keyPubs = String.Empty;
        // Group Folders
        public GroupFoldersViewModel(IGroup group)
        {
            Group = group;
            Title = group.Name;
            UserProfileParent = null;
            _folderOptionsCommand = new Command(async () => await OptionsFolders());

            // Queues the full load, so folders are read only on the first UpdateLoad after the
            // view becomes visible. Events are subscribed there as well.
            AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);

        }
        /// <summary>
        /// True once the queued Init has been processed and cleared, or when no Init was ever
        /// queued, as in the Pubs constructor with initNow.
        /// </summary>
        public bool IsInit
        {
            get
            {
                return !_listToUpdate.TryGetValue((string.Empty, string.Empty, GroupTypeOperation.Init), out _);
            }
        }
        // Profile Folders
        public GroupFoldersViewModel(UserProfile userProfile)
        {
            Group = null;
            UserProfileParent = userProfile;
            Title = userProfile.Nickname;
            _folderOptionsCommand = new Command(async () => await OptionsFolders());

            AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);
        }

        // Pubs
        public GroupFoldersViewModel(bool initNow, string keyUser)
        {
            Group = null;
            UserProfileParent = null;
            _folderOptionsCommand = null;
            _keyPubs = keyUser;
            // A Pubs key longer than one character that starts with "i" refers to a group. The
            // new-item command then publishes an event into that group rather than opening the
            // new-folder page.
            if (_keyPubs.Length > 1 && _keyPubs.StartsWith("i"))
            {
                Group groupParent = _dataService.DataServiceGroups.GetGroup(_keyPubs);
                _newFolderCommand = new Command(async () => await GroupParams.NewEventPublish(2, groupParent));
            }
            else
                _newFolderCommand = new Command(async () => await NewFolder());

            // With initNow the list is loaded and the events subscribed at once. Otherwise loading
            // waits for the Init entry, and counting is enabled so the hidden list can still
            // report unseen publications.
            if (initNow)
            {
                LoadDataInit();
                OperationInit();
                SubcribedEvents();
            }
            else
            {
                _countNewFoldersBool = true;
                AddListToUpdate(string.Empty, string.Empty, GroupTypeOperation.Init);
                SubcribedEvents();
            }
        }

        /// <summary>
        /// Picks the source by mode: the group's folders, the profile's folders, or the
        /// publications for the Pubs key. A failure shows error "47" and leaves _listInit as it
        /// was.
        /// </summary>
        private void LoadDataInit()
        {
            try
            {
                if (Group != null)
                    _listInit = _dataService.DataServiceGroups.GetFolders(Group.KeyGroup);
                else if (UserProfileParent != null)
                    _listInit = _dataService.DataServiceGroups.GetFoldersPubProfile("Profile", UserProfileParent.Key);
                else
                    _listInit = _dataService.DataServiceGroups.GetPublications(_keyPubs);
            }
            catch (Exception)
            {
                DialogService.MessageSimple(Title, String.Format(AppResources.ErrorMessage, "47"));
            }
        }

        private void OperationInit()
        {
            // Does nothing when no data was read, and also on a second call, because the list is
            // cleared at the end.
            if (_listInit == null)
                return;

            // Icons and date text are set on the calling thread before the items are handed to the
            // main thread.
            foreach (var item in _listInit)
            {
                SetInterfaceFolder(_dataService, item, Group, UserProfileParent);
            }

            // Replaces the whole visible list and recounts new folders in the same pass on the
            // main thread. The finally block always clears the refreshing flag and releases
            // _listInit, even if filling the list throws.
            Device.BeginInvokeOnMainThread(() =>
             {
                 try
                 {
                     IsRefreshing = true;
                     Folders.Clear();
                     int countNewFolders = 0;
                     foreach (Folder item in _listInit)
                     {
                         Folders.Add(item);
                         if (!item.SawIt || item.CountMessagesNew > 0)
                             countNewFolders++;
                     }
                     // The empty-list text differs between the group list and the profile or Pubs
                     // list.
                     if (Group != null)
                         EmptyList = AppResources.FoldersListEmpty;
                     else
                         EmptyList = AppResources.FoldersListEmpty2;

                     SendCountNewFolders(true, countNewFolders);
                 }
                 catch (Exception) { }
                 finally
                 {
                     IsRefreshing = false;
                     _listInit = null;
                 }
             });
           
        }
        
        public override void SubcribedEvents()
        {
            // Every mode listens for group operations. Only the Pubs list, which has neither group
            // nor profile, also listens for profile updates and profile changes.
            MessagingCenter.Subscribe<object, (string idTypeGroup, string keyGroup, GroupTypeOperation operation)>(
              this, "SEND_OperationGroupObj", OperationGroupObj);
            if (Group == null && UserProfileParent == null)
            {
                MessagingCenter.Subscribe<object, (string objContactYou, ProfileTypeOperation operation)>(
                    this, "SEND_OperationProfileObjKey", OperationProfileObj);
                MessagingCenter.Subscribe<object, (string typeGroup, string keyGroup, string keyContactYou)>(
                    this, "SEND_ChangeProfile", ChangeProfile);
            }
        }

        public override void UnsubcribedEvents()
        {
            if (Group != null || UserProfileParent != null)
            {

                MessagingCenter.Unsubscribe<object, (string idTypeGroup, string keyGroup, GroupTypeOperation operation)>(
                this, "SEND_OperationGroupObj");
                if (Group == null && UserProfileParent == null)
                {
                    MessagingCenter.Unsubscribe<object, (string objContactYou, ProfileTypeOperation operation)>(
                        this, "SEND_OperationProfileObjKey");
                    MessagingCenter.Unsubscribe<object, (string typeGroup, string keyGroup, string keyContactYou)>(
                        this, "SEND_ChangeProfile");
                }
            }
        }

        /// <summary>
        /// Adds the operation only if the same type, key and operation is not already pending, so
        /// repeated events collapse into one entry.
        /// </summary>
        private void AddListToUpdate(string idTypeGroup, string keyGroup, GroupTypeOperation operation)
        {
            if (!_listToUpdate.ContainsKey((idTypeGroup, keyGroup, operation)))
                _listToUpdate.Add((idTypeGroup, keyGroup, operation), keyGroup);
        }

        /// <summary>
        /// Applies a changed message count to a listed folder and returns whether the folder is
        /// still listed. Only type "4" folders are handled. A folder not in the list goes through
        /// InsertFolder instead. A folder that no longer passes IsInInbox is removed.
        /// </summary>
        private bool UpdateCountMessage(string idTypeGroup, string keyFolder)
        {
            if (idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                return false;

            Folder folder2 = Folders.Where(f => f.KeyGroup == keyFolder).FirstOrDefault();
            if (folder2 != null)
            {
                Folder folderNew = _dataService.DataServiceGroups.GetFolder(keyFolder);
                if (folderNew == null)
                    return false;
                folder2.CountMessagesNew = folderNew.CountMessagesNew;
                folder2.DateUpdated = folderNew.DateUpdated;

                if (!IsInInbox(folder2))
                {
                    DeleteFolder(idTypeGroup, keyFolder);
                    return false;
                }

                // The Pubs list is ordered by update date, so a folder with a new date is moved to
                // its sorted place and the new-folder count is recomputed.
                if (Group == null && UserProfileParent == null) // Inbox : UpdateList
                {
                    try
                    {
                        int position = GetIndexFolder(folder2, true);
                        int current = Folders.IndexOf(folder2);
                        if (position != current && position >= 0 && current >= 0)
                        {
                            Folders.Remove(folder2);
                            Folders.Insert(position, folder2);
                        }
                        CountNewFoldersMain();
                    }
                    catch (Exception) { }
                }
                return true;
            }
            else
                return InsertFolder(idTypeGroup, keyFolder);
        }

        /// <summary>
        /// Removes the folder with this key, if listed, and recounts. It returns true for any type
        /// "4" request, whether or not a folder was found, and errors during removal are swallowed.
        /// </summary>
        private bool DeleteFolder(string idTypeGroup, string keyFolder)
        {
            if (Folders == null)
                return false;

            if (idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                return false;

            try
            {
                Folder folder2 = Folders.Where(f => f.KeyGroup == keyFolder).FirstOrDefault();
                if (folder2 != null)
                {
                    int position = Folders.IndexOf(folder2);
                    if (position >= 0 && position < Folders.Count)
                    {
                        Folders.RemoveAt(position);
                        CountNewFoldersMain();
                    }
                }
            }
            catch (Exception) { }
            return true;
        }
        /// <summary>
        /// Adds a folder read fresh from the data service. Nothing is added, and false is returned,
        /// when the type is not "4", the folder is unknown, it does not pass IsInInbox, or it is
        /// already listed.
        /// </summary>
        private bool InsertFolder(string idTypeGroup, string keyGroup)
        {
            if (Folders == null)
                return false;

            if (idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                return false;

            Folder folderNew = _dataService.DataServiceGroups.GetFolder(keyGroup);
            if (folderNew == null)
                return false;

            if (!IsInInbox(folderNew))
                return false;

            Folder folder2 = Folders.Where(f => f.KeyGroup == folderNew.KeyGroup).FirstOrDefault();

            if (folder2 != null) // Exist
                return false;

            // The icon and date text must be set before the folder is shown.
            SetInterfaceFolder(_dataService, folderNew, Group, UserProfileParent);
            try
            {
                int position = GetIndexFolder(folderNew, false);
                Folders.Insert(position < 0 ? 0 : position, folderNew);
                // Recounts only when the new folder adds to the new-folder count.
                if (!folderNew.SawIt || folderNew.CountMessagesNew > 0)
                    CountNewFoldersMain();
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Finds where a folder belongs. Group and profile lists sort by OrderFolder, then by name.
        /// The Pubs list sorts by DateUpdated, newest first. With orders 1, 2 and 5 and a new
        /// folder of order 3, the first larger order is at index 2, so 2 is returned.
        /// </summary>
        int GetIndexFolder(Folder folderNew, bool isUpdate)
        {
            int position = -1;
            if (Group != null || UserProfileParent != null)
            {
                for (int i = 0; i < Folders.Count; i++)
                {
                    if (Folders[i].OrderFolder > folderNew.OrderFolder || (Folders[i].OrderFolder == folderNew.OrderFolder && Folders[i].Name.CompareTo(folderNew.Name) >= 0))
                    {
                        position = i;
                        break;
                    }
                }
                // No later item was found, so the folder goes last. When updating, the folder is
                // still in the list and is removed before being inserted again. With 4 items the
                // last valid index after removal is 3, which is Count - 1.
                if (position == -1)
                {
                    if (isUpdate)
                        position = Folders.Count - 1;
                    else
                        position = Folders.Count;
                }
            }
            else
            {
                for (int i = 0; i < Folders.Count; i++)
                {
                    // Stops at the first folder that is not newer, so a folder with the same date
                    // goes before the folders already listed with that date.
                    if (Folders[i].DateUpdated <= folderNew.DateUpdated)
                    {
                        position = i;
                        break;
                    }
                }
                if (position == -1)
                {
                    if (isUpdate)
                        position = Folders.Count - 1;
                    else
                        position = Folders.Count;
                }
            }
            return position;
        }
        /// <summary>
        /// Copies fresh data into the listed folder object itself, so bound views see the change.
        /// It then removes the folder if it no longer passes IsInInbox, or moves it if its sort
        /// position changed. An unlisted folder is ignored and false is returned.
        /// </summary>
        private bool UpdateDataFolder(string idTypeGroup, string keyFolder)
        {
            Folder folder2 = Folders.Where(f => f.KeyGroup == keyFolder).FirstOrDefault();
            if (folder2 != null)
            {
                Folder folderNew = _dataService.DataServiceGroups.GetFolder(keyFolder);
                if (folderNew == null)
                    return false;
                folder2.CopyData(folderNew, true);
                if (!IsInInbox(folderNew))
                {
                    DeleteFolder(idTypeGroup, folderNew.KeyGroup);
                    return false;
                }
                try
                {
                    int position = GetIndexFolder(folder2, true);
                    int current = Folders.IndexOf(folder2);
                    if (position != current && position >= 0 && current >= 0)
                    {
                        Folders.Remove(folder2);
                        Folders.Insert(position, folder2);
                    }
                }
                catch (Exception) { }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Marks a listed type "4" folder as seen and recomputes the new-folder count.
        /// </summary>
        private bool UpdateSawIt(string idTypeGroup, string keyFolder)
        {
            if (idTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                return false;

            Folder folder2 = Folders.Where(f => f.KeyGroup == keyFolder).FirstOrDefault();
            if (folder2 != null)
            {
                folder2.SawIt = true;
                CountNewFoldersMain();
                return true;
            }
            return false;
        }

        private void UpdateLoad()
        {         
            // Queued work stays pending while updates are stopped or the view is hidden. The next
            // time the view becomes visible it is applied.
            if (StopUpdate || !IsVisibleViewModel)
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsRefreshing = true;
                    // Each queued operation is sent to its handler by kind. Init reloads the whole
                    // list. Both message-count kinds use the same refresh.
                    foreach (var operation in _listToUpdate)
                    {
                        switch (operation.Key.operation)
                        {
                            case GroupTypeOperation.Init:
                                LoadDataInit();
                                OperationInit();
                                // Only the Pubs list built without initNow sets
                                // _countNewFoldersBool. That list has already subscribed in its
                                // constructor, so Group and profile lists subscribe here on their
                                // first Init.
                                if (!_countNewFoldersBool)
                                    SubcribedEvents();
                                break;
                            case GroupTypeOperation.Add:
                                InsertFolder(operation.Key.idTypeGroup, operation.Value);
                                break;
                            case GroupTypeOperation.Delete:
                                DeleteFolder(operation.Key.idTypeGroup, operation.Value);
                                break;
                            case GroupTypeOperation.Update:
                                UpdateDataFolder(operation.Key.idTypeGroup, operation.Value);
                                break;
                            case GroupTypeOperation.UpdateCountMessage:
                                UpdateCountMessage(operation.Key.idTypeGroup, operation.Value);
                                break;
                            case GroupTypeOperation.UpdateGroupCountMessage:
                                UpdateCountMessage(operation.Key.idTypeGroup, operation.Value);
                                break;
                            case GroupTypeOperation.SawIt:
                                UpdateSawIt(operation.Key.idTypeGroup, operation.Value);
                                break;
                        }
                    }

                    // Listeners are told that positions may have changed only when at least one
                    // operation was processed. The queue is cleared so the same work is not
                    // repeated.
                    if (_listToUpdate.Count > 0)
                        UpdatePositionEvent?.Invoke(this, null);
                    _listToUpdate.Clear();

                    // Profile changes and profile updates are applied after the folder operations,
                    // and each queue is then emptied.
                    foreach (var operation in _listToUpdateChangeProfile)
                        ChangeProfileUpdateLoad(operation.Value);

                    _listToUpdateChangeProfile.Clear();

                    foreach (var operation in _listToUpdateProfile)
                        OperationProfileObjUpdateLoad(operation.Value);
                    _listToUpdateProfile.Clear();
                }
                catch (Exception ex)
                {
                    IsRefreshing = false;
                    _dataService.AddException("47", ex.Message);
                    DialogService.MessageSimple(Title, String.Format(AppResources.ErrorMessage, "47"));
                }
                finally
                {
                    IsRefreshing = false;
                }
            });           
        }

        /// <summary>
        /// Only type "4" folders are listed. When a pubs key is set, a key starting with "u" must
        /// match the owner and any other key the parent, as GetPublications reads them. The source
        /// then has to match this list's kind: "Pub" for the Pubs list, otherwise the group or
        /// profile key.
        /// </summary>
        private bool IsInInbox(Folder folder)
        {
            // Folders of any type other than "4" never belong to the list.
            if (folder.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                return false;
            if (!String.IsNullOrEmpty(_keyPubs))
            {
                if (_keyPubs.StartsWith("u") && folder.Owner != _keyPubs)
                    return false;
                if (!_keyPubs.StartsWith("u") && folder.KeyGroupParent != _keyPubs)
                    return false;
            }

            if (Group == null && UserProfileParent == null)
                return folder.IdTypeGroupSource == "Pub";
            else if (Group != null)
                return Group.KeyGroup == folder.KeyGroupSource;
            else
                return UserProfileParent != null && UserProfileParent.Key == folder.KeyGroupSource;
        }
        /// <summary>
        /// While visible, an operation is queued and applied at once. While hidden, the unseen
        /// count is refreshed and the operation is queued only if the first load is done. Before
        /// that, the pending Init reads the whole list anyway.
        /// </summary>
        private void OperationGroupObj(object objDb, (string idTypeGroup, string keyGroup, GroupTypeOperation operation) groupNew)
        {
            if (IsVisibleViewModel)
            {
                AddListToUpdate(groupNew.idTypeGroup, groupNew.keyGroup, groupNew.operation);
                UpdateLoad();
            }
            else
            {
                CountMessages(true);
                if (IsInit)
                    AddListToUpdate(groupNew.idTypeGroup, groupNew.keyGroup, groupNew.operation);
            }
        }

        /// <summary>
        /// Opens the selected item only when it is present; it is passed on as a Folder.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            if (SelectedItem != null)
                await SelectedItemActionFolder(SelectedItem as Folder);
        }

        /// <summary>
        /// Sets the folder as the current group in the shell and then navigates to the publication
        /// page.
        /// </summary>
        public static async Task SelectedItemActionFolder(Folder folder)
        {
            AppShellViewModel.SetGroup(folder.IdTypeGroup, folder.KeyGroup, String.Empty);
            await Shell.Current.GoToAsync("FolderPubPage");
        }

        /// <summary>
        /// Sets the folder's photo and short date text. In the Pubs list it also sets the icon and
        /// type from the folder's source. A cached source is reused. Otherwise the source is loaded
        /// and cached. A source that is not found leaves the folder without a source icon and adds
        /// nothing to the cache.
        /// </summary>
        public static void SetInterfaceFolder(IDataService ds, Folder item, IGroup parent, UserProfile parentProfile)
        {
            item.AssignPhotoGroupLocal(false);
            item.DateLastMessageText = DateText.ToTextDateShort(item.DateUpdated);

            if (parent == null && parentProfile == null) // Inbox
            {
                // The type with subtype starts as the source type. For tasks it becomes the task's
                // type id, an underscore, and the TypeWF value.
                item.IdTypeGroupWithSubType = item.IdTypeGroupSource;
                if (_cachedGroupsTitle.TryGetValue(item.KeyGroupSource, out var valueKey))
                {
                    if (valueKey.Item1 == "Profile")
                    {
                        UserProfile up = valueKey.Item2 as UserProfile;
                        item.ImageGroupLocal = String.Empty;
                        item.ImageGroupLocal = up.PhotoUserLocal;
                        item.IconTypeTask = string.Empty;
                    }
                    else if (valueKey.Item1 == "Pub")
                    {
                        UserProfile up = valueKey.Item2 as UserProfile;
                        item.ImageGroupLocal = String.Empty;
                        item.ImageGroupLocal = up.PhotoUserLocal;
                        item.IconTypeTask = string.Empty;
                    }
                    else if (valueKey.Item1 == "3")
                    {
                        TaskObj task = valueKey.Item2 as TaskObj;
                        item.IdTypeGroupWithSubType = task.IdTypeGroup + "_" + task.TypeWF.ToString();
                        item.ImageGroupLocal = String.Empty;
                        item.IconTypeTask = TypeGroupViewModel.GetIconTask(task);
                    }
                    else
                    {
                        IGroup group = valueKey.Item2 as IGroup;
                        item.IconTypeTask = string.Empty;
                        item.ImageGroupLocal = group.PhotoGroupLocal;
                    }

                }
                else
                {
                    // Profile and Pub sources both show the user's photo. They are cached under
                    // their own kind, so a later cache hit takes the matching branch.
                    if (item.IdTypeGroupSource == "Profile")
                    {
                        UserProfile up = ds.DataServiceUserProfile.GetUserProfile(item.KeyGroupSource);
                        if (up != null)
                        {
                            up.AssignPhotoUserLocal(false);
                            item.ImageGroupLocal = String.Empty;
                            item.ImageGroupLocal = up.PhotoUserLocal;
                            item.IconTypeTask = string.Empty;
                            _cachedGroupsTitle.Add(up.Key, ("Profile", up));
                        }
                    }
                    else if (item.IdTypeGroupSource == "Pub")
                    {
                        UserProfile up = ds.DataServiceUserProfile.GetUserProfile(item.KeyGroupSource);
                        if (up != null)
                        {
                            up.AssignPhotoUserLocal(false);
                            item.ImageGroupLocal = String.Empty;
                            item.ImageGroupLocal = up.PhotoUserLocal;
                            item.IconTypeTask = string.Empty;
                            _cachedGroupsTitle.Add(up.Key, ("Pub", up));
                        }
                    }
                    else
                    {
                        // Any other source type is looked up as a group. Tasks get a task icon and
                        // no image. Contact groups get their data filled before the photo is
                        // assigned.
                        IGroup group = ds.DataServiceGroups.GetIGroup(item.IdTypeGroupSource, item.KeyGroupSource);
                        if (group != null)
                        {
                            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                            {
                                item.IdTypeGroupWithSubType = group.IdTypeGroup + "_" + (group as TaskObj).TypeWF.ToString();
                                item.ImageGroupLocal = String.Empty;
                                item.IconTypeTask = TypeGroupViewModel.GetIconTask(group as TaskObj);
                                _cachedGroupsTitle.Add(group.KeyGroup, (group.IdTypeGroup, group));
                            }
                            else
                            {
                                if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                                    (group as GroupDialog2).SetData(ds);
                                group.AssignPhotoGroupLocal(false);
                                item.IconTypeTask = string.Empty;
                                item.ImageGroupLocal = group.PhotoGroupLocal;
                                _cachedGroupsTitle.Add(group.KeyGroup, (group.IdTypeGroup, group));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only profile updates are kept, and only for the Pubs list, which alone subscribes to
        /// this message. The update is queued by profile key and applied at once if the view is
        /// visible.
        /// </summary>
        private void OperationProfileObj(object objDb, (string objContactYou, ProfileTypeOperation operation) profileNew)
        {
            if (profileNew.operation != ProfileTypeOperation.Update || Folders == null)
                return;
            if (!_listToUpdateProfile.TryGetValue(profileNew.objContactYou, out _))
                _listToUpdateProfile.Add(profileNew.objContactYou, profileNew);
            if (IsVisibleViewModel)
                UpdateLoad();
        }
        /// <summary>
        /// Reloads the profile, replaces its cache entry under the "Profile" kind, and gives every
        /// listed folder sourced from that profile the new photo. The list is copied first so the
        /// loop does not run over a collection whose items it is changing.
        /// </summary>
        private void OperationProfileObjUpdateLoad((string objContactYou, ProfileTypeOperation operation) profileNew)
        {
            UserProfile profileObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.objContactYou);
            if (profileObj != null && profileNew.operation == ProfileTypeOperation.Update)
            {
                profileObj.AssignPhotoUserLocal(false);
                if (_cachedGroupsTitle.TryGetValue(profileObj.Key, out var _))
                    _cachedGroupsTitle.Remove(profileObj.Key);
                _cachedGroupsTitle.Add(profileObj.Key, ("Profile", profileObj));
                foreach (var folder in Folders.Where(f => f.KeyGroupSource == profileObj.Key).ToList())
                {
                    folder.ImageGroupLocal = String.Empty;
                    folder.ImageGroupLocal = profileObj.PhotoUserLocal;
                    folder.IconTypeTask = string.Empty;
                }
            }
        }

        /// <summary>
        /// Recreates an empty export directory under the app data folder, deleting any earlier
        /// contents. A new export therefore does not pick up files from an earlier one.
        /// </summary>
        private static string DirectoryPrint()
        {
            string fileName = Path.Combine(FileSystem.AppDataDirectory, nameof(PRINT_FOLDERS));
            if (Directory.Exists(fileName))
                Directory.Delete(fileName, true);
            Directory.CreateDirectory(fileName);
            return fileName;
        }

        /// <summary>
        /// Exports every listed folder into one zip after the user picks the only option and
        /// confirms. Only group and profile lists have a name for the zip, so the Pubs list returns
        /// without exporting. Each folder gets its own subdirectory, and the names already used are
        /// shared through fileFolders. Any failure, including a zip path that already exists, shows
        /// error "111".
        /// </summary>
        public async Task OptionsFolders()
        {
            try
            {
                List<string> listOptions = new List<string>();
                listOptions.Add(AppResources.FolderPrintAll);

                var action = await DialogService.MessageActionSheetAsync(Title, listOptions.ToArray());
                if ((action != AppResources.FolderPrintAll)
                    )
                    return;

                if (!await DialogService.MessageQuestionYesNo(Title, AppResources.FoldersPrintQuestion))
                    return;

                string zipFile;
                if (Group != null)
                    zipFile = await GroupNewViewModel.GetDirExportFileSystem("Pelican" + Group.Name.Replace(" ", "") + $"{DateTime.Today: yyyyMMdd}" + ".zip");
                else if (UserProfileParent != null)
                    zipFile = await GroupNewViewModel.GetDirExportFileSystem("Pelican" + UserProfileParent.Description.Replace(" ", "") + $"{DateTime.Today: yyyyMMdd}" + ".zip");
                else
                    return;

                string tempDirectory = DirectoryPrint();

                List<string> fileFolders = new List<string>();

                foreach (Folder item in Folders)
                {
                    PrintFolder(_dataService, item, ref fileFolders, tempDirectory);
                }
                ZipFile.CreateFromDirectory(tempDirectory, zipFile);

                DialogService.MessageSimple(Title, String.Format(AppResources.FolderZipSuccessful, Path.GetFileName(zipFile)));
            }
            catch (Exception)
            {
                DialogService.MessageSimple("Pelican", String.Format(AppResources.ErrorMessage, "111"));
            }
        }
        /// <summary>
        /// Exports a single folder after confirmation. The zip is named from the folder name
        /// without spaces and its update date. It uses the same temporary directory and the same
        /// error "111" as the full export.
        /// </summary>
        public static async Task PrintFolder(IDataService ds, Folder folder)
        {
            try
            {
                if (!await DialogService.MessageQuestionYesNo(folder.Name, AppResources.FolderPrintQuestion))
                    return;

                string zipFile;
                zipFile = await GroupNewViewModel.GetDirExportFileSystem("Pelican" + folder.Name.Replace(" ", "") + $"{folder.DateUpdated: yyyyMMdd}" + ".zip");

                string tempDirectory = DirectoryPrint();

                List<string> fileFolders = new List<string>();

                PrintFolder(ds, folder, ref fileFolders, tempDirectory);

                ZipFile.CreateFromDirectory(tempDirectory, zipFile);

                DialogService.MessageSimple(folder.Name, String.Format(AppResources.FolderZipSuccessful, Path.GetFileName(zipFile)));

            }
            catch (Exception)
            {
                DialogService.MessageSimple("Pelican", String.Format(AppResources.ErrorMessage, "111"));
            }
        }

        /// <summary>
        /// Writes one folder into its own subdirectory. The name is the order padded to two digits
        /// plus the name without spaces. Order 3 and "My  Notes" give "03_MyNotes". A second folder
        /// with the same name gets "03_MyNotes_1", then "_2". The name is added to dirFolders so
        /// later folders in the same export avoid it.
        /// </summary>
        public static void PrintFolder(IDataService ds, Folder item, ref List<string> dirFolders, string dirPrint)
        {
            string name;
            if (item.OrderFolder < 10)
                name = "0" + item.OrderFolder.ToString();
            else
                name = item.OrderFolder.ToString();

            name = name + "_" + item.Name.Replace("  ", "").Replace(" ", "");
            string nameSize = name;
            int ii = 0;
            while (dirFolders.Contains(nameSize))
            {
                ii++;
                nameSize = name + "_" + ii.ToString();
            }
            dirFolders.Add(nameSize);

            string dirFolder = Path.Combine(dirPrint, nameSize);
            Directory.CreateDirectory(dirFolder);

            // Files starting with "00_" hold the folder's description and comments, so they sort
            // ahead of the numbered item files.
            StreamWriter sw = File.CreateText(Path.Combine(dirFolder, "00_Description.txt"));
            sw.WriteLine(item.Name);
            sw.WriteLine(string.Empty);
            sw.WriteLine(item.Description);
            sw.Close();

           List<FolderItem> items;
            // An empty item JSON exports no items; otherwise the items are read from the JSON and
            // written in their Order sequence.
            if (String.IsNullOrEmpty(item.JsonItems))
                items = new List<FolderItem>();
            else
                items = JsonConvert.DeserializeObject<List<FolderItem>>(item.JsonItems);
            int m = 0;

            foreach (var @as in items.OrderBy(@as => @as.Order))
            {
                // m numbers the exported items 01, 02 and so on, in export order, so file names
                // keep that order. Text items become a .txt file named from m and the item's
                // OrderItem.
                m++;
                if (@as.TypeItem == FolderItemEnum.GetFolderItemTextId())
                {
                    StreamWriter swm = File.CreateText(Path.Combine(dirFolder, String.Format("{0:D2}", m) + "_" + @as.OrderItem.ToString() + ".txt"));
                    swm.WriteLine(@as.ItemSource);
                    swm.Close();
                }
                else if (@as.TypeItem == FolderItemEnum.GetFolderItemLocationId())
                {
                    // Location items are written as text: the message body, then latitude,
                    // longitude and distance with their labels.
                    LocationPelican location = new LocationPelican();
                    location.InitLocation(@as.ItemSourceComplement);

                    StreamWriter swm = File.CreateText(Path.Combine(dirFolder, String.Format("{0:D2}", m) + "_" + @as.OrderItem.ToString() + ".txt"));
                    var body = LocationPelican.GetBodyMessage(@as.ItemSourceComplement);
                    swm.WriteLine(body.Item1 + Environment.NewLine + body.Item2);
                    swm.WriteLine(AppResources.LocationLatitude + ": " + location.Latitude);
                    swm.WriteLine(AppResources.LocationLongitude + ": " + location.Longitude);
                    swm.WriteLine($"{AppResources.LocationDistance}: {location.Distance}");
                    swm.Close();
                }
                else if (@as.HasFileContent())
                {
                    // Items with file content are copied from the folder's local image directory
                    // and overwrite any file of the same name.
                    @as.ItemSourceLocal = Path.Combine(GroupNewViewModel.DirectoryImagesFolder(item.KeyGroup), @as.ItemSource);
                    File.Copy(@as.ItemSourceLocal, Path.Combine(dirFolder, String.Format("{0:D2}", m) + "_" + @as.ItemSource), true);

                }
            }

            StreamWriter sw2 = File.CreateText(Path.Combine(dirFolder, "00_Comments.txt"));
            // Up to 1000 messages are read, and only text messages are written, one line each, as
            // author description, a dash and the body. Found authors are cached for this export.
            // An author that is not found is written as "?" and looked up again on the next
            // message.
            List<Message> messages = ds.DataServiceMessages.GetMessages(item.KeyGroup, 1000, 0);
            Dictionary<string, UserProfile> _listUserProfile = new Dictionary<string, UserProfile>();
            foreach (var messageItem in messages)
            {
                if (messageItem.TypeMessage == MessageEnum.Text)
                {
                    UserProfile userProfile;
                    string text=string.Empty;
                    if (!_listUserProfile.TryGetValue(messageItem.KeyUserAuthor, out userProfile))
                    {
                        userProfile = ds.GetMemberUserProfile(messageItem.KeyMembers, messageItem.KeyUserAuthor);
                        if (userProfile != null)
                        {
                            _listUserProfile.Add(messageItem.KeyUserAuthor, userProfile);
                            text = userProfile.Description + " - " + messageItem.Body;
                        }
                        else
                        {
                            text = "? - " + messageItem.Body;
                        }
                    }
                    else
                    {
                        text = userProfile.Description + " - " + messageItem.Body;
                    }

                    sw2.WriteLine(text);
                }
            }
            sw2.Close();
        }

        /// <summary>
        /// Opens the page for a new publication folder, with the shell's group set to an empty
        /// "Pub" key and its close count set to 1.
        /// </summary>
        private async Task NewFolder()
        {
            AppShellViewModel.SetCountClose(1);
            AppShellViewModel.SetGroup("Pub", String.Empty, String.Empty);
            await Shell.Current.GoToAsync("FolderEditionPubPage");
        }

        /// <summary>
        /// Ignores changes with any empty part, and only the Pubs list receives them. The three
        /// parts form the queue key, and a repeated change replaces the pending one. It is applied
        /// at once when the view is visible.
        /// </summary>
        private void ChangeProfile(object objDb, (string typeGroup, string keyGroup, string keyContactYou) profileNew)
        {
            if (Folders == null)
                return;

            if (String.IsNullOrEmpty(profileNew.typeGroup) || String.IsNullOrEmpty(profileNew.keyGroup) || String.IsNullOrEmpty(profileNew.keyContactYou))
                return;

            string key = profileNew.typeGroup + "_" + profileNew.keyGroup + "_" + profileNew.keyContactYou;

            if (!_listToUpdateChangeProfile.TryGetValue(key, out _))
                _listToUpdateChangeProfile.Add(key, profileNew);
            else
                _listToUpdateChangeProfile[key] = profileNew;

            if (IsVisibleViewModel)
                UpdateLoad();
        }

        /// <summary>
        /// Reloads the contact's profile, replaces its cache entry under the "Pub" kind, and
        /// updates the photo on every listed folder whose KeyMembers equals the change's type
        /// value. The list is copied before the loop.
        /// </summary>
        private void ChangeProfileUpdateLoad((string typeGroup, string keyGroup, string keyContactYou) profileNew)
        {
            UserProfile groupObj = _dataService.DataServiceUserProfile.GetUserProfile(profileNew.keyContactYou);

            if (groupObj == null)
                return;

            groupObj.AssignPhotoUserLocal(false);

            if (_cachedGroupsTitle.TryGetValue(groupObj.Key, out var _))
                _cachedGroupsTitle.Remove(groupObj.Key);
            _cachedGroupsTitle.Add(groupObj.Key, ("Pub", groupObj));
            foreach (var folder in Folders.Where(f => f.KeyMembers == profileNew.typeGroup).ToList())
            {
                folder.ImageGroupLocal = String.Empty;
                folder.ImageGroupLocal = groupObj.PhotoUserLocal;
                folder.IconTypeTask = string.Empty;
            }

        }

        /// <summary>
        /// Measured once and then reused. The shorter screen side is divided by the density, so the
        /// value stays the same when the device is rotated. A portrait screen 1080 px wide with
        /// density 2.75 gives about 392.7.
        /// </summary>
        public static double WidthWindow
        {
            get
            {
                if (_widthWindow == 0)
                {
                    DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                    double density = DeviceDisplay.MainDisplayInfo.Density;
                    if (mainDisplayInfo.Width > mainDisplayInfo.Height)
                        _widthWindow = mainDisplayInfo.Height / density;
                    else
                        _widthWindow = mainDisplayInfo.Width / density;
                }
                return _widthWindow;
            }
        }


        /// <summary>
        /// Three columns when the shorter side is over 600 units, otherwise two. The result is
        /// fixed for the life of the app, so 392.7 always yields 2.
        /// </summary>
        public static int GetCountColumns()
        {
            if (_countColumns > 0)
                return _countColumns;

            if (WidthWindow > 600)
                _countColumns = 3;
            else
                _countColumns = 2;
            return _countColumns;
        }
    }
}
