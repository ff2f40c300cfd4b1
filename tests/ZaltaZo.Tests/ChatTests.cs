using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Newtonsoft.Json;
using XamChat.Core;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of the home screen, groups and chats: browse the tabs, create something, a group with a
    /// member, its messages with receipts and attachments.
    /// </summary>
    public class ChatTests
    {
        [Fact]
        public void ReadingAGroupLowersTheUnreadBadge()
        {
            using var alice = Users.Register("Alice");
            alice.Do("run TabSelectedCommand 1");
            int badge = int.Parse(alice.Value("CountNewMessages"));
            int demo = Find(alice, "Inbox.Groups", "Demonstration group");
            int unread = int.Parse(alice.Value($"Inbox.Groups[{demo}].CountMessagesNew"));
            Assert.True(unread > 0 && badge >= unread);

            alice.Do($"set Inbox.SelectedItem Inbox.Groups[{demo}]");
            alice.ExpectRoute("//MainPage/GroupPage");
            alice.Do("back");
            Assert.Equal(badge - unread, int.Parse(alice.Value("CountNewMessages")));
            Assert.Equal("0", alice.Value($"Inbox.Groups[{Find(alice, "Inbox.Groups", "Demonstration group")}].CountMessagesNew"));
        }

        [Fact]
        public void NewOffersWhatTheTabCreates()
        {
            using var alice = Users.Register("Alice");
            // Each tab shows its own list only: the inbox hides under the others.
            Assert.Single(Regex.Matches(alice.Do("run TabSelectedCommand 2"), @"^\s*list: ", RegexOptions.Multiline));
            alice.Do("run TabSelectedCommand 3", "run NewCommand");
            Assert.Equal("4", alice.Value("OptionsList.Count"));
            alice.Do("set SelectedItem OptionsList[0]");
            alice.ExpectRoute("//MainPage/NewGroupPage/MeetingEditionPage");

            alice.Do("back", "back", "run TabSelectedCommand 1", "run NewCommand");
            Assert.Equal("8", alice.Value("OptionsList.Count"));
            alice.Do("set SelectedItem OptionsList[0]");
            alice.ExpectRoute("//MainPage/NewGroupPage/GroupEditionPage");
        }

        /// <summary>
        /// The project's main flow: Alice invites Bob to a new group and writes a text while his
        /// app runs (the hub brings it), then a photo while it is closed (the sync brings it when
        /// he opens the app again); Bob accepts and reads both, and Alice sees them delivered, then
        /// read.
        /// </summary>
        [Fact]
        public void InvitedMemberGetsTheTextAndThePhoto()
        {
            using var alice = Users.Register("Alice");
            var bob = Users.Register("Bob");
            try
            {
                Users.AddContact(alice, bob);
                CreateGroup(alice, "Crew");
                bob.Do("go //MainPage", "run TabSelectedCommand 1");
                bob.Eventually(() => Find(bob, "Inbox.Groups", "Crew") >= 0);

                OpenGroup(alice, "Crew");
                alice.Do("set Messages.TextToSend Hello Bob", "run Messages.SendCommand");
                bob.Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}].LastMessage").EndsWith("Hello Bob"));
                alice.Eventually(() => State(alice, "Hello Bob") == "2");

                bob.Dispose();
                string photo = Users.Photo();
                alice.Do("pick " + photo, "run Messages.PlusCommand", "answer 1");
                alice.Eventually(() => State(alice, "Image") == "1");
                string sentPhoto = alice.Value($"Messages.Messages[{Find(alice, "Messages.Messages", "Image", "Body")}].ImageSourceLocal");

                bob = PhoneProcess.Reopen(bob.DataDir);
                bob.ExpectRoute("//MainPage");
                bob.Do("run TabSelectedCommand 1");
                bob.Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}].LastMessage").EndsWith("Image"));
                bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}]");
                bob.ExpectRoute("//MainPage/GroupInvitationPage");
                bob.Do("run NextCommand");
                bob.ExpectRoute("//MainPage");
                bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}]");
                bob.ExpectRoute("//MainPage/GroupPage");
                Assert.True(Find(bob, "Messages.Messages", "Hello Bob", "Body") >= 0);
                string received = bob.Value($"Messages.Messages[{Find(bob, "Messages.Messages", "Image", "Body")}].ImageSourceLocal");
                Assert.Equal(File.ReadAllBytes(sentPhoto), File.ReadAllBytes(received));

                alice.Eventually(() => State(alice, "Hello Bob") == "3" && State(alice, "Image") == "3");
            }
            finally
            {
                bob.Dispose();
            }
        }

        [Fact]
        public void VoiceNoteAndLocationReachTheMember()
        {
            using var alice = Users.Register("Alice");
            using var bob = Users.Register("Bob");
            GroupWithMember(alice, bob, "Walk");
            OpenGroup(alice, "Walk");
            alice.Do("run Messages.PlusCommand", "answer 3");
            alice.ExpectRoute("//MainPage/GroupPage/RecordAudioPage");
            Thread.Sleep(1500);
            alice.Do("run NextCommand");
            alice.Do("run Messages.PlusCommand", "answer 5", "set Address.Latitude 40.4168", "set Address.Longitude -3.7038",
                "run SearchCommand", "run SendCommand");
            alice.ExpectRoute("//MainPage/GroupPage");
            string sentAudio = alice.Value($"Messages.Messages[{Find(alice, "Messages.Messages", "Audio", "TypeMessage")}].ImageSourceLocal");

            OpenGroup(bob, "Walk");
            bob.Eventually(() => Find(bob, "Messages.Messages", "Location", "TypeMessage") >= 0);
            string audio = bob.Value($"Messages.Messages[{Find(bob, "Messages.Messages", "Audio", "TypeMessage")}].ImageSourceLocal");
            Assert.Equal(File.ReadAllBytes(sentAudio), File.ReadAllBytes(audio));
            string place = bob.Value($"Messages.Messages[{Find(bob, "Messages.Messages", "Location", "TypeMessage")}].VideoSource");
            Assert.Contains("#40#4168", place);
            Assert.Equal(alice.Value($"Messages.Messages[{Find(alice, "Messages.Messages", "Location", "TypeMessage")}].VideoSource"), place);
        }

        [Fact]
        public void RenamedGroupReachesTheMember()
        {
            using var alice = Users.Register("Alice");
            using var bob = Users.Register("Bob");
            GroupWithMember(alice, bob, "Team");
            OpenGroup(alice, "Team");
            alice.Do("run TabSelectedCommand 1", "run EditGroupCommand", "set Params.Group.Name Team Two", "run SaveCommand");
            alice.ExpectRoute("//MainPage/GroupPage");
            Assert.Equal("Team Two", alice.Value("Title"));
            bob.Eventually(() => Find(bob, "Inbox.Groups", "Team Two") >= 0);
        }

        /// <summary>
        /// The queue goes out oldest first: an operation of no known kind is dropped, a message
        /// with "1;file" has its file uploaded and becomes Sent, and the first failure (a group the
        /// server rejects) stops the rest, which waits with its message still pending.
        /// </summary>
        [Fact]
        public async Task QueueGoesInOrderUntilTheFirstFailure()
        {
            IDataService ds = InProcess();
            Group group = ds.GroupMySelf;
            var unknown = new OperationToSend { ObjectName = "Nothing", TypeOperation = "POST" };
            unknown.SetKey(group.KeyGroup, ds);
            ds.Insert(unknown);
            Message photo = QueueMessage(ds, group, MessageEnum.Image, Users.Photo());
            var rejected = new OperationToSend { ObjectName = "Groups", TypeOperation = "POST", IdTypeGroup = "1", JsonOperation = "{\"KeyGroup\":\"\",\"IdTypeGroup\":\"1\"}" };
            rejected.SetKey(group.KeyGroup, ds);
            ds.Insert(rejected);
            Message text = QueueMessage(ds, group, MessageEnum.Text);

            var rest = (DataREST)AppShellViewModel.ServicesRESTInstance;
            rest.IsBusy = true;
            AppShellViewModel.IsBackup = true;
            Assert.Equal((false, "Backup"), await rest.SyncAllLocalAsync(false));
            Assert.True(rest.IsBusy);
            rest.IsBusy = false;
            AppShellViewModel.IsBackup = false;

            (bool sent, _) = await rest.SyncAllLocalAsync(false);

            Assert.False(sent);
            var waiting = ds.DataServiceSync.GetOperationsToSend(group.KeyGroup);
            Assert.Equal(new[] { rejected.Key, text.Key }, waiting.Select(o => o.KeyObject ?? o.Key));
            Assert.Equal(1, ds.DataServiceMessages.GetMessage(photo.Key).State);
            Assert.Equal(0, ds.DataServiceMessages.GetMessage(text.Key).State);
            Assert.True(new BlobContainerClient(Backend.Storage, "meetingsmessages").GetBlobClient(photo.ImageSource).Exists().Value);
        }

        /// <summary>
        /// Keys are the installation's code and a counter per group and table: groups
        /// "code_gN", messages "group_code_nN", operations "group_oN"; a member is
        /// "members_user", a profile "user_id".
        /// </summary>
        [Fact]
        public void KeysCarryTheInstallationAndACounter()
        {
            IDataService ds = InProcess();
            string code = ds.CurrentUser.CodeInstall;
            string group = Group.FormatKey(code, 4711);
            Assert.Equal((code, 4711L), Group.GetInstallation(group));

            var first = new Message();
            first.SetKey(group, ds);
            var second = new Message();
            second.SetKey(group, ds);
            Assert.Equal($"{group}_{code}_n1", first.Key);
            Assert.Equal($"{group}_{code}_n2", second.Key);
            var operation = new OperationToSend();
            operation.SetKey(group, ds);
            Assert.Equal($"{group}_o1", operation.Key);

            var member = new GroupMember();
            member.SetKey(group, ds.CurrentUser.KeyUser);
            Assert.Equal($"{group}_{ds.CurrentUser.KeyUser}", member.Key);
            Assert.Equal(ds.CurrentUser.KeyUser, UserProfile.GetKeyUser(ds.CurrentUserProfile.Key));
            Assert.Equal("1", UserProfile.GetIdProfile(ds.CurrentUserProfile.Key));
        }

        /// <summary>
        /// "P," and "R," notices pushed through the hub to the installation's channel raise a
        /// message of the user, and the group's preview, to Received (2) then Read (3), never back,
        /// and a member's state the same; each receipt is kept for the server to forget.
        /// </summary>
        [Fact]
        public async Task HubReceiptsRaiseTheStates()
        {
            IDataService ds = InProcess();
            Group group = ds.GroupMySelf;
            Message message = QueueMessage(ds, group, MessageEnum.Text);
            Assert.Equal(0, await AppShellViewModel.GlobalServiceInstance.Connect());
            Assert.Equal(1, ds.DataServiceMessages.GetMessage(message.Key).State);

            var hub = new ChatService(AppShellViewModel.IPSIGNALR, false, false);
            await hub.ConnectAsync();
            string channel = ds.CurrentUser.KeyUser + "_" + ds.CurrentUser.CodeInstall;
            string member = group.KeyMembers + ";" + ds.CurrentUser.KeyUser;
            try
            {
                await hub.SendMessageAsync(channel, "server", $"P,t1,Messages,{message.Key}");
                await Until(() => ds.DataServiceMessages.GetMessage(message.Key).State == 2);
                await hub.SendMessageAsync(channel, "server", $"R,t2,Messages,{message.Key}");
                await Until(() => ds.DataServiceMessages.GetMessage(message.Key).State == 3);
                Assert.Equal("3", ds.DataServiceGroups.GetGroup(group.KeyGroup).StateMessage);
                await hub.SendMessageAsync(channel, "server", $"P,t4,Messages,{message.Key}");
                await Until(() => ds.DataServiceSync.GetOperationsProcessedToDelete(ds.CurrentUser.CodeInstall).Contains("t4"));
                Assert.Equal(3, ds.DataServiceMessages.GetMessage(message.Key).State);
                await hub.SendMessageAsync(channel, "server", $"R,t3,GroupMembers,{member}");
                await Until(() => ds.DataServiceGroups.GetGroupMember(group.KeyMembers, ds.CurrentUser.KeyUser).State == 3);
                await Until(() => ds.DataServiceSync.GetOperationsReadToDelete(ds.CurrentUser.CodeInstall).Contains("t3"));
                Assert.Contains("t2", ds.DataServiceSync.GetOperationsReadToDelete(ds.CurrentUser.CodeInstall));
                Assert.Contains("t1", ds.DataServiceSync.GetOperationsProcessedToDelete(ds.CurrentUser.CodeInstall));
            }
            finally
            {
                await hub.DisconnectAsync();
                await AppShellViewModel.GlobalServiceInstance.Disconnect();
            }
        }

        /// <summary>
        /// The app's data and server services in this process, on the data folder of a new user
        /// who signed up on a phone that was then closed.
        /// </summary>
        private static IDataService InProcess()
        {
            string dataDir;
            using (var phone = Users.Register("Quinn"))
            {
                dataDir = phone.DataDir;
            }

            Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", dataDir);
            ZaltaZo.Host.Phone.Init();
            ZaltaZo.Host.PhoneSetup.Apply();
            AppShellViewModel.InitDB();
            return AppShellViewModel.DatabaseInstance;
        }

        /// <summary>
        /// A message of the user in the group with its POST queued, as the chat stores them.
        /// </summary>
        private static Message QueueMessage(IDataService ds, Group group, MessageEnum type, string file = null)
        {
            var message = new Message { Body = type.ToString(), TypeMessage = type, IdTypeGroup = group.IdTypeGroup, KeyMembers = group.KeyMembers,
                KeyUserAuthor = ds.CurrentUser.KeyUser, WhenDateTime = DateTime.Now, KeyEntryServer = GroupNewViewModel.KEYENTRYSERVER };
            message.SetKey(group.KeyGroup, ds);
            if (file != null)
            {
                message.ImageSource = message.Key + Path.GetExtension(file);
                File.Copy(file, Path.Combine(MessageActionsViewModel.DirectoryImagesMessagesGroup(group.KeyGroup), message.ImageSource));
            }

            var operation = new OperationToSend { JsonOperation = JsonConvert.SerializeObject(message), ObjectName = "Messages", TypeOperation = "POST",
                KeyMembers = group.KeyMembers, KeyObject = message.Key, IdTypeGroup = group.IdTypeGroup, ParametersToSend = file == null ? string.Empty : "1;" + message.ImageSource };
            operation.SetKey(group.KeyGroup, ds);
            message.KeyEntryServer = string.Empty;
            ds.Insert(message);
            ds.Insert(operation);
            ds.DataServiceMessages.SetLastMessage("Groups", message, ds.CurrentUser.KeyUser, string.Empty, ds.CurrentUser.KeyUser);
            return message;
        }

        private static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Index of the item of the list at the path whose property has the value, or -1.
        /// </summary>
        private static int Find(PhoneProcess phone, string list, string value, string property = "Name")
        {
            var pattern = new Regex($@"\n  {property} \([^)]*\) = ""?{Regex.Escape(value)}""?\n");
            for (int i = 0; ; i++)
            {
                string listed = phone.Do($"list {list}[{i}]");
                // Past the end the path names nothing and the driver lists it as text.
                if (!listed.Contains("binding context:") || listed.Contains("binding context: System.String"))
                {
                    return -1;
                }

                if (pattern.IsMatch(listed))
                {
                    return i;
                }
            }
        }

        /// <summary>
        /// State of the chat message with this text on the group page shown.
        /// </summary>
        private static string State(PhoneProcess phone, string body)
        {
            return phone.Value($"Messages.Messages[{Find(phone, "Messages.Messages", body, "Body")}].State");
        }

        /// <summary>
        /// A new group with this name and the user's only contact as member, from the main page.
        /// </summary>
        private static void CreateGroup(PhoneProcess phone, string name)
        {
            phone.Do("go //MainPage", "run TabSelectedCommand 1", "run NewCommand", "set SelectedItem OptionsList[0]", "set Params.Group.Name " + name,
                "run Params.OpenMembersPageCommand", "run AddPersonsCommand 1", "set SelectedItem Contacts[0]", "run AddCommand", "run AddCommand");
            Assert.Equal("2", phone.Value("Params.CountMembers"));
            phone.Do("run SaveCommand");
            phone.ExpectRoute("//MainPage");
        }

        /// <summary>
        /// The first user makes the other a contact and a member of a new group, which the other
        /// accepts from the inbox; both end on the main page's inbox.
        /// </summary>
        private static void GroupWithMember(PhoneProcess admin, PhoneProcess member, string name)
        {
            Users.AddContact(admin, member);
            CreateGroup(admin, name);
            member.Do("go //MainPage", "run TabSelectedCommand 1");
            member.Eventually(() => Find(member, "Inbox.Groups", name) >= 0);
            member.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(member, "Inbox.Groups", name)}]", "run NextCommand");
            member.ExpectRoute("//MainPage");
        }

        /// <summary>
        /// Opens the group from the groups tab.
        /// </summary>
        private static void OpenGroup(PhoneProcess phone, string name)
        {
            phone.Do("run TabSelectedCommand 2", "run Groups.TabSelectedCommand 1");
            phone.Do($"set Groups.Groups.SelectedItem Groups.Groups.Groups[{Find(phone, "Groups.Groups.Groups", name)}]");
            phone.ExpectRoute("//MainPage/GroupPage");
        }
    }
}
