/*
 * Tests the schedule in two ways. End-to-end tests start one or two phones with Users.Register and
 * drive them through PhoneProcess commands (run, set, answer, go, list), reading values back
 * through the driver's listings. Find resolves an item's list path and polls, because items can
 * arrive later through the server. In-process tests call OpenData on a temporary folder, then call
 * view models and services through Phone.Loop.Invoke on the returned data service. Tests that need
 * a signed-up user start from a private copy of the folder that _signedUp registers once, so no
 * test changes another test's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZaltaZo.Host;
using Xunit;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// Jobs of meetings, tasks, alarms and the calendar, and the rules of dates, repetitions,
    /// durations, alarms and the automatic states they rest on.
    /// </summary>
    public class ScheduleTests
    {
        /// <summary>
        /// Binding-context path of the scheduled list, passed to Find as its list and used in "set
        /// ...SelectedItem" commands.
        /// </summary>
        private const string Scheduled = "MeetingsTasks.Scheduled.MeetingsTasks";

        /// <summary>
        /// Registers Dana at most once for the whole class. The using disposes the phone when the
        /// lambda returns, so its process has quit before any test copies the folder with
        /// CopyFolder.
        /// </summary>
        private static readonly Lazy<string> _signedUp = new Lazy<string>(() =>
        {
            using var phone = Users.Register("Dana");
            return phone.DataDir;
        });

        [Fact]
        public void MeetingInvitationReachesTheGuest()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            // The server has to bring the invitation to Bob, which is why Find below polls for it.
            InviteToParty(alice, bob);
            string party = Find(bob, Scheduled, "Party");
            // Bob has not answered yet, so the invitation still reads as not accepted.
            Assert.Equal("False", bob.Value(party + ".Accepted"));
            // Do returns only what was printed after this command, so the page line shows that
            // selecting the item opened the invitation page.
            Assert.Contains("page: ZaltaZo.MeetingInvitationPage \"Invitation\"", bob.Do("set MeetingsTasks.Scheduled.SelectedItem " + party));
        }

        [Fact]
        public void GuestAnswersTheInvitationAndChangesTheAnswer()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            InviteToParty(alice, bob);
            // The answer is given before the command it replies to. The priority and past-date
            // steps below use the same order.
            bob.Do("set MeetingsTasks.Scheduled.SelectedItem " + Find(bob, Scheduled, "Party"), "answer Yes", "run AcceptCommand");
            // Tab 2 shows the members group. The count reaches 2 only after Bob's acceptance has
            // come through the server, and ExpectValue polls for up to 20 seconds.
            alice.Do("set MeetingsTasks.Scheduled.SelectedItem " + Find(alice, Scheduled, "Party"), "run TabSelectedCommand 2");
            alice.ExpectValue("MembersGroup.LabelCount1", "2");

            // Bob changes his answer to doubt. Alice's second counter then goes to 1, and the
            // first drops back to 1, which is only Alice.
            bob.Do("set MeetingsTasks.Scheduled.SelectedItem " + Find(bob, Scheduled, "Party"), "run TabSelectedCommand 2",
                "run MembersGroup.ChangeCommand", "set IsDoubt true", "run SaveCommand");
            alice.ExpectValue("MembersGroup.LabelCount2", "1");
            Assert.Equal("1", alice.Value("MembersGroup.LabelCount1"));
        }

        [Fact]
        public void WeeklyTaskComesBackEveryWeek()
        {
            using var alice = Users.Register("Alice");
            // Two days ahead at 09:00, so the first occurrence and every weekly copy lie in the
            // future.
            DateTime start = DateTime.Today.AddDays(2).AddHours(9);
            // OptionsList[2] opens the task editor, while NewMeeting uses OptionsList[0] for
            // events.
            alice.Do("run NewCommand", "set SelectedItem OptionsList[2]", "set Params.TaskObj.Name Water plants",
                "set Params.TaskObj.WhenStart " + Text(start), "answer High", "run Params.TappedPriorityCommand",
                "run Params.TappedRepeatCommand", "set RepeatList[2].IsChecked true", "run NextCommand", "run SaveCommand");
            alice.ExpectRoute("//MainPage");

            string first = Find(alice, Scheduled, "Water plants");
            string key = alice.Value(first + ".KeyGroup");
            // The copies share the name, so each copy is found by its key suffix _1 to _4.
            // Example: a start on a Wednesday at 09:00 gives copies at 09:00 on the four following
            // Wednesdays, 7, 14, 21 and 28 days later.
            string days = string.Join(" ", Enumerable.Range(1, 4).Select(i => alice.Value(Find(alice, Scheduled, "Water plants", key + "_" + i) + ".WhenStart")));
            Assert.Equal(string.Join(" ", Enumerable.Range(1, 4).Select(i => start.AddDays(7 * i).ToString("MM/dd/yyyy HH:mm:ss"))), days);
            string page = alice.Do("set MeetingsTasks.Scheduled.SelectedItem " + first);
            // The repetition text names the start day in lower case in parentheses, as
            // WeeklyRepetitionIsNamedAfterTheStartDay also checks.
            Assert.Contains($"({start.DayOfWeek.ToString().ToLowerInvariant()})", page);
            Assert.Contains("label: High", page);
        }

        [Fact]
        public void AssignedTaskIsAcceptedDoneAndApproved()
        {
            using var bob = Users.Register("Bob");
            using var alice = Users.Register("Alice");
            // Bob must be Alice's contact before she can pick him as the assignee.
            Users.AddContact(alice, bob);
            bob.Do("go //MainPage");
            alice.Do("go //MainPage", "run NewCommand", "set SelectedItem OptionsList[2]", "set Params.TaskObj.Name Buy bread",
                "set Params.TaskObj.WhenStart " + Text(DateTime.Today.AddDays(2).AddHours(18)), "run Params.OpenProfileAssignedPageCommand");
            // Contacts are matched on their Description line rather than on Name.
            alice.Do("set SelectedItem " + Find(alice, "Contacts", "Bob Tester", field: "Description"), "run SaveCommand");

            bob.Do("set MeetingsTasks.Scheduled.SelectedItem " + Find(bob, Scheduled, "Buy bread"), "run NextCommand");
            bob.Do("set MeetingsTasks.Scheduled.SelectedItem " + Find(bob, Scheduled, "Buy bread"));
            string done = bob.Do("set TaskInfo.Params.IsCheckedFinish true");
            // The output printed after ticking the task as finished must contain "cancelled".
            Assert.Contains("cancelled", done);
            string task = Find(alice, Scheduled, "Buy bread");
            // Alice's copy changes state only once Bob's change reaches her through the server.
            alice.ExpectValue(task + ".StateTaskObjText", "In control");

            alice.Do("set MeetingsTasks.Scheduled.SelectedItem " + task, "run TaskInfo.Params.FinalizeCommand");
            bob.ExpectValue(Find(bob, Scheduled, "Buy bread") + ".StateTaskObjText", "Ended");
        }

        [Fact]
        public void DefaultAlarmRingsAndComesToTheInbox()
        {
            // The folder is kept outside the using, so the first process has quit before Reopen
            // starts a second one on the same data.
            string dataDir;
            using (var alice = Users.Register("Alice"))
            {
                dataDir = alice.DataDir;
                alice.Do("go SettingPage", "run TappedAlarmsMeetingCommand", "set Alarms[3].IsChecked false", "set Alarms[1].IsChecked true", "run NextCommand", "run SaveCommand");
                // Fifteen seconds ahead gives enough time to save. WaitFor checks only the output
                // since the last command, which here is SaveCommand.
                NewMeeting(alice, "Standup", DateTime.Now.AddSeconds(15));
                alice.WaitFor("notification 1: Standup - ", 40);
            }

            using var again = PhoneProcess.Reopen(dataDir);
            again.Do("run TabSelectedCommand 1");
            // After the app is reopened, the alarm has left an automatic message in the inbox
            // group of the meeting.
            Assert.StartsWith(Texts.Of("UserAutomatic") + ": ", again.Value(Find(again, "Inbox.Groups", "Standup") + ".LastMessage"));
        }

        [Fact]
        public void CalendarShowsTheEventsOfTheChosenDay()
        {
            using var alice = Users.Register("Alice");
            DateTime day = DateTime.Today.AddDays(2);
            NewMeeting(alice, "Gym", day.AddHours(10));
            // The month is changed before the day is selected, so the grid holds that day's month
            // when ThereIsData is read below.
            alice.Do("run CalendarCommand", "run TabSelectedCommand 0", "run ForMonth.CalendarVM.MonthChangedCommand " + Text(day),
                "run ForMonth.CalendarVM.DateSelectedCommand " + Text(day));

            // Hour rows from 08:00, the event after the row of its hour.
            Assert.Equal("Gym", alice.Value("ForMonth.MeetingsTasks.MeetingsTasks[3].Name"));
            // The grid starts on Monday, and (DayOfWeek + 6) % 7 turns Sunday's 0 into 6 and
            // Monday's 1 into 0. Example: a month starting on a Wednesday (3) has offset 2, so its
            // 5th day is cell 2 + 4 = 6.
            int cell = ((int)new DateTime(day.Year, day.Month, 1).DayOfWeek + 6) % 7 + day.Day - 1;
            Assert.Equal("True", alice.Value($"ForMonth.CalendarVM.ThereIsData[{cell}].HasData"));
            // The next cell has no event, so HasData marks only days that hold one.
            Assert.Equal("False", alice.Value($"ForMonth.CalendarVM.ThereIsData[{cell + 1}].HasData"));
        }

        [Fact]
        public void PhoneCalendarFollowsTheEvent()
        {
            using var alice = Users.Register("Alice");
            alice.Do("go SettingPage", "set Setting.UpdateLocalCalendar true", "run SaveCommand");
            DateTime when = DateTime.Today.AddDays(3).AddHours(10);
            NewMeeting(alice, "Dentist", when);
            // The phone calendar gets an entry one hour long, shown in the culture's short
            // date/time and short time formats.
            Assert.Contains($"calendar: added #1 {when:g}-{when.AddHours(1):t} Dentist", alice.Output);

            alice.Do("set MeetingsTasks.Scheduled.SelectedItem " + Find(alice, Scheduled, "Dentist"), "run EditGroupCommand",
                "set Params.Meeting.WhenDateTime " + Text(when.AddHours(2)), "run SaveCommand");
            // Moving the meeting two hours later adds a new entry #2 and deletes #1, so an edit
            // replaces the calendar entry rather than updating it.
            alice.WaitFor("calendar: added #2");
            Assert.Contains("calendar: deleted #1", alice.Output);
        }

        [Fact]
        public void PastTaskAndEventGoToTheFinishedLists()
        {
            using var alice = Users.Register("Alice");
            // Ten o'clock yesterday is already past whatever the time now, so both items land in
            // the finished lists as soon as they are saved.
            DateTime yesterday = DateTime.Today.AddDays(-1).AddHours(10);
            alice.Do("run NewCommand", "set SelectedItem OptionsList[2]", "set Params.TaskObj.Name Old report",
                "set Params.TaskObj.WhenStart " + Text(yesterday), "answer Yes", "run SaveCommand");
            NewMeeting(alice, "Old party", yesterday, "answer Yes");

            // Past tasks are listed on FinishedPage and past events on Finished2Page.
            alice.Do("go //FinishedPage");
            Assert.Equal("Old report", alice.Value("MeetingsTasks.MeetingsTasks[1].Name"));
            Assert.Equal("Ended", alice.Value("MeetingsTasks.MeetingsTasks[1].StateTaskObjText"));
            alice.Do("go //Finished2Page");
            Assert.Equal("Old party", alice.Value("MeetingsTasks.MeetingsTasks[1].Name"));
        }

        /// <summary>
        /// Each case gives a repetition string and the expected dates as MM-dd, starting from the
        /// start date 2030-01-31 09:00. Case 4 clamps to month ends (02-28, 04-30). In case 8 the
        /// expected dates fall on Mondays and Thursdays of every second week: 02-11 and 02-14, then
        /// 02-25 and 02-28.
        /// </summary>
        [Theory]
        [InlineData("2,2030-02-07-09-00", "01-31 02-01 02-02 02-03 02-04 02-05 02-06 02-07")]
        [InlineData("3,2030-02-28-09-00", "01-31 02-07 02-14 02-21 02-28")]
        [InlineData("4,2030-05-01-00-00", "01-31 02-28 03-31 04-30")]
        [InlineData("5,2033-01-31-09-00", "01-31 01-31 01-31 01-31")]
        [InlineData("7,2030-02-09-09-00,1,3", "01-31 02-03 02-06 02-09")]
        [InlineData("8,2030-02-28-09-00,2,2,1,0,0,1,0,0,0", "01-31 02-11 02-14 02-25 02-28")]
        [InlineData("2,2030-03-31-09-00", "RepeatErrorPlus100")]
        public void RepetitionGivesTheDatesUntilTheEnd(string repeatType, string expected)
        {
            OpenData(NewFolder());
            // The app's data is opened first, and the call runs through Phone.Loop like the other
            // view-model calls.
            var (error, dates) = Phone.Loop.Invoke(() => RepetitionViewModel.GetDatesRepeat(new DateTime(2030, 1, 31, 9, 0, 0), repeatType));
            // Error cases compare the error text, formatted with 40. Other cases compare the
            // joined dates.
            Assert.Equal(expected.StartsWith("Repeat") ? Texts.Of(expected, 40) : expected, error == string.Empty ? string.Join(" ", dates.Select(d => d.ToString("MM-dd"))) : error);
        }

        [Fact]
        public void WeeklyRepetitionIsNamedAfterTheStartDay()
        {
            OpenData(NewFolder());
            // 2030-01-31 is a Thursday, so the weekly text names Thursday.
            string text = Phone.Loop.Invoke(() => RepetitionViewModel.GetRepetitionText("3,2030-02-28-09-00", new DateTime(2030, 1, 31, 9, 0, 0)));
            Assert.Contains("(thursday)", text);
        }

        [Theory]
        [InlineData("11", 0, "At the time indicated")]
        [InlineData("1", 15, "15 Minute/s Before")]
        [InlineData("4", 120, "2 Hour/s Before")]
        [InlineData("8", 1440, "1 day Before")]
        [InlineData("13", 2880, "2 day Before")]
        [InlineData("9", 10080, "1 week Before")]
        [InlineData("10", -1, "1 month Before")]
        public void AlarmRingsItsTimeBeforeTheEvent(string idAlarm, int minutesBefore, string title)
        {
            var ds = OpenData(NewFolder());
            // Two months ahead keeps every alert in the future, including the one a month before.
            var when = DateTime.Today.AddMonths(2).AddHours(10);
            // A fixed key lets the alarm lookups below find the group without saving it first.
            var meeting = new Meeting { KeyGroup = "i9_g1", Name = "Review", IdTypeGroup = "2" };
            Phone.Loop.Invoke(() => AlarmsViewModel.CreateNotifications(ds, new AlarmParam { Group = meeting, IdAlarms = idAlarm, DateAlarm = when }));

            var alarm = Assert.Single(ds.DataServiceGroups.GetAlarmsGroup("i9_g1"));
            // -1 stands for one calendar month before. The other cases subtract minutes, for
            // example 10:00 minus 120 minutes rings at 08:00.
            var alert = minutesBefore < 0 ? when.AddMonths(-1) : when.AddMinutes(-minutesBefore);
            Assert.Equal(alert, alarm.WhenAlarm);
            // Each alarm gets two repeats, one and two minutes after its alert.
            Assert.Equal(new[] { alert.AddMinutes(1), alert.AddMinutes(2) }, ds.DataServiceGroups.GetAlarmsRepeat(alarm.Key).Select(r => r.WhenAlarm).OrderBy(w => w));
            Assert.Equal(title, AlarmsViewModel.AlarmsText(idAlarm));
        }

        [Fact]
        public void AlarmsTakeTheirOwnNotificationsAndGiveThemBackOnDelete()
        {
            var ds = OpenData(NewFolder());
            var meeting = new Meeting { KeyGroup = "i9_g1", Name = "Review", IdTypeGroup = "2" };
            var param = new AlarmParam { Group = meeting, IdAlarms = "1,3,0", DateAlarm = DateTime.Now.AddMinutes(40) };
            Phone.Loop.Invoke(() => AlarmsViewModel.CreateNotifications(ds, param));
            // Again with the same times: nothing new is scheduled; the hour before is past and skipped.
            Phone.Loop.Invoke(() => AlarmsViewModel.CreateNotifications(ds, param));

            var alarm = Assert.Single(ds.DataServiceGroups.GetAlarmsGroup("i9_g1"));
            // A fresh folder numbers notifications from 1, so one alarm and its two repeats take
            // 1, 2 and 3.
            var ids = ds.DataServiceGroups.GetAlarmsRepeat(alarm.Key).Select(r => r.NotificationId).Append(alarm.NotificationId).OrderBy(i => i).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, ids);
            // DeleteAlarms returns the ids it freed, so they can be cancelled.
            Assert.Equal(ids, AlarmsViewModel.DeleteAlarms(ds, "i9_g1").OrderBy(i => i));
            Assert.Empty(ds.DataServiceGroups.GetAlarmsGroup("i9_g1"));
            // The counter still stands at 4 after the delete, so freed ids are not handed out
            // again.
            Assert.Equal(4, ds.DataServiceSync.GetNextIdAlarm());
        }

        [Theory]
        [InlineData(-1, "2", "Finished")]
        [InlineData(0, "2", "MeetingDayLeft")]
        [InlineData(1, "1", "MeetingDayLeft")]
        [InlineData(3, "2", "MeetingDaysLeft")]
        [InlineData(3, "3", "")]
        public void MeetingShowsTheDaysLeft(int days, string state, string text)
        {
            // Setting the meeting at 23:00 keeps the day-0 case ahead of now. State "3" shows no
            // text, and a past meeting in state "2" reads "Finished".
            var meeting = new Meeting { WhenDateTime = DateTime.Today.AddDays(days).AddHours(23), StateMeeting = state };
            Assert.Equal(text.StartsWith("Meeting") ? Texts.Of(text, days) : text, meeting.DaysLeft);
        }

        [Theory]
        [InlineData("meeting", -80, "4", "4")]
        [InlineData("meeting", -70, "4", "2")]
        [InlineData("meeting", -100, "5", "2")]
        [InlineData("task", -1, "", "4")]
        [InlineData("task", 1, "", "2")]
        [InlineData("appointment", -80, "4", "6")]
        [InlineData("appointment", -70, "4", "7")]
        public async Task PassingTimeFinishesAndExpires(string kind, int startMinutes, string duration, string expectedState)
        {
            // The copy brings along Dana's account, which CurrentUser and CurrentUserProfile need.
            var ds = OpenData(CopyFolder(_signedUp.Value));
            // A task expires once its day has gone by, so its start counts from the day's start.
            var start = (kind == "task" ? DateTime.Today : DateTime.Now).AddMinutes(startMinutes);
            // The cases trace this. A meeting with duration "4" that started 80 minutes ago goes
            // to state 4, but one that started 70 minutes ago stays at 2. With duration "5", a
            // start 100 minutes ago stays at 2. An appointment goes from 7 to 6 in the first case
            // and stays at 7 in the second.
            IGroup item = kind == "meeting"
                ? new Meeting { Name = "Review", IdTypeGroup = "2", TypeGroup = 1, WhenDateTime = start, Duration = duration, StateMeeting = "2" }
                : new TaskObj { Name = "Report", IdTypeGroup = "3", WhenStart = start, Duration = duration, AssignedTo = ds.CurrentUser.KeyUser, TypeWF = kind == "task" ? TaskTypeWFEnum.SimpleTask : TaskTypeWFEnum.Appointment, FinishAutomatic = kind != "task", StateTaskObj = kind == "task" ? "2" : "7" };
            Create(ds, item);

            // One pass of the periodic alarm and state processing, awaited until done.
            await Phone.Loop.Invoke(() => AppShellViewModel.ServicesRESTInstance.ProcessAlarmsAndStates());

            // The item is read back from the store, so the test checks the saved state and not the
            // object in memory.
            IGroup stored = ds.DataServiceGroups.GetIGroup(item.IdTypeGroup, item.KeyGroup);
            Assert.Equal(expectedState, stored is Meeting meeting ? meeting.StateMeeting : ((TaskObj)stored).StateTaskObj);
        }

        [Fact]
        public async Task FinishedMeetingIsTakenOffTheServerAfterAWeek()
        {
            var ds = OpenData(CopyFolder(_signedUp.Value));
            // Both meetings are finished. Old was archived eight days ago and recent six, which
            // puts them on either side of a week.
            var old = new Meeting { Name = "Old", IdTypeGroup = "2", TypeGroup = 1, WhenDateTime = DateTime.Now.AddDays(-9), Duration = "4", StateMeeting = "4", WhenIsWasArchived = DateTime.Now.AddDays(-8) };
            var recent = new Meeting { Name = "Recent", IdTypeGroup = "2", TypeGroup = 1, WhenDateTime = DateTime.Now.AddDays(-7), Duration = "4", StateMeeting = "4", WhenIsWasArchived = DateTime.Now.AddDays(-6) };
            Create(ds, old);
            Create(ds, recent);

            await Phone.Loop.Invoke(() => AppShellViewModel.ServicesRESTInstance.ProcessAlarmsAndStates());

            Assert.True(ds.DataServiceGroups.GetMeeting(old.KeyGroup).IsDeletedFromServer);
            Assert.False(ds.DataServiceGroups.GetMeeting(recent.KeyGroup).IsDeletedFromServer);
            // Once a meeting has been taken off the server, DaysLeft shows this text instead of a
            // day count.
            Assert.Equal("Delete local and server", ds.DataServiceGroups.GetMeeting(old.KeyGroup).DaysLeft);
        }

        /// <summary>
        /// Alice adds Bob to her contacts and creates the event "Party" with him as guest.
        /// </summary>
        private static void InviteToParty(PhoneProcess alice, PhoneProcess bob)
        {
            Users.AddContact(alice, bob);
            alice.Do("go //MainPage");
            bob.Do("go //MainPage");
            // The guest is added on the members page before the event is saved.
            NewMeeting(alice, "Party", DateTime.Today.AddDays(3).AddHours(20), "run Params.OpenMembersPageCommand", "run AddPersonsCommand 1",
                "set Contacts[0].IsChecked true", "run AddCommand", "run AddCommand");
        }

        /// <summary>
        /// Creates an event from the schedule's new button, as the user fills the editor; more
        /// commands run before it is saved.
        /// </summary>
        private static void NewMeeting(PhoneProcess phone, string name, DateTime when, params string[] more)
        {
            phone.Do("run NewCommand", "set SelectedItem OptionsList[0]", "set Params.Meeting.Name " + name, "set Params.Meeting.WhenDateTime " + Text(when));
            // The extra commands run between filling the editor and saving it.
            phone.Do(more);
            phone.Do("run SaveCommand");
            // Reaching the main page again means the save has finished.
            phone.ExpectRoute("//MainPage");
        }

        private static string Text(DateTime when)
        {
            // The date and time form passed to the driver's set and run commands.
            return when.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// The path of the item of the list with that name (and key), waiting for it to come.
        /// </summary>
        private static string Find(PhoneProcess phone, string list, string name, string key = null, string field = "Name")
        {
            // Items that come through the server may take a while to appear, so the search is
            // repeated for up to 20 seconds.
            var until = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                // Listing the list itself prints its count between brackets, and the first word of
                // that text is parsed as the count.
                int count = int.Parse(phone.Value(list).Trim('[', ']').Split(' ')[0]);
                for (int i = 0; i < count; i++)
                {
                    // Each item is listed in turn and matched on the driver's exact line for the
                    // field. The KeyGroup line is also checked, because repeated copies share a
                    // name.
                    string listed = phone.Do($"list {list}[{i}]");
                    if (listed.Contains($"  {field} (String, settable) = \"{name}\"") && (key == null || listed.Contains($"  KeyGroup (String, settable) = \"{key}\"")))
                    {
                        // The first match in index order wins.
                        return $"{list}[{i}]";
                    }
                }

                // After a pass with no match, the search sleeps and starts again, reading the
                // count anew.
                Assert.True(DateTime.UtcNow < until, $"no {name} in {list}:\n{phone.Output}");
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Opens the app's data in this process on a data folder (a new one or a closed phone's),
        /// with the settings and the shell the app's code reads, as the app does at its start.
        /// </summary>
        private static IDataService OpenData(string dataDir)
        {
            Backend.Ensure();
            Phone.Init();
            // The variable has to be set before PhoneSetup and InitDB run, since they run after it
            // inside the invoke.
            Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", dataDir);
            return Phone.Loop.Invoke(() =>
            {
                PhoneSetup.Apply();
                // The app's code reads the current application and the shell's binding context, so
                // both are set before the database opens.
                Application.Current = new Application { MainPage = new Shell { BindingContext = new AppShellViewModel() } };
                AppShellViewModel.InitDB();
                return AppShellViewModel.DatabaseInstance;
            });
        }

        private static string NewFolder()
        {
            // Same temporary root as PhoneProcess.Fresh, with eight hex characters of a new Guid
            // to keep folders apart.
            return Path.Combine(Path.GetTempPath(), "zaltazo-tests", "schedule-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        private static string CopyFolder(string dataDir)
        {
            string copy = NewFolder();
            // Every file is copied under the same relative path, and the folder of each file is
            // created first. The target folder is new, so File.Copy meets no existing file.
            foreach (string file in Directory.GetFiles(dataDir, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(dataDir, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            return copy;
        }

        /// <summary>
        /// Saves a new meeting or task of the signed-up user, who is its administrator, as the
        /// editors do.
        /// </summary>
        private static void Create(IDataService ds, IGroup item)
        {
            // The signed-up user joins as an accepted admin and participant, which is how the
            // item's own user is stored.
            var me = new GroupMember { IsAdmin = true, Accepted = true, StateAccepted = "2", IsParticipant = true, Member = ds.CurrentUserProfile };
            // An empty result means the group was created. Later lookups use item.KeyGroup, which
            // is never set before this call.
            Assert.Equal(string.Empty, Phone.Loop.Invoke(() => GroupNewViewModel.CreateGroup(ds, item, string.Empty, new List<GroupMember> { me }, true, string.Empty, null, false, string.Empty)).Result);
        }
    }
}
