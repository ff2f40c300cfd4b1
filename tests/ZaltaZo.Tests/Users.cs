using System;
using System.IO;
using System.Threading;
using SkiaSharp;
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
        public static PhoneProcess Register(string name, string lastname = "Tester", string photo = null, string server = null)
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
            phone.Do("set Name " + name, "set Lastname " + lastname);
            if (photo != null)
            {
                phone.Do("set ImageUser " + photo);
            }

            phone.Do("run NextCommand");
            phone.ExpectRoute("//LoginCodes2");
            phone.Do("run NextCommand");
            phone.ExpectRoute("//MainPage/UserHelpPage");
            phone.Do("back");
            phone.ExpectRoute("//MainPage");
            return phone;
        }

        /// <summary>
        /// The identifier the server gave the phone's user, as its account page shows it.
        /// </summary>
        public static string Identifier(PhoneProcess phone)
        {
            phone.Do("go //UserPage");
            return phone.Value("User.User.Identifier");
        }

        /// <summary>
        /// Adds other's user to phone's contacts as a user does: contacts page, new contact,
        /// search by identifier, check the one found, add; ends on the contacts page.
        /// </summary>
        public static void AddContact(PhoneProcess phone, PhoneProcess other)
        {
            string identifier = Identifier(other);
            phone.Do("go //ContactsPage", "run NewContactCommand", "set Identifier " + identifier, "run SearchCommand");
            phone.WaitFor("list: 1 items");
            phone.Do("set SelectedItem Contacts[0]", "run AddCommand");
            phone.ExpectRoute("//ContactsPage");
        }

        /// <summary>
        /// A small picture file, as the phone's gallery would give it.
        /// </summary>
        public static string Photo()
        {
            string path = Path.Combine(Path.GetTempPath(), "zaltazo-tests", Guid.NewGuid().ToString("N").Substring(0, 8) + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new SKBitmap(16, 16))
            {
                bitmap.Erase(SKColors.Teal);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }

            return path;
        }

        /// <summary>
        /// Opens the user's profiles and gives the path of the public one (_1), the profile
        /// contacts hold; the list keeps the order the profiles came in.
        /// </summary>
        public static string PublicProfile(PhoneProcess phone)
        {
            phone.Do("go //ProfilesPage");
            for (int i = 0; i < 4; i++)
            {
                if (phone.Value($"Profiles[{i}].Key").EndsWith("_1"))
                {
                    return $"Profiles[{i}]";
                }
            }

            throw new Xunit.Sdk.XunitException("no public profile:\n" + phone.Output);
        }
    }
}
