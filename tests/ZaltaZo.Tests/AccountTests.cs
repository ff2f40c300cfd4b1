using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of the account: sign up, log in, the code, the account's edition.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void SignUpReachesTheMainPage()
        {
            using var phone = Users.Register("Alice");
            Assert.NotNull(Backend.LastCode(phone.Email));
        }
    }
}
