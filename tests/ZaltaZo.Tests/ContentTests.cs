using System;
using System.IO;
using System.Threading;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of contacts, profiles, folders, topics, places and search.
    /// </summary>
    public class ContentTests
    {
        [Fact]
        public void SearchAndAddContactBringsProfileAndPhoto()
        {
            using var bob = Users.Register("Bob", photo: Users.Photo());
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            Assert.Equal("[1 items]", alice.Value("Contacts"));
            Assert.Equal("Bob Tester", alice.Value("Contacts[0].Nickname"));
            Assert.True(File.Exists(alice.Value("Contacts[0].PhotoUserLocal")));
        }

        [Fact]
        public void RemovedContactLeavesWhoHasMyProfile()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            bob.Do("go //ProfilesPage", "set SelectedItem Profiles[0]", "answer Users", "run OpProfileCommand", "run SearchCommand");
            Expect(bob, "Users", "[1 items]");
            Assert.Equal("Alice Tester", bob.Value("Users[0].Nickname"));

            alice.Do("set SelectedItem Contacts[0]", "answer Delete", "run OpProfileCommand");
            Expect(alice, "Contacts", "[0 items]");
            bob.Do("run SearchCommand");
            Expect(bob, "Users", "[0 items]");
        }

        [Fact]
        public void BlockAndUnblockReachBothSides()
        {
            using var alice = Users.Register("Alice");
            using var bob = Users.Register("Bob");
            Users.AddContact(alice, bob);
            Users.AddContact(bob, alice);
            alice.Do("go //ContactsPage");
            foreach (string blocked in new[] { "True", "False" })
            {
                alice.Do("set SelectedItem Contacts[0]", "run EditProfileCommand", "set Profile.Blocked " + blocked, "run SaveCommand", "back");
                Assert.Equal(blocked, alice.Value("Contacts[0].Blocked"));
                Expect(bob, "Contacts[0].BlockedBy", blocked);
            }
        }

        [Fact]
        public void ProfileEditReachesContacts()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            string photo = Users.Photo();
            bob.Do("go //ProfilesPage", "set SelectedItem Profiles[0]", "run EditProfileCommand", "set Profile.City Madrid", "set ImageProfile " + photo, "run SaveCommand");
            Expect(alice, "Contacts[0].City", "Madrid");
            Assert.True(File.Exists(alice.Value("Contacts[0].PhotoUserLocal")));
        }

        [Fact]
        public void PublicationReachesItsMemberWhoComments()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            alice.Do("go //MainPage", "run TabSelectedCommand 1", "run NewCommand", "set SelectedItem OptionsList[6]", "set Folder.Name Trip",
                "answer Text", "run AddItemsCommand", "set ContentObject.ImageToSend Day one", "run NextCommand",
                "answer Image", "pick " + Users.Photo(), "run AddItemsCommand", "run NextCommand",
                "run Params.OpenMembersPageCommand", "run AddPersonsCommand 1", "set SelectedItem Contacts[0]", "run AddCommand", "run AddCommand",
                "run SaveCommand");
            alice.ExpectRoute("//MainPage");
            alice.Do("go //NewsMyPage", "set SelectedItem Folders[0]");

            bob.Do("go //NewsPage");
            Expect(bob, "Folders", "[1 items]");
            bob.Do("set SelectedItem Folders[0]");
            Assert.Equal("Day one", bob.Value("ItemsList[0].ItemSource"));
            Assert.True(File.Exists(bob.Value("ItemsList[1].ItemSourceLocal")));
            bob.Do("run ViewCommentsCommand", "set TextToSend Looks great", "run SendCommand");
            Expect(alice, "CountMessages", "Comments 1");
        }

        /// <summary>
        /// Waits until the value at path shows on the phone (changes from other users come
        /// through the server).
        /// </summary>
        private static void Expect(PhoneProcess phone, string path, string value)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (phone.Value(path) != value)
            {
                Assert.True(DateTime.UtcNow < until, $"{path} isn't {value}:\n{phone.Output}");
                Thread.Sleep(300);
            }
        }
    }
}
