/*
 * Mirrors tasks and meetings into the device calendar through the ICalendarService from the
 * Xamarin.Forms DependencyService, and keeps each returned event id in the data store so the event
 * can be found again later. Each public method first calls CheckInit, which checks the user
 * setting, the group type and the calendar permissions, and then branches on task versus meeting.
 * Adding writes the new event id to both the stored record and the object. Updating deletes the
 * old event and adds a fresh one. Deleting uses the stored id together with the event's start and
 * end. Any exception is caught and shown to the user as a simple dialog that names the group.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public static class CalendarMainService
    {
        /// <summary>
        /// Appended to every description written to the calendar. Environment.NewLine puts the
        /// marker on its own line below the user's text.
        /// </summary>
        private static string SIGN = Environment.NewLine + "@Pelican";

        /// <summary>
        /// Returns true only when calendar syncing may proceed for this group. It needs the setting
        /// to be enabled, a task or meeting type, acceptance when adding or updating, and then both
        /// read and write calendar permission. The first failing check ends the method with false.
        /// </summary>
        private static async Task<bool> CheckInit(IDataService ds, IGroup grLocal, bool isAddUpdate)
        {
            if (!ds.Settings.UpdateLocalCalendar || !(grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK || grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING))
            {
                return false;
            }

            // Only add and update require the group to be accepted in its table, so a delete can
            // still remove the event of a group that is not accepted.
            if (isAddUpdate && !ds.DataServiceGroups.GetAccepted(TypeGroupViewModel.GetNameTable(grLocal.IdTypeGroup), grLocal.KeyGroup))
            {
                return false;
            }

            // Read permission is checked and, if needed, requested before write permission. If
            // read is denied, the user is never asked for write.
            var permissionStatus = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();

            if (permissionStatus != PermissionStatus.Granted)
            {
                permissionStatus = await Permissions.RequestAsync<Permissions.CalendarRead>();
            }

            if (permissionStatus != PermissionStatus.Granted)
            {
                return false;
            }

            permissionStatus = await Permissions.CheckStatusAsync<Permissions.CalendarWrite>();

            if (permissionStatus != PermissionStatus.Granted)
            {
                permissionStatus = await Permissions.RequestAsync<Permissions.CalendarWrite>();
            }

            if (permissionStatus != PermissionStatus.Granted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the event length in minutes. When the combined type/subtype string equals "3_"
        /// followed by the Appointment enum name, the task's own Duration is mapped through
        /// DurationEnum. Any other task gets a fixed 15 minutes, so a task starting at 10:00 ends
        /// at 10:15.
        /// </summary>
        private static double GetDuration(TaskObj taskObj)
        {
            if (taskObj.IdTypeGroupWithSubType == "3_" + TaskTypeWFEnum.Appointment.ToString())
            {
                return DurationEnum.GetDurationMinutes(taskObj.Duration);
            }
            else
            {
                return Convert.ToDouble(15);
            }
        }

        /// <summary>
        /// Removes the calendar event, or events, linked to a task or meeting. For a repeating
        /// task, onlyAnnexe false means all occurrences are removed. A caller may pass the
        /// occurrences it already holds in caldendarIdTaskRepeat, or pass null to have them loaded
        /// by RepeatOriginalKeyGroup.
        /// </summary>
        public static async Task DeleteFromCalendar(IDataService ds, IGroup grLocal, bool onlyAnnexe, List<TaskObj> caldendarIdTaskRepeat)
        {
            try
            {
                if (!await CheckInit(ds, grLocal, false))
                {
                    return;
                }

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    var task = grLocal as TaskObj;

                    if (!onlyAnnexe && !string.IsNullOrEmpty(task.RepeatOriginalKeyGroup))
                    {
                        if (caldendarIdTaskRepeat == null)
                        {
                            caldendarIdTaskRepeat = ds.DataServiceGroups.GetAllTasksRepeat(task.RepeatOriginalKeyGroup);
                        }
                        foreach (var taskRepeat in caldendarIdTaskRepeat)
                        {
                            // An occurrence that never got an event id, or has no start time, has
                            // nothing to delete and is skipped.
                            if (!string.IsNullOrEmpty(taskRepeat.CalendarId) && taskRepeat.WhenStart.HasValue)
                            {
                                DependencyService.Get<ICalendarService>().DeleteEventId(taskRepeat.CalendarId, taskRepeat.WhenStart.Value, taskRepeat.WhenStart.Value.AddMinutes(GetDuration(taskRepeat)), taskRepeat.KeyGroup);
                            }
                        }
                    }
                    else
                    {
                        string calendarId = string.Empty;

                        // The object may not carry its event id yet, for example when it was
                        // loaded before AddToCalendar stored one. In that case the id is read from
                        // the "TaskObjs" table by key.
                        if (string.IsNullOrEmpty(task.CalendarId))
                        {
                            calendarId = ds.DataServiceGroups.GetCalendarId("TaskObjs", task.KeyGroup);
                        }
                        else
                        {
                            calendarId = task.CalendarId;
                        }

                        if (!string.IsNullOrEmpty(calendarId))
                        {
                            // Without a start time the delete call cannot build the start and end
                            // it needs, so nothing is deleted.
                            if (task.WhenStart.HasValue)
                            {
                                DependencyService.Get<ICalendarService>().DeleteEventId(calendarId, task.WhenStart.Value, task.WhenStart.Value.AddMinutes(GetDuration(task)), task.KeyGroup);
                            }
                        }
                    }
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    var meeting = grLocal as Meeting;
                    string calendarId = string.Empty;

                    if (string.IsNullOrEmpty(meeting.CalendarId))
                    {
                        calendarId = ds.DataServiceGroups.GetCalendarId("Meetings", meeting.KeyGroup);
                    }
                    else
                    {
                        calendarId = meeting.CalendarId;
                    }

                    if (!string.IsNullOrEmpty(calendarId))
                    {
                        // A meeting with no WhenDateTime falls back to the current time.
                        // AddToCalendar and UpdateInCalendar use the same fallback.
                        DateTime begin = meeting.WhenDateTime == null || !meeting.WhenDateTime.HasValue ? DateTime.Now : meeting.WhenDateTime.Value;

                        DependencyService.Get<ICalendarService>().DeleteEventId(calendarId, begin, begin.AddMinutes(DurationEnum.GetDurationMinutes(meeting.Duration)), meeting.KeyGroup);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the awaiting caller continues normally. The
                // only sign of failure is this dialog.
                DialogService.MessageSimple(AppResources.Calendar, string.Format(AppResources.CalendarUpdateError, grLocal.Name));
            }
        }

        /// <summary>
        /// Creates a new calendar event for a task or meeting and records the id the calendar
        /// service returns. An event is created on every call, because no existing CalendarId is
        /// checked first.
        /// </summary>
        public static async Task AddToCalendar(IDataService ds, IGroup grLocal)
        {
            try
            {
                if (!await CheckInit(ds, grLocal, true))
                {
                    return;
                }

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    var task = grLocal as TaskObj;

                    // Tasks without a start time are not added to the calendar.
                    if (task.WhenStart.HasValue)
                    {
                        var result = DependencyService.Get<ICalendarService>().AddEventToCalendar(task.WhenStart.Value, task.WhenStart.Value.AddMinutes(GetDuration(task)), task.Name, task.Description + SIGN, task.KeyGroup);

                        // Item1 reports success and Item2 holds the new event id. The id is saved
                        // to the store and to the object so that later deletes and updates can
                        // find the event without a lookup.
                        if (result.Item1)
                        {
                            ds.DataServiceGroups.UpdateCalendarId("TaskObjs", task.KeyGroup, result.Item2);
                            task.CalendarId = result.Item2;
                        }
                    }
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    var meeting = grLocal as Meeting;
                    DateTime begin = meeting.WhenDateTime == null || !meeting.WhenDateTime.HasValue ? DateTime.Now : meeting.WhenDateTime.Value;

                    var result = DependencyService.Get<ICalendarService>().AddEventToCalendar(begin, begin.AddMinutes(DurationEnum.GetDurationMinutes(meeting.Duration)), meeting.Name, meeting.Description + SIGN, meeting.KeyGroup);

                    if (result.Item1)
                    {
                        ds.DataServiceGroups.UpdateCalendarId("Meetings", meeting.KeyGroup, result.Item2);
                        meeting.CalendarId = result.Item2;
                    }
                }
            }
            catch (Exception e)
            {
                DialogService.MessageSimple(AppResources.Calendar, string.Format(AppResources.CalendarUpdateError, grLocal.Name));
            }
        }

        /// <summary>
        /// Replaces the calendar event when a task's or meeting's shown fields change. grLocalInit
        /// is the state before editing and grLocal is the edited state. When grLocalInit is null,
        /// the stored record is used as the old state, and if no record exists the method does
        /// nothing.
        /// </summary>
        public static async Task UpdateInCalendar(IDataService ds, IGroup grLocalInit, IGroup grLocal)
        {
            try
            {
                if (!await CheckInit(ds, grLocal, true))
                {
                    return;
                }

                if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                {
                    var taskNew = grLocal as TaskObj;
                    TaskObj task;

                    if (grLocalInit == null)
                    {
                        task = ds.DataServiceGroups.GetTaskObj(grLocal.KeyGroup);

                        if (task == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        task = grLocalInit as TaskObj;
                    }

                    // The event is rebuilt only when start, name, description or duration differ.
                    // Any other change leaves the calendar untouched.
                    if (task.WhenStart != taskNew.WhenStart || (task.WhenStart.HasValue && taskNew.WhenStart.HasValue && task.WhenStart.Value != taskNew.WhenStart.Value) || task.Name != taskNew.Name || task.Description != taskNew.Description || task.Duration != taskNew.Duration)
                    {
                        // The delete uses the old task's id, start and duration, because those
                        // describe the event that currently exists.
                        if (!string.IsNullOrEmpty(task.CalendarId) && task.WhenStart.HasValue)
                        {
  
                            DependencyService.Get<ICalendarService>().DeleteEventId(task.CalendarId, task.WhenStart.Value, task.WhenStart.Value.AddMinutes(GetDuration(task)), task.KeyGroup);

                        }

                        // If the edited task has no start time, the old event is removed and no
                        // new one is created.
                        if (taskNew.WhenStart.HasValue)
                        {
                            var result = DependencyService.Get<ICalendarService>().AddEventToCalendar(taskNew.WhenStart.Value, taskNew.WhenStart.Value.AddMinutes(GetDuration(taskNew)), taskNew.Name, taskNew.Description + SIGN, taskNew.KeyGroup);

                            if (result.Item1)
                            {
                                ds.DataServiceGroups.UpdateCalendarId("TaskObjs", taskNew.KeyGroup, result.Item2);
                                taskNew.CalendarId = result.Item2;
                            }
                        }
                    }
                }
                else if (grLocal.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
                {
                    var meetingnew = grLocal as Meeting;
                    Meeting meeting;

                    if (grLocalInit == null)
                    {
                        meeting = ds.DataServiceGroups.GetMeeting(grLocal.KeyGroup);

                        if (meeting == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        meeting = grLocalInit as Meeting;
                    }

                    // This check runs only when the meeting branch is taken, and it compares the
                    // same kinds of fields as the task branch.
                    if (meeting.Name != meetingnew.Name || meeting.Description != meetingnew.Description || meeting.WhenDateTime != meetingnew.WhenDateTime || meeting.Duration != meetingnew.Duration)
                    {
                        // Unlike tasks, a meeting's event is deleted whenever it has an id,
                        // because a missing WhenDateTime falls back to the current time.
                        if (!string.IsNullOrEmpty(meeting.CalendarId))
                        {
                            DateTime begin = meeting.WhenDateTime == null || !meeting.WhenDateTime.HasValue ? DateTime.Now : meeting.WhenDateTime.Value;

                            DependencyService.Get<ICalendarService>().DeleteEventId(meeting.CalendarId, begin, begin.AddMinutes(DurationEnum.GetDurationMinutes(meeting.Duration)), meeting.KeyGroup);
                        }

                        // The new event is always created here, even when the old meeting had no
                        // event id. A new id is then stored over the old one.
                        DateTime begin2 = meetingnew.WhenDateTime == null || !meetingnew.WhenDateTime.HasValue ? DateTime.Now : meetingnew.WhenDateTime.Value;
                        var result = DependencyService.Get<ICalendarService>().AddEventToCalendar(begin2, begin2.AddMinutes(DurationEnum.GetDurationMinutes(meetingnew.Duration)), meetingnew.Name, meetingnew.Description + SIGN, meetingnew.KeyGroup);

                        if (result.Item1)
                        {
                            ds.DataServiceGroups.UpdateCalendarId("Meetings", meetingnew.KeyGroup, result.Item2);
                            meetingnew.CalendarId = result.Item2;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The dialog names grLocal, the edited group, rather than the group's old state.
                DialogService.MessageSimple(AppResources.Calendar, string.Format(AppResources.CalendarUpdateError, grLocal.Name));
            }
        }
    }
}
