/*
 * Stands as a date or hour heading among meeting items, implementing the same IGroup and ISelected
 * interfaces as Meeting while keeping nearly every member a plain auto-property. The constructor
 * truncates a date to its day or hour, formats the heading text from it and reuses that text as
 * KeyGroup. Only WhenDay and WhenDayGroup carry real values; the rest are defaults.
 */
using System;

namespace ZaltaZo
{
    public class MeetingTaskGrouping : ObservableObject, IGroup, ISelected
    {
        private string _whenDayGroup = string.Empty;
        public string WhenDayGroup
        {
            get
            {
                return _whenDayGroup;
            }
            set
            {
                SetPropertyInterface(ref _whenDayGroup, value, "WhenDayGroup");
            }
        }

        /// <summary>
        /// Always reports "0" and ignores assignments, so callers cannot give a heading a real
        /// group type.
        /// </summary>
        public string IdTypeGroup { get { return "0"; } set { } }

        public string KeyGroup { get; set; }

        public string KeyMembers { get; set; }

        public string PhotoGroup { get; set; }

        public string Name { get; set; }

        public string NameToSearch { get; set; }

        public string KeyMessage { get; set; }

        public string StateMessage { get; set; }
        public string DateLastMessageText { get; set; }
        public DateTime? DateLastMessage { get; set; }

        public int CountMessagesNew { get; set; }

        public string LastMessage { get; set; }

        public bool Accepted { get; set; }

        public DateTime AcceptedDateAlert { get; set; } = DateTime.Today;
        public bool AcceptedNotAlert { get; set; }

        public bool SendMessages { get; set; } = true;
        public bool SendFolders { get; set; } = true;
        public bool SendMeetings { get; set; } = true;
        public bool NeedAcceptance { get; set; } = true;
        public string PhotoGroupLocal { get; set; }

        public DateTime WhenDay { get; set; }

        public string IdTypeGroupWithSubType { get; set; }
        public bool IsChecked { get; set; }
        public bool IsDeletedFromServer { get; set; }

        public string IsSelected { get; set; }
        public string IsSelectedItem { get; set; }

        public string TopicPersonalIds { get; set; }
        public string TopicPersonalText { get; set; }
        public bool IsMessageEnabled { get; set; }
        public bool OnlyAdminCanWrite { get; set; }
        public bool MembershipListIsPrivate { get; set; }
        public bool IsPublic { get; set; }

        /// <summary>
        /// Order matters: WhenDay must be set before UpdateDate formats it, and the formatted text
        /// must exist before it becomes KeyGroup.
        /// </summary>
        public MeetingTaskGrouping(DateTime date, bool groupHour)
        {
            WhenDay = GetDateTimeGroup(date, groupHour);
            UpdateDate(groupHour);
            KeyGroup = WhenDayGroup;
        }

        /// <summary>
        /// Can be called again to reformat the heading, but KeyGroup keeps the text set at
        /// construction.
        /// </summary>
        public void UpdateDate(bool groupHour)
        {
            if (groupHour)
                WhenDayGroup = DateText.ToTextTime(WhenDay);
            else
                WhenDayGroup = DateText.ToTextDateTimeGroup(WhenDay);
        }

        /// <summary>
        /// Drops minutes and seconds, or the whole time of day, so every meeting in the same hour
        /// or day maps to one equal DateTime; 09:05 and 09:50 both give 09:00 with groupHour.
        /// </summary>
        public static DateTime GetDateTimeGroup(DateTime date, bool groupHour)
        {
            if (groupHour)
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
            else
                return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }
        /// <summary>
        /// Intentionally empty: a heading has no photo to resolve.
        /// </summary>
        public void AssignPhotoGroupLocal(bool reinit)
        {

        }
    }
}
