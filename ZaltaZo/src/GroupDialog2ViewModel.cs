/*
 * Drives the tabbed page of an accepted dialog group. The constructor loads the group for the
 * shell's current key, builds child view models for messages, profile, group info, members and
 * folders, and then shows tab 0. ChangeView switches which child is visible, records the tab name
 * for routing and raises TabChangedEvent with the tab index as its sender. EditGroup acts only on
 * the folders tab, and ContactView opens the group's shown profile.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public class GroupDialog2ViewModel : BaseViewModel
    {
        // Comandos
        Command _tabSelectedCommand;
        Command _editGroupCommand;
        Command _contactCommand;

        public ICommand TabSelectedCommand => _tabSelectedCommand;

        /// <summary>
        /// Stays -1 when the group is missing. Otherwise the constructor sets it to 0, and
        /// ChangeView updates it with each tab change.
        /// </summary>
        public int PositionNow { get; private set; } = -1;
        public GroupMessagesViewModel Messages { get; private set; }
        public GroupMembersViewModel Members { get; private set; }
        public GroupFoldersViewModel Folders { get; private set; }
        public GroupDialog2EditionViewModel GroupInfo { get; private set; }
        public ProfileViewModel Profile { get; private set; }

        public GroupDialog2 Group { get; private set; }
        public bool CanEdit { get; set; }

        public ICommand EditGroupCommand => _editGroupCommand;
        public ICommand ContactCommand => _contactCommand;

        public event EventHandler TabChangedEvent;

        public GroupDialog2ViewModel()
        {
            var (folder, key, parameter) = AppShellViewModel.GetGroup();
            Group = _dataService.DataServiceGroups.GetGroupDialog2(key);
            // If the group is not found the child view models stay null; UnsubcribedEvents skips
            // them.
            if (Group == null) return;
            Group.SetData(_dataService);

            SetTitle();

            // The shell parameter object, when present, is passed to the messages view model as a
            // Message. The "as" cast turns any other type into null.
            object ob = AppShellViewModel.GetParameterObject();
            if(ob != null )
            {
                Messages = new GroupMessagesViewModel(Group, ob as Message);
			} else
            {
                Messages = new GroupMessagesViewModel(Group, null);

            }

            // The shown profile key is set in the shell just before ProfileViewModel is
            // constructed, the same order ContactView uses before opening ProfilePage.
            AppShellViewModel.SetKeyObject(Group.KeyProfileShowed);
            Profile = new ProfileViewModel();
            GroupInfo = new GroupDialog2EditionViewModel(Group.KeyGroup, true);
            Members = new GroupMembersViewModel(Group, true);
            Folders = new GroupFoldersViewModel(Group);

            CanEdit = false;

            // Comandos
            _tabSelectedCommand = new Command<string>((string p) => { ChangeView(Convert.ToInt32(p)); });
            _editGroupCommand = new Command(async () => { await EditGroup(); });
            _contactCommand = new Command(async () => { await ContactView(); });

            // Only Profile's events are subscribed here, although UnsubcribedEvents releases all
            // five child view models.
            Profile.SubcribedEvents();

            PositionNow = 0;
            ChangeView(PositionNow);

        }

        public void SetTitle()
        {
            // A StateGroup of 1 adds the Archive3 text and a colon in front of the name, for
            // example "<Archive3>: Name"; any other value shows the bare name.
            if (Group.StateGroup == 1)
            {
                Title = AppResources.Archive3 + ": " + Group.Name;
            }
            else
            {
                Title = Group.Name;
            }
        }

        public override void UnsubcribedEvents()
        {
            Messages?.UnsubcribedEvents();
            Members?.UnsubcribedEvents();
            Profile?.UnsubcribedEvents();
            Folders?.UnsubcribedEvents();
            GroupInfo?.UnsubcribedEvents();
        }
        /// <summary>
        /// Tab 1 shows the Profile child, and GroupInfo's visibility is never changed here. A
        /// position outside 0–3 only updates PositionNow, with no visibility change and no event.
        /// The event's sender is the boxed tab index and its args are null.
        /// </summary>
        public void ChangeView(int position)
        {
            PositionNow = position;
            switch (position)
            {
                case 0:
                    AppShellRoutes.PageTabNow = "Messages";
                    Messages.IsVisibleViewModel = true;
                    Profile.IsVisible1 = false;
                    Members.IsVisibleViewModel = false;
                    Folders.IsVisibleViewModel = false;
                    TabChangedEvent?.Invoke(0, null);
                    break;
                case 1:
                    AppShellRoutes.PageTabNow = "GroupInfo";
                    Messages.IsVisibleViewModel = false;
                    Profile.IsVisible1 = true;
                    Members.IsVisibleViewModel = false;
                    Folders.IsVisibleViewModel = false;
                    TabChangedEvent?.Invoke(1, null);
                    break;
                case 2:
                    AppShellRoutes.PageTabNow = "Members";
                    Messages.IsVisibleViewModel = false;
                    Profile.IsVisible1 = false;
                    Members.IsVisibleViewModel = true;
                    Folders.IsVisibleViewModel = false;
                    TabChangedEvent?.Invoke(2, null);
                    break;
                case 3:
                    AppShellRoutes.PageTabNow = "Folders";
                    Messages.IsVisibleViewModel = false;
                    Profile.IsVisible1 = false;
                    Members.IsVisibleViewModel = false;
                    Folders.IsVisibleViewModel = true;
                    TabChangedEvent?.Invoke(3, null);
                    break;
            }

        }
        
        private async Task EditGroup()
        {

            // Editing applies only on the folders tab (3), and only when the group is not deleted
            // from the server. At 20 or more folders (Count > 19) a limit message is shown instead
            // of opening the editor.
            if (PositionNow == 3)
            {
                bool canEdit = false;
                if (!Group.IsDeletedFromServer)
                {
                    canEdit = true;
                }

                if (canEdit)
                {
                    if (Folders != null && Folders.Folders != null && Folders.Folders.Count > 19)
                    {
                        DialogService.MessageSimple(Title, AppResources.GroupCountFolders);
                    }
                    else
                    {
                        // The shell group and parameter object are set before navigation, so the
                        // folder edition page receives this group.
                        AppShellViewModel.SetGroup("4", "", "");
                        AppShellViewModel.SetParameterObject(Group);
                        await Shell.Current.GoToAsync("FolderEditionPubPage");
                    }
                }
            }
        }

        private async Task ContactView()
        {
            // Opens the group's shown profile in the same way the constructor prepares its Profile
            // tab.
            AppShellViewModel.SetKeyObject(Group.KeyProfileShowed);
            await Shell.Current.GoToAsync("ProfilePage");
        }



    }
}
