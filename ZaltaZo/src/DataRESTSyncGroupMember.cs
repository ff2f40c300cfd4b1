/*
 * Applies group-member sync operations to the local store in three passes that share state through
 * dictionaries keyed by each operation's index in the batch. The first pass deserializes the
 * operation's JSON into a GroupMember and keeps it. The second pass writes the change to the
 * database (upsert, admin change, profile change, delete or membership refresh), starts any
 * automatic chat message, and records the follow-up work for that index. The third pass reads
 * those records to update view models, finish messages, remove images, folders and alarms, and
 * send MessagingCenter notices, returning true when a message was finished. InitProcess must run
 * before each batch, because every dictionary is filled with Add and a repeated index throws.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZaltaZo.Common;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
	public class DataRESTSyncGroupMember
	{
		/// <summary>
		/// Database facade used for every read and write, set once by the constructor.
		/// </summary>
		private IDataService _database;
		/// <summary>
		/// Member per operation index, filled by ProcessOperationGroupMember1Async. The later
		/// passes throw "Process Bad" when an index is missing, so the first pass must run for an
		/// index before the others. A null value is kept as is when the JSON deserializes to null.
		/// </summary>
		private Dictionary<int , GroupMember> _listGroupMembersToProcess = new Dictionary<int, GroupMember>();
		/// <summary>
		/// Action chosen by the second pass for an index. The third pass does nothing
		/// member-specific for an index with no entry here, such as a skipped CHANGEADMIN or a
		/// DELETE of a member not stored locally.
		/// </summary>
		private Dictionary<int, ActionSyncGroupMember> _listGroupMembersAction = new Dictionary<int, ActionSyncGroupMember>();
		/// <summary>
		/// Message keys created by AddMessageStep1 in the second pass and completed with
		/// AddMessageStep2 in the third. Only non-empty keys are stored.
		/// </summary>
		private Dictionary<int, (string keyMessage, bool IsAutomatic2)> _listMessages = new Dictionary<int, (string, bool)>();
		private Dictionary<int, IGroup> _listGroupsToUpdate = new Dictionary<int, IGroup>();
		/// <summary>
		/// Filled, together with the folder, repeat-task and notification lists below, only when
		/// the removed member is the current user or on a first-time sync, so the third pass can
		/// clear that group's data from the device.
		/// </summary>
		private Dictionary<int, List<(string src, bool IsContact)>> _listImagesToDelete = new Dictionary<int, List<(string, bool)>>();
		private Dictionary<int, List<string>> _listFoldersToDelete = new Dictionary<int, List<string>>();
		private Dictionary<int, List<string>> _listTaskRepeat = new Dictionary<int, List<string>>();
		/// <summary>
		/// Task keys returned by TaskEditionViewModel.UpdateAssignedAcceptedInSync. The third pass
		/// refreshes these tasks only for Update and Delete actions.
		/// </summary>
		private Dictionary<int, List<string>> _listGroupTasksUpdate = new Dictionary<int, List<string>>();
		/// <summary>
		/// Group key (KeyMembers) whose member counts must be refreshed. AddRefreshCount stores it
		/// at most once per group per batch.
		/// </summary>
		private Dictionary<int, string> _listUpdateCountMembers = new Dictionary<int, string>();
        private Dictionary<int, List<int>> _listNotificationsToDelete = new Dictionary<int, List<int>>();
        /// <summary>
        /// (KeyMembers, KeyUser) pairs removed as a side effect of an admin or membership-list
        /// change, removed from the view models in the third pass.
        /// </summary>
        private Dictionary<int, List<(string keyMembers, string keyUser)>> _listGroupMemberDeleted = new Dictionary<int, List<(string, string)>>();


        public DataRESTSyncGroupMember(IDataService database)
        {
	        _database = database;
        }
		/// <summary>
		/// Empties every per-index dictionary so indices from an earlier batch do not collide with
		/// Add in the next one.
		/// </summary>
		public void InitProcess()
		{
			_listGroupMembersToProcess.Clear();
			_listGroupMembersAction.Clear();
			_listMessages.Clear();
			_listGroupsToUpdate.Clear();
			_listImagesToDelete.Clear();
			_listFoldersToDelete.Clear();
			_listTaskRepeat.Clear();
			_listGroupTasksUpdate.Clear();
			_listUpdateCountMembers.Clear();
			_listNotificationsToDelete.Clear();
			_listGroupMemberDeleted.Clear();
		}

		/// <summary>
		/// Process the addition of the GroupMember when it deosnt exist and object GroupMember if it is deleted
		/// </summary>
		/// <param name="item">OPeration</param>
		/// <param name="ind">Index</param>
		/// <returns>Key of GroupMember</returns>
		public string ProcessOperationGroupMember1Async(Operation item, int ind)
		{
			// DeserializeObject can return null here; the null-conditional then returns null as
			// the profile key, and the second pass returns at once for this index.
			GroupMember obj = JsonConvert.DeserializeObject<GroupMember>(item.JsonOperation);
			_listGroupMembersToProcess.Add(ind, obj);
			return obj?.KeyUserProfile;
		}

		/// <summary>
		/// Increment the count accepted or participant members when these state change
		/// </summary>
		/// <param name="groupMemberBefore"></param>
		/// <param name="groupMemberAfter"></param>
		private void AddRefreshCount(string idTypeGroup, GroupMember groupMemberBefore, GroupMember groupMemberAfter, int ind)
		{
			// With no previous state there is nothing to compare, so a null before value records
			// nothing.
			if (groupMemberBefore == null)
			{
				return;
			}
			if (groupMemberBefore.StateAccepted != groupMemberAfter.StateAccepted)
			{
				// Only the first index that changes a group records it. For example, if indices 3
				// and 7 both change acceptance in group K, only index 3 gets K, so the count
				// notice is sent once for the batch.
				foreach (System.Collections.Generic.KeyValuePair<int, string> memb in _listUpdateCountMembers)
				{
					if (memb.Value == groupMemberAfter.KeyMembers)
					{
						return;
					}
				}
				_listUpdateCountMembers.Add(ind, groupMemberAfter.KeyMembers);
			}
			else if (idTypeGroup == GroupBaseObj.TYPEGROUP_TASK) //Task, only for other members
			{
				// For task groups, a change in the participant or informed flags also needs a
				// count refresh, even when acceptance is unchanged.
				if (groupMemberBefore.IsParticipant != groupMemberAfter.IsParticipant || groupMemberBefore.IsInformed != groupMemberAfter.IsInformed)
				{
					foreach (System.Collections.Generic.KeyValuePair<int, string> memb in _listUpdateCountMembers)
					{
						if (memb.Value == groupMemberAfter.KeyMembers)
						{
							return;
						}
					}
					_listUpdateCountMembers.Add(ind, groupMemberAfter.KeyMembers);
				}
			}
		}

        /// <summary>
        /// Sent and Updated the GroupMember
        /// </summary>
        /// <param name="item"></param>
		public void ProcessOperationGroupMember2Async(Operation item, int ind, bool firtTime)
		{
			// A null member means the JSON held no object, so nothing is applied and no action is
			// recorded.
			if (!_listGroupMembersToProcess.TryGetValue(ind, out GroupMember groupMember)) { throw new Exception("Process Bad"); }
			if (groupMember == null)
			{
				return;
			}
			if (item.TypeOperation == "POST")
			{
				// POST is an upsert. An existing row with the same Key is updated; otherwise the
				// member is inserted.
				GroupMember groupMemberBefore = _database.DataServiceGroups.GetGroupMemberByKey(groupMember.Key);
                if (groupMemberBefore != null)
                {
                    _database.DataServiceGroups.UpdateGroupMember(groupMember);
					_listGroupMembersAction.Add(ind, ActionSyncGroupMember.Update);
				}
                else
                {
                    // A new member that arrives with StateAccepted "4" is inserted with State set
                    // to 3.
                    if (groupMember.StateAccepted == "4")
                    {
	                    groupMember.State = 3;
                    }
                    _database.Insert(groupMember);
                    _listGroupMembersAction.Add(ind, ActionSyncGroupMember.Add);
                }
                if (!groupMember.Accepted)
                {
	                
                    // For a not-accepted contact in StateAccepted "3", the message is built first
                    // and only then is the in-memory group marked not accepted.
                    if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT && groupMember.StateAccepted == "3")
                    {
                        //Diferiedo aceptado, para mostrar el mensaje 
                        IGroup group = _database.DataServiceGroups.GetIGroup(item.IdTypeGroup, groupMember.KeyMembers);
                        string stringMessage = GetMessage(group, groupMemberBefore, groupMember, firtTime, false);
                        group.Accepted = false;
                        (string keyMessage, bool IsAutomatic2) messageMemberNoAccp = (string.Empty, false);
                        if (!string.IsNullOrEmpty(stringMessage))
                        {
                            // Step 1 only creates the message and returns its key. Step 2 runs for
                            // that key in the third pass.
                            messageMemberNoAccp = _database.AddMessageStep1(item.IdTypeGroup, groupMember.KeyMembers, stringMessage, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                        }
                        if (!string.IsNullOrEmpty(messageMemberNoAccp.keyMessage))
                        {
                            _listMessages.Add(ind, messageMemberNoAccp);
                        }
                    }
                    else if (item.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && groupMemberBefore == null && groupMember.StateAccepted == "4" && groupMember.KeyUser != _database.CurrentUser.KeyUser)
                    {
	                    //Subscription Requested
	                    (string keyMessage, bool IsAutomatic2) messageMemberNoAccp = (string.Empty, false);
	                    // Another user asking to join a normal group for the first time gets the
	                    // waiting-for-acceptance text directly, without GetMessage.
	                    string stringMessage = AppResources.SubscriptionWaitingAccepted;
	                    messageMemberNoAccp = _database.AddMessageStep1(item.IdTypeGroup, groupMember.KeyMembers, stringMessage, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
	                    if (!string.IsNullOrEmpty(messageMemberNoAccp.keyMessage))
	                    {
		                    _listMessages.Add(ind, messageMemberNoAccp);
	                    }
                    }
                }
                else
                {
                    IGroup group = _database.DataServiceGroups.GetIGroup(item.IdTypeGroup, groupMember.KeyMembers);
                    // When the accepted member is the current user and the local group was still
                    // not accepted, the group is switched to accepted. Its unread count is
                    // recalculated and persisted through SetAccepted.
                    if (groupMember.KeyUser == _database.CurrentUser.KeyUser && group != null && !group.Accepted)
                    {
                        //Accepted, ie, was not accepted 
                        group.Accepted = true;
                        group.CountMessagesNew = _database.DataServiceMessages.GetCountMessagesNotRead(group.KeyGroup);
                        _database.DataServiceGroups.SetAccepted(groupMember.KeyMembers, TypeGroupViewModel.GetNameTable(group.IdTypeGroup), true, group.CountMessagesNew);
                        _listGroupsToUpdate.Add(ind, group);
                    }

                    //Add Message
                    (string keyMessage, bool IsAutomatic2) message = (string.Empty, false);
                    // GetMessage returns empty for a null group, so no message is created in that
                    // case.
                    string stringMessage = GetMessage(group, groupMemberBefore, groupMember, firtTime, false);
                    if (!string.IsNullOrEmpty(stringMessage))
                    {
                        message = _database.AddMessageStep1(item.IdTypeGroup, groupMember.KeyMembers, stringMessage, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
                    }
                    if (!string.IsNullOrEmpty(message.keyMessage))
                    {
                        _listMessages.Add(ind, message);
                    }

                    //Update Task if other member
                    if (group != null && group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        // Task keys to refresh in the third pass after this member's acceptance.
                        _listGroupTasksUpdate.Add(ind, TaskEditionViewModel.UpdateAssignedAcceptedInSync(_database, group as TaskObj, groupMember, false));
                    }
                }

                //It is Member
                if (groupMember.KeyUser == _database.CurrentUser.KeyUser)
                {
                    // The current user's participant flag is copied to the local group rows with
                    // these KeyMembers.
                    _database.DataServiceGroups.UpdateIsParticipantByKeyMembers(groupMember.KeyMembers, groupMember.IsParticipant);
                }

                //Check for changes in the count
                AddRefreshCount(item.IdTypeGroup, groupMemberBefore, groupMember, ind);

				return;
			}
			else
			{
				if (item.TypeOperation == "CHANGEADMIN")
				{
					// An operation whose Author equals this install's CodeInstall is skipped
					// entirely and leaves no action for the third pass.
					if (item.Author != _database.CurrentUser.CodeInstall)
					{
						IGroup group = _database.DataServiceGroups.GetIGroup(item.IdTypeGroup, groupMember.KeyMembers);
						if (group != null) 
						{
							//Si cambia el admin los usuarios que ya no están son borrados, ya se hizo en ChangeAdmin pero me los han puesto para que se actualice la UI

							var keyDeleted = _database.DataServiceGroups.ChangeAdminGroup(groupMember.KeyMembers, groupMember.KeyUser, groupMember.KeyAdminOld, _database.CurrentUser.KeyUser, group);
							if (group.MembershipListIsPrivate && keyDeleted.Count>0)
							{
								_listGroupMemberDeleted.Add(ind, keyDeleted);
							}

							_listGroupMembersAction.Add(ind, ActionSyncGroupMember.ChangeAdmin);

							// A new-admin message is added only when the new admin is the current
							// user and that member's profile is found.
							if (groupMember.KeyUser == _database.CurrentUser.KeyUser)
							{
								UserProfile user = _database.GetMemberUserProfile(groupMember.KeyMembers, groupMember.KeyUser);
								if (user != null)
								{
									//Add Message
									(string keyMessage, bool IsAutomatic2) message = _database.AddMessageStep1(item.IdTypeGroup, groupMember.KeyMembers, string.Format(AppResources.GroupMemberNewAdmin, user.Description), string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
									if (!string.IsNullOrEmpty(message.keyMessage))
									{
										_listMessages.Add(ind, message);
									}
								}
							}
						}
					}
				}
				else if (item.TypeOperation == "CHANGEPROFILE")
				{
					// The previous state is looked up by KeyMembers and KeyUser, and compared
					// before the profile change is written.
					GroupMember groupMemberBefore = _database.DataServiceGroups.GetGroupMember(groupMember.KeyMembers, groupMember.KeyUser);
					//Check for changes in the count
					AddRefreshCount(item.IdTypeGroup, groupMemberBefore, groupMember, ind);

					UserProfile user = _database.DataServiceUserProfile.GetUserProfile(groupMember.KeyUserProfile);
					// An unknown profile leaves the member unchanged and records no action,
					// although a count change may already have been recorded above.
					if (user != null)
					{
						_database.DataServiceGroups.ChangeProfileGroup(groupMember.KeyMembers, user, groupMember.StateAccepted);
						_listGroupMembersAction.Add(ind, ActionSyncGroupMember.ChangeProfile);
					}
				}
				else if (item.TypeOperation == "DELETE" || item.TypeOperation == "DELETEUSER")
				{
					// When the member is not stored locally, nothing is done and no action is
					// recorded.
					GroupMember groupMemberBefore = _database.DataServiceGroups.GetGroupMember(groupMember.KeyMembers, groupMember.KeyUser);
					if (groupMemberBefore != null)
					{
						_database.Delete(groupMemberBefore);
						//GroupMember -> Added to the message as Metadata
						IGroup group = _database.DataServiceGroups.GetIGroup(item.IdTypeGroup, groupMember.KeyMembers);
						(string keyMessage, bool IsAutomatic2) message = (string.Empty, false);
						// Removing another member after the first sync only adds a notice and
						// updates the task. Removing the current user, or any removal during the
						// first sync, removes the group's local data instead.
						if (groupMember.KeyUser != _database.CurrentUser.KeyUser && !firtTime)
						{ //Is it a member deleted from the groups
							//Update task if other
							if (group != null) group.Accepted = false;

							//Add Message
							string stringMessage = GetMessage(group, groupMemberBefore, groupMember, firtTime, true);
							if (!string.IsNullOrEmpty(stringMessage))
							{
								message = _database.AddMessageStep1(item.IdTypeGroup, groupMember.KeyMembers, stringMessage, string.Empty, false, string.Empty, DataServiceUserProfile.USER_AUTOMATIC2);
							}
							if (group != null && group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
							{
								_listGroupTasksUpdate.Add(ind, TaskEditionViewModel.UpdateAssignedAcceptedInSync(_database, group as TaskObj, groupMember, true));
							}
						}
						else
						{
							//Is it the member or was delete in the server?

							//DeleteImagesFromPhone
							_listImagesToDelete.Add(ind, GroupNewViewModel.GetImagesGroup(_database, item.IdTypeGroup, groupMember.KeyMembers, false));

							//Delete all Albums, TaskRepeat...
							(List<string> folders, List<string> tasksRepeat, List<TaskObj> tasksUpdate, List<int> idsNotifications) particularList = GroupNewViewModel.DeleteGroupOperationTransaction(_database, _database.DataServiceGroups.GetIGroup(item.IdTypeGroup, groupMember.KeyMembers), false);
							// Only the folders, repeat tasks and notification ids from
							// DeleteGroupOperationTransaction are stored for the third pass.
							_listFoldersToDelete.Add(ind, particularList.folders);
							_listTaskRepeat.Add(ind, particularList.tasksRepeat);
							_listNotificationsToDelete.Add(ind, particularList.idsNotifications);
						}
						_listGroupMembersAction.Add(ind, ActionSyncGroupMember.Delete);
						if (!string.IsNullOrEmpty(message.keyMessage))
						{
							_listMessages.Add(ind, message);
						}
						//Check for changes in the count
						AddRefreshCount(item.IdTypeGroup, null, groupMember, ind);
					}
				}

				// This check sits outside the chain above. ChangeMembershipList is given the
				// group's admin KeyUser and returns members to remove. No action is recorded, so
				// the third pass only handles those removals.
				if (groupMember != null && item.TypeOperation == "GROUPMEMBERSCHANGED")
				{
					//Si los miembros cambiaron
					IGroup group = _database.DataServiceGroups.GetIGroup(item.IdTypeGroup, groupMember.KeyMembers);
                    if (group != null)
                    {
	                    string keyUser = _database.DataServiceGroups.GetAdminKeyUser(groupMember.KeyMembers);
						var keys = _database.DataServiceGroups.ChangeMembershipList(groupMember.KeyMembers, keyUser, _database.CurrentUser.KeyUser, group);
						if (keys != null && keys.Count>0)
						{
							_listGroupMemberDeleted.Add(ind, keys);
						}
                    }
                }
            }
        }

        /// <summary>
        /// Message for each case
        /// </summary>
        /// <param name="groupMemberBefore"></param>
        /// <param name="groupMemberAfter"></param>
        /// <returns></returns>
        public string GetMessage(IGroup group, GroupMember groupMemberBefore, GroupMember groupMemberAfter, bool firstTime, bool isDeleteOperation)
		{
			// Returns empty when there is no group.
			if (group == null)
			{
				return string.Empty;
			}
			// In a normal group with TypeGroup 2, the current user becoming accepted (new, or
			// previously not accepted) gets the subscription-accepted text before any other rule
			// applies.
			if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && (group as Group).TypeGroup == 2)
			{
				//New member subscriptor
				if (groupMemberBefore == null || (groupMemberBefore != null && !groupMemberBefore.Accepted))
				{
					if (groupMemberAfter.Accepted && groupMemberAfter.KeyUser == _database.CurrentUser.KeyUser)
					{
						return AppResources.SubscriptionAccepted;
					}
				}
			}


			// No notice for the current user's own changes, for admins, or during a first-time
			// sync.
			if (groupMemberAfter.KeyUser == _database.CurrentUser.KeyUser || groupMemberAfter.IsAdmin || firstTime || group == null)
			{
				return string.Empty;
			}
			UserProfile user = _database.DataServiceUserProfile.GetUserProfile(groupMemberAfter.KeyUserProfile);
			if (user == null)
			{
				return string.Empty;
			}

			// Outside deletes, a notice appears only for a new member or when Accepted actually
			// changed.
			if (!isDeleteOperation && groupMemberBefore != null && groupMemberBefore.Accepted == groupMemberAfter.Accepted)
			{
				return string.Empty;
			}


			// Accept or reject wording follows group.Accepted, which callers may set just before
			// the call. For example, deleting another member of a normal group sets it to false,
			// passes the checks above as a delete, and yields GroupMemberReject with the user's
			// nickname.
			if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
			{
				//Task
				//Lo separé para que en el futuro pueda cambiar el diálogo según el rol del usuario un supervisor o no
				TaskObj task = group as TaskObj;
				if (!group.Accepted)
				{ //It is not accepted
					return string.Format(AppResources.GroupMemberRejectTask, user.Nickname, TaskObj.GetTheTaskText(task.TypeWF, false));
				}
				else
				{ //Accepted
					return string.Empty; //No message is delivered in this case
				}
			}
			if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
			{
				//Album
				if (!group.Accepted)
				{ //It is not accepted
					return string.Format(AppResources.GroupMemberReject, user.Nickname);
				}
				else
				{ //Accepted
					return string.Empty;
				}
			}
			// A folder that is not accepted gets no message.
			if (group.Accepted)
			{
				//Accepted
				if (group.IdTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT)
				{
					return string.Format(AppResources.GroupDialog2MemberAccept, AppResources.Contact.ToLower(), user.Nickname);
				}
				else 
				{
					return string.Format(AppResources.GroupMemberAccept, user.Nickname);
				}
			}
			else if(group.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
			{
				return string.Format(AppResources.GroupMemberReject, user.Nickname);
			}

			return string.Empty;
		}

		/// <summary>
		/// Third pass. It replays the action recorded for the index on the view models and notices,
		/// then handles the count and removed-member records, which do not depend on an action. It
		/// returns true when any message was completed.
		/// </summary>
		public bool ProcessOperationGroupMember3Async(Operation item, int ind)
        {
	        bool forceSync = false;
	        GroupNewViewModel gnvm = new GroupNewViewModel();
            if (_listGroupMembersAction.TryGetValue(ind, out ActionSyncGroupMember action))
            {
                if (!_listGroupMembersToProcess.TryGetValue(ind, out GroupMember groupMember)) { throw new Exception("Process Bad"); }

				// Returns true when the stored member is null.
				if (groupMember == null)
				{
					return true;
				}

                if (action == ActionSyncGroupMember.Add)
                {
                    GroupNewViewModel.AddGroupMemberObj(this, groupMember.KeyMembers, groupMember.KeyUser);
                    if (_listMessages.TryGetValue(ind, out (string keyMessage, bool IsAutomatic2) message))
                    {
                        _database.AddMessageStep2(message.keyMessage, message.IsAutomatic2);
						// Completing a message sets forceSync so the caller runs another sync.
						forceSync = true;
                    }
                }
                else if (action == ActionSyncGroupMember.Update)
                {
										GroupNewViewModel.UpdateGroupMemberObj(this, groupMember.KeyMembers, groupMember.KeyUser);
                    if (_listMessages.TryGetValue(ind, out (string keyMessage, bool IsAutomatic2) message))
					{
						_database.AddMessageStep2(message.keyMessage, message.IsAutomatic2);
						forceSync = true;
					}
					if(_listGroupTasksUpdate.TryGetValue(ind, out List<string> keysTasks))
                    {
                        //Update tasks (only for receptor member)
                        foreach (string item1 in keysTasks)
                        {
                            GroupNewViewModel.UpdateGroupObj(gnvm, TypeGroupViewModel.TYPEGROUP_TASK, item1);
                        }
                    }
                }
                else if (action == ActionSyncGroupMember.Delete)
                {
                    GroupNewViewModel.DeleteGroupMemberObj(this, groupMember.KeyMembers, groupMember.KeyUser);
                    if (_listMessages.TryGetValue(ind, out (string keyMessage, bool IsAutomatic2) message))
                    {
                        _database.AddMessageStep2(message.keyMessage, message.IsAutomatic2);
						forceSync = true;
					}
                    // The image list exists only for the current user's removal or a first-time
                    // sync. In that case the group itself is also removed from the view models.
                    if (_listImagesToDelete.TryGetValue(ind, out List<(string src, bool isContact)> deleteImages))
                    {
                        if (!_listGroupMembersToProcess.TryGetValue(ind, out groupMember)) { throw new Exception("Process Bad"); }

						//Images
						GroupNewViewModel.DeleteImages(deleteImages);
						GroupNewViewModel.DeleteGroupObj(gnvm, item.IdTypeGroup, groupMember.KeyMembers);
					}

					//Folders Groups
					if (_listFoldersToDelete.TryGetValue(ind, out List<string> keysFolders))
					{
						foreach (string item1 in keysFolders)
						{
							// Folder groups are removed with group type "4".
							GroupNewViewModel.DeleteGroupObj(gnvm, "4", item1);
						}
					}
					//TasksRepeat
					if (_listTaskRepeat.TryGetValue(ind, out List<string> keyTasksRepeat))
					{
						foreach (string item1 in keyTasksRepeat)
						{
							GroupNewViewModel.DeleteGroupObj(gnvm, TypeGroupViewModel.TYPEGROUP_TASK, item1);
						}
					}

                    //Tasks Accepteds
                    if (_listGroupTasksUpdate.TryGetValue(ind, out List<string> keysTasks))
                    {
	                    foreach (string item1 in keysTasks)
	                    {
		                    GroupNewViewModel.UpdateGroupObj(gnvm, TypeGroupViewModel.TYPEGROUP_TASK, item1);
	                    }
                    }

					//Noitificaciones
					if (_listNotificationsToDelete.TryGetValue(ind, out List<int> notifications))
					{
						// The notification ids collected in the second pass are passed to
						// AlarmsViewModel.DeleteAlarmFromPhone.
						AlarmsViewModel.DeleteAlarmFromPhone(notifications.ToArray());
					}

				}
				else if (action == ActionSyncGroupMember.ChangeAdmin)
                {
					// Subscribers receive KeyMembers, the new admin's KeyUser and KeyAdminOld as
					// one tuple.
					MessagingCenter.Send((object)this, "GMChangeAdmin", (groupMember.KeyMembers, groupMember.KeyUser, groupMember.KeyAdminOld));
                    if (_listMessages.TryGetValue(ind, out (string keyMessage, bool IsAutomatic2) message))
                    {
                        _database.AddMessageStep2(message.keyMessage, message.IsAutomatic2);
						forceSync = true;
					}
                }
                else if (action == ActionSyncGroupMember.ChangeProfile)
                {
                    // Subscribers receive KeyMembers, KeyUser and the new KeyUserProfile as one
                    // tuple.
                    MessagingCenter.Send((object)this, "SEND_ChangeProfile", (groupMember.KeyMembers, groupMember.KeyUser, groupMember.KeyUserProfile));
                }
            }

            //Count
            string keyGroup = string.Empty;
			// Runs even without a recorded action, because CHANGEPROFILE can record a count change
			// while finding no profile.
			if (_listUpdateCountMembers.TryGetValue(ind, out keyGroup))
			{
				MessagingCenter.Send((object)this, "SEND_GroupMemberChangedCount", keyGroup);
			}
			// Members dropped by an admin change or a membership-list change are removed from the
			// view models here.
			if (_listGroupMemberDeleted.TryGetValue(ind, out List<(string keyMembers, string keyUser)> keysDeleted))
			{
				foreach (var item1 in keysDeleted)
				{
					GroupNewViewModel.DeleteGroupMemberObj(this, item1.keyMembers, item1.keyUser);
                }
			}

			return forceSync;
		}

		/// <summary>
		/// Action recorded per index by the second pass; it selects the branch the third pass
		/// takes.
		/// </summary>
		public enum ActionSyncGroupMember
		{
			Add = 1,
			Update = 2,
			Delete = 3,
			ChangeAdmin = 4,
			ChangeProfile = 5,
			GroupUpdate = 6,
		}

	}
}
