/*
 * Runs whole app jobs end to end through PhoneProcess, using go, set, run, answer and similar
 * commands whose output the phone returns, and checks the pages, values and files that follow. It
 * also tests the sync rules directly, with a DataService and DataREST wired to an in-process
 * OperationsServer. On the sync path, NewPhoneData points ZALTAZO_DATA_DIR at a new folder and
 * inserts user u1. The server then hands out each round's operations from a lambda, and Applied
 * reads back which UserProfileUsers rows were stored. OperationsServer notes the NextOperation of
 * every request in Asked and of every acknowledgement in Acked. Run bounds each async call to 60
 * seconds, so a hung sync fails the test instead of blocking it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SQLite;
using ZaltaZo.Host;
using ZaltaZo.Server;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of settings, sync, backup, about, administration and prompts, and the sync rules
    /// they rest on.
    /// </summary>
    public class SystemTests
    {
        /// <summary>
        /// Settings are chosen in one process and read in a second process on the same data folder,
        /// so each assertion shows that the value was stored and not only held in memory.
        /// </summary>
        [Fact]
        public void SettingsChosenShapeTheNextStart()
        {
            // The folder is captured inside the using so it outlives the first phone, which is
            // disposed before Reopen starts again on that folder.
            string dataDir;
            using (var phone = Users.Register("Sam"))
            {
                dataDir = phone.DataDir;
                // Each answer comes just before the run whose choice it replies to: Inbox for the
                // default page, Topics for the extra page, Sound 2 for the sound.
                phone.Do("go SettingPage", "answer Inbox", "run TappedDefaultPageCommand", "answer Topics", "run TappedPageExtraCommand",
                    "answer Sound 2", "run TappedSoundCommand", "set Setting.SendMail true", "run SaveCommand");
                phone.ExpectRoute("//MainPage");
            }

            using (var phone = PhoneProcess.Reopen(dataDir))
            {
                // On reopening, the chosen default page Inbox is the one the main page shows.
                Assert.Contains("page: ZaltaZo.MainPage \"Inbox\"", phone.Output);
                Assert.Equal("Topics", phone.Value("TitlePageExtra"));
                phone.Do("go SettingPage");
                Assert.Equal("Sound 2", phone.Value("Sound"));
                Assert.Equal("True", phone.Value("Setting.SendMail"));
            }
        }

        /// <summary>
        /// The restore is checked on a second phone with its own folder, so the user it ends with
        /// can only have come from the zip.
        /// </summary>
        [Fact]
        public void BackupRestoresTheUserOnAnotherPhone()
        {
            using var phone = Users.Register("Bea");
            // The answer matches the text the backup shows on success, and the zip is expected in
            // the phone's own Download folder.
            phone.Do("go //Sync", "answer The backup was executed correctly", "run BackupCommand");
            string zip = Path.Combine(phone.DataDir, "Download", "BackupPelican.zip");
            Assert.True(File.Exists(zip), phone.Output);

            using var other = PhoneProcess.Fresh("BeaAgain");
            // The zip path is given as the picked file before the restore runs.
            other.Do("pick " + zip, "run RestoreCommand");
            other.ExpectRoute("//MainPage");
            other.Do("go //UserPage");
            Assert.Equal(phone.Email, other.Value("User.User.Email"));
        }

        [Fact]
        public void ContactsProfileChangeArrivesLiveAndAfterResume()
        {
            using var ann = Users.Register("Ann");
            using var ben = Users.Register("Ben");
            // Ben is Ann's only contact, so Contacts[0] is his public profile.
            Users.AddContact(ann, ben);

            Rename(ben, "Ben Live");
            // ExpectValue waits for the change, which reaches Ann while her app is active.
            ann.ExpectValue("Contacts[0].Description", "Ben Live");

            ann.Do("sleep");
            Rename(ben, "Ben Later");
            // While Ann sleeps, a second of waiting must leave the old name in place; only resume
            // brings the later one.
            Thread.Sleep(1000);
            Assert.Equal("Ben Live", ann.Value("Contacts[0].Description"));
            ann.Do("resume");
            ann.ExpectValue("Contacts[0].Description", "Ben Later");
        }

        [Fact]
        public void AboutOpensTheHelpAndTheContract()
        {
            using var phone = Users.Register("Abe");
            phone.Do("go //AboutPage");
            // A freshly registered user is not an administrator.
            Assert.Equal("False", phone.Value("IsAdmin"));
            phone.Do("run HelpCommand");
            phone.ExpectRoute("//AboutPage/UserHelpPage");
            // The help list is read as Value renders a collection, here its item count.
            Assert.Equal("[5 items]", phone.Value("Helps"));
            phone.Do("run CloseCommand");
            phone.ExpectRoute("//AboutPage");
            // Do returns the output of the navigation, which must show the contract's heading.
            Assert.Contains("TERMS OF USE", phone.Do("go UserContratPage"));
        }

        [Fact]
        public async Task AdministratorInvitesAnEmailThatCanThenRegister()
        {
            Backend.Ensure();
            // url keeps a trailing slash for building request paths, and the server gets it
            // without one.
            int port = Backend.FreePort();
            string url = $"http://127.0.0.1:{port}/";
            var server = await ServerHost.StartAsync(url.TrimEnd('/'), true, Backend.Storage);
            // Each variable's name is kept with its prior value, which may be null, so the finally
            // block can put it back.
            var saved = new[] { "ZALTAZO_URL", "ZALTAZO_SIGNALR_HOST" }.Select(v => (v, Environment.GetEnvironmentVariable(v))).ToList();
            try
            {
                using (var http = new HttpClient())
                {
                    // Four accounts before the administrator's, who is the fifth (u5).
                    for (int i = 0; i < 4; i++)
                    {
                        // The responses are not checked; only the number of accounts created
                        // matters.
                        await http.PostAsync(url + "user", new StringContent($"{{\"Email\":\"filler{i}@example.org\",\"Password\":\"p\"}}", Encoding.UTF8, "application/json"));
                    }
                }

                // These are set before Users.Register, so the phones started below run with them.
                Environment.SetEnvironmentVariable("ZALTAZO_URL", url);
                Environment.SetEnvironmentVariable("ZALTAZO_SIGNALR_HOST", $"127.0.0.1:{port}");
                // The "N" GUID format gives 32 hex digits, which makes the invited address new on
                // every run.
                string invited = $"carol.{Guid.NewGuid():N}@example.org";
                using (var admin = Users.Register("Root"))
                {
                    admin.Do("go //AboutPage", "run AdminCommand");
                    admin.ExpectRoute("//AboutPage/AdminPage");
                    admin.Do("set Email " + invited, "set Description Welcome", "run SendCommand");
                    // The administrator's send is accepted when Code shows the text asserted here.
                    Assert.Equal("Correo ingresado.", admin.Value("Code"));
                }

                using var carol = PhoneProcess.Fresh("Carol");
                // Carol repeats the first sign-up steps of Users.Register; reaching LoginProfiles2
                // shows the invited address was accepted.
                carol.Do("run RegisterCommand", "set Email " + invited, "run CreatePasswordCommand", "set BirthdayDate 1990-05-04",
                    "set Country Spain", "run TappedContratCommand", "run AcceptContratCommand", "run NextCommand");
                carol.ExpectRoute("//LoginProfiles2");
            }
            finally
            {
                // Setting a variable to a saved null removes it again.
                saved.ForEach(s => Environment.SetEnvironmentVariable(s.v, s.Item2));
                await server.StopAsync();
            }
        }

        [Fact]
        public void PromptGivesTheReasonOfARejectedTask()
        {
            using var phone = Users.Register("Pia");
            OpenTask(phone, "Demo: paying the electricity bill");
            // Finalizing the demo task makes opening it again lead to the prompt page.
            phone.Do("run TaskInfo.Params.FinalizeCommand");
            OpenTask(phone, "Demo: paying the electricity bill");
            phone.Do("run BackCommand");
            phone.ExpectRoute("//MainPage/TaskPage/PromptPage");
            // Text sent with BeforeCommand is never stored as a message, as the final assertion
            // shows.
            phone.Do("set TextToSend Cancelled reason", "run BeforeCommand");
            // The second text, sent with NextCommand, becomes the task's reason.
            phone.Do("run BackCommand", "set TextToSend Not paid yet", "run NextCommand");

            OpenTask(phone, "Demo: paying the electricity bill");
            phone.Do("run TabSelectedCommand 0");
            // The first 12 message slots are listed, and exactly one of them must hold the reason.
            var bodies = Enumerable.Range(0, 12).Select(i => phone.Do($"list Messages.Messages[{i}]")).ToList();
            Assert.Single(bodies, b => b.Contains("Not paid yet"));
            Assert.DoesNotContain(bodies, b => b.Contains("Cancelled reason"));
        }

        [Fact]
        public void OldDatabaseIsMigratedAtStart()
        {
            string dataDir;
            using (var phone = Users.Register("Olga"))
            {
                dataDir = phone.DataDir;
            }

            using (var db = new SQLiteConnection(Path.Combine(dataDir, "ZaltaZo.db3")))
            {
                // The settings table gets older values and a VersionApp table records version 25,
                // so the reopened app has something to migrate.
                db.Execute("UPDATE SettingApp SET InboxCountDays = ?, ReminderDateTimeDefaultId = ?", 3, "3");
                db.Execute("CREATE TABLE VersionApp (Key varchar primary key, Version integer)");
                db.Execute("INSERT INTO VersionApp (Key, Version) VALUES (?, ?)", "1", 25);
            }

            string preferences = Path.Combine(dataDir, "preferences.json");
            var stored = JsonNode.Parse(File.ReadAllText(preferences)).AsObject();
            // Without PelicanVersion, the preferences no longer mark the data as up to date.
            stored.Remove("PelicanVersion");
            File.WriteAllText(preferences, stored.ToJsonString());

            using (var phone = PhoneProcess.Reopen(dataDir))
            {
                phone.ExpectRoute("//MainPage");
                phone.Do("go SettingPage");
                // Both edited settings come back replaced: 90 inbox days and the one-hour-plus
                // reminder id.
                Assert.Equal("90", phone.Value("Setting.InboxCountDays"));
                Assert.Equal(DateTimeDefaultEnum.GetOneHourPlusId(), phone.Value("Setting.ReminderDateTimeDefaultId"));
            }

            // After the migration, the app writes PelicanVersion 32 back to the preferences.
            Assert.Equal("32", JsonNode.Parse(File.ReadAllText(preferences))["PelicanVersion"].ToString());
        }

        [Fact]
        public void SyncAppliesBatchesOfOneKeyOpAndSkipsAFailingOne()
        {
            // Round 0 gives keys 1, 2, 2, 3, with key 2 carried by two operations, one of whose
            // key strings lacks the "#" part; every later round gives nothing.
            using var server = new OperationsServer(round => round == 0
                ? new[] { Op(1, "u1_1#u7"), Op(2, "u1_1#u8"), Op(2, "u1_1"), Op(3, "u1_1#u9") }
                : new Common.Operation[0]);
            var (data, rest) = NewPhoneData(server.Url);

            Assert.True(Run(() => rest.SyncAllAsync()).Item1);

            // Trace: u7 (key 1) and u9 (key 3) are stored, u8 from the key 2 batch is not, and a
            // Sync exception is logged. Keys 1, 2 and 3 are still acknowledged, and the second
            // request asks from 3.
            Assert.Equal(new[] { "u7", "u9" }, Applied(data));
            Assert.Equal(3, data.DataServiceSync.GetNextOperation());
            Assert.Equal(new long[] { 0, 3 }, server.Asked);
            Assert.Equal(new long[] { 1, 2, 3 }, server.Acked);
            Assert.Contains(data.GetAllExceptions(), e => e.NumberEx == "Sync");
        }

        [Theory]
        [InlineData(new[] { 1 }, 1)]
        [InlineData(new[] { 3, 0 }, 2)]
        [InlineData(new[] { 2 }, 51)]
        public void SyncAsksAgainWhileMoreThanOneOperationCame(int[] counts, int rounds)
        {
            // key is shared across rounds, so the keys keep rising 1, 2, 3 from round to round.
            long key = 0;
            // The last count repeats for later rounds. Trace: {1} gives one request; {3, 0} gives
            // a second request that returns nothing; {2} keeps returning two, and the test expects
            // 51 requests in all.
            using var server = new OperationsServer(round => Enumerable.Range(0, counts[Math.Min(round, counts.Length - 1)])
                .Select(i => Op(++key, "u1_1#u" + key)).ToArray());
            var (_, rest) = NewPhoneData(server.Url);

            Assert.True(Run(() => rest.SyncAllAsync()).Item1);

            Assert.Equal(rounds, server.Asked.Count);
        }

        [Theory]
        [InlineData(6, true, false, 6)]
        [InlineData(8, false, true, 5)]
        [InlineData(5, false, false, 5)]
        public void PushedOperationIsAppliedOnlyWhenNextInSequence(long keyOp, bool applied, bool fullSync, long next)
        {
            using var server = new OperationsServer(round => new Common.Operation[0]);
            var (data, rest) = NewPhoneData(server.Url);
            // Next is set to 5. Trace: key 6 is applied and next becomes 6; key 8 is not applied
            // and starts a full sync asking from 5; key 5 is neither applied nor synced.
            data.DataServiceSync.SetNext("5");

            Run(async () =>
            {
                await rest.TryAddOperationAsync(Op(keyOp, "u1_1#u7"));
                return true;
            });

            Assert.Equal(applied, Applied(data).Contains("u7"));
            Assert.Equal(fullSync ? new long[] { 5 } : new long[0], server.Asked);
            Assert.Equal(next, data.DataServiceSync.GetNextOperation());
        }

        [Theory]
        [InlineData("SYNC", false, 2)]
        [InlineData("O,{\"KeyOp\":\"1\",\"ObjectName\":\"UserProfiles\",\"TypeOperation\":\"POSTUSERPROFILEUSER\",\"JsonOperation\":\"u1_1#u7\"}", true, 1)]
        public void ChannelNoticeSyncsOrAppliesTheOperation(string notice, bool applied, int asked)
        {
            using var server = new OperationsServer(round => new Common.Operation[0]);
            var (data, rest) = NewPhoneData(server.Url);
            // The channel connects to the test server's host and port without TLS.
            AppShellViewModel.IPSIGNALR = new Uri(server.Url).Authority;
            AppShellViewModel.IPSIGNALRSECURE = false;
            var global = new GlobalService(rest, data);
            Assert.Equal(0, Run(() => global.Connect()));

            // The notice goes to group u1_i1, which is built from user u1 and install i1 in
            // NewPhoneData.
            server.Push(notice);
            var until = DateTime.UtcNow.AddSeconds(10);
            // The loop polls for up to 10 seconds until both the request count and the stored row
            // match the case.
            while (server.Asked.Count < asked || Applied(data).Contains("u7") != applied)
            {
                Assert.True(DateTime.UtcNow < until, "the notice wasn't handled");
                Thread.Sleep(100);
            }

            // The extra half second lets any further request show up before the count is checked.
            Thread.Sleep(500);
            Assert.Equal(asked, server.Asked.Count);
            Run(async () =>
            {
                await global.Disconnect();
                return true;
            });
        }

        private static void Rename(PhoneProcess phone, string name)
        {
            // The public profile is the one contacts hold, so renaming it is what other users see.
            phone.Do("set SelectedItem " + Users.PublicProfile(phone), "run EditProfileCommand");
            phone.ExpectRoute("//ProfilesPage/ProfilePage/ProfileEditionPage");
            phone.Do("set Profile.Description " + name, "run SaveCommand");
        }

        private static void OpenTask(PhoneProcess phone, string name)
        {
            phone.Do("go //MainPage");
            // Only the first 10 scheduled items are searched, by the name in their listing; First
            // throws when none matches.
            int at = Enumerable.Range(0, 10).First(i => phone.Do($"list MeetingsTasks.Scheduled.MeetingsTasks[{i}]").Contains($"Name (String, settable) = \"{name}\""));
            phone.Do($"set MeetingsTasks.Scheduled.SelectedItem MeetingsTasks.Scheduled.MeetingsTasks[{at}]");
            phone.ExpectRoute("//MainPage/TaskPage");
        }

        private static Common.Operation Op(long keyOp, string keys)
        {
            // Every test operation uses the same object and type; JsonOperation carries the keys
            // that Applied later finds as KeyUser rows.
            return new Common.Operation { KeyOp = keyOp.ToString(), ObjectName = "UserProfiles", TypeOperation = "POSTUSERPROFILEUSER", JsonOperation = keys };
        }

        /// <summary>
        /// The app's data on a new folder with a validated user u1, and its REST client on url.
        /// </summary>
        private static (DataService, DataREST) NewPhoneData(string url)
        {
            Phone.Init();
            // Each call gets a new data folder, so stored rows and the next operation never carry
            // over between tests.
            Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", Path.Combine(Path.GetTempPath(), "zaltazo-tests", "sync-" + Guid.NewGuid().ToString("N")));
            var data = new DataService();
            // KeyUser u1 and CodeInstall i1 give the channel group that Push targets.
            data.Insert(new User { KeyUser = "u1", CodeInstall = "i1", Password = "p", IsValidCode = true, IsLoginStep = 8 });
            return (data, new DataREST(url, data));
        }

        private static List<string> Applied(DataService data)
        {
            // The order by KeyUser makes the list comparable to a fixed expected array.
            return data.GetConnection().Query<UserProfileUser>("SELECT * FROM UserProfileUsers ORDER BY KeyUser").Select(r => r.KeyUser).ToList();
        }

        private static T Run<T>(Func<Task<T>> work)
        {
            // The work runs on the thread pool, and a wait past 60 seconds fails the test.
            var task = Task.Run(work);
            Assert.True(task.Wait(TimeSpan.FromSeconds(60)), "the sync didn't end");
            return task.Result;
        }

        /// <summary>
        /// A server that answers user/operations with the operations of each round and notes the
        /// NextOperation of every request and acknowledgement.
        /// </summary>
        private sealed class OperationsServer : IDisposable
        {
            private readonly WebApplication _app;

            public OperationsServer(Func<int, Common.Operation[]> operations)
            {
                Url = $"http://127.0.0.1:{Backend.FreePort()}/";
                var builder = WebApplication.CreateBuilder();
                builder.WebHost.UseUrls(Url);
                // Clearing the providers keeps server logging out of the test output.
                builder.Logging.ClearProviders();
                builder.Services.AddSignalR();
                _app = builder.Build();
                // The hub is mapped at ServerHost.HubPath so the app's channel connects to the
                // same path as on the real server.
                _app.MapHub<ChatHub>(ServerHost.HubPath);
                // An unsigned token that stays valid: the app only reads its expiry.
                string token = Base64("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64("{\"exp\":4102444800}") + ".";
                _app.MapPost("/auth/login2", () => Results.Json(new { Token = token }));
                _app.MapPost("/user/operations", async (HttpContext c) =>
                {
                    long next = await Next(c);
                    // The lock keeps Asked and the round index in step, so the n-th request (from
                    // 1) gets round n - 1.
                    lock (Asked)
                    {
                        Asked.Add(next);
                        return Results.Json(new { MessageError = "", Operations = operations(Asked.Count - 1), OperationsProcessedAndRead = new object[0] });
                    }
                });
                _app.MapPost("/user/OperationsProcessed", async (HttpContext c) =>
                {
                    // Each acknowledgement's NextOperation is recorded in arrival order.
                    Acked.Add(await Next(c));
                    return Results.Ok();
                });
                _app.StartAsync().Wait();
            }

            public string Url { get; }

            /// <summary>
            /// Pushes a notice to the channel of user u1's installation i1.
            /// </summary>
            public void Push(string notice)
            {
                // Wait blocks until the notice is sent, so the polling that follows starts after
                // it.
                _app.Services.GetRequiredService<IHubContext<ChatHub>>().Clients.Group("u1_i1").SendAsync("ReceiveMessage", "server", notice).Wait();
            }

            public List<long> Asked { get; } = new List<long>();

            public List<long> Acked { get; } = new List<long>();

            private static async Task<long> Next(HttpContext c)
            {
                return (long)(await JsonNode.ParseAsync(c.Request.Body))["NextOperation"];
            }

            private static string Base64(string text)
            {
                // These are Base64url segments without padding, the form JWT parts use.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }

            public void Dispose()
            {
                _app.StopAsync().Wait();
            }
        }
    }
}
