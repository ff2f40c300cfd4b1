using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SkiaSharp;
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
                AddContact(alice, bob);
                CreateGroup(alice, "Crew");
                bob.Do("run TabSelectedCommand 1");
                Eventually(() => Find(bob, "Inbox.Groups", "Crew") >= 0, bob);

                OpenGroup(alice, "Crew");
                alice.Do("set Messages.TextToSend Hello Bob", "run Messages.SendCommand");
                Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}].LastMessage").EndsWith("Hello Bob"), bob);
                Eventually(() => State(alice, "Hello Bob") == "2", alice);

                bob.Dispose();
                string photo = Photo();
                alice.Do("pick " + photo, "run Messages.PlusCommand", "answer 1");
                Eventually(() => State(alice, "Image") == "1", alice);

                bob = PhoneProcess.Reopen(bob.DataDir);
                bob.ExpectRoute("//MainPage");
                bob.Do("run TabSelectedCommand 1");
                Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}].LastMessage").EndsWith("Image"), bob);
                bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}]");
                bob.ExpectRoute("//MainPage/GroupInvitationPage");
                bob.Do("run NextCommand");
                bob.ExpectRoute("//MainPage");
                bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(bob, "Inbox.Groups", "Crew")}]");
                bob.ExpectRoute("//MainPage/GroupPage");
                Assert.True(Find(bob, "Messages.Messages", "Hello Bob", "Body") >= 0);
                string received = bob.Value($"Messages.Messages[{Find(bob, "Messages.Messages", "Image", "Body")}].ImageSourceLocal");
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(received));

                Eventually(() => State(alice, "Hello Bob") == "3" && State(alice, "Image") == "3", alice);
            }
            finally
            {
                bob.Dispose();
            }
        }

        /// <summary>
        /// Index of the item of the list at the path whose property has the value, or -1.
        /// </summary>
        private static int Find(PhoneProcess phone, string list, string value, string property = "Name")
        {
            var pattern = new Regex($@"\n  {property} \([^)]*\) = ""{Regex.Escape(value)}""\n");
            for (int i = 0; ; i++)
            {
                string listed = phone.Do($"list {list}[{i}]");
                if (!listed.Contains("binding context:"))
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
        /// Waits until the condition holds (fails after the timeout with what the phone printed).
        /// </summary>
        private static void Eventually(Func<bool> condition, PhoneProcess phone, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "the condition didn't hold:\n" + phone.Output);
                Thread.Sleep(300);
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
        /// A small JPEG, as the camera would give it.
        /// </summary>
        private static string Photo()
        {
            string path = Path.Combine(Path.GetTempPath(), "zaltazo-tests", "photo-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var bitmap = new SKBitmap(40, 30);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Orange);
            }

            using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>
        /// The user finds the other by identifier and adds them as a contact.
        /// </summary>
        private static void AddContact(PhoneProcess phone, PhoneProcess contact)
        {
            string identifier = new string(contact.Email.Split('@')[0].Where(char.IsLetterOrDigit).ToArray());
            phone.Do("go ContactAddPage", "set Identifier " + identifier, "run SearchCommand", "set SelectedItem Contacts[0]", "run AddCommand");
            phone.ExpectRoute("//MainPage");
        }

        /// <summary>
        /// From the main page: a new group with this name and the user's only contact as member.
        /// </summary>
        private static void CreateGroup(PhoneProcess phone, string name)
        {
            phone.Do("run TabSelectedCommand 1", "run NewCommand", "set SelectedItem OptionsList[0]", "set Params.Group.Name " + name,
                "run Params.OpenMembersPageCommand", "run AddPersonsCommand 1", "set SelectedItem Contacts[0]", "run AddCommand", "run AddCommand");
            Assert.Equal("2", phone.Value("Params.CountMembers"));
            phone.Do("run SaveCommand");
            phone.ExpectRoute("//MainPage");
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
