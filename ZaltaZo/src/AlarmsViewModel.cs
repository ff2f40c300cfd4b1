/*
 * Lets the user pick reminder offsets before an event, turns the chosen ids into display text, and
 * schedules or cancels the device's local notifications to match. One fixed catalogue of 14
 * offsets, each with a string Id, is built by LoadAlarms both into the per-screen Alarms list and
 * into the static AlarmsConst list. Selections travel as comma-separated Id strings such as "1,3".
 * They are written to the group table and announced through MessagingCenter. Each scheduled alarm
 * is stored as an AlarmStandBy row plus two AlarmStandByRepeat rows. Deleting rows returns the
 * notification ids that must then be cancelled on the phone.
 */
using Newtonsoft.Json;
using ZaltaZo.Resx;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// AlarmsViewModel()
    /// </summary>
    public class AlarmsViewModel : BaseViewModel
    {
        /// <summary>
        /// Per-screen copy of the catalogue, bound to the UI. Its check marks reflect the user's
        /// current choice.
        /// </summary>
        public ObservableCollection<Alarm> Alarms { get; set; } = new ObservableCollection<Alarm>();
        /// <summary>
        /// A static list shared by every caller of the static helpers. LoadAlarms clears its check
        /// marks on each use, so its checked state is only meaningful right after a helper fills
        /// it.
        /// </summary>
        public static ObservableCollection<Alarm> AlarmsConst { get; set; } = new ObservableCollection<Alarm>();
        #region Commands...
        /// <summary>
        /// MessagingCenter key used by AcceptAsync. The payload is a (ids, text) tuple.
        /// </summary>
        public const string SEND_ChangeAlarms = "ChangedAlarms";
        private readonly Command _acceptCommand; public System.Windows.Input.ICommand NextCommand { get { return _acceptCommand; } }
        private readonly Command _cancelCommand; public System.Windows.Input.ICommand BeforeCommand { get { return _cancelCommand; } }
        #endregion

        /// <summary>
        /// Set by the constructor from the shell's pending parameter, and holds the starting ids
        /// and the target group.
        /// </summary>
        private AlarmParam _alarmParam;
        /// <summary>
        /// Number of extra notifications scheduled after each alarm, one minute apart.
        /// </summary>
        private const int COUNT_REPEAT = 2;
        #region Constructor...
        /// <summary>
        /// Constructor de Alarma...
        /// </summary>
        public AlarmsViewModel()
        {
            _acceptCommand = new Command(async () =>
            {
                await AcceptAsync();
            });
            _cancelCommand = new Command(async () =>
            {
                await CancelAsync();
            });
            // The catalogue must exist before the incoming ids are matched against it.
            LoadAlarms(Alarms);
            // The cast assumes the shell's pending parameter is an AlarmParam.
            _alarmParam = (AlarmParam)AppShellViewModel.GetParameterObject();
            // Ids from the parameter that are not in the catalogue are ignored rather than
            // reported.
            if (!string.IsNullOrEmpty(_alarmParam.IdAlarms))
            {
                string[] alarmArray = _alarmParam.IdAlarms.Split(new char[] { ',' });
                foreach (string id in alarmArray)
                {
                    Alarm findGroup = Alarms.Where(a => a.Id == id).FirstOrDefault();
                    if (findGroup != null)
                    {
                        findGroup.IsChecked = true;
                    }
                }
            }
        }
        /// <summary>
        /// GetAlarmsMeetingDefault()
        /// </summary>
        /// <returns></returns>
        public static (string, string) GetAlarmsMeetingDefault()
        {
            // Returns the stored id string and its readable text, for example ("2", "30 <Minutes>
            // <Before>").
            string alarms = AppShellViewModel.DatabaseInstance.Settings.AlarmsMeetingIds;
            return (alarms, AlarmsText(alarms));
        }

        /// <summary>
        /// GetAlarmsTasksDefault()
        /// </summary>
        /// <returns></returns>
        public static (string, string) GetAlarmsTasksDefault(TaskTypeWFEnum typeWFEnum)
        {
            // Only three task types have stored defaults; any other value yields two empty
            // strings.
            switch (typeWFEnum)
            {
                case TaskTypeWFEnum.Appointment:
                    {
                        string alarms = AppShellViewModel.DatabaseInstance.Settings.AlarmsAppointmentIds;
                        return (alarms, AlarmsText(alarms));
                    }
                case TaskTypeWFEnum.SimpleTask:
                    {
                        string alarms = AppShellViewModel.DatabaseInstance.Settings.AlarmsTaskIds;
                        return (alarms, AlarmsText(alarms));
                    }
                case TaskTypeWFEnum.Reminder:
                    {
                        string alarms = AppShellViewModel.DatabaseInstance.Settings.AlarmsReminderIds;
                        return (alarms, AlarmsText(alarms));
                    }
            }
            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// InitAlarmDefault()
        /// </summary>
        /// <param name="settings"></param>
        public static void InitAlarmsDefault(SettingApp settings)
        {
            // The defaults are picked by position in the catalogue: index 3 is the 30-minute entry
            // (Id "2") and index 1 is the at-the-time entry (Id "11"). Changing the order in
            // LoadAlarms changes these defaults.
            LoadAlarms(AlarmsConst);
            settings.AlarmsMeetingIds = AlarmsConst[3].Id;
            settings.AlarmsAppointmentIds = AlarmsConst[3].Id;
            settings.AlarmsReminderIds = AlarmsConst[1].Id;
            settings.AlarmsTaskIds = AlarmsConst[1].Id;
        }
        /// <summary>
        /// On a list that is already filled, this only clears every check mark. Only an empty list
        /// receives the 14 entries, so ids and order stay the same for every list.
        /// </summary>
        private static void LoadAlarms(ObservableCollection<Alarm> list)
        {
            if (list.Count > 0)
            {
                foreach (Alarm alarm in list)
                {
                    alarm.IsChecked = false;
                }
                return;
            }
            // Id "0" is the no-alarm choice and must stay first, because AlarmChecked clears index
            // 0 directly. Ids are not in display order, so entries are matched by Id and not by
            // position.
            list.Add(new Alarm() { Id = "0", Title = AppResources.AlarmEmpty, IsChecked = false, IsSelected = "2", AlarmTypeCount = AlarmEnum.Minutes, Count = 0 });
            list.Add(new Alarm() { Id = "11", Title = AppResources.AlarmAtTheTime, IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Minutes, Count = 0 });
            list.Add(new Alarm() { Id = "1", Title = $"15 {AppResources.Minutes} {AppResources.Before}", IsChecked = false, IsSelected = "2", AlarmTypeCount = AlarmEnum.Minutes, Count = 15 });
            list.Add(new Alarm() { Id = "2", Title = $"30 {AppResources.Minutes} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Minutes, Count = 30 });
            list.Add(new Alarm() { Id = "3", Title = $"1 {AppResources.Hour} {AppResources.Before}", IsChecked = false, IsSelected = "2", AlarmTypeCount = AlarmEnum.Hours, Count = 1 });
            list.Add(new Alarm() { Id = "4", Title = $"2 {AppResources.Hours} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Hours, Count = 2 });
            list.Add(new Alarm() { Id = "5", Title = $"4 {AppResources.Hours} {AppResources.Before}", IsChecked = false, IsSelected = "2", AlarmTypeCount = AlarmEnum.Hours, Count = 4 });
            list.Add(new Alarm() { Id = "6", Title = $"6 {AppResources.Hours} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Hours, Count = 6 });
            list.Add(new Alarm() { Id = "7", Title = $"12 {AppResources.Hours} {AppResources.Before}", IsChecked = false, IsSelected = "2", AlarmTypeCount = AlarmEnum.Hours, Count = 12 });
            list.Add(new Alarm() { Id = "8", Title = $"1 {AppResources.Day.ToLower()} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Days, Count = 1 });
            list.Add(new Alarm() { Id = "13", Title = $"2 {AppResources.Day.ToLower()} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Days, Count = 2 });
            list.Add(new Alarm() { Id = "12", Title = $"3 {AppResources.Day.ToLower()} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Days, Count = 3 });
            // The one-week entry is stored as 7 days, so AddNotifications needs no week case.
            list.Add(new Alarm() { Id = "9", Title = $"1 {AppResources.Week.ToLower()} {AppResources.Before}", IsChecked = false, IsSelected = "2", AlarmTypeCount = AlarmEnum.Days, Count = 7 });
            list.Add(new Alarm() { Id = "10", Title = $"1 {AppResources.Month.ToLower()} {AppResources.Before}", IsChecked = false, IsSelected = "1", AlarmTypeCount = AlarmEnum.Months, Count = 1 });
        }
        private async Task CancelAsync()
        {
            await Shell.Current.GoToAsync("..");
        }
        #endregion
        #region methiods...
        /// <summary>
        /// AlarmsText - get
        /// </summary>
        /// <param name="alarmsIds"></param>
        /// <returns></returns>
        public static string AlarmsText(string alarmsIds)
        {
            // Null or empty input returns an empty string before the shared list is touched.
            if (string.IsNullOrEmpty(alarmsIds))
            {
                return string.Empty;
            }
            // Rebuilds or resets the shared list so that earlier check marks do not matter; only
            // Title is read here.
            LoadAlarms(AlarmsConst);
            string text = string.Empty;
            string[] alarmArray = alarmsIds.Split(new char[] { ',' });
            // Titles follow the order of the ids in the input, and unknown ids are skipped. For
            // example "1,3" gives "15 <Minutes> <Before>, 1 <Hour> <Before>".
            foreach (string id in alarmArray)
            {
                Alarm findAlarm = AlarmsConst.Where(a => a.Id == id).FirstOrDefault();
                if (findAlarm != null)
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        text = findAlarm.Title;
                    }
                    else
                    {
                        text = $"{text}, {findAlarm.Title}";
                    }
                }
            }
            return text;
        }
        private string IsValid()
        {
            // The no-alarm entry may only be chosen alone. Together with any other checked entry
            // it yields the error text; an empty return means the selection is valid.
            Alarm noAlarm = Alarms.Where(a => a.IsChecked == true && a.Id == "0").FirstOrDefault();
            List<Alarm> listChecked = Alarms.Where(a => a.IsChecked == true).ToList();
            if (noAlarm != null && listChecked.Count > 1)
            {
                return AppResources.AlarmSelectError;
            }
            return string.Empty;
        }
        private async Task AcceptAsync()
        {
            string isValid = IsValid();
            if (!string.IsNullOrEmpty(isValid))
            {
                DialogService.MessageSimple(Title, isValid);
                return;
            }
            // Each previously saved id starts as true, meaning to delete. Ids that are still
            // checked are set to false below, so only deselected alarms keep true and are removed
            // afterwards.
            Dictionary<string, bool> dicToDelete = new Dictionary<string, bool>();
            if (!string.IsNullOrEmpty(_alarmParam.IdAlarms))
            {
                string[] alarmArray = _alarmParam.IdAlarms.Split(new char[] { ',' });
                foreach (string id in alarmArray)
                {
                    dicToDelete.Add(id, true);
                }
            }
            List<Alarm> listChecked = Alarms.Where(a => a.IsChecked == true).ToList();
            string ids = string.Empty;
            string text = string.Empty;
            // Ids are joined with a bare comma and titles with comma plus space, matching the
            // formats that AlarmsText and the split calls expect.
            foreach (Alarm alarm in listChecked)
            {
                if (string.IsNullOrEmpty(ids))
                {
                    ids = alarm.Id;
                    text = alarm.Title;
                }
                else
                {
                    ids = $"{ids},{alarm.Id}";
                    text = $"{text}, {alarm.Title}";
                }
                if (dicToDelete.TryGetValue(alarm.Id, out bool aux))
                {
                    dicToDelete[alarm.Id] = false;
                }
            }
            // Persisting and rescheduling happen only for an existing group when the caller asked
            // for saving. Otherwise the choice is only sent back to the previous page through the
            // message below.
            if (_alarmParam.Group != null && !string.IsNullOrEmpty(_alarmParam.Group.KeyGroup) && _alarmParam.SaveChanges)
            {
                _dataService.DataServiceGroups.UpdateAlarms(TypeGroupViewModel.GetNameTable(_alarmParam.Group.IdTypeGroup), _alarmParam.NameColumnAlarmsId, ids, _alarmParam.Group.KeyGroup);
                // Adding runs before deleting. Alarms that are still checked were marked false in
                // the dictionary, so the delete step only touches those that were unchecked.
                AddNotifications(_dataService, listChecked, _alarmParam);
                DeleteNotifications(_dataService, _alarmParam.Group.KeyGroup, dicToDelete);
            }
            // The message is sent after navigating back, so the previous page receives the new ids
            // and text once it is visible again.
            await Shell.Current.GoToAsync("..");
            MessagingCenter.Send(this, SEND_ChangeAlarms, (ids, text));
        }
        #endregion
        #region Notifications local...
        /// <summary>
        /// CreateNotifications()
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="alarmParam"></param>
        public static void CreateNotifications(IDataService ds, AlarmParam alarmParam)
        {
            // No ids means nothing to schedule, and the shared list is left untouched.
            if (string.IsNullOrEmpty(alarmParam.IdAlarms))
            {
                return;
            }
            // Clears leftover marks on the shared list first, so only the ids in this parameter
            // end up checked and scheduled.
            LoadAlarms(AlarmsConst);
            string[] alarmArray = alarmParam.IdAlarms.Split(new char[] { ',' });
            foreach (string id in alarmArray)
            {
                Alarm findAlarm = AlarmsConst.Where(a => a.Id == id).FirstOrDefault();
                if (findAlarm != null)
                {
                    findAlarm.IsChecked = true;
                }
            }
            List<Alarm> itemsToCreate = AlarmsConst.Where(x => x.IsChecked == true).ToList();
            AddNotifications(ds, itemsToCreate, alarmParam);
        }
        /// <summary>
        /// UpdateNotifications()
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="alarmParam"></param>
        public static void UpdateNotifications(IDataService ds, AlarmParam alarmParam)
        {
            // Every stored alarm of the group is removed and cancelled on the phone first. The
            // current ids are then scheduled again and written to the group row, so the phone ends
            // up matching alarmParam.IdAlarms.
            DeleteAlarmFromPhone(DeleteAlarms(ds, alarmParam.Group.KeyGroup).ToArray());
            CreateNotifications(ds, alarmParam);
            ds.DataServiceGroups.UpdateAlarms(TypeGroupViewModel.GetNameTable(alarmParam.Group.IdTypeGroup), alarmParam.NameColumnAlarmsId, alarmParam.IdAlarms, alarmParam.Group.KeyGroup);
        }
        /// <summary>
        /// AddNotifications()
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="alarms"></param>
        /// <param name="alarmParam"></param>
        private static void AddNotifications(IDataService ds, List<Alarm> alarms, AlarmParam alarmParam)
        {
            // Nothing is scheduled without an event date.
            if (alarms == null || alarms.Count == 0 || !alarmParam.DateAlarm.HasValue)
            {
                return;
            }
            DateTime alert;
            string title = alarmParam.Group.Name;
            string description;
            // The group type chooses a format string, which receives the full event date text as
            // its only argument.
            string defaultAlarm = TypeGroupViewModel.GetAlarm(alarmParam.Group.IdTypeGroup, alarmParam.Group.IdTypeGroupWithSubType);
            foreach (Alarm alarm in alarms)
            {
                // The no-alarm entry never produces a notification.
                if (alarm.Id == "0")
                {
                    continue;
                }
                description = string.Format(defaultAlarm, DateText.ToTextDateTimeComplete(alarmParam.DateAlarm.Value));
                // The offset is subtracted from the event date. For an event at 10:00, Id "2"
                // (Minutes, 30) gives 09:30, and Id "9" (Days, 7) gives the same time a week
                // earlier.
                switch (alarm.AlarmTypeCount)
                {
                    case AlarmEnum.Minutes: { alert = alarmParam.DateAlarm.Value.AddMinutes((alarm.Count * -1)); } break;
                    case AlarmEnum.Hours: { alert = alarmParam.DateAlarm.Value.AddHours((alarm.Count * -1)); } break;
                    case AlarmEnum.Days: { alert = alarmParam.DateAlarm.Value.AddDays((alarm.Count * -1)); } break;
                    case AlarmEnum.Months: { alert = alarmParam.DateAlarm.Value.AddMonths((alarm.Count * -1)); } break;
                    default: { alert = alarmParam.DateAlarm.Value; } break;
                }
                // Alerts that are already in the past are skipped, so a late edit never fires an
                // alarm immediately.
                if (alert <= DateTime.Now)
                {
                    continue;
                }
                // The stored key is the group key followed directly by the alarm Id, so one group
                // has at most one row per catalogue entry.
                AlarmStandBy findNotifications = ds.DataServiceGroups.GetAlarm($"{alarmParam.Group.KeyGroup}{alarm.Id}");
                bool createNotifications = false;
                // An unchanged row with the same time is left alone. A row with a different time
                // is deleted together with its repeats, cancelled on the phone, and recreated.
                if (findNotifications != null && findNotifications.WhenAlarm == alert)
                {
                    createNotifications = false;
                }
                else if (findNotifications != null)
                {
                    DeleteAlarmFromPhone(DeleteAlarm(ds, findNotifications).ToArray());
                    createNotifications = true;
                }
                else
                {
                    createNotifications = true;
                }
                if (!createNotifications)
                {
                    continue;
                }
                // Every notification, the main one and each repeat, takes a fresh id from the sync
                // service, so the ids must not collide with other scheduled notifications.
                int id = ds.DataServiceSync.GetNextIdAlarm();
                AlarmStandBy newNotif = new AlarmStandBy()
                {
                    Key = $"{alarmParam.Group.KeyGroup}{alarm.Id}",
                    IdTypeGroup = alarmParam.Group.IdTypeGroup,
                    KeyGroup = alarmParam.Group.KeyGroup,
                    IdAlarm = alarm.Id,
                    Message = description,
                    WhenAlarm = alert,
                    NotificationId = id,
                    WhenEvent = alarmParam.DateAlarm.Value
                };
                ds.InsertOrReplace(newNotif);
                CreateNotification(ds.Settings, id, title, description, alarmParam.Group.IdTypeGroup, alarmParam.Group.KeyGroup, alert);
                // With COUNT_REPEAT at 2, an alert at 09:30 also fires at 09:31 and 09:32, stored
                // under the keys "<key>_0" and "<key>_1" that point back to the main row.
                for (int i = 0; i < COUNT_REPEAT; i++)
                {
                    id = ds.DataServiceSync.GetNextIdAlarm();
                    AlarmStandByRepeat repeat = new AlarmStandByRepeat()
                    {
                        Key = $"{newNotif.Key}_{i}",
                        NotificationId = id,
                        KeyOrigin = newNotif.Key,
                        WhenAlarm = alert.AddMinutes(i + 1),
                    };
                    ds.InsertOrReplace(repeat);
                    CreateNotification(ds.Settings, id, title, description, alarmParam.Group.IdTypeGroup, alarmParam.Group.KeyGroup, repeat.WhenAlarm);
                }
            }
        }

        private static void CreateNotification(SettingApp settingApp,
            int notificationid, string title, string description, string idTypeGrupo, string keyGroup, DateTime alert)
        {
            // ReturningData packs the group type, the group key and the message separated by
            // semicolons, and is handed back when the notification is tapped.
            NotificationRequest notification = new NotificationRequest
            {
                NotificationId = notificationid,
                Title = title,
                Description = description,
                ReturningData = $"{idTypeGrupo};{keyGroup};{description}",
                BadgeNumber = 1,
                iOS = new iOSOptions
                {
                    HideForegroundAlert = false,
                    PlayForegroundSound = true,
                    PresentAsBanner = true,
                    Priority = iOSPriority.Active,
                    ShowInNotificationCenter = true,
                },
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = alert,
                },
                Android = new AndroidOptions
                {
                    AutoCancel = true,
                    ChannelId = settingApp.ChannelId,
                    Priority = AndroidPriority.Default,
                    VisibilityType = AndroidVisibilityType.Public,
                    LaunchAppWhenTapped = true
                },
                Sound = settingApp.AlertSound,
                CategoryType = NotificationCategoryType.Alarm,
            };
            // For one specific channel id the foreground sound on iOS is turned off, while all
            // other settings stay the same.
            if (settingApp.ChannelId == "1002")
            {
                notification.iOS.PlayForegroundSound = false;
            }
            LocalNotificationCenter.Current.Show(notification);
        }
        /// <summary>
        /// DeleteAlarm() : Borrado de alarma desde BBDD (y retorno de lista de id's de notificaciones del celular)
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="alarm"></param>
        /// <returns></returns>
        public static List<int> DeleteAlarm(IDataService ds, AlarmStandBy alarm)
        {
            // The repeat notification ids are collected before the main one, and every row is
            // removed from the database. The caller must pass the returned ids to
            // DeleteAlarmFromPhone, or the notifications stay scheduled on the device.
            List<AlarmStandByRepeat> repeats = ds.DataServiceGroups.GetAlarmsRepeat(alarm.Key);
            List<int> numberTotal = new List<int>();
            foreach (AlarmStandByRepeat repeat in repeats)
            {
                numberTotal.Add(repeat.NotificationId);
                ds.Delete(repeat);
            }
            numberTotal.Add(alarm.NotificationId);
            ds.Delete(alarm);
            return numberTotal;
        }
        /// <summary>
        /// DeleteAlarmFromPhone()
        /// </summary>
        /// <param name="notificationsIds"></param>
        public static void DeleteAlarmFromPhone(int[] notificationsIds)
        {
            // A null or empty array is ignored, so callers can pass the result of a deletion that
            // found nothing.
            if (notificationsIds == null || notificationsIds.Length < 1)
            {
                return;
            }
            LocalNotificationCenter.Current.Cancel(notificationsIds);
        }
        /// <summary>
        /// DeleteNotifications() : borrado desde celular y BBDD
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="keyGroup"></param>
        /// <param name="dicToDelete"></param>
        private void DeleteNotifications(IDataService ds, string keyGroup, Dictionary<string, bool> dicToDelete)
        {
            List<int> listDelToPhone = new List<int>();
            // Only entries still marked true, which were saved before but are now unchecked, are
            // removed. Their ids are cancelled on the phone in one call.
            foreach (KeyValuePair<string, bool> valuePair in dicToDelete)
            {
                if (valuePair.Value)// Borra
                {
                    AlarmStandBy alarmDelete = ds.DataServiceGroups.GetAlarm($"{keyGroup}{valuePair.Key}");
                    if (alarmDelete != null)
                    {
                        foreach (int id in DeleteAlarm(ds, alarmDelete))
                        {
                            listDelToPhone.Add(id);
                        }
                    }
                }
            }
            DeleteAlarmFromPhone(listDelToPhone.ToArray());
        }

        /// <summary>
        /// DeleteAlarms() : Borrado desde BBDD y retorno de Ids de alarmas del celular
        /// </summary>
        public static List<int> DeleteAlarms(IDataService ds, string keyGroup)
        {
            List<int> numberTotal = new List<int>();
            // Collects ids for all stored alarms of the group and deletes their rows. Cancelling
            // them on the phone is left to the caller.
            List<AlarmStandBy> alarms = ds.DataServiceGroups.GetAlarmsGroup(keyGroup);
            foreach (AlarmStandBy alarm in alarms)
            {
                foreach (int id in DeleteAlarm(ds, alarm))
                {
                    numberTotal.Add(id);
                }
            }
            return numberTotal;
        }
        /// <summary>
        /// AlarmChecked()
        /// </summary>
        /// <param name="idSend"></param>
        public void AlarmChecked(string idSend)
        {
            // Choosing the no-alarm entry clears every other entry, and choosing any other entry
            // clears the no-alarm entry at index 0. Together with IsValid this keeps the no-alarm
            // entry from being combined with others.
            if (idSend == "0")
            {
                foreach (Alarm alarm in Alarms)
                {
                    if (alarm.Id != "0")
                    {
                        alarm.IsChecked = false;
                    }
                }
            }
            else
            {
                Alarms[0].IsChecked = false;
            }
        }
        #endregion
    }
}
