/*
 * Exercises group membership, invitations, one-to-one dialogs and channels across two or three
 * registered phones. Each phone is driven by script steps through Do and read back through Value.
 * Messages and invitations cross from one phone to another, so most checks on the receiving side
 * go through Eventually with a limit of 60. Rows are located with Find, which matches the Name or
 * Nickname in the phone's list output rather than relying on a fixed position. One test instead
 * starts a local ASP.NET Core server that records what the app posts for a member's answer, and
 * checks the operation code it carries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of group members, invitations, one-to-one dialogs and channels.
    /// </summary>
    public class GroupTests
    {
        [Fact]
        public void InvitedMemberGetsTheWholeGroupAndARemovedOneLosesIt()
        {
            using var ann = Users.Register("Ann");
            using var bob = Users.Register("Bob");
            Users.AddContact(ann, bob);
            NewGroup(ann, "Club");
            Open(ann, "Club");
            // Welcome is posted while Ann is the only member, so Bob finding it later shows that a
            // new member receives the earlier messages.
            ann.Do("set Messages.TextToSend Welcome", "run Messages.SendCommand");

            // Ann edits the group from its members tab and opens the contact picker; Bob is ticked
            // and AddCommand is run twice, the same sequence NewGroup uses.
            ann.Do("run TabSelectedCommand 2", "run EditGroupCommand", "run AddPersonsCommand 1");
            Check(ann, "Bob Tester");
            ann.Do("run AddCommand", "run AddCommand");
            Answer(bob, "Club", true);
            Open(bob, "Club");
            Assert.Contains("Welcome", Bodies(bob));

            // IconCommand acts on the second member row, Bob's, and AddCommand follows it.
            ann.Do("run EditGroupCommand", "run Members[1].IconCommand Members[1]", "run AddCommand");
            bob.Do("back");
            // Bob leaves the group page first; the group must then drop out of his list within the
            // limit.
            bob.Eventually(() => Index(bob, "Groups.Groups.Groups", "Club") < 0, 60);
        }

        [Fact]
        public void DeclinedInvitationTellsTheAdminAndLeavesTheGroup()
        {
            using var ann = Users.Register("Ann");
            using var bob = Users.Register("Bob");
            Users.AddContact(ann, bob);
            NewGroup(ann, "Club", "Bob Tester");
            Answer(bob, "Club", false);
            // The decline takes a reason, and "Too busy" must reach Ann as a message in the group.
            bob.Do("set TextToSend Too busy", "run NextCommand");
            bob.ExpectRoute("//MainPage");

            Open(ann, "Club");
            ann.Eventually(() => Bodies(ann).Contains("Too busy"), 60);
            ann.Do("run TabSelectedCommand 2");
            // After the refusal, Ann remains the only member.
            ann.Eventually(() => ann.Value("MembersGroup.Members") == "[1 items]", 60);
            Assert.True(Index(bob, "Inbox.Groups", "Club") < 0);
        }

        [Fact]
        public void DialogWithAContactIsAcceptedAndCarriesMessages()
        {
            using var ann = Users.Register("Ann");
            using var bob = Users.Register("Bob");
            Users.AddContact(ann, bob);
            ann.Do("go //MainPage", "run TabSelectedCommand 2", "run NewCommand", "set SelectedItem OptionsList[1]");
            // A dialog (option 1) is set up with Bob's contact, using Ann's first profile and a
            // greeting as its description.
            ann.Do($"set SelectedItem Contacts[{Find(ann, "Contacts", "Bob Tester")}]", "run Params.OpenProfilePageCommand",
                "set SelectedItem Profiles[0]", "set Params.Group.Description Hello Bob", "run SaveCommand");
            ann.ExpectRoute("//MainPage");
            ann.Do("run Groups.TabSelectedCommand 0", "set Groups.Persons.SelectedItem Groups.Persons.Groups[0]", "set Messages.TextToSend Hi");
            // Until Bob accepts, sending in the dialog returns the blocked text naming the
            // contact.
            Assert.Contains(Texts.Of("GroupDialog2Blocked", Texts.Of("Contact").ToLower(), "Bob Tester"), ann.Do("run Messages.SendCommand"));

            bob.Do("go //MainPage", "run TabSelectedCommand 1");
            // Bob finds the invitation by Ann's nickname, picks his first profile and accepts it
            // with Next.
            bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(bob, "Inbox.Groups", "Ann Tester", true)}]");
            bob.ExpectRoute("//MainPage/GroupDialog2InvitationPage");
            bob.Do("run Params.OpenProfilePageCommand", "set SelectedItem Profiles[0]", "run NextCommand");
            bob.ExpectRoute("//MainPage");

            // The acceptance text is compared with its line breaks flattened: carriage returns are
            // removed and line feeds become spaces.
            string accepted = Texts.Of("GroupDialog2MemberAccept", Texts.Of("Contact").ToLower(), "Bob Tester").Replace("\r", string.Empty).Replace("\n", " ");
            ann.Eventually(() => Bodies(ann).Contains(accepted), 60);
            // Once the dialog is accepted, messages flow: "Hi Bob" must become the last message of
            // Bob's inbox row for Ann.
            ann.Do("back", "set Groups.Persons.SelectedItem Groups.Persons.Groups[0]", "set Messages.TextToSend Hi Bob", "run Messages.SendCommand");
            bob.Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Ann Tester")}].LastMessage").EndsWith("Hi Bob"), 60);
        }

        [Fact]
        public void ChannelFoundByThemeTakesASubscriberTheAdminAccepts()
        {
            using var ann = Users.Register("Ann");
            using var bob = Users.Register("Bob");
            string theme = NewChannel(ann);
            Subscribe(bob, theme);
            bob.Do("run TabSelectedCommand 1");
            // Bob's request shows in his inbox as waiting, and opening it must show the invitation
            // page with IsWaiting true.
            int row = Find(bob, "Inbox.Groups", "Cooking", true);
            Assert.Equal(Texts.Of("MemberWaiting"), bob.Value($"Inbox.Groups[{row}].AcceptedText"));
            bob.Do($"set Inbox.SelectedItem Inbox.Groups[{row}]");
            bob.ExpectRoute("//MainPage/SubscriptionInvitationPage");
            Assert.Equal("True", bob.Value("IsWaiting"));

            OpenChannelMembers(ann);
            ann.Eventually(() => ann.Value("MembersSubscription.GroupMembers.Members") == "[2 items]", 60);
            // Ann sees Bob as the second member, with StateAccepted "4" and the waiting role, and
            // accepts him from that row.
            Assert.Equal("4", ann.Value("MembersSubscription.GroupMembers.Members[1].StateAccepted"));
            Assert.Equal(Texts.Of("MembersWaiting"), ann.Value("MembersSubscription.GroupMembers.Members[1].Role"));
            ann.Do("run MembersSubscription.GroupMembers.Members[1].AcceptMemberCommand MembersSubscription.GroupMembers.Members[1]");

            bob.Do("back");
            bob.Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Cooking")}].LastMessage").EndsWith(Texts.Of("SubscriptionAccepted")), 60);

            // The subscriber switches off the channel's messages and back on: only the post sent after comes.
            bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Index(bob, "Inbox.Groups", "Cooking")}]", "run TabSelectedCommand 1", "answer 1", "set GroupInfo.Params.Group.SendMessages false");
            ann.Do("run TabSelectedCommand 0", "set Messages.TextToSend Quiet post", "run Messages.SendCommand");
            bob.Do("set GroupInfo.Params.Group.SendMessages true", "run TabSelectedCommand 0");
            ann.Do("set Messages.TextToSend Loud post", "run Messages.SendCommand");
            // Waiting for the loud post first gives the quiet post, sent earlier, time to arrive
            // before its absence is checked.
            bob.Eventually(() => Bodies(bob).Contains("Loud post"), 60);
            Assert.DoesNotContain("Quiet post", Bodies(bob));
        }

        [Fact]
        public void PrivateMemberListShowsASubscriberOnlyTheAdmin()
        {
            using var ann = Users.Register("Ann");
            using var bob = Users.Register("Bob");
            using var carl = Users.Register("Carl");
            string theme = NewChannel(ann);
            Subscribe(carl, theme);
            Subscribe(bob, theme);
            OpenChannelMembers(ann);
            ann.Eventually(() => ann.Value("MembersSubscription.GroupMembers.Members") == "[3 items]", 60);
            // Carl and Bob may arrive in either order, so Bob's row is picked from rows 1 and 2 by
            // his nickname.
            int row = ann.Value("MembersSubscription.GroupMembers.Members[1].Member.Nickname") == "Bob Tester" ? 1 : 2;
            ann.Do($"run MembersSubscription.GroupMembers.Members[{row}].AcceptMemberCommand MembersSubscription.GroupMembers.Members[{row}]");

            bob.Do("run TabSelectedCommand 1");
            bob.Eventually(() => bob.Value($"Inbox.Groups[{Find(bob, "Inbox.Groups", "Cooking", true)}].LastMessage").EndsWith(Texts.Of("SubscriptionAccepted")), 60);
            bob.Do($"set Inbox.SelectedItem Inbox.Groups[{Index(bob, "Inbox.Groups", "Cooking")}]", "run TabSelectedCommand 2");
            // Only Bob was accepted; he sees two members, with Ann first.
            Assert.Equal("[2 items]", bob.Value("MembersSubscription.GroupMembers.Members"));
            Assert.Equal("Ann Tester", bob.Value("MembersSubscription.GroupMembers.Members[0].Member.Nickname"));
        }

        [Fact]
        public void ChangedProfileAndAdministratorReachTheMembers()
        {
            using var ann = Users.Register("Ann");
            using var bob = Users.Register("Bob");
            Users.AddContact(ann, bob);
            NewGroup(ann, "Club", "Bob Tester");
            Answer(bob, "Club", true);

            Open(ann, "Club");
            // Selecting her own row opens the profile change page. The key of the third profile is
            // kept to compare with what Bob later sees.
            ann.Do("run TabSelectedCommand 2", "set MembersGroup.SelectedItem MembersGroup.Members[0]");
            ann.ExpectRoute("//MainPage/GroupPage/ProfileChangePage");
            string profile = ann.Value("Profiles[2].Key");
            // After the profile is saved, the prompt from tool 1 is answered with the change-admin
            // choice, which leads to the member picker; its first row is taken as the new admin.
            ann.Do("set SelectedItem Profiles[2]", "run SaveCommand", "run TabSelectedCommand 1", "tool 1", "answer " + Texts.Of("GroupChangeAdmin"));
            ann.ExpectRoute("//MainPage/GroupPage/GroupMembersSelectPage");
            ann.Do("set SelectedItem Members[0]", "run ChangeCommand");

            bob.Do("run TabSelectedCommand 2", "run Groups.TabSelectedCommand 1");
            // Bob learns of the change through the last message of the group's row.
            bob.Eventually(() => bob.Value($"Groups.Groups.Groups[{Find(bob, "Groups.Groups.Groups", "Club")}].LastMessage").EndsWith(Texts.Of("GroupMemberNewAdmin")), 60);
            Open(bob, "Club");
            bob.Do("run TabSelectedCommand 2");
            // Bob now heads the list as admin, followed by Ann, who is no longer admin and carries
            // the profile key she chose.
            Assert.Equal("True", bob.Value("MembersGroup.Members[0].IsAdmin"));
            Assert.Equal("Bob Tester", bob.Value("MembersGroup.Members[0].Member.Nickname"));
            Assert.Equal("False", bob.Value("MembersGroup.Members[1].IsAdmin"));
            Assert.Equal(profile, bob.Value("MembersGroup.Members[1].KeyUserProfile"));
        }

        [Theory]
        [InlineData(1, true, 1)]
        [InlineData(1, false, 2)]
        [InlineData(2, false, 2)]
        [InlineData(3, false, 3)]
        [InlineData(0, false, 2)]
        public async Task MemberAnswerGoesToTheServerAsItsOperation(int typeOperation, bool accepted, int operation)
        {
            // The acceptance endpoint adds each JSON body it receives to this list, so the test
            // can check that exactly one post was made.
            var bodies = new List<JObject>();
            string url = $"http://127.0.0.1:{Backend.FreePort()}/";
            var server = WebApplication.Create();
            server.Urls.Add(url);
            // login2 answers with a token whose expiry the app can read; groupacceptance records
            // the body and replies with an empty CodeReply and Text.
            server.MapPost("/auth/login2", () => Results.Json(new { Token = Token() }));
            server.MapPost("/user/groupacceptance", async (HttpContext ctx) =>
            {
                bodies.Add(JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync()));
                return Results.Json(new { CodeReply = string.Empty, Text = string.Empty });
            });
            await server.StartAsync();
            try
            {
                ZaltaZo.Host.Phone.Init();
                // Each run gets a fresh data folder named with a full GUID, set before the
                // DataService is created.
                Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltazo-tests", "acceptance-" + Guid.NewGuid().ToString("N")));
                var db = new DataService();
                db.Insert(new User { KeyUser = "u1", CodeInstall = "i1", Password = "secret", IsValidCode = true });
                var member = new GroupMember { KeyUserProfile = "u2_1", TypeOperation = typeOperation, Accepted = accepted };
                // SetKey is given "i1_g9" and "u2", and the posted body's KeyUser must come out as
                // "u2".
                member.SetKey("i1_g9", "u2");
                var sent = new OperationToSend { JsonOperation = JsonConvert.SerializeObject(new List<GroupMember> { member }), ObjectName = "GroupMembers", TypeOperation = "ACCEPT", IdTypeGroup = "1" };
                sent.SetKey("i1_g9", db);

                // Expected mapping from the cases: type 1 accepted sends 1, type 1 refused sends
                // 2, types 2 and 3 refused send 2 and 3, and type 0 refused sends 2. The call must
                // return an empty string after exactly one post.
                Assert.Equal(string.Empty, await new DataREST(url, db).GroupAcceptanceAsync(sent));
                JToken item = Assert.Single(bodies)["Members"][0];
                Assert.Equal(operation, (int)item["Operation"]);
                Assert.Equal("u2", (string)item["KeyUser"]);
                Assert.Equal(accepted, (bool)item["Accepted"]);
            }
            finally
            {
                await server.DisposeAsync();
            }
        }

        /// <summary>
        /// A token the app can read the expiry of.
        /// </summary>
        private static string Token()
        {
            // Part serialises to JSON, base64-encodes the UTF-8 bytes, strips the '=' padding and
            // swaps '+' and '/' for '-' and '_', the URL-safe form used by JWT segments.
            static string Part(object o) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // A header, then a payload whose exp is one hour ahead in Unix seconds, then a fixed
            // third segment.
            return Part(new { alg = "HS256", typ = "JWT" }) + "." + Part(new { exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds() }) + ".c2ln";
        }

        /// <summary>
        /// The admin creates a group from the Groups tab with the named contacts as members.
        /// </summary>
        private static void NewGroup(PhoneProcess admin, string name, params string[] members)
        {
            admin.Do("go //MainPage", "run TabSelectedCommand 2", "run NewCommand", "set SelectedItem OptionsList[0]", "set Params.Group.Name " + name);
            // With no members the members page is skipped, and the group is saved with the admin
            // alone.
            if (members.Length > 0)
            {
                admin.Do("run Params.OpenMembersPageCommand", "run AddPersonsCommand 1");
                foreach (string member in members)
                {
                    Check(admin, member);
                }

                admin.Do("run AddCommand", "run AddCommand");
            }

            admin.Do("run SaveCommand");
            admin.ExpectRoute("//MainPage");
        }

        /// <summary>
        /// Ticks the contact with that name on the contacts page.
        /// </summary>
        private static void Check(PhoneProcess phone, string nickname)
        {
            phone.Do($"set SelectedItem Contacts[{Find(phone, "Contacts", nickname)}]");
        }

        /// <summary>
        /// Opens the invitation to the named object from the inbox and accepts or declines it.
        /// </summary>
        private static void Answer(PhoneProcess phone, string name, bool accept)
        {
            phone.Do("go //MainPage", "run TabSelectedCommand 1");
            // Waits for the invitation row to arrive; NextCommand accepts it and BeforeCommand
            // declines it.
            phone.Do($"set Inbox.SelectedItem Inbox.Groups[{Find(phone, "Inbox.Groups", name, true)}]", accept ? "run NextCommand" : "run BeforeCommand");
        }

        /// <summary>
        /// Opens the named group from the Groups tab.
        /// </summary>
        private static void Open(PhoneProcess phone, string name)
        {
            phone.Do("go //MainPage", "run TabSelectedCommand 2", "run Groups.TabSelectedCommand 1");
            // Waits for the group to be listed; opening it must land on GroupPage.
            phone.Do($"set Groups.Groups.SelectedItem Groups.Groups.Groups[{Find(phone, "Groups.Groups.Groups", name, true)}]");
            phone.ExpectRoute("//MainPage/GroupPage");
        }

        /// <summary>
        /// The admin creates a public channel on a new theme; returns the theme.
        /// </summary>
        private static string NewChannel(PhoneProcess admin)
        {
            // "cook" plus six hex digits of a new GUID makes the theme unique, so Subscribe's
            // search finds only this channel and can take Groups[0].
            string theme = "cook" + Guid.NewGuid().ToString("N").Substring(0, 6);
            admin.Do("go //SubscriptionsPage", "run CreateCommand", "set Params.Group.Name Cooking", "set Params.Group.Theme1 " + theme,
                "set Params.Group.IsPublic true", "run SaveCommand");
            admin.ExpectRoute("//SubscriptionsPage");
            return theme;
        }

        /// <summary>
        /// Searches channels by theme, opens the one found and asks to join it.
        /// </summary>
        private static void Subscribe(PhoneProcess phone, string theme)
        {
            phone.Do("go //MainPage", "run TabSelectedCommand 2", "run NewCommand", "set SelectedItem OptionsList[7]",
                "set Theme1 " + theme, "run SearchCommand", "set SelectedItem Groups[0]", "run AddCommand");
            phone.ExpectRoute("//MainPage");
        }

        /// <summary>
        /// The admin opens the members tab of their channel.
        /// </summary>
        private static void OpenChannelMembers(PhoneProcess admin)
        {
            // Takes the first channel row; in these tests each admin creates one channel.
            admin.Do("go //SubscriptionsPage", "set Inbox.SelectedItem Inbox.Groups[0]", "run TabSelectedCommand 2");
            admin.ExpectRoute("//SubscriptionsPage/SubscriptionPage");
        }

        /// <summary>
        /// The texts of the messages of the open conversation.
        /// </summary>
        private static string Bodies(PhoneProcess phone)
        {
            var texts = new List<string>();
            int count = Count(phone, "Messages.Messages");
            for (int i = 0; i < count; i++)
            {
                texts.Add(phone.Value($"Messages.Messages[{i}].Body"));
            }

            // Joined with line feeds, so callers check containment across all messages at once.
            return string.Join("\n", texts);
        }

        /// <summary>
        /// The index of the item with that name (or nickname) in the list, -1 when it isn't there.
        /// </summary>
        private static int Index(PhoneProcess phone, string list, string name)
        {
            int count = Count(phone, list);
            for (int i = 0; i < count; i++)
            {
                string listed = phone.Do($"list {list}[{i}]");
                // A row matches when its Name or Nickname line, as printed by the list step, holds
                // exactly that name in quotes; the first match wins.
                if (listed.Contains($"  Name (String, settable) = \"{name}\"") || listed.Contains($"  Nickname (String, settable) = \"{name}\""))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The index of the named item, waiting for it to arrive when wait is set.
        /// </summary>
        private static int Find(PhoneProcess phone, string list, string name, bool wait = false)
        {
            int index = -1;
            // index is assigned inside the condition, so it keeps the position found. With wait
            // unset the limit is 0.
            phone.Eventually(() => (index = Index(phone, list, name)) >= 0, wait ? 60 : 0, "the phone didn't show it in time");
            return index;
        }

        private static int Count(PhoneProcess phone, string list)
        {
            string shown = phone.Value(list);
            // Lists read as "[n items]", and the count is the text between '[' and the first
            // space. For example, with "[12 items]" IndexOf(' ') is 3, Substring(1, 2) gives "12",
            // and the result is 12.
            return int.Parse(shown.Substring(1, shown.IndexOf(' ') - 1));
        }
    }
}
