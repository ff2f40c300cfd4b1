using System.Threading;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// A user of the tests: a phone on its own data folder that went through the sign-up pages.
    /// </summary>
    public static class Users
    {
        private static int _count;

        /// <summary>
        /// Starts a new phone and signs up as the named user (a new e-mail name.N@example.org, the
        /// generated password, the terms accepted) until the main page shows; the help page that
        /// follows a sign-up is closed. The phone keeps the user name and password it got.
        /// </summary>
        public static PhoneProcess Register(string name, string lastname = "Tester", string server = null)
        {
            var phone = PhoneProcess.Fresh(name, server);
            phone.Email = $"{name.ToLowerInvariant()}.{Interlocked.Increment(ref _count)}@example.org";
            phone.Do("run RegisterCommand",
                "set Email " + phone.Email,
                "run CreatePasswordCommand");
            string password = phone.Value("Password");
            phone.Do("set BirthdayDate 1990-05-04",
                "set Country Spain",
                "run TappedContratCommand",
                "run AcceptContratCommand",
                "run NextCommand");
            phone.ExpectRoute("//LoginProfiles2");
            phone.Account = (phone.Value("Identifier"), password);
            phone.Do("set Name " + name, "set Lastname " + lastname, "run NextCommand");
            phone.ExpectRoute("//LoginCodes2");
            phone.Do("run NextCommand");
            phone.ExpectRoute("//MainPage/UserHelpPage");
            phone.Do("back");
            phone.ExpectRoute("//MainPage");
            return phone;
        }

    }
}
