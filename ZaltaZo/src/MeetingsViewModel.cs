/*
 * Static helpers for meeting list items. SelectedItemActionMeeting routes a tapped meeting to one
 * of four pages by acceptance and type. SetInterfaceMeeting fills an item's display fields and
 * finishes with SetInterfaceCountAccepted, which decides how many accepted members to show.
 */
using System;
using System.Threading.Tasks;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Meetings ViewModel.
    /// </summary>
    public class MeetingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Selected item action for meeting. (two types)
        /// </summary>
        /// <param name="meeting">Meeting.</param>        
        public static async Task SelectedItemActionMeeting(Meeting meeting)
        {
            // The group keys are stored on every call, even when TypeGroup matches neither meeting
            // type and no page opens.
            AppShellViewModel.SetGroup(meeting.IdTypeGroup, meeting.KeyGroup);
            // Accepted meetings open their main page; pending ones open the invitation page for
            // the same type.
            if (meeting.Accepted)
            {
                if (meeting.TypeGroup == (int)TypeGroupEnum.Meeting)
                {
                    await Shell.Current.GoToAsync("MeetingPage");
                }
                else if (meeting.TypeGroup == (int)TypeGroupEnum.Meeting_subscription)
                {
                    await Shell.Current.GoToAsync("SubscriptionMeetingPage");
                }
            }
            else
            {
                if (meeting.TypeGroup == (int)TypeGroupEnum.Meeting)
                {
                    await Shell.Current.GoToAsync("MeetingInvitationPage");
                }
                else if (meeting.TypeGroup == (int)TypeGroupEnum.Meeting_subscription)
                {
                    await Shell.Current.GoToAsync("SubscriptionMeetingInvitationPage");
                }
            }
        }
        /// <summary>
        /// Sets the interface meeting.
        /// </summary>
        /// <param name="item">Meeting.</param>
        /// <param name="groupHour">If set to <c>true</c> group hour.</param>
        public static void SetInterfaceMeeting(IDataService ds, Meeting item, bool groupHour)
        {
            item.AssignPhotoGroupLocal(false);
            // A meeting with no messages shows an empty date rather than placeholder text.
            if (item.DateLastMessage.HasValue)
            {
                item.DateLastMessageText = DateText.ToTextDateTime(item.DateLastMessage.Value);
            }
            else
            {
                item.DateLastMessageText = string.Empty;
            }
            // Unaccepted items show the invitation label in both the time and place fields instead
            // of the real values.
            if (!item.Accepted)
            {
                item.When = AppResources.MeetingViewInvitation;
                item.PlaceView = AppResources.MeetingViewInvitation;
            }
            else
            {
                item.When = DateText.ToTextDateTimeComplete(item.WhenDateTime);
                item.PlaceView = item.Place;
            }
            // Items without a start time fall back to the current time, so they group under today.
            var dtNow = item.WhenDateTime.HasValue && item.WhenDateTime.HasValue ? item.WhenDateTime.Value : DateTime.Now;
            // WhenDay is the grouping key. With groupHour, a start of 14:37 becomes 14:00 that
            // day; without it, midnight of that day.
            if (groupHour)
            {
                item.WhenDay = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, 0, 0);
            }
            else
            {
                item.WhenDay = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day);
            }
            item.StateMeetingText = StateMeetingEnum.GetText(item.StateMeeting);
            SetInterfaceCountAccepted(ds, item);
        }
        /// <summary>
        /// Sets the interface count accepted.
        /// </summary>
        /// <param name="meeting">Meeting.</param>
        public static void SetInterfaceCountAccepted(IDataService ds, Meeting meeting)
        {
            // Shows zero for cancelled or finished meetings, pending invitations and subscription
            // meetings, without querying members.
            if (meeting.StateMeeting == StateMeetingEnum.GetStateCancelledId()
                || meeting.StateMeeting == StateMeetingEnum.GetStateFinishedId()
                || !meeting.Accepted
                || meeting.TypeGroup == (int)TypeGroupEnum.Meeting_subscription)
            {
                meeting.CountAccepted = 0;
                return;
            }

            // With a private member list only the admin gets the real count and other users see
            // zero; public lists always query the count.
            if (meeting.MembershipListIsPrivate)
            {
                if (ds.DataServiceGroups.GetAdminKeyUser(meeting.KeyMembers) != ds.CurrentUser.KeyUser)
                {
                    meeting.CountAccepted = 0;
                    return;
                }
                meeting.CountAccepted = ds.DataServiceGroups.GetGroupMembersCountAccepted(meeting.KeyMembers);
            }
            else
            {
                meeting.CountAccepted = ds.DataServiceGroups.GetGroupMembersCountAccepted(meeting.KeyMembers);
            }
        }
    }
}
