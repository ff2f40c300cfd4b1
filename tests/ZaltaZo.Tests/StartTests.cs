using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// The program's start on the phone: the first page of a new install, the page a signed-up
    /// user comes back to, and the app's own alert on an empty required field.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void NewInstallShowsTheStartPageAndAsksForTheEmail()
        {
            using var phone = PhoneProcess.Fresh("start");
            Assert.Equal("//LoginInit", phone.Route);
            Assert.Contains("button: New user", phone.Output);
            phone.Do("run RegisterCommand");
            phone.ExpectRoute("//LoginAccounts1");
            Assert.Contains("alert: New user |", phone.Do("run NextCommand"));
        }

        [Fact]
        public void ReopenedAppOfASignedUpUserOpensTheMainPage()
        {
            string dataDir;
            using (var phone = Users.Register("Reopen"))
            {
                dataDir = phone.DataDir;
            }

            using var again = PhoneProcess.Reopen(dataDir);
            again.ExpectRoute("//MainPage");
        }
    }
}
