/*
 * Drives the account flows end to end: most tests start phone processes and feed them driver
 * commands ("run", "set", "go", "tap", "pick", "answer", "back"), then check the route, bound
 * values, mail bodies in Outbox and blobs in the storage emulator. The others run the app's
 * services inside this process, through NewDevice and SignUp, or start a second server with
 * StartServer that requires authorisation. Statics such as the server's token lifetime, the app's
 * preferences, its data-folder environment variable and AppShellViewModel are shared by the whole
 * process, so a test that changes one must set or restore it itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Builder;
using SkiaSharp;
using Xunit;
using ZaltaZo.Common;
using ZaltaZo.Host;
using ZaltaZo.Server;
using ServerBackend = ZaltaZo.Server.Backend;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of the account: sign up, log in, the code, the account's edition.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void SignUpWithAPhotoUploadsItAndReachesTheMainPage()
        {
            // The folder is shared by every run; CreateDirectory does nothing when it already
            // exists, and File.Create overwrites the photo left by an earlier run.
            string photo = Path.Combine(Path.GetTempPath(), "zaltazo-tests", "photo.png");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            using (var bitmap = new SKBitmap(64, 64))
            using (var file = File.Create(photo))
            {
                // A 64 by 64 bitmap filled with one colour is enough for the upload; its content
                // is never compared.
                bitmap.Erase(SKColors.Teal);
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }

            // Moved back one second because LastModified carries whole seconds, so a blob written
            // in the same second as the start still passes the >= check.
            var start = DateTimeOffset.UtcNow.AddSeconds(-1);
            using var phone = PhoneProcess.Fresh("Pam");
            // The "N" format gives 32 hex digits with no dashes, so every run signs up with an
            // address the server hasn't seen.
            phone.Do("run RegisterCommand", $"set Email pam.{Guid.NewGuid():N}@example.org", "run CreatePasswordCommand",
                "set BirthdayDate 1990-05-04", "run TappedContratCommand", "run AcceptContratCommand", "run NextCommand");
            // The shared server doesn't require authorisation, so sign-up goes straight to the
            // profile page; with authorisation on, the next test lands on LoginAccounts3 instead.
            phone.ExpectRoute("//LoginProfiles2");
            phone.Do("pick " + photo, "tap imageCircle", "set Name Pam", "set Lastname Photo", "run NextCommand");
            phone.ExpectRoute("//LoginCodes2");
            phone.Do("run NextCommand", "back");
            phone.ExpectRoute("//MainPage");

            phone.Do("go //UserPage");
            string keyUser = phone.Value("User.User.KeyUser");
            // The one picked photo must appear as three blobs: two in "meetings" and one in
            // "meetingsgroups", all named from the new user's KeyUser.
            foreach (var (container, blob) in new[] { ("meetings", keyUser + "_1.jpg"), ("meetings", keyUser + "_4.jpg"), ("meetingsgroups", keyUser + ".jpg") })
            {
                var uploaded = new BlobContainerClient(Backend.Storage, container).GetBlobClient(blob);
                // Existence alone isn't enough; the date check proves this run wrote the blob, and
                // the message names the missing one.
                Assert.True(uploaded.Exists().Value && uploaded.GetProperties().Value.LastModified >= start, container + "/" + blob);
            }
        }

        [Fact]
        public void AuthorisationRequestWaitsForTheAdministrator()
        {
            // A separate server with authorisation on, so the shared one keeps working without it
            // for the other tests.
            var (server, url) = StartServer(true);
            try
            {
                using (var http = new HttpClient())
                {
                    // u1 to u4: the administrator is the fifth account.
                    for (int i = 0; i < 4; i++)
                    {
                        // EnsureSuccessStatusCode throws on any non-2xx reply, so a failed filler
                        // stops the test before the administrator is created.
                        http.PostAsJsonAsync(url + "user", new { Email = $"filler.{Guid.NewGuid():N}@example.org", Password = "x" }).Result.EnsureSuccessStatusCode();
                    }
                }

                using var admin = Users.Register("Ada", server: url);
                using var phone = PhoneProcess.Fresh("Bob", url);
                string email = $"bob.{Guid.NewGuid():N}@example.org";
                phone.Do("run RegisterCommand", "set Email " + email, "run CreatePasswordCommand", "set BirthdayDate 1990-05-04",
                    "run TappedContratCommand", "run AcceptContratCommand", "run NextCommand");
                phone.ExpectRoute("//LoginAccounts3");
                phone.Do("set Name Bob", "set Lastname Brown", "set Comments I work with Ada", "run NextCommand");
                phone.ExpectRoute("//LoginAccounts4");
                // The request mail must carry both the applicant's address and the comment typed
                // on the form.
                Assert.Contains(Outbox.Mails, m => m.To == admin.Email && m.Body.Contains(email) && m.Body.Contains("I work with Ada"));

                admin.Do("go //AboutPage", "run AdminCommand", "set Email " + email, "run SendCommand");
                // Polls every 500 ms for up to 30 seconds; on timeout the assert shows the phone
                // driver's output.
                var until = DateTime.UtcNow.AddSeconds(30);
                while (phone.Value("IsNextVisible") != "True")
                {
                    Assert.True(DateTime.UtcNow < until, phone.Output);
                    Thread.Sleep(500);
                }

                // The waiting text switches to the "authorised" text once the administrator has
                // sent the approval.
                Assert.Equal(Texts.Of("UserAuthorizacionYes"), phone.Value("TextWaiting"));
                phone.Do("run NextCommand");
                phone.ExpectRoute("//LoginProfiles2");
                phone.Do("run NextCommand");
                phone.ExpectRoute("//LoginCodes2");
            }
            finally
            {
                // Runs even when an assert fails, so the extra server's port is released.
                server.StopAsync().Wait();
            }
        }

        [Fact]
        public void CodePageValidatesTheMailedCodeWhenTheAppWasClosedBeforeTheCheck()
        {
            string email, identifier, password, dataDir;
            // Registering and then disposing closes the first phone; only its address, identifier
            // and password are kept.
            using (var first = Users.Register("Cody"))
            {
                (email, (identifier, password)) = (first.Email, first.Account);
            }

            // The server refuses every token while the new phone logs in, so the code it got back
            // isn't checked; the user closes the app.
            var lifetime = ServerBackend.TokenLifetime;
            // A negative lifetime makes every token already expired when it is issued.
            ServerBackend.TokenLifetime = TimeSpan.FromMinutes(-5);
            try
            {
                using var phone = PhoneProcess.Fresh("Cody-new");
                phone.Do("run LoginCommand", "set Identifier " + identifier, "set Password " + password, "run NextCommand");
                // The login stays on the login page because the code check was refused.
                Assert.Equal("//Login", phone.Route);
                // The data folder outlives the disposed phone and is reopened below.
                dataDir = phone.DataDir;
            }
            finally
            {
                // Restored in finally so later tests get working tokens even if this block fails.
                ServerBackend.TokenLifetime = lifetime;
            }

            // Counting before the resend lets the check two steps below prove that exactly one new
            // mail went out.
            int mails = Outbox.Mails.Count(m => m.To == email);
            using var reopened = PhoneProcess.Reopen(dataDir);
            // Reopening the same data folder resumes at the code page, since the code was never
            // checked.
            reopened.ExpectRoute("//LoginCodes1");
            reopened.Do("set Code 0000");
            Assert.Contains(Texts.Of("ServerCodeNotValid"), reopened.Do("run NextCommand"));
            Assert.Contains(Texts.Of("UserCodeHelp2"), reopened.Do("run SendCommand"));
            Assert.Equal(mails + 1, Outbox.Mails.Count(m => m.To == email));
            // LastCode takes the newest mail with "Code: " for the address, so this is the code
            // just resent.
            reopened.Do("set Code " + Backend.LastCode(email), "run NextCommand");
            reopened.ExpectRoute("//MainPage");
        }

        [Fact]
        public void LogInOnANewPhoneAndGetForgottenUserNameAndPassword()
        {
            string email, identifier, password;
            using (var first = Users.Register("Lena"))
            {
                (email, (identifier, password)) = (first.Email, first.Account);
            }

            using (var phone = PhoneProcess.Fresh("Lena-b"))
            {
                // Tapping the forgotten-name link opens a prompt; "answer" types the email, and
                // the server mails the identifier as the whole body.
                phone.Do("run LoginCommand", "tap " + Texts.Of("UserForgotUserName"), "answer " + email);
                Assert.Contains(Outbox.Mails, m => m.To == email && m.Body == identifier);
                phone.Do("set Identifier " + identifier, "set Password wrong123");
                // Do returns the driver's output, which must show the invalid-user text for the
                // wrong password.
                Assert.Contains(Texts.Of("ServerInvalidUser"), phone.Do("run NextCommand"));
                phone.Do("set Password " + password, "run NextCommand");
                phone.ExpectRoute("//MainPage");
            }

            using var other = PhoneProcess.Fresh("Lena-c");
            // A reset needs only the identifier; the mail's whole body is the new password.
            other.Do("run LoginCommand", "set Identifier " + identifier, "run ResetPasswordCommand");
            string mailed = Outbox.Mails.Last(m => m.To == email).Body;
            Assert.NotEqual(password, mailed);
            other.Do("set Password " + mailed, "run NextCommand");
            other.ExpectRoute("//MainPage");
            // Logging in with a mailed password leads to an alert asking the user to change it.
            other.WaitFor(Texts.Of("UserChangePasswordAlert"));
        }

        [Fact]
        public void AccountEditionChangesIdentifierEmailAndPasswordThenDeletesTheAccount()
        {
            using var phone = Users.Register("Mia");
            string identifier = phone.Account.Identifier + ".new";
            string email = "new." + phone.Email;
            string password = "alongerpassword2024";

            // Action 1 edits the identifier, 2 the email, 3 the password and 4 deletes the
            // account, as the steps below use them.
            phone.Do("go //UserPage", "run User.ActionCommand 1", "set Identifier " + identifier, "run SaveCommand");
            phone.ExpectRoute("//UserPage");
            phone.Do("run User.ActionCommand 2", "set Email " + email, "run SaveCommand");
            // Changing the email asks for the code mailed to the new address, read here from the
            // outbox.
            phone.Do("answer " + Backend.LastCode(email));
            phone.ExpectRoute("//UserPage");
            phone.Do("run User.ActionCommand 3", "set PasswordBefore " + phone.Account.Password, "set Password " + password,
                "set RepeatPassword " + password, "run SaveCommand");
            phone.ExpectRoute("//UserPage");
            Assert.Contains(identifier, phone.Output);
            Assert.Contains(email, phone.Output);

            // Reset from the password form, then cancel: the mail to the new address must end with
            // the password just set.
            phone.Do("run User.ActionCommand 3", "run ResetPasswordCommand", "run CancelCommand");
            Assert.EndsWith(": " + password, Outbox.Mails.Last(m => m.To == email).Body);

            // A second phone logs in with the new identifier and password, proving the server
            // stored both changes.
            using (var other = PhoneProcess.Fresh("Mia-b"))
            {
                other.Do("run LoginCommand", "set Identifier " + identifier, "set Password " + password, "run NextCommand");
                other.ExpectRoute("//MainPage");
            }

            // Deleting asks for the current password and a confirmation, answered with 1; the app
            // then ends on the error page.
            phone.Do("run User.ActionCommand 4", "set PasswordBefore " + password, "run SaveCommand", "answer 1");
            phone.ExpectRoute("//ErrorPage");
            // After deletion the server answers a login for that identifier with "9", which maps
            // to the user-not-found text in the table below.
            Assert.Equal("9", Http(Backend.Url + "user/Login", new { Identifier = identifier }));
        }

        [Fact]
        public void PushTokenIsRegisteredAndRequestedAgain()
        {
            using var phone = Users.Register("Tom");
            // The phone driver keeps its push token in this file; deleting it stands for the phone
            // getting a new one.
            string file = Path.Combine(phone.DataDir, "push-token");
            string token = File.ReadAllText(file);
            phone.Do("go SettingPage", "run TappedTokenCommand");
            Assert.Equal("Token: " + token, phone.Value("Token"));

            // The phone gets a new token; the sync page asks for it and registers it.
            File.Delete(file);
            phone.Do("go //Sync");
            Assert.Contains("Token solicitado exitosamente", phone.Do("run SendCommand"));
            string renewed = File.ReadAllText(file);
            Assert.NotEqual(token, renewed);
            phone.Do("go SettingPage", "run TappedTokenCommand");
            Assert.Equal("Token: " + renewed, phone.Value("Token"));
        }

        [Theory]
        [InlineData("1", nameof(ServerErrors.ServerInvalidUserText))]
        [InlineData("2", nameof(ServerErrors.ServerExceptionText))]
        [InlineData("3", nameof(ServerErrors.ServerVersionInvalideText))]
        [InlineData("4", nameof(ServerErrors.UserNotConnectedText))]
        [InlineData("5", nameof(ServerErrors.ServerIncompleteInstallationText))]
        [InlineData("6", nameof(ServerErrors.ServerRepeatEmailText))]
        [InlineData("7", nameof(ServerErrors.ServerRepeatUserText))]
        [InlineData("8", nameof(ServerErrors.ServerInfoIcompleteText))]
        [InlineData("9", nameof(ServerErrors.ServerUserNotFoundText))]
        [InlineData("10", nameof(ServerErrors.ServerUpdateObjectMetFaildText))]
        [InlineData("11", nameof(ServerErrors.ServerCodeNotValidText))]
        [InlineData("12", nameof(ServerErrors.ServerUserEmailNotAuthoText))]
        [InlineData("13", nameof(ServerErrors.ServerCodeNotValid_NewCodeText))]
        [InlineData("77", nameof(ServerErrors.ServerExceptionText) + "77")]
        public void ServerErrorCodesGiveTheirTexts(string code, string text)
        {
            // Each property is set to its own name, so the text returned names the property
            // GetTextError picked; an unknown code such as 77 gives the exception text followed by
            // the code.
            var errors = new ServerErrors();
            foreach (var property in typeof(ServerErrors).GetProperties())
            {
                property.SetValue(errors, property.Name);
            }

            Assert.Equal(text, errors.GetTextError(code));
        }

        [Fact]
        public void ClientReadsTheErrorOfMessageErrorOfA400BodyAndOfCodeReply()
        {
            // The device signs up but doesn't check its code yet.
            var (rest, user) = SignUp(NewDevice());

            // Before the code is checked, ValidEmail answers false with the
            // incomplete-installation text.
            Assert.Equal((false, Texts.Of("ServerIncompleteInstallation")), rest.ValidEmail("x@example.org").Result);
            Assert.Equal(Texts.Of("ServerCodeNotValid"), rest.RegisterCodeAsync(user, "0000", false).Result);
            var again = new User { Email = user.Email, Password = "x" };
            // The same address from a second device returns the already-registered text with 1.
            Assert.Equal((Texts.Of("ServerEmailAlreadyRegistred"), 1), NewDevice().RegisterUserAsync(again).Result);
        }

        [Theory]
        [InlineData("expired", true, 1)]
        [InlineData("refused", true, 2)]
        [InlineData("wrong password", false, 1)]
        public void TokenIsRenewedWhenExpiredOrRefused(string token, bool works, int posts)
        {
            var (rest, user) = SignUp(NewDevice());
            // An empty reply means the code was accepted, which stores a token in the preferences.
            Assert.Equal(string.Empty, rest.RegisterCodeAsync(user, user.Code, false).Result);
            string valid = Xamarin.Essentials.Preferences.Get("jwt_token", null);
            // A JWT is header, claims and signature joined by dots; only the claims are replaced.
            string[] parts = valid.Split('.');
            // Expired puts exp ten minutes in the past; the other cases put it thirty minutes
            // ahead, counted in Unix seconds.
            long exp = DateTimeOffset.UtcNow.AddMinutes(token == "expired" ? -10 : 30).ToUnixTimeSeconds();
            // Base64url: padding dropped, '+' made '-' and '/' made '_'. The original signature is
            // kept, so it no longer belongs to these claims.
            string claims = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{{\"sub\":\"{user.KeyUser}\",\"ins\":\"{user.CodeInstall}\",\"exp\":{exp}}}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            string stored = parts[0] + "." + claims + "." + parts[2];
            Xamarin.Essentials.Preferences.Set("jwt_token", stored);
            var service = new HttpClientService(Backend.Url, AppShellViewModel.DatabaseInstance);
            // With a wrong stored password the service can't log in again to renew the token.
            if (token == "wrong password")
            {
                user.Password = "y";
                AppShellViewModel.DatabaseInstance.UpdateUser(user);
            }

            var sent = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Records the full URL of every request HttpClient sends, so the test can count the
            // ValidEmail posts.
            using var listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllData,
                ActivityStopped = activity => sent.Enqueue(activity.GetTagItem("url.full") as string),
            };
            ActivitySource.AddActivityListener(listener);
            // Expired: renewed before sending, so one post. Refused: sent, renewed, sent again, so
            // two. Wrong password: one post and error "4".
            var (reply, error) = service.PostAsyncObj<ReplyObj>(new { EmailUser = "x@example.org" }, "user/ValidEmail", false).Result;
            Assert.Equal(posts, sent.Count(url => url.EndsWith("user/ValidEmail")));
            Assert.Equal(works ? string.Empty : "4", error);
            Assert.Equal(works, reply != null && reply.CodeReply == string.Empty);
            // The stored token changes only when renewal worked.
            Assert.Equal(works, service.GetTokenJWT() != stored);
            if (works)
            {
                // A call the server doesn't know returns error "2".
                Assert.Equal("2", service.PostAsyncSimple(new { }, "user/NoSuchCall", false).Result.Item2);
            }
        }

        [Theory]
        [InlineData("abcd1234")]
        [InlineData("abcdefghijklmnop")]
        [InlineData("ñandú con 30 letras y 4 números")]
        public void PasswordEncryptionRoundTrips(string password)
        {
            // A new random key for each case, so the round trip can't depend on a fixed key.
            string key = Guid.NewGuid().ToString();
            Assert.Equal(password, ActiveCrypt.DecryptData(ActiveCrypt.EncryptData(password, key), key));
        }

        [Theory]
        [InlineData("email", "", "", "FieldRequired|UserEmail")]
        [InlineData("email", "ann@example", "", "FieldNotValid|UserEmail")]
        [InlineData("email", "ann smith@example.org", "", "FieldNotValid|UserEmail")]
        [InlineData("email", "ann@mail@example.org", "", "FieldNotValid|UserEmail")]
        [InlineData("email", "ann.smith@example.org", "", "")]
        [InlineData("password", "", "", "FieldRequired|UserPassword")]
        [InlineData("password", "abc1234", "abc1234", "UserPasswordHelp")]
        [InlineData("password", "abcdefgh", "abcdefgh", "UserPasswordHelp")]
        [InlineData("password", "12345678", "12345678", "UserPasswordHelp")]
        [InlineData("password", "abcd-1234", "abcd-1234", "UserPasswordHelp")]
        [InlineData("password", "abcd1234", "", "FieldRequired|UserPasswordRepeat")]
        [InlineData("password", "abcd1234", "abcd1235", "FieldNotEqual|UserPassword|UserPasswordRepeat")]
        [InlineData("password", "abcd1234", "abcd1234", "")]
        [InlineData("identifier", "", "", "FieldRequired|UserName")]
        [InlineData("identifier", "ann.s", "", "UserNameHelp")]
        [InlineData("identifier", "josé.luis", "", "UserNameHelp")]
        [InlineData("identifier", "ann_smith", "", "UserNameHelp")]
        [InlineData("identifier", "ann.smith2", "", "")]
        public void AccountFieldsAreValidated(string field, string value, string repeat, string expected)
        {
            // The expected value is a text key and its argument keys joined by '|';
            // "FieldNotEqual|UserPassword|UserPasswordRepeat" becomes Texts.Of("FieldNotEqual",
            // Texts.Of("UserPassword"), Texts.Of("UserPasswordRepeat")). An empty value means the
            // input is valid.
            string[] keys = expected.Split('|');
            string text = expected == string.Empty ? string.Empty : Texts.Of(keys[0], keys.Skip(1).Select(key => Texts.Of(key)).ToArray());
            // Only the password check gets the repeated value, together with the two field labels
            // it uses in its texts.
            string result = field == "email" ? UserRegisterAccountViewModel.IsValidEmail(value)
                : field == "password" ? UserRegisterAccountViewModel.IsValidPassword(value, repeat, Texts.Of("UserPassword"), Texts.Of("UserPasswordRepeat"))
                : UserRegisterAccountViewModel.IsValidIdentifier(value);
            Assert.Equal(text, result);
        }

        private static string Http(string url, object body)
        {
            using var http = new HttpClient();
            // Blocks on the post and returns the reply's MessageError string.
            return http.PostAsJsonAsync(url, body).Result.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>().Result.GetProperty("MessageError").GetString();
        }

        /// <summary>
        /// Another server stand-in in this process, on a free loopback port; its address ends in "/".
        /// </summary>
        private static (WebApplication, string) StartServer(bool requireAuthorisation)
        {
            // The port is only known to be free when FreePort checks it; the server then binds it,
            // and the address given to it has no trailing slash.
            int port = Backend.FreePort();
            return (ServerHost.StartAsync($"http://127.0.0.1:{port}", requireAuthorisation, Backend.Storage).Result, $"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// The app's services on a new, empty data folder of this process, against the test server.
        /// </summary>
        private static IDataREST NewDevice()
        {
            // Ensure starts the shared server first, so Backend.Url is set before it is copied to
            // the app.
            Phone.Init();
            Backend.Ensure();
            // The data folder must be set before InitDB; a new Guid folder makes the device start
            // empty.
            Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltazo-tests", "device-" + Guid.NewGuid().ToString("N")));
            AppShellViewModel.URL = Backend.Url;
            AppShellViewModel.InitDB();
            return AppShellViewModel.ServicesRESTInstance;
        }

        /// <summary>
        /// Signs up a new account from the device (its code not checked yet).
        /// </summary>
        private static (IDataREST, User) SignUp(IDataREST rest)
        {
            // The key, installation code and identifier start empty and the email is unique on
            // every call.
            var user = new User { KeyUser = string.Empty, CodeInstall = string.Empty, Identifier = string.Empty, Password = "x", Email = $"dev.{Guid.NewGuid():N}@example.org" };
            // An empty text with 0 means the sign-up succeeded.
            Assert.Equal((string.Empty, 0), rest.RegisterUserAsync(user).Result);
            return (rest, user);
        }
    }
}
