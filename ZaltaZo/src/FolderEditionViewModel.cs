/*
 * Backs the page that creates, edits or shows a folder or publication built from an ordered list
 * of FolderItem entries: images, documents, audio, text and locations. Either constructor runs
 * Init. Init works out from Folder and the shell parameter objects whether an existing folder is
 * being opened or a new one prepared, sets titles and commands according to IsReadOnly, and
 * returns the items decoded from Folder.JsonItems. LoadDataInit then puts those items into
 * ItemsList on the main thread. Edits arrive through the commands, MessagingCenter messages and
 * SaveLocation; each one changes ItemsList and sets _imagesChanged. SaveGroup renumbers the kept
 * items, serializes them back into JsonItems, creates or updates the folder through
 * GroupNewViewModel, deletes queued files, navigates back and syncs.
 */
using Newtonsoft.Json;
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZaltaZo
{
    public class FolderEditionViewModel : FolderCommentsViewModel, ILocationConnect
    {
        #region Declarations
        /// <summary>
        /// Limit checked by IsValid against ItemsList.Count: 20 items pass and 21 items fail with
        /// the FolderCountMax message.
        /// </summary>
        public const int COUNT_MAX_ITEMS = 20;
        /// <summary>
        /// Message name sent by OperationGroupObj after Folder has been refreshed from the local
        /// store.
        /// </summary>
        public const string SEND_UPDATE_IMAGES = "Send_Update_Images";
        /// <summary>
        /// Read once when the view model is built; CloseFolder pops a second page when the value is
        /// greater than 1.
        /// </summary>
        private int _countClosePages = AppShellViewModel.GetCountClose();
        /// <summary>
        /// Full local paths of file-backed items removed while editing a folder that is already
        /// saved. Init clears the list, and SaveGroup deletes the files only after a successful
        /// update.
        /// </summary>
        private List<string> _listFileToDelete = new List<string>();
        /// <summary>
        /// Which commands exist depends on the mode chosen in Init. Save, add, delete and next are
        /// created only when not read-only. Edit folder and edit contacts are created only when
        /// read-only and CanEdit is true. Comments and chat are created only when read-only. Any
        /// command not created stays null.
        /// </summary>
        protected Command _saveCommand;
        protected Command _addItemsCommand;
        protected Command _deleteCommand;
        private Command _editFolderCommand;
        private Command _editContactsCommand;
        private Command _viewCommentsCommand;
        private Command _personChatCommand;
        private Command _nextCommand;

        /// <summary>
        /// Created in both modes, so tapping an item's label works whether or not the folder is
        /// editable.
        /// </summary>
        protected Command _labelCommand;

        /// <summary>
        /// Raised with the newly appended FolderItem as sender and null args by UpdateTextItem,
        /// AddAttachment and SaveLocation.
        /// </summary>
        public event EventHandler ItemAddedEvent;
        /// <summary>
        /// The sender is the boxed step number, 1 or 2, that NextStep has just switched to.
        /// </summary>
        public event EventHandler PageChangedEvent;

        #endregion Declarations

        #region Properties
        public System.Windows.Input.ICommand SaveCommand
        {
            get { return _saveCommand; }
        }
        public System.Windows.Input.ICommand AddItemsCommand
        {
            get { return _addItemsCommand; }
        }
        public System.Windows.Input.ICommand DeleteCommand
        {
            get { return _deleteCommand; }
        }
        public System.Windows.Input.ICommand EditFolderCommand
        {
            get { return _editFolderCommand; }
        }
        public System.Windows.Input.ICommand EditContactsCommand
        {
            get { return _editContactsCommand; }
        }
        public System.Windows.Input.ICommand ViewCommentsCommand
        {
            get { return _viewCommentsCommand; }
        }
        public System.Windows.Input.ICommand PersonChatCommand
        {
            get { return _personChatCommand; }
        }
        public System.Windows.Input.ICommand NextCommand
        {
            get { return _nextCommand; }
        }
        public System.Windows.Input.ICommand LabelCommand
        {
            get { return _labelCommand; }
        }
        /// <summary>
        /// Assigned only by Init, and only for an existing folder opened read-only.
        /// </summary>
        public bool CanEdit { get; set; }
        private int _countItems;
        /// <summary>
        /// Tracked apart from ItemsList.Count. It starts from the decoded item count (0 for a new
        /// folder) and moves by one for each add or delete.
        /// </summary>
        public int CountItems
        {
            get { return _countItems; }
            set { SetPropertyInterface(ref _countItems, value); }
        }
        /// <summary>
        /// Returns one of two glyph strings, chosen only by IsReadOnly.
        /// </summary>
        public string ImageEmpty
        {
            get { return IsReadOnly ? "\uF2E9" : "\uF87B"; }
        }
        /// <summary>
        /// Set by every list change: adding, deleting, reordering, a new text item and a location
        /// update. CanExit and SaveGroup read it together with Folder.ThereWereChanges. SetExit and
        /// Init reset it.
        /// </summary>
        private bool _imagesChanged = false;

        /// <summary>
        /// Cache for IsAdminCurrentUser, filled on the first read made while a Folder exists.
        /// Nothing in this class resets it afterwards, so later changes to Folder do not change the
        /// answer.
        /// </summary>
        private bool? _isAdminCurrentUser;
        public bool IsAdminCurrentUser
        {
            get
            {
                // A missing Folder gives false without filling the cache, so a later read can
                // still compute the real value.
                if (this.Folder == null)
                {
                    return false;
                }
                if (!_isAdminCurrentUser.HasValue)
                {
                    // Folders whose source is a contact group give false for every user.
                    if (this.Folder.IdTypeGroupSource == GroupBaseObj.TYPEGROUP_CONTACT)
                    {
                        _isAdminCurrentUser = false;
                    }
                    else if (this.Folder.IdTypeGroupSource == "Profile" || this.Folder.IdTypeGroupSource == "Pub")
                    {
                        // For profile and publication folders, only the user whose KeyUser matches
                        // the parent profile counts as admin; with no parent profile the result is
                        // false.
                        if (this.Folder.UserProfileParent != null)
                        {
                            _isAdminCurrentUser = this.Folder.UserProfileParent.KeyUser == _dataService.CurrentUser.KeyUser;
                        }
                        else
                        {
                            _isAdminCurrentUser = false;
                        }
                    }
                    else
                    {
                        // Any other source looks up the current user among the folder's members by
                        // KeyMembers; a missing member gives false, otherwise the member's IsAdmin
                        // flag.
                        GroupMember member = _dataService.DataServiceGroups.GetGroupMember(this.Folder.KeyMembers, _dataService.CurrentUser.KeyUser);
                        if (member != null)
                        {
                            _isAdminCurrentUser = member.IsAdmin;
                        }
                        else
                        {
                            _isAdminCurrentUser = false;
                        }
                    }
                }
                return _isAdminCurrentUser.Value;
            }
        }
        private string _imageTitle = string.Empty;
        public string ImageTitle
        {
            get { return _imageTitle; }
            set { SetPropertyInterface(ref _imageTitle, value); }
        }
        private string _iconTypeTask = string.Empty;
        public string IconTypeTask
        {
            get { return _iconTypeTask; }
            set { SetPropertyInterface(ref _iconTypeTask, value); }
        }
        private string _dateUpdateText = string.Empty;
        public string DateUpdateText
        {
            get { return _dateUpdateText; }
            set { SetPropertyInterface(ref _dateUpdateText, value); }
        }
        private bool _isStep1 = true;
        public bool IsStep1
        {
            get { return _isStep1; }
            set { SetPropertyInterface(ref _isStep1, value); }
        }
        private bool _canWriteContacts = true;
        public bool CanWriteContacts
        {
            get { return _canWriteContacts; }
            set { SetPropertyInterface(ref _canWriteContacts, value); }
        }

        private int _typeGroup = 1;
        /// <summary>
        /// Set by Init for existing folders whose source is "Pub" and for new publications.
        /// </summary>
        public bool IsPublication { get; set; }
        /// <summary>
        /// Created only on the new-publication path of Init. It stays null otherwise, which is why
        /// SubcribedEvents, UnsubcribedEvents and SaveGroup check it before use.
        /// </summary>
        public ParamsGeneral Params { get; set; }

        //Item Drag & Drop 
        public System.Windows.Input.ICommand ItemDragged { get; set; }
        public System.Windows.Input.ICommand ItemDraggedOver { get; set; }
        public System.Windows.Input.ICommand ItemDragLeave { get; set; }
        public System.Windows.Input.ICommand ItemDropped { get; set; }

        /// <summary>
        /// The list the page shows. Items are matched by OrderItem, not by position, in delete,
        /// text update, location update and drag handling.
        /// </summary>
        public ObservableCollection<FolderItem> ItemsList { get; set; } = new ObservableCollection<FolderItem>();
        public string ButtonAction { get; set; } = string.Empty;

        #endregion Properties
        #region Constructor
        /// <summary>
        /// Passes an empty key and false to the base, so it always opens in edit mode.
        /// </summary>
        public FolderEditionViewModel() : base(string.Empty, false)
        {
            IsReadOnly = false;
            List<FolderItem> listToLoad = Init();
            if (listToLoad != null)
            {
                LoadDataInit(listToLoad);
            }
        }
        /// <summary>
        /// IsReadOnly is assigned before Init because Init, and the subscriptions it makes, branch
        /// on it.
        /// </summary>
        public FolderEditionViewModel(string keyGroup, bool isReadOnly) : base(keyGroup, isReadOnly)
        {
            IsReadOnly = isReadOnly;
            List<FolderItem> listToLoad = Init();
            if (listToLoad != null)
            {
                LoadDataInit(listToLoad);
            }
        }
        /// <summary>
        /// Prepares state and returns the items to show. An existing folder (Folder with a
        /// KeyGroup) is decoded from JsonItems. Otherwise a new folder is parented from the shell
        /// parameter objects and the list is empty. The new-folder path writes to this.Folder, so
        /// it expects a Folder object to exist already.
        /// </summary>
        private List<FolderItem> Init()
        {
            List<FolderItem> listToLoad = null;
            // Starts each instance with no pending deletions and an emptied temp directory, the
            // directory AddAttachment copies documents and audio into.
            _listFileToDelete.Clear();
            GroupNewViewModel.ClearDirectoryTemp();
            if (this.Folder != null && !string.IsNullOrEmpty(this.Folder.KeyGroup))
            {
                // Profile and publication folders take their title and image from the parent
                // profile and show no task icon.
                if (this.Folder.IdTypeGroupSource == "Profile" || this.Folder.IdTypeGroupSource == "Pub")
                {
                    Title = this.Folder.UserProfileParent.Nickname;
                    ImageTitle = this.Folder.UserProfileParent.PhotoUserLocal;
                    IconTypeTask = string.Empty;
                    IsPublication = this.Folder.IdTypeGroupSource == "Pub";
                }
                else
                {
                    // Contact groups get SetData on the GroupDialog2 cast before PhotoGroupLocal
                    // is read for the title image.
                    if (this.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
                    {
                        ((GroupDialog2)this.Folder.GroupParent).SetData(_dataService);
                        ImageTitle = this.Folder.GroupParent.PhotoGroupLocal;
                        IconTypeTask = string.Empty;
                    }
                    else if (this.Folder.GroupParent.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        // Task groups show the task icon and clear ImageTitle, so only one of the
                        // two is shown.
                        IconTypeTask = TypeGroupViewModel.GetIconTask(this.Folder.GroupParent as TaskObj);
                        ImageTitle = string.Empty;
                    }
                    else
                    {
                        // AssignPhotoGroupLocal(false) runs before PhotoGroupLocal is read so the
                        // title image uses the assigned local photo.
                        this.Folder.GroupParent.AssignPhotoGroupLocal(false);
                        ImageTitle = this.Folder.GroupParent.PhotoGroupLocal;
                        IconTypeTask = string.Empty;
                    }
                    Title = this.Folder.GroupParent.Name;

                }
                DateUpdateText = DateText.ToTextDateShort(this.Folder.DateUpdated);

                if (IsReadOnly)
                {
                    // Editing is offered only when the folder has not been deleted on the server
                    // and the current user is either admin or the owner. For example, an owner who
                    // is not admin still gets CanEdit true, but not for a deleted folder.
                    CanEdit = !this.Folder.IsDeletedFromServer && (IsAdminCurrentUser || this.Folder.Owner == _dataService.CurrentUser.KeyUser);
                    if (CanEdit)
                    {
                        _editFolderCommand = new Command(async () => await EditFolder());
                        _editContactsCommand = new Command(async () => await EditContacts());
                    }
                    _viewCommentsCommand = new Command(async () => await ViewComments());
                    _personChatCommand = new Command(async () => await PersonChat());
                    // This fills in an empty description with the resource text on the Folder
                    // object itself, and only in read-only mode.
                    if (string.IsNullOrEmpty(this.Folder.Description))
                    {
                        this.Folder.Description = AppResources.FolderDescription;
                    }
                }
                else
                {
                    ButtonAction = AppResources.ButtonSave;
                }

                // An empty JsonItems string means a folder with no items.
                if (string.IsNullOrEmpty(this.Folder.JsonItems))
                {
                    listToLoad = new List<FolderItem>();
                }
                else
                {
                    listToLoad = JsonConvert.DeserializeObject<List<FolderItem>>(this.Folder.JsonItems);
                }
                // CountItems is taken from the decoded list before sorting; sorting does not
                // change the count.
                CountItems = listToLoad.Count;
                // LINQ OrderBy is stable, so items with equal Order keep their JSON order.
                listToLoad = listToLoad.OrderBy(item => item.Order).ToList();
                // File-backed items store only a file name in ItemSource; the local path joins it
                // to the folder's image directory, for example ItemSource "3.jpg" becomes that
                // directory plus "3.jpg".
                var listImages = listToLoad.Where(i => i.HasFileContent());
                foreach (FolderItem item in listImages)
                {
                    item.ItemSourceLocal = Path.Combine(GroupNewViewModel.DirectoryImagesFolder(this.Folder.KeyGroup), item.ItemSource);
                }
                // Location items keep their stored location in ItemSourceComplement;
                // GetBodyMessage turns it into the ItemSource and ItemSourceLocal values used for
                // display.
                var listLocations = listToLoad.Where(i => i.TypeItem == FolderItemEnum.GetFolderItemLocationId());
                foreach (FolderItem item in listLocations)
                {
                    (string, string) locationData = LocationPelican.GetBodyMessage(item.ItemSourceComplement);
                    item.ItemSource = locationData.Item1;
                    item.ItemSourceLocal = locationData.Item2;
                }
                // The first open marks the folder as seen, stores that and notifies through
                // UpdateSawItGroupObj; later opens skip this.
                if (!this.Folder.SawIt)
                {
                    this.Folder.SawIt = true;
                    _dataService.DataServiceGroups.UpdateFolder(this.Folder, true);
                    GroupNewViewModel.UpdateSawItGroupObj(this, this.Folder.IdTypeGroup, this.Folder.KeyGroup);
                }
                // Clearing both flags here makes CanExit treat the freshly loaded folder as
                // unchanged, whatever Init assigned above.
                this.Folder.ThereWereChanges = false;
                _imagesChanged = false;
            }
            else
            {
                // New folder: a UserProfile parameter object (matched by type name) makes a
                // profile folder. Any other non-null object is cast to IGroup, which throws if it
                // is not one. A null object makes a new publication.
                object objParent = AppShellViewModel.GetParameterObject();
                if (objParent != null && objParent.GetType().Name == "UserProfile")
                {
                    this.Folder.UserProfileParent = objParent as UserProfile;
                    this.Folder.GroupParent = null;
                    // The new folder is ordered one past the parent's current maximum, for example
                    // 4 becomes 5.
                    this.Folder.OrderFolder = _dataService.DataServiceGroups.GetFoldersMax(this.Folder.UserProfileParent.Key) + 1;
                    Title = AppResources.FolderNew;
                    ButtonAction = AppResources.ButtonCreate + " " + AppResources.Folder;
                }
                else if (objParent != null)
                {
                    this.Folder.GroupParent = (IGroup)objParent;
                    this.Folder.UserProfileParent = null;
                    this.Folder.OrderFolder = _dataService.DataServiceGroups.GetFoldersMax(this.Folder.GroupParent.KeyGroup) + 1;
                    Title = AppResources.FolderNew;
                    ButtonAction = AppResources.ButtonCreate + " " + AppResources.Folder;
                }
                else
                {
                    // New publication: Params starts with a copy of the current user's profile,
                    // and the only member is that profile as the accepted administrator.
                    IsPublication = true;
                    Params = new ParamsGeneral();
                    Params.Init(_dataService, _dataRest, "4", string.Empty, string.Empty, ParamsGeneral.OperationType.Creation);
                    Params.UserProfileSelected.CopyData(_dataService.CurrentUserProfile);
                    Params.UserProfileSelected.IsSelected = "2";
                    Params.Members = new List<GroupMember>();
                    GroupMember member = new GroupMember
                    {
                        Accepted = true,
                        Member = Params.UserProfileSelected,
                        IsAdmin = true,
                        StateAccepted = "2",
                        Role = AppResources.Administrator,
                        IsParticipant = true,
                        IsInformed = false
                    };
                    Params.Members.Add(member);
                    Params.CountMembers = 1;
                    Params.IsProfileVisible = true;
                    Params.IsMembersVisible = true;
                    this.Folder.GroupParent = null;
                    this.Folder.UserProfileParent = null;
                    this.Folder.IdTypeGroupSource = "Pub";
                    this.Folder.OrderFolder = 1;
                    Title = AppResources.PublicationNew;
                    ButtonAction = AppResources.ButtonCreate + " " + AppResources.Publication;
                    // An optional second parameter that is a Group ties the publication to that
                    // group. Then _typeGroup becomes 2, KeyGroupParent is set, profile and member
                    // sections are hidden, contacts may not write, and the description names the
                    // group.
                    Group groupTemp = AppShellViewModel.GetParameterObject2() as Group;
                    if (groupTemp != null)
                    {
                        _typeGroup = 2;
                        this.Folder.KeyGroupParent = groupTemp.KeyGroup;
                        UserProfile adminGroup = _dataService.GetAdminUserProfile(groupTemp.KeyMembers);
                        // When the group's admin profile differs from the current user's, the
                        // selected profile is replaced: Key is cleared and then the admin's data
                        // is copied in.
                        if (adminGroup != null && adminGroup.Key != Params.UserProfileSelected.Key)
                        {
                            Params.UserProfileSelected.Key = string.Empty;
                            Params.UserProfileSelected.CopyData(adminGroup);
                        }
                        Params.IsProfileVisible = false;
                        Params.IsMembersVisible = false;
                        CanWriteContacts = false;
                        this.Folder.Description = AppResources.Subscription + " - " + groupTemp.Name;
                        // For groups that need acceptance, each accepted member other than the
                        // current user is added as a non-admin, not-yet-accepted participant. With
                        // three such members CountMembers becomes 4, counting the admin.
                        if (groupTemp.NeedAcceptance)
                        {
                            foreach (GroupMember item in _dataService.DataServiceGroups.GetGroupMembers(groupTemp.KeyMembers))
                            {
                                if (item.KeyUser != _dataService.CurrentUser.KeyUser && item.Accepted)
                                {
                                    member = new GroupMember
                                    {
                                        Accepted = false,
                                        Member = _dataService.DataServiceUserProfile.GetUserProfile(item.KeyUserProfile),
                                        IsAdmin = false,
                                        StateAccepted = "1",
                                        Role = string.Empty,
                                        IsParticipant = true,
                                        IsInformed = false
                                    };
                                    Params.Members.Add(member);
                                }
                            }
                            Params.CountMembers = Params.Members.Count;
                        }
                    }
                }

                // A new folder starts unchanged and with zero items, so in edit mode LoadDataInit
                // adds nothing.
                this.Folder.ThereWereChanges = false;
                this.Folder.ThereWereChangesLocal = false;
                CountItems = 0;
                listToLoad = new List<FolderItem>();
            }

            // Edit-only commands and drag and drop are wired here, so a read-only page has no
            // save, add, delete or reorder handlers.
            if (!IsReadOnly)
            {
                _saveCommand = new Command(async () => await SaveGroup());
                _addItemsCommand = new Command(async () => await AddItems());
                _deleteCommand = new Command<FolderItem>((item) =>
                {
                    DeleteItem(item);
                });
                _nextCommand = new Command(() => NextStep());
                InitDragDrop();
            }
            _labelCommand = new Command<FolderItem>(async (item) =>
            {
                await LabelTappedItem(item);
            });

            // The subscriptions depend on IsReadOnly and on Params, so this call has to come after
            // both are final.
            SubcribedEvents();
            return listToLoad;
        }

        /// <summary>
        /// Posts the list to the main thread and returns before it is applied, so ItemsList can
        /// still be empty right after the constructor. A non-empty list replaces ItemsList. An
        /// empty list shows the GetFolderFirst placeholder only when read-only, and leaves
        /// ItemsList untouched in edit mode. Exceptions are swallowed.
        /// </summary>
        private void LoadDataInit(List<FolderItem> listToLoad)
        {
            try
            {
                if (listToLoad.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        try
                        {
                            ItemsList.Clear();
                            foreach (FolderItem item in listToLoad)
                            {
                                // ParentView links each item back to this view model before it is
                                // shown.
                                item.ParentView = this;
                                ItemsList.Add(item);
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }));
                }
                else
                {
                    if (IsReadOnly)
                    {
                        Device.BeginInvokeOnMainThread(new Action(() =>
                        {
                            try
                            {
                                ItemsList.Clear();
                                ItemsList.Add(GetFolderFirst());
                            }
                            catch (Exception)
                            {
                            }

                        }));
                    }
                }
            }
            catch
            {
            }
        }


        #endregion Constructor

        #region Methods
        /// <summary>
        /// Edit mode listens for text item changes and library image selection. Read-only mode
        /// listens for export target groups and group operations and also subscribes the parent's
        /// events. Params, when present, subscribes its own.
        /// </summary>
        public override void SubcribedEvents()
        {
            if (!IsReadOnly)
            {
                MessagingCenter.Subscribe<FolderItemTextViewModel, FolderItem>(this, FolderItemTextViewModel.SEND_FOLDERITEMTEXTCHANGE, UpdateTextItem);
                MessagingCenter.Subscribe<LibraryViewModel, string>(this, LibraryViewModel.SEND_IMAGESELECTED, ImageSelected);
            }
            else
            {
                MessagingCenter.Subscribe<IGroupSelectViewModel, List<IGroup>>(this, IGroupSelectViewModel.SEND_GROUPSSLECTED, ExportFolder);
                MessagingCenter.Subscribe<object, (string, string, GroupTypeOperation)>(this, GroupNewViewModel.SEND_OperationGroupObj, OperationGroupObj);
                SubcribedEventsParent();
            }
            if (Params != null)
            {
                Params.SubcribedEvents();
            }
        }

        /// <summary>
        /// Mirrors SubcribedEvents by IsReadOnly. MessagingCenter removes a subscription only for
        /// the same sender type, argument type and message name used to subscribe, so these names
        /// must match the ones used there.
        /// </summary>
        public override void UnsubcribedEvents()
        {
            if (!IsReadOnly)
            {
                MessagingCenter.Unsubscribe<FolderItemTextViewModel, FolderItem>(this, "ChangedFolderItemText");
                MessagingCenter.Unsubscribe<LibraryViewModel, string>(this, "LibraryImageSelected");
            }
            else
            {
                MessagingCenter.Unsubscribe<IGroupSelectViewModel, List<IGroup>>(this, "SEND_GROUPSSELECTED");
                MessagingCenter.Unsubscribe<object, (string, string, GroupTypeOperation)>(this, "SEND_OperationGroupObj");
                UnsubcribedEventsParent();
            }
            if (Params != null)
            {
                Params.UnsubcribedEvents();
            }
        }
        /// <summary>
        /// Reacts only to an Update of this same folder while its page is visible. It reloads the
        /// folder from the store, copies the data into Folder, marks it seen if needed, and sends
        /// SEND_UPDATE_IMAGES. It does not rebuild ItemsList itself.
        /// </summary>
        private void OperationGroupObj(object objDb, (string IdTypeGroup, string KeyGroup, GroupTypeOperation Operation) groupNew)
        {
            if (this.Folder != null && groupNew.Operation == GroupTypeOperation.Update &&
                this.Folder.KeyGroup == groupNew.KeyGroup && IsVisibleViewModel)
            {
                var folderTemp = _dataService.DataServiceGroups.GetFolder(groupNew.KeyGroup);
                // A folder no longer in the store leaves the current data as it is.
                if (folderTemp == null)
                {
                    return;
                }
                this.Folder.CopyData(folderTemp, true);
                if (!this.Folder.SawIt)
                {
                    this.Folder.SawIt = true;
                    _dataService.DataServiceGroups.UpdateFolder(this.Folder, true);
                    GroupNewViewModel.UpdateSawItGroupObj(this, this.Folder.IdTypeGroup, this.Folder.KeyGroup);
                }
                MessagingCenter.Send(this, SEND_UPDATE_IMAGES);
            }
        }
        /// <summary>
        /// Repeats Init's decoding of JsonItems, but rebuilds ItemsList directly on the calling
        /// thread and shows no placeholder when the list is empty.
        /// </summary>
        public void ReloadList()
        {
            List<FolderItem> listToLoad = new List<FolderItem>();
            if (string.IsNullOrEmpty(this.Folder.JsonItems))
            {
                listToLoad = new List<FolderItem>();
            }
            else
            {
                listToLoad = JsonConvert.DeserializeObject<List<FolderItem>>(this.Folder.JsonItems);
            }
            CountItems = listToLoad.Count;
            listToLoad = listToLoad.OrderBy(item => item.Order).ToList();
            var listImages = listToLoad.Where(i => i.HasFileContent());
            foreach (FolderItem item in listImages)
            {
                item.ItemSourceLocal = Path.Combine(GroupNewViewModel.DirectoryImagesFolder(this.Folder.KeyGroup), item.ItemSource);
            }
            var listLocations = listToLoad.Where(i => i.TypeItem == FolderItemEnum.GetFolderItemLocationId());
            foreach (FolderItem item in listLocations)
            {
                (string, string) locationData = LocationPelican.GetBodyMessage(item.ItemSourceComplement);
                item.ItemSource = locationData.Item1;
                item.ItemSourceLocal = locationData.Item2;
            }
            ItemsList.Clear();
            foreach (FolderItem item in listToLoad)
            {
                item.ParentView = this;
                ItemsList.Add(item);
            }
        }
        /// <summary>
        /// Returns an empty string when valid, otherwise the localized message to show; callers
        /// test the result against empty.
        /// </summary>
        private string IsValid()
        {
            if (string.IsNullOrEmpty(this.Folder.Name))
            {
                return string.Format(AppResources.FieldRequired, AppResources.FolderTitle);
            }
            if (ItemsList.Count > COUNT_MAX_ITEMS)
            {
                return string.Format(AppResources.FolderCountMax, COUNT_MAX_ITEMS);
            }
            return string.Empty;
        }
        /// <summary>
        /// Writes the edited list. Items with OrderItem above 0 are renumbered by position and
        /// serialized into JsonItems. The folder is then updated when it has a key, or created when
        /// it has none. An error message from the service keeps the page open; success clears the
        /// change flags, closes the page, notifies and syncs.
        /// </summary>
        private async Task SaveGroup()
        {
            // IsBusy blocks a second save while one is still running.
            if (IsBusy)
            {
                return;
            }
            try
            {
                var strValid = IsValid();
                if (strValid != string.Empty)
                {
                    DialogService.MessageSimple(Title, strValid);
                    return;
                }
                IsBusy = true;
                // The filter drops items with OrderItem 0, which is what the placeholder uses.
                // Order is rewritten from list position so dragging sticks: a list [A (OrderItem
                // 3), B (OrderItem 1)] saves A with Order 0 and B with Order 1.
                var listSelected = ItemsList.Where(fi => fi.OrderItem > 0).ToList();
                int i = 0;
                for (i = 0; i < listSelected.Count; i++)
                {
                    listSelected[i].Order = i;
                }
                this.Folder.JsonItems = JsonConvert.SerializeObject(listSelected);

                // A non-empty KeyGroup means an existing folder; an empty one means a creation.
                if (!string.IsNullOrEmpty(this.Folder.KeyGroup))
                {
                    //Edition
                    if (this.Folder.ThereWereChanges || _imagesChanged)
                    {
                        this.Folder.DateUpdated = DateTime.Now;
                        // When someone other than the owner saves a folder that has a parent
                        // group, ownership moves to the current user. OwnerText comes from the
                        // member's description, or "*" when no member is found.
                        if (this.Folder.Owner != _dataService.CurrentUser.KeyUser && this.Folder.GroupParent != null)
                        {
                            this.Folder.Owner = _dataService.CurrentUser.KeyUser;
                            var member = _dataService.GetMemberUserProfile(this.Folder.KeyMembers, this.Folder.Owner);
                            if (member != null)
                            {
                                this.Folder.OwnerText = member.Description;
                            }
                            else
                            {
                                this.Folder.OwnerText = "*";
                            }
                        }
                        // A non-empty result is an error message. IsBusy is cleared and the page
                        // stays open with its edits.
                        var strResult = await GroupNewViewModel.UpdateFolderAsync(_dataService, this.Folder, _imagesChanged, listSelected);
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            IsBusy = false;
                            DialogService.MessageSimple(Title, strResult);
                            return;
                        }
                        // Files of removed items are deleted only after the update succeeded, except
                        // a file that a saved item now stores under the same name.
                        foreach (var item in _listFileToDelete)
                        {
                            if (File.Exists(item) && !listSelected.Any(fi => fi.HasFileContent() && fi.ItemSource == Path.GetFileName(item)))
                            {
                                File.Delete(item);
                            }
                        }
                        _listFileToDelete.Clear();
                        // Flags are cleared before navigating, so CanExit reports no pending
                        // changes while the page closes.
                        SetExit();
                        await CloseFolder();
                        GroupNewViewModel.UpdateGroupObj(this, this.Folder.IdTypeGroup, this.Folder.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);
                    }
                    else
                    {
                        await CloseFolder();
                    }
                }
                else
                {
                    this.Folder.DateUpdated = DateTime.Now;
                    List<GroupMember> members = null;
                    UserProfile userProfileSelected = null;
                    if (Params != null)
                    {
                        members = Params.Members;
                        userProfileSelected = Params.UserProfileSelected;
                    }
                    // Stored as the inverse of CanWriteContacts, which Init sets to false for
                    // publications tied to a group.
                    this.Folder.OnlyAdminCanWrite = !CanWriteContacts;
                    var strResult = await GroupNewViewModel.CreateFolderAsync(_dataService, this.Folder, this.Folder.GroupParent, this.Folder.UserProfileParent,
                        listSelected, members, userProfileSelected, this.Folder.KeyGroupParent);
                    if (string.IsNullOrEmpty(strResult))
                    {
                        SetExit();
                        await CloseFolder();
                        GroupNewViewModel.AddGroupObj(this, this.Folder.IdTypeGroup, this.Folder.KeyGroup);
                        await _dataRest.SyncAllLocalAsync(false);

                    }
                    else
                    {
                        DialogService.MessageSimple(Title, strResult);
                        // On failure the key is cleared so a retry takes the creation path again.
                        this.Folder.KeyGroup = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception shows the generic error; finally clears IsBusy on every path,
                // including the early validation return.
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "49"));
            }
            finally
            {
                IsBusy = false;
            }
            return;
        }
        /// <summary>
        /// Shows the item-type action sheet and dispatches on the chosen text. Camera photos and
        /// documents are added here through AddAttachment. The library, text, audio and location
        /// choices open other pages or flows, which hand their results back later.
        /// </summary>
        private async Task AddItems()
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                var options = FolderItemEnum.GetOptions();
                var result = await DialogService.MessageActionSheetAsync(AppResources.FolderItemTypeTitle, options);
                // A dismissed sheet gives an empty result and nothing is added.
                if (string.IsNullOrEmpty(result))
                {
                    return;
                }
                List<string> images;
                // A photo from the camera becomes a single image item; a cancelled capture returns
                // an empty path and adds nothing.
                if (result == FolderItemEnum.GetFolderItemImageText())
                {
                    images = null;
                    string strPhoto = await MediaService.TakePhotoAsync();
                    if (!string.IsNullOrEmpty(strPhoto))
                    {
                        images = new List<string>() { strPhoto };
                    }

                    if (images == null)
                    {
                        return;
                    }
                    AddAttachment(images, FolderItemEnum.GetFolderItemImageId(), string.Empty);
                }
                else if (result == FolderItemEnum.GetFolderItemImageLibraryText())
                {
                    // The chosen image comes back through SEND_IMAGESELECTED to ImageSelected.
                    await Shell.Current.GoToAsync("LibraryPage");
                }
                else if (result == FolderItemEnum.GetFolderItemTextText())
                {
                    // A null parameter object tells the text page to create a new item. It returns
                    // with OrderItem 0 through SEND_FOLDERITEMTEXTCHANGE.
                    AppShellViewModel.SetParameterObject(null);
                    AppShellViewModel.SetParameterBool(false);
                    await Shell.Current.GoToAsync("FolderItemTextPage");
                }
                else if (result == FolderItemEnum.GetFolderItemAudioText())
                {
                    // The audio page receives this view model as its parameter object.
                    AppShellViewModel.SetParameterObject(this);
                    await Shell.Current.GoToAsync("RecordAudioPage");
                }
                else if (result == FolderItemEnum.GetFolderItemDocumentText())
                {
                    // A picked document is added like a photo but as a document item, which
                    // AddAttachment copies into the temp directory.
                    images = null;
                    string strPhoto = await MediaService.TakeDocumentAsync();
                    if (!string.IsNullOrEmpty(strPhoto))
                    {
                        images = new List<string>();
                        images.Add(strPhoto);
                    }
                    if (images == null)
                    {
                        return;
                    }
                    AddAttachment(images, FolderItemEnum.GetFolderItemDocumentId(), string.Empty);
                }
                else if (result == FolderItemEnum.GetFolderItemLocationText())
                {
                    // Starts the location flow with no existing data, index -1 and an empty key.
                    await MessageActionsViewModel.LocationAttachmentAsync(this, null, -1, false, string.Empty);
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "51"));
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Handles text items returned from the text page. OrderItem 0 marks a new item: it gets
        /// the next OrderItem, is counted, appended and announced. Any other OrderItem updates the
        /// text of the matching item, and does nothing when no item matches.
        /// </summary>
        private void UpdateTextItem(object objDb, FolderItem itemText)
        {
            if (itemText.OrderItem == 0)
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    try
                    {
                        // The next number is one past the highest OrderItem in the list, for
                        // example 1, 2 and 5 give 6, so numbers stay unique even after deletions.
                        int maxItem = 0;
                        foreach (FolderItem item in ItemsList)
                        {
                            if (maxItem < item.OrderItem)
                            {
                                maxItem = item.OrderItem;
                            }
                        }
                        maxItem += 1;
                        itemText.OrderItem = maxItem;
                        _imagesChanged = true;
                        CountItems += 1;
                        itemText.ParentView = this;
                        ItemsList.Add(itemText);
                        ItemAddedEvent?.Invoke(ItemsList[ItemsList.Count - 1], null);
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            else
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    var itemList = ItemsList.Where(i => i.OrderItem == itemText.OrderItem).FirstOrDefault();
                    if (itemList != null)
                    {
                        itemList.ItemSource = itemText.ItemSource;
                    }
                }));
            }
        }
        /// <summary>
        /// Adds file items on the main thread, numbering them on from the highest OrderItem. Images
        /// keep their source path. Documents and audio are copied into the temp directory under
        /// their OrderItem number, overwriting any file of that name. Exceptions are swallowed.
        /// </summary>
        public void AddAttachment(List<string> images, int typeItemId, string duration)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    List<FolderItem> listSelected = new List<FolderItem>();
                    int maxItem = 0;
                    foreach (FolderItem item in ItemsList)
                    {
                        if (maxItem < item.OrderItem)
                        {
                            maxItem = item.OrderItem;
                        }
                    }
                    foreach (string strImage in images)
                    {
                        maxItem += 1;
                        var fileItem = new FolderItem
                        {
                            OrderItem = maxItem,
                            TypeItem = typeItemId
                        };
                        if (typeItemId == FolderItemEnum.GetFolderItemImageId())
                        {
                            fileItem.ItemSourceLocal = strImage;
                        }
                        else if (typeItemId == FolderItemEnum.GetFolderItemDocumentId())
                        {

                            // With maxItem 4, "/x/report.pdf" becomes OrderItem 5 stored as
                            // "5.pdf", with "report.pdf" kept in ItemSourceComplement. A name with
                            // no dot, or only a leading dot, gets no extension.
                            string originalFilePath = Path.GetFileName(strImage);
                            var separate = originalFilePath.LastIndexOf(".");
                            string extensionFile = string.Empty;
                            if (separate > 0)
                            {
                                extensionFile = originalFilePath.Substring(separate);
                            }
                            string pathSaved = System.IO.Path.Combine(GroupNewViewModel.DirectoryTemp(), fileItem.OrderItem.ToString() + extensionFile);
                            File.Copy(strImage, pathSaved, true);
                            fileItem.ItemSourceLocal = pathSaved;
                            fileItem.ItemSourceComplement = Path.GetFileName(strImage);
                        }
                        else if (typeItemId == FolderItemEnum.GetFolderItemAudioId())
                        {
                            // Audio is stored as OrderItem plus ".wav", and ItemSourceComplement
                            // holds the duration passed in.
                            string pathSaved = System.IO.Path.Combine(GroupNewViewModel.DirectoryTemp(), fileItem.OrderItem.ToString() + ".wav");
                            File.Copy(strImage, pathSaved, true);
                            fileItem.ItemSourceLocal = pathSaved;
                            fileItem.ItemSourceComplement = duration;
                        }
                        listSelected.Add(fileItem);
                    }
                    _imagesChanged = true;
                    // CountItems goes up by the number of items added, for example 1 for a single
                    // photo.
                    CountItems += listSelected.Count;
                    foreach (FolderItem item in listSelected)
                    {
                        item.ParentView = this;
                        ItemsList.Add(item);
                    }
                    // The event fires only when something was actually added, and names the last
                    // appended item.
                    if (ItemsList.Count > 0 && images.Count > 0)
                    {
                        ItemAddedEvent?.Invoke(ItemsList[ItemsList.Count - 1], null);
                    }
                }
                catch (Exception)
                {
                }
            }));
        }
        /// <summary>
        /// Placeholder shown when a read-only folder has no items. Its OrderItem of 0 keeps it out
        /// of saves and exports, which keep only OrderItem above 0.
        /// </summary>
        public FolderItem GetFolderFirst()
        {
            return new FolderItem
            {
                TypeItem = FolderItemEnum.GetFolderItemImageId(),
                OrderItem = 0,
                ParentView = this,
                ItemSourceLocal = "FolderDefault.png"
            };
        }
        /// <summary>
        /// The comments page reads the group set here and gets this view model as its parent page.
        /// </summary>
        private async Task ViewComments()
        {
            AppShellViewModel.SetGroup(this.Folder.IdTypeGroup, this.Folder.KeyGroup, string.Empty);
            AppShellViewModel.SetParameterParentPage(this);
            await Shell.Current.GoToAsync("FolderCommentsPage");
        }

        /// <summary>
        /// Opens a text item's link when the text has one, opens a document directly, and sends any
        /// other item through the base class's selection flow, which ends in SelectedItemAction.
        /// Exceptions are swallowed.
        /// </summary>
        private async Task LabelTappedItem(FolderItem item)
        {
            try
            {
                if (item != null)
                {
                    // HasLink is checked on ItemSourceComplement, while the link opened is
                    // ItemSource.
                    if (item.TypeItem == FolderItemEnum.GetFolderItemTextId() && !string.IsNullOrEmpty(item.ItemSource) &&
                        MessageActionsViewModel.HasLink(item.ItemSourceComplement).Item1)
                    {
                        await MessageActionsViewModel.OpenHyperlink(item.ItemSource, string.Empty);
                    }
                    else if (item.TypeItem == FolderItemEnum.GetFolderItemDocumentId())
                    {
                        await MessageActionsViewModel.OpenDocument(item.ItemSourceLocal, "Pelican");
                    }
                    else
                    {
                        SelectedItem = item;
                        await SelectedActionAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Queues the file for deletion only for a saved folder and a file-backed item with a
        /// stored name. New items have no ItemSource, so their temp copies are not queued. The item
        /// is then removed on the main thread by matching OrderItem.
        /// </summary>
        private void DeleteItem(FolderItem item)
        {
            if (!string.IsNullOrEmpty(this.Folder.KeyGroup) && !string.IsNullOrEmpty(item.ItemSource) && item.HasFileContent())
            {
                _listFileToDelete.Add(item.ItemSourceLocal);
            }
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    var selectedItem = ItemsList.Where(x => x.OrderItem == item.OrderItem).FirstOrDefault();
                    if (selectedItem != null)
                    {
                        ItemsList.Remove(selectedItem);
                        CountItems -= 1;
                        _imagesChanged = true;
                    }
                }
                catch (Exception)
                {
                }
            }));
        }
        /// <summary>
        /// The publication edit page receives this view model as parent and the folder's group
        /// keys.
        /// </summary>
        private async Task EditFolder()
        {
            AppShellViewModel.SetParameterParentPage(this);
            AppShellViewModel.SetGroup(this.Folder.IdTypeGroup, this.Folder.KeyGroup, string.Empty);
            await Shell.Current.GoToAsync("FolderEditionPubPage");
        }
        /// <summary>
        /// The members page gets the folder's group and a null parameter object.
        /// </summary>
        private async Task EditContacts()
        {
            AppShellViewModel.SetGroup(this.Folder.IdTypeGroup, this.Folder.KeyGroup, string.Empty);
            AppShellViewModel.SetParameterObject(null);
            await Shell.Current.GoToAsync("GroupMembersPage");
        }
        /// <summary>
        /// Read-only pages can always be left; an edit page can be left only when neither
        /// Folder.ThereWereChanges nor _imagesChanged is set.
        /// </summary>
        public bool CanExit()
        {
            if (IsReadOnly)
            {
                return true;
            }
            if (this.Folder.ThereWereChanges || _imagesChanged)
            {
                return false;
            }
            return true;
        }
        private void SetExit()
        {
            this.Folder.ThereWereChanges = false;
            _imagesChanged = false;
        }

        /// <summary>
        /// Closes only when the user confirms discarding the changes; the flags are cleared first.
        /// </summary>
        public async Task CanExitQuestion()
        {
            if (await DialogService.MessageDontSaveCancel(Title, AppResources.ExitForm))
            {
                SetExit();
                await CloseFolder();
            }
        }
        /// <summary>
        /// Pops one page, and a second one when _countClosePages is greater than 1, then makes the
        /// parent page's view model visible again.
        /// </summary>
        private async Task CloseFolder()
        {
            await Shell.Current.GoToAsync("..");
            if (_countClosePages > 1)
            {
                await Shell.Current.GoToAsync("..");
            }
            if (this.ParentPage != null)
            {
                this.ParentPage.IsVisibleViewModel = true;
            }
        }
        /// <summary>
        /// Copies an image or document message into the personal folder of the message's group. It
        /// creates that folder when none exists and appends to it otherwise. The result is (type,
        /// key, 0) when nothing was done, 1 after a creation and 2 after an append.
        /// </summary>
        public static async Task<(string IdTypeGroup, string KeyGroup, int Operation)> AddImagePersonalFolder(IDataService ds, Message obj)
        {
            // Only image and document messages with an ImageSource are taken; anything else
            // returns the empty result.
            if ((obj.TypeMessage != MessageEnum.Image && obj.TypeMessage != MessageEnum.Document) || string.IsNullOrEmpty(obj.ImageSource))
            {
                return (string.Empty, string.Empty, 0);
            }
            var folder = ds.DataServiceGroups.FolderExistsPersonal(obj.KeyGroup);
            IGroup group;
            List<FolderItem> listNew;
            if (folder == null)
            {
                group = ds.DataServiceGroups.GetIGroup(obj.IdTypeGroup, obj.KeyGroup);
                if (group == null)
                {
                    return (string.Empty, string.Empty, 0);
                }
                folder = new Folder();
                folder.IdTypeGroup = GroupBaseObj.TYPEGROUP_FOLDER;
                folder.JsonItems = string.Empty;
                folder.IsPersonalGroup = true;
                folder.Name = AppResources.FolderPersonal;
                // A new personal folder gets OrderFolder 99 and a single item numbered 1.
                folder.OrderFolder = 99;
                listNew = new List<FolderItem>();
                listNew.Add(new FolderItem()
                {
                    TypeItem = obj.TypeMessage == MessageEnum.Document ? FolderItemEnum.GetFolderItemDocumentId() : FolderItemEnum.GetFolderItemImageId(),
                    OrderItem = 1,
                    ItemSourceLocal = MessageActionsViewModel.GetPathImage(obj.ImageSource, obj.KeyGroup),
                    ItemSourceComplement = obj.Body
                });
                await GroupNewViewModel.CreateFolder(ds, folder, group, null, listNew, false);
                return (folder.IdTypeGroup, folder.KeyGroup, 1);
            }
            List<FolderItem> listToLoad;
            if (string.IsNullOrEmpty(folder.JsonItems))
            {
                listToLoad = new List<FolderItem>();
            }
            else
            {
                listToLoad = JsonConvert.DeserializeObject<List<FolderItem>>(folder.JsonItems);
            }
            // The new item's OrderItem and Order each go one past the highest found. For items
            // with OrderItem 1 and 3 and Order 0 and 2, it gets OrderItem 4 and Order 3.
            int maxOrderItem = 0;
            int maxOrder = 0;
            var directoryImages = GroupNewViewModel.DirectoryImagesFolder(folder.KeyGroup);
            foreach (FolderItem item in listToLoad)
            {
                if (maxOrderItem < item.OrderItem)
                {
                    maxOrderItem = item.OrderItem;
                }
                if (maxOrder < item.Order)
                {
                    maxOrder = item.Order;
                }
                // Every existing item gets its local path rebuilt from the folder's image
                // directory before the list is passed to UpdateFolder.
                item.ItemSourceLocal = Path.Combine(directoryImages, item.ItemSource);
            }
            listToLoad.Add(new FolderItem()
            {
                TypeItem = obj.TypeMessage == MessageEnum.Document ? FolderItemEnum.GetFolderItemDocumentId() : FolderItemEnum.GetFolderItemImageId(),
                OrderItem = maxOrderItem + 1,
                Order = maxOrder + 1,
                ItemSourceLocal = MessageActionsViewModel.GetPathImage(obj.ImageSource, obj.KeyGroup),
                ItemSourceComplement = obj.Body
            });
            folder.JsonItems = JsonConvert.SerializeObject(listToLoad);
            folder.DateUpdated = DateTime.Now;
            await GroupNewViewModel.UpdateFolder(ds, folder, true, listToLoad, false);
            return (folder.IdTypeGroup, folder.KeyGroup, 2);
        }
        /// <summary>
        /// Copies this folder into each selected group, 1 to 5 of them, inside one data-service
        /// transaction. Every copy gets a new identity and the current items, except those with
        /// OrderItem 0. After commit the new folders are announced and a sync runs; any exception
        /// rolls back an open transaction and shows an error.
        /// </summary>
        private async void ExportFolder(IGroupSelectViewModel obj, List<IGroup> listSelected)
        {
            bool inTrans = false;
            List<(string IdTypeGroup, string KeyGroup)> listNew = new List<(string IdTypeGroup, string KeyGroup)>();
            try
            {
                // A selection outside 1 to 5 is ignored with no message, for example 6 groups
                // create nothing.
                if (listSelected.Count < 1 || listSelected.Count > 5)
                {
                    return;
                }
                await _dataService.TransactionInit();
                inTrans = true;
                foreach (IGroup item in listSelected)
                {
                    Folder groupNew = new Folder();
                    groupNew.CopyData(this.Folder, false);
                    groupNew.IdTypeGroup = GroupBaseObj.TYPEGROUP_FOLDER;
                    // Clearing the key and source fields makes CreateFolder treat each copy as a
                    // new folder.
                    groupNew.KeyGroup = string.Empty;
                    groupNew.IdTypeGroupSource = string.Empty;
                    groupNew.KeyGroupSource = string.Empty;
                    groupNew.JsonItems = string.Empty;
                    var listItems = new List<FolderItem>();
                    foreach (FolderItem fi in ItemsList)
                    {
                        if (fi.OrderItem > 0)
                        {
                            FolderItem fiNew = new FolderItem()
                            {
                                ItemSource = fi.ItemSource,
                                ItemSourceLocal = fi.ItemSourceLocal,
                                ItemSourceComplement = fi.ItemSourceComplement,
                                Order = fi.Order,
                                OrderItem = fi.OrderItem,
                                TypeItem = fi.TypeItem
                            };
                            // For file-backed items only the stored name is cleared and the local
                            // path is kept, so the copy has a file to use.
                            if (fiNew.HasFileContent())
                            {
                                fiNew.ItemSource = string.Empty;
                            }
                            listItems.Add(fiNew);
                        }
                    }
                    await GroupNewViewModel.CreateFolder(_dataService, groupNew, item, null, listItems, true);
                    listNew.Add((groupNew.IdTypeGroup, groupNew.KeyGroup));
                }
                _dataService.TransactionCommit();
                inTrans = false;
                DialogService.MessageSimple(Title, AppResources.FolderExportMessage);
                // Notifications go out only after the commit, so only committed folders are
                // announced.
                foreach ((string IdTypeGroup, string KeyGroup) item in listNew)
                {
                    GroupNewViewModel.AddGroupObj(this, item.IdTypeGroup, item.KeyGroup);
                }
                await _dataRest.SyncAllLocalAsync(false);
            }
            catch (Exception)
            {
                if (inTrans)
                {
                    _dataService.TransactionRollback();
                    inTrans = false;
                }
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "49"));
            }
        }
        #endregion methods
        #region Methods Override
        /// <summary>
        /// Runs for the selected item. Text items open the text page, editable only when not
        /// read-only. Location items open the location view. Every other item type goes to
        /// ViewContentFolderItem.
        /// </summary>
        public override async Task SelectedItemAction()
        {
            if (SelectedItem != null)
            {
                FolderItem itemImage = (FolderItem)SelectedItem;
                if (itemImage.TypeItem == FolderItemEnum.GetFolderItemTextId())
                {
                    AppShellViewModel.SetParameterObject(itemImage);
                    AppShellViewModel.SetParameterBool(this.IsReadOnly);
                    await Shell.Current.GoToAsync("FolderItemTextPage");
                }
                else if (itemImage.TypeItem == FolderItemEnum.GetFolderItemLocationId())
                {
                    // Read-only passes every location item and the index of the tapped one.
                    // Editing passes only this item and its OrderItem as the key that SaveLocation
                    // matches.
                    if (IsReadOnly)
                    {
                        var dataItem = GetListScroll(itemImage, false);
                        await MessageActionsViewModel.LocationAttachmentAsync(this, dataItem.Images, dataItem.Scroll, true, string.Empty);
                    }
                    else
                    {
                        var dataItem = GetListScroll(itemImage, true);
                        await MessageActionsViewModel.LocationAttachmentAsync(this, dataItem.Images, dataItem.Scroll, false, itemImage.OrderItem.ToString());
                    }
                }
                else
                {
                    await ViewContentFolderItem(itemImage);
                }
            }
        }
        #endregion Methods Override
        #region FolderDrag

        /// <summary>
        /// Wired only in edit mode, so a read-only list has no drag handlers.
        /// </summary>
        private void InitDragDrop()
        {
            ItemDragged = new Command<FolderItem>(OnItemDragged);
            ItemDraggedOver = new Command<FolderItem>(OnItemDraggedOver);
            ItemDragLeave = new Command<FolderItem>(OnItemDragLeave);
            ItemDropped = new Command<FolderItem>(OnItemDropped);
        }

        /// <summary>
        /// Flags the item whose OrderItem matches the dragged one with OptionDragged 2 and resets
        /// every other item to 1.
        /// </summary>
        private void OnItemDragged(FolderItem item)
        {
            ItemsList.ForEach(i => SetItemDragged(item, i));
        }
        private void SetItemDragged(FolderItem itemDragged, FolderItem itemList)
        {
            itemList.IsBeingDragged = itemDragged.OrderItem == itemList.OrderItem;
            if (itemList.IsBeingDragged)
            {
                itemList.OptionDragged = 2;
            }
            else
            {
                itemList.OptionDragged = 1;
            }
        }

        /// <summary>
        /// Does nothing unless some item is already flagged as being dragged.
        /// </summary>
        private void OnItemDraggedOver(FolderItem item)
        {
            FolderItem itemBeingDragged = ItemsList.FirstOrDefault(i => i.IsBeingDragged);
            if (itemBeingDragged != null)
            {
                ItemsList.ForEach(i => SetItemDraggedOver(itemBeingDragged, item, i));
            }
        }

        private void SetItemDraggedOver(FolderItem itemDragged, FolderItem itemOver, FolderItem itemList)
        {
            // Only the hovered item gets OptionDragged 3, and never the dragged item itself; other
            // items go back to 1 while the dragged item keeps 2.
            itemList.IsBeingDraggedOver = (itemOver.OrderItem == itemList.OrderItem) && !(itemOver.OrderItem == itemDragged.OrderItem);
            if (itemList.IsBeingDraggedOver)
            {
                itemList.OptionDragged = 3;
            }
            else
            {
                if (itemDragged.OrderItem != itemList.OrderItem)
                {
                    itemList.OptionDragged = 1;
                }
            }
        }
        /// <summary>
        /// Clears the hover flag and resets OptionDragged to 1 on every hovered item.
        /// </summary>
        private void OnItemDragLeave(FolderItem item)
        {
            ItemsList.ForEach(i =>
            {
                if (i.IsBeingDraggedOver)
                {
                    i.IsBeingDraggedOver = false;
                    i.OptionDragged = 1;
                }
            }
            );
        }

        /// <summary>
        /// Moves the dragged item to the index the drop target had before the removal. Dropping D
        /// on B in [A, B, C, D] gives [A, D, B, C]. Dropping A on C gives [B, C, A, D], so an item
        /// moved down lands after the target.
        /// </summary>
        private void OnItemDropped(FolderItem item)
        {
            var itemToMove = ItemsList.FirstOrDefault(i => i.IsBeingDragged);
            if (itemToMove != null)
            {
                itemToMove.IsBeingDragged = false;
                itemToMove.OptionDragged = 1;
            }

            var itemToInsertBefore = item;
            // The dragged item's flags are reset first, so a drop onto itself, or with no dragged
            // item, still leaves clean state.
            if (itemToMove == null || itemToInsertBefore == null || itemToMove.OrderItem == itemToInsertBefore.OrderItem)
            {
                return;
            }
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    var itemIndex = ItemsList.IndexOf(itemToInsertBefore);
                    ItemsList.Remove(itemToMove);
                    ItemsList.Insert(itemIndex < 0 ? 0 : itemIndex, itemToMove);
                    itemToInsertBefore.IsBeingDraggedOver = false;
                    itemToInsertBefore.OptionDragged = 1;
                    _imagesChanged = true;
                }
                catch (Exception)
                {
                }
            }));
        }
        #endregion FolderDrag

        #region Image View
        /// <summary>
        /// Formats one item for the viewer pages. Images give their path, documents and audio give
        /// path;complement, locations give their stored location, and text gives its text; other
        /// types add nothing.
        /// </summary>
        private void AddList(List<string> listToSend, FolderItem folderItem)
        {
            if (folderItem.TypeItem == FolderItemEnum.GetFolderItemImageId())
            {
                listToSend.Add(folderItem.ItemSourceLocal);
            }
            else if (folderItem.TypeItem == FolderItemEnum.GetFolderItemDocumentId()
                || folderItem.TypeItem == FolderItemEnum.GetFolderItemAudioId())
            {
                listToSend.Add(folderItem.ItemSourceLocal + ";" + folderItem.ItemSourceComplement);
            }
            else if (folderItem.TypeItem == FolderItemEnum.GetFolderItemLocationId())
            {
                listToSend.Add(folderItem.ItemSourceComplement);
            }
            else if (folderItem.TypeItem == FolderItemEnum.GetFolderItemTextId())
            {
                listToSend.Add(folderItem.ItemSource);
            }
        }
        /// <summary>
        /// With onlyThis, returns just this item with scroll 0. Otherwise returns every item of the
        /// same type in list order, with scroll set to the tapped item's index in that list; that
        /// index is -1 when the item instance is not in ItemsList.
        /// </summary>
        public (List<string> Images, int Scroll) GetListScroll(FolderItem folderItem, bool onlyThis)
        {
            List<string> images = new List<string>();
            int scroll = 0;

            if (onlyThis)
            {
                AddList(images, folderItem);
            }
            else
            {
                var listOnlyImages = ItemsList.Where(m => m.TypeItem == folderItem.TypeItem).ToList();
                scroll = listOnlyImages.IndexOf(folderItem);
                foreach (var item in listOnlyImages)
                {
                    AddList(images, item);
                }
            }
            return (images, scroll);
        }

        /// <summary>
        /// Opens the viewer for the item's type with the list and start index from GetListScroll.
        /// It does this only when the item has a local path, or is a text item with text.
        /// </summary>
        public async Task ViewContentFolderItem(FolderItem itemImage)
        {
            if (ItemsList != null && itemImage != null)
            {
                if (!string.IsNullOrEmpty(itemImage.ItemSourceLocal) ||
                    (itemImage.TypeItem == FolderItemEnum.GetFolderItemTextId() && !string.IsNullOrEmpty(itemImage.ItemSource)))
                {
                    var dataItem = GetListScroll(itemImage, false);
                    AppShellViewModel.SetParameterObject(dataItem.Images);
                    AppShellViewModel.SetParameterTxt(dataItem.Scroll.ToString());
                    if (itemImage.TypeItem == FolderItemEnum.GetFolderItemImageId())
                    {
                        await Shell.Current.GoToAsync("ImagePage");
                    }
                    else if (itemImage.TypeItem == FolderItemEnum.GetFolderItemDocumentId())
                    {
                        await Shell.Current.GoToAsync("DocumentPage");
                    }
                    else if (itemImage.TypeItem == FolderItemEnum.GetFolderItemAudioId())
                    {
                        await Shell.Current.GoToAsync("AudioPage");
                    }
                    else if (itemImage.TypeItem == FolderItemEnum.GetFolderItemTextId())
                    {
                        AppShellViewModel.SetParameterBool(this.IsReadOnly);
                        await Shell.Current.GoToAsync("FolderItemTextPage");
                    }
                }
            }
        }
        #endregion Image View

        #region Location
        /// <summary>
        /// Location callback: an empty key adds a new location item with the next OrderItem, and
        /// any other key is parsed as the OrderItem of the item to update. The work is posted to
        /// the main thread, so the returned task completes before it runs. A key that does not
        /// parse throws inside the post and is swallowed.
        /// </summary>
        public Task SaveLocation(LocationPelican locationPelican, string keyChanged)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    var tupleData = LocationPelican.GetBodyMessage(locationPelican);
                    if (string.IsNullOrEmpty(keyChanged))
                    {
                        int maxItem = 0;
                        foreach (FolderItem item in ItemsList)
                        {
                            if (maxItem < item.OrderItem)
                            {
                                maxItem = item.OrderItem;
                            }
                        }
                        maxItem += 1;
                        FolderItem fileItem = new FolderItem
                        {
                            OrderItem = maxItem,
                            ItemSource = tupleData.Item1,
                            ItemSourceLocal = tupleData.Item2,
                            ItemSourceComplement = locationPelican.GetLocation(),
                            TypeItem = FolderItemEnum.GetFolderItemLocationId(),
                            ParentView = this
                        };
                        _imagesChanged = true;
                        CountItems += 1;
                        ItemsList.Add(fileItem);
                        ItemAddedEvent?.Invoke(ItemsList[ItemsList.Count - 1], null);
                    }
                    else
                    {

                        var itemList = ItemsList.Where(item => item.OrderItem == Convert.ToInt32(keyChanged)).FirstOrDefault();
                        if (itemList != null)
                        {
                            itemList.ItemSource = tupleData.Item1;
                            itemList.ItemSourceLocal = tupleData.Item2;
                            itemList.ItemSourceComplement = locationPelican.GetLocation();
                            _imagesChanged = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
            return Task.CompletedTask;
        }
        #endregion Location
        /// <summary>
        /// Moves between the two steps. Going forward requires IsValid to pass, while going back
        /// needs no check. A folder with exactly one item is switched to carousel when moving
        /// forward; this method never switches it back.
        /// </summary>
        private void NextStep()
        {

            if (IsStep1)
            {
                var strValid = IsValid();
                if (string.IsNullOrEmpty(strValid))
                {
                    if (ItemsList.Count == 1)
                    {
                        this.Folder.IsCarousel = true;
                    }
                    IsStep1 = false;
                    PageChangedEvent?.Invoke(2, null);
                }
                else
                {
                    DialogService.MessageSimple(Title, strValid);
                }
            }
            else
            {
                IsStep1 = true;
                PageChangedEvent?.Invoke(1, null);
            }
        }

        /// <summary>
        /// Opens a private reply to the folder owner with a body that quotes the folder name.
        /// </summary>
        private async Task PersonChat()
        {
            await MessageActionsViewModel.ReplayMessagePrivate(this.Folder.Owner, this.Folder.Name, this.Folder.OwnerText, new Message()
            {
                Body = AppResources.Publication + " '" + this.Folder.Name + "': "
            }, false);
        }

        /// <summary>
        /// Library selection callback: an empty image path is ignored, and any other path is added
        /// as one image item.
        /// </summary>
        private void ImageSelected(LibraryViewModel sender, string image)
        {
            if (string.IsNullOrEmpty(image))
            {
                return;
            }
            List<string> images = new List<string>() { image };
            AddAttachment(images, FolderItemEnum.GetFolderItemImageId(), string.Empty);
        }
    }
}
