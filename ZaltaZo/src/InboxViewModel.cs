using ZaltaZo.Resx;
using System.Collections.Generic;
using System.Linq;

namespace ZaltaZo
{
    /// <summary>
    /// Inbox list restricted to one or two object types ("1" groups, "2" meetings, "3" tasks, "5"
    /// dialogs; both empty means all of them), to a group subtype and to groups administered by a
    /// user. It keeps the queueing and display of AllViewModel.
    /// </summary>
    public class InboxViewModel : AllViewModel
    {
        private readonly string _idTypeGroup;
        private readonly string _idTypeGroup2;
        private readonly bool _hasRecentMessage;
        private readonly int _typeGroup;
        private readonly string _admin;

        /// <summary>
        /// stateGroup 0 is the active list and 1 the archive; hasRecentMessage keeps only unread,
        /// unaccepted and recently active items; typeGroup 1 or 2 keeps normal groups or channels
        /// (0 any); admin keeps the groups that user administers (empty any).
        /// </summary>
        public InboxViewModel(string idTypeGroup, string idTypeGroup2, string idTopic, int stateGroup, bool hasRecentMessage, int typeGroup, string admin) : base(idTopic, stateGroup)
        {
            _idTypeGroup = idTypeGroup;
            _idTypeGroup2 = idTypeGroup2;
            _hasRecentMessage = hasRecentMessage;
            _typeGroup = typeGroup;
            _admin = admin;

            if (string.IsNullOrEmpty(idTypeGroup) && string.IsNullOrEmpty(idTypeGroup2))
                EmptyList = AppResources.MessagesListEmpty;
            else if (idTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT && string.IsNullOrEmpty(idTypeGroup2))
                EmptyList = AppResources.ContactsListEmpty;
            else
                LoadEmptyList();
        }

        /// <summary>
        /// Queues the removal of the listed items that no longer belong here, for example a meeting
        /// that has passed, and applies it when the list is shown.
        /// </summary>
        public void UpdateList()
        {
            foreach (IGroup group in Groups.Where(g => !IsInList(g)).ToList())
            {
                AddListToUpdate(group.IdTypeGroup, group.KeyGroup, GroupTypeOperation.Delete);
            }
            UpdateLoad();
        }

        protected override List<IGroup> LoadElements()
        {
            DataServiceGroups dsg = _dataService.DataServiceGroups;
            List<IGroup> sources = new List<IGroup>();

            if (IsType("1"))
                sources.AddRange(dsg.GetAllGroupsInbox(_hasRecentMessage, _stateGroup, _idTopic, _typeGroup, _admin));
            if (IsType("5"))
                sources.AddRange(dsg.GetAllGroupDialgo2sInbox(_hasRecentMessage, _stateGroup, _idTopic));
            if (IsType("2"))
                sources.AddRange(dsg.GetAllMeetingsInbox(_hasRecentMessage, false, _idTopic));
            if (IsType("3"))
                sources.AddRange(dsg.GetAllTasksInbox(_hasRecentMessage, _idTopic));

            return sources.Where(g => IsInList(g)).ToList();
        }

        protected override bool IsInList(IGroup group)
        {
            if (!IsType(group.IdTypeGroup))
                return false;

            if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP)
            {
                if (_typeGroup > 0 && ((Group)group).TypeGroup != _typeGroup)
                    return false;

                if (!string.IsNullOrEmpty(_admin) && _dataService.DataServiceGroups.GetAdminKeyUser(group.KeyMembers) != _admin)
                    return false;
            }

            return base.IsInList(group);
        }

        private bool IsType(string idTypeGroup)
        {
            if (string.IsNullOrEmpty(_idTypeGroup) && string.IsNullOrEmpty(_idTypeGroup2))
                return true;

            return idTypeGroup == _idTypeGroup || idTypeGroup == _idTypeGroup2;
        }
    }
}
