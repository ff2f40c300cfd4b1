/*
 * Exercises contacts, profiles, folders, topics, places and search, mostly end to end: phones
 * registered through Users are driven by script steps passed to Do, and view-model values are read
 * back as strings, with lists shown as "[n items]". Checks made on the other phone after an action
 * mostly use ExpectValue, and page changes are checked with ExpectRoute. Three tests skip the
 * phones and call the data layer directly. For those, OpenData gives each test its own data folder
 * and database, and every call on that database runs inside Phone.Loop.Invoke.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZaltaZo.Host;
using ZaltaZo.Server;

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
            // Bob is registered with a photo so that the contact Alice adds carries a picture
            // whose local file can be checked.
            using var bob = Users.Register("Bob", photo: Users.Photo());
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            // The nickname read back carries " Tester" after the registered name, as in every test
            // here.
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
            // Bob picks his public profile, asks who holds it (the answer step gives "Users") and
            // searches; Alice should be the one holder.
            bob.Do("set SelectedItem " + Users.PublicProfile(bob), "answer Users", "run OpProfileCommand", "run SearchCommand");
            bob.ExpectValue("Users", "[1 items]");
            Assert.Equal("Alice Tester", bob.Value("Users[0].Nickname"));

            // Deleting the contact on Alice's side is what must drop her from Bob's holder list on
            // his next search.
            alice.Do("set SelectedItem Contacts[0]", "answer Delete", "run OpProfileCommand");
            alice.ExpectValue("Contacts", "[0 items]");
            bob.Do("run SearchCommand");
            bob.ExpectValue("Users", "[0 items]");
        }

        [Fact]
        public void BlockAndUnblockReachBothSides()
        {
            using var alice = Users.Register("Alice");
            using var bob = Users.Register("Bob");
            Users.AddContact(alice, bob);
            Users.AddContact(bob, alice);
            alice.Do("go //ContactsPage");
            // Blocking runs first and unblocking second, so the second pass shows that both
            // Alice's Blocked and Bob's BlockedBy return to False.
            foreach (string blocked in new[] { "True", "False" })
            {
                alice.Do("set SelectedItem Contacts[0]", "run EditProfileCommand", "set Profile.Blocked " + blocked, "run SaveCommand", "back");
                Assert.Equal(blocked, alice.Value("Contacts[0].Blocked"));
                bob.ExpectValue("Contacts[0].BlockedBy", blocked);
            }
        }

        [Fact]
        public void FoldersOfAContactArriveOnlyWhileAllowed()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            bob.Do("set SelectedItem " + Users.PublicProfile(bob), "run TabSelectedCommand 1");
            // Sharing is off while Bob creates "Refused" and on while he creates "Taken". The loop
            // order matters: the folder made while refused must not arrive, and the one made while
            // allowed must.
            foreach (var (allowed, name) in new[] { ("false", "Refused"), ("true", "Taken") })
            {
                alice.Do("set SelectedItem Contacts[0]", "run EditProfileCommand", "set Profile.SendFolders " + allowed, "run SaveCommand", "back");
                bob.Do("run EditProfileCommand", "set Folder.Name " + name, "run SaveCommand");
            }

            // Only "Taken" is expected, so Alice's view of Bob's folders holds exactly one.
            alice.Do("set SelectedItem Contacts[0]", "run TabSelectedCommand 1");
            alice.ExpectValue("Folders.Folders", "[1 items]");
            Assert.Equal("Taken", alice.Value("Folders.Folders[0].Name"));
        }

        [Fact]
        public void ProfileEditReachesContacts()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            string photo = Users.Photo();
            // The new city and the new photo are saved in one edit, and Alice's copy of the
            // contact must show both.
            bob.Do("set SelectedItem " + Users.PublicProfile(bob), "run EditProfileCommand", "set Profile.City Madrid", "pick " + photo, "tap \uF100", "run SaveCommand");
            alice.ExpectValue("Contacts[0].City", "Madrid");
            Assert.True(File.Exists(alice.Value("Contacts[0].PhotoUserLocal")));
        }

        [Fact]
        public void PublicationReachesItsMemberWhoComments()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            Users.AddContact(alice, bob);
            // Alice builds folder "Trip" with a text item "Day one" and an image item, adds Bob as
            // its member and saves; the route must come back to MainPage.
            alice.Do("go //MainPage", "run TabSelectedCommand 1", "run NewCommand", "set SelectedItem OptionsList[6]", "set Folder.Name Trip",
                "answer Text", "run AddItemsCommand", "set ContentObject.ImageToSend Day one", "run NextCommand",
                "answer Image", "pick " + Users.Photo(), "run AddItemsCommand", "run NextCommand",
                "run Params.OpenMembersPageCommand", "run AddPersonsCommand 1", "set SelectedItem Contacts[0]", "run AddCommand", "run AddCommand",
                "run SaveCommand");
            alice.ExpectRoute("//MainPage");
            // Alice keeps the folder open on her own news page so that its comment count can be
            // read there once Bob comments.
            alice.Do("go //NewsMyPage", "set SelectedItem Folders[0]");

            bob.Do("go //NewsPage");
            bob.ExpectValue("Folders", "[1 items]");
            bob.Do("set SelectedItem Folders[0]");
            // Item 0 is the text and item 1 the image, whose file must exist on Bob's phone.
            Assert.Equal("Day one", bob.Value("ItemsList[0].ItemSource"));
            Assert.True(File.Exists(bob.Value("ItemsList[1].ItemSourceLocal")));
            bob.Do("run ViewCommentsCommand", "set TextToSend Looks great", "run SendCommand");
            alice.ExpectValue("CountMessages", "Comments 1");
            // Going back must still leave exactly one folder listed.
            alice.Do("back");
            Assert.Equal("[1 items]", alice.Value("Folders"));
        }

        [Fact]
        public void TopicGivenToAGroupLeadsToItsDashboard()
        {
            using var alice = Users.Register("Alice");
            // The topic is given to the first group of the Groups tab. Its dashboard must later
            // list that group by name as "Demonstration group".
            alice.Do("run TabSelectedCommand 2", "run Groups.TabSelectedCommand 1", "set Groups.Groups.SelectedItem Groups.Groups.Groups[0]",
                "run TabSelectedCommand 1", "run GroupInfo.Params.TappedTopicPersonalCommand", "set SelectedItem Topics[0]", "run NextCommand");
            alice.Do("go //TopicsMenuPage");
            Assert.Equal("[1 items]", alice.Value("Topics"));
            alice.Do("set SelectedItem Topics[0]", "run TabSelectedCommand 2");
            alice.ExpectValue("Groups.Groups", "[1 items]");
            Assert.Equal("Demonstration group", alice.Value("Groups.Groups[0].Name"));
        }

        [Fact]
        public void TopicsStayInStepWithTheirObjects()
        {
            IDataService ds = OpenData();
            Phone.Loop.Invoke(() =>
            {
                ds.Insert(new TopicObj { Key = "t1", Name = "One" });
                ds.Insert(new TopicObj { Key = "t2", Name = "Two" });
                ds.Insert(new Group { KeyGroup = "g1", IdTypeGroup = "1", TopicPersonalIds = string.Empty });
                ds.Insert(new Meeting { KeyGroup = "m1", IdTypeGroup = "2", TopicPersonalIds = "t2" });
                GroupNewViewModel.TopicsAdd(ds, ds.DataServiceGroups.GetMeeting("m1"), "t2");
                // g1's TopicPersonalIds goes from empty to "t1,t2" and then to "t2". Each
                // UpdateTopic call gets the old and the new list and must report true. After both
                // calls only t2 is in a group, so GetListTopicsInGroups yields just t2.
                Assert.True(ds.DataServiceTopics.UpdateTopic("1", "g1", "TopicPersonalIds", string.Empty, "t1,t2", true));
                Assert.True(ds.DataServiceTopics.UpdateTopic("1", "g1", "TopicPersonalIds", "t1,t2", "t2", true));
                Assert.Equal("t2", ds.DataServiceGroups.GetGroup("g1").TopicPersonalIds);
                Assert.Equal(new[] { "t2" }, ds.DataServiceTopics.GetListTopicsInGroups().Select(t => t.Key));

                // Deleting t2 must strip it from both g1 and m1 and leave no topic in any group,
                // while t1 stays in the topic list.
                ds.DataServiceTopics.DeleteTopic("t2");
                Assert.Equal(string.Empty, ds.DataServiceGroups.GetGroup("g1").TopicPersonalIds);
                Assert.Equal(string.Empty, ds.DataServiceGroups.GetMeeting("m1").TopicPersonalIds);
                Assert.Empty(ds.DataServiceTopics.GetListTopicsInGroups());
                Assert.Equal(new[] { "t1" }, ds.DataServiceTopics.GetListTopics().Select(t => t.Key));
            });
        }

        [Fact]
        public void LibraryImageSavedThenPickedIntoAFolder()
        {
            using var alice = Users.Register("Alice");
            // From inside a new folder, Alice saves a picked photo into the image library under
            // theme "Beach"; the library then lists that one image.
            alice.Do("run TabSelectedCommand 1", "run NewCommand", "set SelectedItem OptionsList[6]", "answer 2", "run AddItemsCommand",
                "run NewCommand", "pick " + Users.Photo(), "run SelectCommand", "set ImagePelican.Theme Beach", "run SaveCommand");
            Assert.Equal("[1 items]", alice.Value("Images"));
            // Selecting a library image puts it into the folder being edited and returns to the
            // folder page, where item 0 must have a local file.
            alice.Do("set SelectedItem Images[0]");
            alice.ExpectRoute("//MainPage/NewGroupPage/FolderEditionPubPage");
            Assert.True(File.Exists(alice.Value("ItemsList[0].ItemSourceLocal")));
            // Alice switches the library to theme "Travel" and picks its first image. Item 1 must
            // then have the same bytes as blank.png in the server's default library folder for
            // Travel.
            alice.Do("answer 2", "run AddItemsCommand", "answer Travel", "run ThemeCommand");
            alice.ExpectValue("Theme", "Travel");
            alice.Do("set SelectedItem Images[0]");
            alice.ExpectRoute("//MainPage/NewGroupPage/FolderEditionPubPage");
            Assert.Equal(File.ReadAllBytes(Path.Combine(ServerHost.DefaultLibrary, "Travel", "blank.png")), File.ReadAllBytes(alice.Value("ItemsList[1].ItemSourceLocal")));
        }

        [Fact]
        public void SavedPlaceKeepsItsPosition()
        {
            using var alice = Users.Register("Alice");
            // The coordinates are typed as text and must come back unchanged when the saved place
            // is reopened.
            alice.Do("go //LocationsPage", "run NewLocationCommand", "set Address.Place Home", "set Address.Latitude 40.4168",
                "set Address.Longitude -3.7038", "run SearchCommand", "run SendCommand");
            alice.ExpectRoute("//LocationsPage");
            Assert.Equal("Home", alice.Value("Locations[0].Place"));
            alice.Do("set SelectedItem Locations[0]");
            Assert.Equal("40.4168", alice.Value("Address.Latitude"));
            Assert.Equal("-3.7038", alice.Value("Address.Longitude"));
        }

        /// <summary>
        /// Location "1", named "Home", already exists. With no key or key "2", "Home" counts as
        /// repeated; with key "1" the record meets itself, so it doesn't; "Work" is free.
        /// </summary>
        [Theory]
        [InlineData("Home", "", true)]
        [InlineData("Home", "1", false)]
        [InlineData("Home", "2", true)]
        [InlineData("Work", "", false)]
        public void PlaceNamesAreUnique(string place, string key, bool repeated)
        {
            IDataService ds = OpenData();
            Phone.Loop.Invoke(() =>
            {
                ds.InsertLocation(new LocationPlace { Key = "1", Place = "Home", Address = "Home;;;;500" });
                Assert.Equal(repeated, ds.LocationNameRepeated(place, key));
            });
        }

        [Fact]
        public void SearchFindsByNameAndKind()
        {
            using var alice = Users.Register("Alice");
            // The name "Demo" matches five groups across all kinds.
            alice.Do("run TabSelectedCommand 1", "run SearchCommand", "set Filters.Name Demo", "run PerformSearchCommand");
            Assert.Equal("[5 items]", alice.Value("Groups"));
            // The filter is narrowed to meetings. An end date of 2000-01-01 makes Next raise an
            // alert, which shows up in Recent.
            alice.Do("run TappedFilterCommand", "set IsAll false", "set IsMeeting true", "set DateEndTxt 2000-01-01", "run NextCommand");
            Assert.Contains("alert: ", alice.Recent);
            // With the date cleared the filter is accepted, and one meeting remains.
            alice.Do("set DateEndTxt  ", "run NextCommand", "run PerformSearchCommand");
            Assert.Equal("[1 items]", alice.Value("Groups"));
            Assert.Equal("Demonstration event", alice.Value("Groups[0].Name"));
        }

        /// <summary>
        /// Each search preset sets whether all kinds are on and the quoted, comma-separated list of
        /// kind ids. For example, "4" turns all on with "'1', '5', '2', '3', 'Profile'", while "15"
        /// picks only '1' and '5'.
        /// </summary>
        [Theory]
        [InlineData("", true, "'Pub'")]
        [InlineData("1", false, "'1'")]
        [InlineData("4", true, "'1', '5', '2', '3', 'Profile'")]
        [InlineData("6", false, "'3'")]
        [InlineData("8", false, "'5'")]
        [InlineData("15", false, "'1', '5'")]
        public void SearchPresetsPickTheKinds(string typeSearch, bool all, string kinds)
        {
            // OpenData is called for the database it sets up; the filters take no reference to it.
            OpenData();
            Phone.Loop.Invoke(() =>
            {
                var filters = new IGroupSelectFilterViewModel(typeSearch, false);
                Assert.Equal(all, filters.IsAll);
                Assert.Equal(kinds, filters.IdTypeGroupsSelected);
                // CopyFilter must carry the kind list over to a filter built with an empty preset.
                var copy = new IGroupSelectFilterViewModel(string.Empty, false);
                copy.CopyFilter(filters);
                Assert.Equal(kinds, copy.IdTypeGroupsSelected);
            });
        }

        /// <summary>
        /// The app's data on a new folder, opened in this process.
        /// </summary>
        private static IDataService OpenData()
        {
            Phone.Init();
            // The folder name ends in eight hex digits of a new GUID, so each call gets its own
            // data folder. The variable is set before InitDB runs.
            Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltazo-tests", "content-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            return Phone.Loop.Invoke(() =>
            {
                AppShellViewModel.InitDB();
                return AppShellViewModel.DatabaseInstance;
            });
        }
    }
}
