using System;

namespace ZaltaZo
{
    /// <summary>
    /// Object with members and a chat: a group, meeting, task, folder or dialog.
    /// </summary>
    public interface IGroup
    {
        /// <summary>"1" group, "2" meeting, "3" task, "4" folder, "5" dialog.</summary>
        string IdTypeGroup { get; set; }
        /// <summary>Type with the sub-type of the object.</summary>
        string IdTypeGroupWithSubType { get; }
        /// <summary>Key of the object.</summary>
        string KeyGroup { get; set; }
        /// <summary>Key of its member list.</summary>
        string KeyMembers { get; set; }
        /// <summary>Name of the object.</summary>
        string Name { get; set; }
        /// <summary>File name of its photo on the server.</summary>
        string PhotoGroup { get; set; }
        /// <summary>Path of its photo on the device.</summary>
        string PhotoGroupLocal { get; set; }
        /// <summary>Sets PhotoGroupLocal from PhotoGroup.</summary>
        void AssignPhotoGroupLocal(bool reinit);

        /// <summary>Whether the user accepted the invitation.</summary>
        bool Accepted { get; set; }
        /// <summary>Accepted without raising the alert.</summary>
        bool AcceptedNotAlert { get; set; }
        /// <summary>Deleted on the server.</summary>
        bool IsDeletedFromServer { get; set; }
        /// <summary>Whether the object is public.</summary>
        bool IsPublic { get; }
        /// <summary>Whether members see the member list.</summary>
        bool MembershipListIsPrivate { get; }
        /// <summary>Whether members must accept.</summary>
        bool NeedAcceptance { get; }
        /// <summary>Whether only the administrator writes.</summary>
        bool OnlyAdminCanWrite { get; set; }
        /// <summary>Whether messages are sent.</summary>
        bool SendMessages { get; }
        /// <summary>Whether folders are sent.</summary>
        bool SendFolders { get; }
        /// <summary>Whether meetings are sent.</summary>
        bool SendMeetings { get; }
        /// <summary>Whether the chat can be written.</summary>
        bool IsMessageEnabled { get; }
        /// <summary>Checked in a selection list.</summary>
        bool IsChecked { get; set; }
        /// <summary>Selection colour state.</summary>
        string IsSelected { get; set; }
        /// <summary>Whether the object changed since it was loaded.</summary>
        bool ThereWereChanges { get; }

        /// <summary>Key of the last message.</summary>
        string KeyMessage { get; set; }
        /// <summary>Text of the last message.</summary>
        string LastMessage { get; set; }
        /// <summary>State of the last message.</summary>
        string StateMessage { get; set; }
        /// <summary>Date of the last message.</summary>
        DateTime? DateLastMessage { get; set; }
        /// <summary>Date of the last message as shown.</summary>
        string DateLastMessageText { get; set; }
        /// <summary>Number of unread messages.</summary>
        int CountMessagesNew { get; set; }
        /// <summary>Day the object belongs to.</summary>
        DateTime WhenDay { get; }

        /// <summary>Keys of the user's topics of the object.</summary>
        string TopicPersonalIds { get; set; }
        /// <summary>Names of the user's topics of the object.</summary>
        string TopicPersonalText { get; set; }
    }
}
