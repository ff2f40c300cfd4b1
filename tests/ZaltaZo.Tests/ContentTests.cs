using System.IO;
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
    }
}
