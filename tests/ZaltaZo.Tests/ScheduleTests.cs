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
        private static readonly Lazy<string> _signedUp = new Lazy<string>(() =>
        {
            using var phone = Users.Register("Dana");
            return phone.DataDir;
        });

        [Theory]
        [InlineData("2,2030-02-07-09-00", "01-31 02-01 02-02 02-03 02-04 02-05 02-06 02-07")]
        [InlineData("3,2030-02-28-09-00", "01-31 02-07 02-14 02-21 02-28")]
        [InlineData("4,2030-05-01-00-00", "01-31 02-28 03-31 04-30")]
        [InlineData("5,2033-01-31-09-00", "01-31 01-31 01-31 01-31")]
        [InlineData("7,2030-02-09-09-00,1,3", "01-31 02-03 02-06 02-09")]
        [InlineData("8,2030-02-28-09-00,2,2,1,0,0,1,0,0,0", "01-31 02-11 02-14 02-25 02-28")]
        [InlineData("2,2030-03-31-09-00", "A repetition cannot have more than 40 dates.")]
        public void RepetitionGivesTheDatesUntilTheEnd(string repeatType, string expected)
        {
            OpenData(NewFolder());
            var (error, dates) = Phone.Loop.Invoke(() => RepetitionViewModel.GetDatesRepeat(new DateTime(2030, 1, 31, 9, 0, 0), repeatType));
            Assert.Equal(expected, error == string.Empty ? string.Join(" ", dates.Select(d => d.ToString("MM-dd"))) : error);
        }

        [Fact]
        public void WeeklyRepetitionIsNamedAfterTheStartDay()
        {
            OpenData(NewFolder());
            string text = Phone.Loop.Invoke(() => RepetitionViewModel.GetRepetitionText("3,2030-02-28-09-00", new DateTime(2030, 1, 31, 9, 0, 0)));
            Assert.StartsWith("Every week (thursday). Until ", text);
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
            var when = DateTime.Today.AddMonths(2).AddHours(10);
            var meeting = new Meeting { KeyGroup = "i9_g1", Name = "Review", IdTypeGroup = "2" };
            Phone.Loop.Invoke(() => AlarmsViewModel.CreateNotifications(ds, new AlarmParam { Group = meeting, IdAlarms = idAlarm, DateAlarm = when }));

            var alarm = Assert.Single(ds.DataServiceGroups.GetAlarmsGroup("i9_g1"));
            var alert = minutesBefore < 0 ? when.AddMonths(-1) : when.AddMinutes(-minutesBefore);
            Assert.Equal(alert, alarm.WhenAlarm);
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
            var ids = ds.DataServiceGroups.GetAlarmsRepeat(alarm.Key).Select(r => r.NotificationId).Append(alarm.NotificationId).OrderBy(i => i).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, ids);
            Assert.Equal(ids, AlarmsViewModel.DeleteAlarms(ds, "i9_g1").OrderBy(i => i));
            Assert.Empty(ds.DataServiceGroups.GetAlarmsGroup("i9_g1"));
            Assert.Equal(4, ds.DataServiceSync.GetNextIdAlarm());
        }

        [Theory]
        [InlineData(-1, "2", "Finished")]
        [InlineData(0, "2", "0 day left")]
        [InlineData(1, "1", "1 day left")]
        [InlineData(3, "2", "3 days left")]
        [InlineData(3, "3", "")]
        public void MeetingShowsTheDaysLeft(int days, string state, string expected)
        {
            var meeting = new Meeting { WhenDateTime = DateTime.Today.AddDays(days).AddHours(23), StateMeeting = state };
            Assert.Equal(expected, meeting.DaysLeft);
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
            var ds = OpenData(CopyFolder(_signedUp.Value));
            // A task expires once its day has gone by, so its start counts from the day's start.
            var start = (kind == "task" ? DateTime.Today : DateTime.Now).AddMinutes(startMinutes);
            IGroup item = kind == "meeting"
                ? new Meeting { Name = "Review", IdTypeGroup = "2", TypeGroup = 1, WhenDateTime = start, Duration = duration, StateMeeting = "2" }
                : new TaskObj { Name = "Report", IdTypeGroup = "3", WhenStart = start, Duration = duration, AssignedTo = ds.CurrentUser.KeyUser, TypeWF = kind == "task" ? TaskTypeWFEnum.SimpleTask : TaskTypeWFEnum.Appointment, FinishAutomatic = kind != "task", StateTaskObj = kind == "task" ? "2" : "7" };
            Create(ds, item);

            await Phone.Loop.Invoke(() => AppShellViewModel.ServicesRESTInstance.ProcessAlarmsAndStates());

            IGroup stored = ds.DataServiceGroups.GetIGroup(item.IdTypeGroup, item.KeyGroup);
            Assert.Equal(expectedState, stored is Meeting meeting ? meeting.StateMeeting : ((TaskObj)stored).StateTaskObj);
        }

        [Fact]
        public async Task FinishedMeetingIsTakenOffTheServerAfterAWeek()
        {
            var ds = OpenData(CopyFolder(_signedUp.Value));
            var old = new Meeting { Name = "Old", IdTypeGroup = "2", TypeGroup = 1, WhenDateTime = DateTime.Now.AddDays(-9), Duration = "4", StateMeeting = "4", WhenIsWasArchived = DateTime.Now.AddDays(-8) };
            var recent = new Meeting { Name = "Recent", IdTypeGroup = "2", TypeGroup = 1, WhenDateTime = DateTime.Now.AddDays(-7), Duration = "4", StateMeeting = "4", WhenIsWasArchived = DateTime.Now.AddDays(-6) };
            Create(ds, old);
            Create(ds, recent);

            await Phone.Loop.Invoke(() => AppShellViewModel.ServicesRESTInstance.ProcessAlarmsAndStates());

            Assert.True(ds.DataServiceGroups.GetMeeting(old.KeyGroup).IsDeletedFromServer);
            Assert.False(ds.DataServiceGroups.GetMeeting(recent.KeyGroup).IsDeletedFromServer);
            Assert.Equal("Delete local and server", ds.DataServiceGroups.GetMeeting(old.KeyGroup).DaysLeft);
        }

        /// <summary>
        /// Opens the app's data in this process on a data folder (a new one or a closed phone's),
        /// with the settings and the shell the app's code reads, as the app does at its start.
        /// </summary>
        private static IDataService OpenData(string dataDir)
        {
            Backend.Ensure();
            Phone.Init();
            Environment.SetEnvironmentVariable("ZALTAZO_DATA_DIR", dataDir);
            return Phone.Loop.Invoke(() =>
            {
                PhoneSetup.Apply();
                Application.Current = new Application { MainPage = new Shell { BindingContext = new AppShellViewModel() } };
                AppShellViewModel.InitDB();
                return AppShellViewModel.DatabaseInstance;
            });
        }

        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "zaltazo-tests", "schedule-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        private static string CopyFolder(string dataDir)
        {
            string copy = NewFolder();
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
            var me = new GroupMember { IsAdmin = true, Accepted = true, StateAccepted = "2", IsParticipant = true, Member = ds.CurrentUserProfile };
            Assert.Equal(string.Empty, Phone.Loop.Invoke(() => GroupNewViewModel.CreateGroup(ds, item, string.Empty, new List<GroupMember> { me }, true, string.Empty, null, false, string.Empty)).Result);
        }
    }
}
