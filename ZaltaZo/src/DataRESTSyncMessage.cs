/*
 * Applies synced message operations to the local store in three passes, each keyed by the
 * operation's index. The first pass turns each operation's JSON into a Message, or stores null,
 * and fetches attached media. The second pass writes the change to the database and records which
 * follow-up action applies. The third pass broadcasts the change over MessagingCenter and
 * refreshes group views. The four dictionaries carry this state between passes, so InitProcess
 * must run before a batch and the passes must run in order for each index. Each index can be
 * recorded only once per batch, because Dictionary.Add throws on a duplicate key.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class DataRESTSyncMessage
    {
        /// <summary>
        /// Data access that the second pass uses for writes, lookups and deletes.
        /// </summary>
        IDataService _database;

        /// <summary>
        /// First-pass output, one entry per index: the parsed message, or null for DELETEUSER and
        /// for operations with empty JSON.
        /// </summary>
        readonly Dictionary<int, Message> _listMessagesToProcess =
            new Dictionary<int, Message>();

        /// <summary>
        /// Second-pass output telling the third pass what to publish. An index with no entry here
        /// is skipped entirely by the third pass.
        /// </summary>
        readonly Dictionary<int, ActionSyncMessage> _listMessagesAction =
            new Dictionary<int, ActionSyncMessage>();

        /// <summary>
        /// Keyed by message key rather than index. Holds the group key, the profile key and the
        /// code returned by AddImagePersonalFolder. The third pass adds the group when the code is
        /// 1 and updates it when the code is 2.
        /// </summary>
        readonly Dictionary<string, (string, string, int)> _listFolderPersonal =
            new Dictionary<string, (string, string, int)>();

        /// <summary>
        /// Deleted messages per index, each paired with its own action. Because the rows are
        /// already gone when the third pass runs, this list is its only way to remove files and
        /// refresh counts.
        /// </summary>
        readonly Dictionary<int, List<(Message, ActionSyncMessage)>> _listMessagesToDelete =
            new Dictionary<int, List<(Message, ActionSyncMessage)>>();

        /// <summary>
        /// Follow-up chosen in the second pass. The SumCount and UpdateGroup variants refresh group
        /// counts or group entries, and the Only variants publish just the message event.
        /// </summary>
        public enum ActionSyncMessage
        {
            AddMessageSumCount = 1,
            AddMessageWithoutCount = 2,
            AddMessageOnly = 3,
            DeleteMessageOnly = 4,
            DeleteMessageUpdateGroup = 5,
            UpdateMessageOnly = 6,
            UpdateMessageAndGroup = 7
        }

        public DataRESTSyncMessage(IDataService database)
        {
            _database = database;
        }

        /// <summary>
        /// Must run between batches. Without it, an index left over from the previous batch makes
        /// the next Add throw.
        /// </summary>
        public void InitProcess()
        {
            _listMessagesToProcess.Clear();
            _listMessagesAction.Clear();
            _listFolderPersonal.Clear();
            _listMessagesToDelete.Clear();
        }

        /// <summary>
        /// First pass: parses the operation and downloads media before anything is written to the
        /// database.
        /// </summary>
        public async Task ProcessOperationMessage1Async(
            ZaltaZo.Common.Operation item, int ind)
        {
            // For DELETEUSER, JsonOperation holds a user key rather than a message, and the second
            // pass hands it to GetMessagesFromUser. A null placeholder therefore keeps the index
            // present for this operation.
            if (string.IsNullOrEmpty(item.JsonOperation) ||
                item.TypeOperation == "DELETEUSER")
            {
                _listMessagesToProcess.Add(ind, null);
            }
            else
            {
                Message message =
                    JsonConvert.DeserializeObject<Message>(item.JsonOperation);
                _listMessagesToProcess.Add(ind, message);
                // Only image, audio and document messages with a non-empty ImageSource have a file
                // fetched at this point.
                if (message.TypeMessage == MessageEnum.Image ||
                    message.TypeMessage == MessageEnum.Audio ||
                    message.TypeMessage == MessageEnum.Document)
                {
                    if (!string.IsNullOrEmpty(message.ImageSource))
                    {
                        // Awaited, so the download completes before the first pass returns and
                        // before the second pass stores the message.
                        await MessageActionsViewModel.DownloadImageAsync(
                            message.ImageSource, message.KeyGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Second pass: writes the operation to the database and records the action for the third
        /// pass. POST and PUT need a parsed message from the first pass.
        /// </summary>
        public async Task ProcessOperationMessage2Async(
            ZaltaZo.Common.Operation item, int ind)
        {
            if (item.TypeOperation == "POST")
            {
                // If the first pass did not store this index, the method throws instead of writing
                // anything.
                if (!_listMessagesToProcess.TryGetValue(
                        ind,
                        out Message message))
                {
                    throw new Exception("Process Bad");
                }

                // Fills the author nickname from the member profile. If no profile is found,
                // AuthorText keeps the value that came in the JSON.
                UserProfile userAuthor =
                    _database.GetMemberUserProfile(message.KeyMembers, message.KeyUserAuthor);
                if (userAuthor != null)
                {
                    message.AuthorText = userAuthor.Nickname;
                }
                _database.InsertOrReplace(message);

                // Hands the message to SetLastMessage under the table name for its group type.
                // Only the returned UnReadGroup flag is used below.
                string idTypeGroup = message.IdTypeGroup;
                (string UserMessageText, bool UnReadGroup) groupResp =
                    _database.DataServiceMessages.SetLastMessage(
                        TypeGroupViewModel.GetNameTable(idTypeGroup), message,
                        message.KeyUserAuthor, message.AuthorText, _database.CurrentUser.KeyUser);

                // Image and document messages outside folder groups go to AddImagePersonalFolder,
                // while audio messages do not.
                if (message.TypeMessage == MessageEnum.Image ||
                    message.TypeMessage == MessageEnum.Document)
                {
                    if (message.IdTypeGroup != GroupBaseObj.TYPEGROUP_FOLDER)
                    {
                        (string keyGroup, string keyProfile, int ids) = await FolderEditionViewModel.AddImagePersonalFolder(
                            _database, message);
                        // A zero code means there is no folder change to publish, so nothing is
                        // stored.
                        if (ids != 0)
                        {
                            _listFolderPersonal.Add(
                                message.Key, (keyGroup, keyProfile, ids));
                        }
                    }
                }

                // Chooses the action. An unread group gives AddMessageSumCount, a read non-folder
                // group gives AddMessageWithoutCount, and a read folder group gives
                // AddMessageOnly.
                if (groupResp.UnReadGroup)
                {
                    _listMessagesAction.Add(
                        ind, ActionSyncMessage.AddMessageSumCount);
                }
                else if (GroupBaseObj.TYPEGROUP_FOLDER != idTypeGroup)
                {
                    _listMessagesAction.Add(
                        ind, ActionSyncMessage.AddMessageWithoutCount);
                }
                else
                {
                    _listMessagesAction.Add(ind, ActionSyncMessage.AddMessageOnly);
                }
            }
            else if (item.TypeOperation == "PUT")
            {
                // Same rule as for POST: there must be a first-pass entry for this index.
                if (!_listMessagesToProcess.TryGetValue(ind, out Message message))
                {
                    throw new Exception("Process Bad");
                }

                // UpdateMessage's boolean result decides whether the group view is refreshed as
                // well as the message.
                if (_database.DataServiceMessages.UpdateMessage(
                    TypeGroupViewModel.GetNameTable(message.IdTypeGroup),
                    message.Key, message.Body, message.VideoSource))
                {
                    _listMessagesAction.Add(ind, ActionSyncMessage.UpdateMessageAndGroup);
                }
                else
                {
                    _listMessagesAction.Add(ind, ActionSyncMessage.UpdateMessageOnly);
                }
            }
            else if (item.TypeOperation == "DELETE")
            {
                // DELETE passes KeyUserProfileAdmin to DeleteMessage2. When that key is empty, no
                // action is recorded and the third pass ignores this index.
                if (!string.IsNullOrEmpty(item.KeyUserProfileAdmin))
                {
                    (int countUnread, Message messageDeleted) = GroupMessagesViewModel.DeleteMessage2(
                        _database, item.KeyUserProfileAdmin);
                    // A null deleted message also leaves no action, so nothing is published.
                    if (messageDeleted != null)
                    {
                        // A positive unread count means the group's count must be refreshed after
                        // the delete.
                        if (countUnread > 0)
                        {
                            _listMessagesAction.Add(
                                ind, ActionSyncMessage.DeleteMessageUpdateGroup);
                            _listMessagesToDelete.Add(ind,
                               new List<(Message, ActionSyncMessage)> {
                                      (messageDeleted, ActionSyncMessage.DeleteMessageUpdateGroup)
                               });
                        }
                        else
                        {
                            _listMessagesAction.Add(ind, ActionSyncMessage.DeleteMessageOnly);
                            _listMessagesToDelete.Add(ind,
                               new List<(Message, ActionSyncMessage)> {
                                      (messageDeleted, ActionSyncMessage.DeleteMessageOnly)
                               });
                        }
                    }
                }
            }
            else if (item.TypeOperation == "DELETEUSER")
            {
                // Here JsonOperation is the user key whose messages are removed.
                List<Message> listMessages =
                    _database.DataServiceMessages.GetMessagesFromUser(item.JsonOperation);
                List<(Message, ActionSyncMessage)> listRes =
                    new List<(Message, ActionSyncMessage)>();
                foreach (Message message in listMessages)
                {
                    // A result above zero from DeleteMessage flags that message for a group count
                    // refresh in the third pass.
                    if (_database.DataServiceMessages.DeleteMessage(
                            message.Key, TypeGroupViewModel.GetNameTable(message.IdTypeGroup)) > 0)
                    {
                        listRes.Add((message, ActionSyncMessage.DeleteMessageUpdateGroup));
                    }
                    else
                    {
                        listRes.Add((message, ActionSyncMessage.DeleteMessageOnly));
                    }
                }

                // The list is stored even when it is empty. The index-level action is always
                // DeleteMessageOnly, and the per-message actions in the list decide the group
                // refreshes.
                _listMessagesToDelete.Add(ind, listRes);
                _listMessagesAction.Add(ind, ActionSyncMessage.DeleteMessageOnly);
            }
        }

        /// <summary>
        /// Third pass: publishes each recorded change and refreshes views. Returns true only when
        /// an added message belongs to a non-folder group.
        /// </summary>
        public bool ProcessOperationMessage3Async(
            ZaltaZo.Common.Operation item, int ind)
        {
            bool fReturn = false;
            // An index without a recorded action does nothing and returns false.
            if (_listMessagesAction.TryGetValue(ind, out ActionSyncMessage action))
            {
                bool hasValue =
                    _listMessagesToProcess.TryGetValue(ind, out Message message);
                // DELETE and DELETEUSER may continue without a parsed message, because they take
                // their data from _listMessagesToDelete.
                if (!hasValue && item.TypeOperation != "DELETE" &&
                    item.TypeOperation != "DELETEUSER")
                {
                    throw new Exception("Process Bad");
                }

                switch (action)
                {
                    case ActionSyncMessage.AddMessageSumCount:
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(
                            this, "AddMessageObj",
                            (message, MessageTypeOperation.Add));
                        // In folder groups only the message count is refreshed, and the return
                        // value stays false.
                        if (GroupBaseObj.TYPEGROUP_FOLDER != message.IdTypeGroup)
                        {
                            GroupNewViewModel.UpdateGroupCountMessageObj(
                                this, message.IdTypeGroup, message.KeyGroup);
                            fReturn = true;
                        }
                        else
                        {
                            GroupNewViewModel.UpdateCountMessageObj(
                                this, message.IdTypeGroup, message.KeyGroup);
                        }


                        break;
                    case ActionSyncMessage.AddMessageWithoutCount:
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(
                            this, "AddMessageObj",
                            (message, MessageTypeOperation.Add));
                        if (GroupBaseObj.TYPEGROUP_FOLDER != message.IdTypeGroup)
                        {
                            GroupNewViewModel.UpdateGroupMessageObj(
                                this, message.IdTypeGroup, message.KeyGroup);
                            fReturn = true;
                        }
                        break;
                    case ActionSyncMessage.AddMessageOnly:
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(
                            this, "AddMessageObj",
                            (message, MessageTypeOperation.Add));
                        if (GroupBaseObj.TYPEGROUP_FOLDER != message.IdTypeGroup)
                        {
                            fReturn = true;
                        }
                        break;
                    case ActionSyncMessage.DeleteMessageOnly:
                    case ActionSyncMessage.DeleteMessageUpdateGroup:
                        // A DELETE that recorded an action always has a list, but the null check
                        // keeps this branch from failing if none exists.
                        _listMessagesToDelete.TryGetValue(ind, out List<(Message, ActionSyncMessage)> list);
                        if (list != null)
                        {
                            foreach ((Message Message, ActionSyncMessage Action) valueTuple in
                                     list)
                            {
                                if (!string.IsNullOrEmpty(valueTuple.Message.ImageSource))
                                {
                                    string directoryGroup =
                                        MessageActionsViewModel.DirectoryImagesMessagesGroup(
                                            valueTuple.Message.KeyGroup);
                                    string fileName = Path.Combine(
                                        directoryGroup,
                                        valueTuple.Message.ImageSource);
                                    // The attachment file is removed only if it exists and its
                                    // path resolves under the group directory. For example, an
                                    // ImageSource of "../x.jpg" resolves outside, so the file is
                                    // left in place.
                                    if (IsInsideFolder(directoryGroup, fileName) &&
                                        File.Exists(fileName))
                                    {
                                        File.Delete(fileName);
                                    }
                                }
                                MessagingCenter.Send<object, (Message, MessageTypeOperation)>(
                                    this, "AddMessageObj",
                                    (valueTuple.Message, MessageTypeOperation.Delete));
                                // Only entries flagged DeleteMessageUpdateGroup refresh the group
                                // count. The others publish just the delete event.
                                if (valueTuple.Action ==
                                    ActionSyncMessage.DeleteMessageUpdateGroup)
                                {
                                    GroupNewViewModel.UpdateGroupCountMessageObj(
                                        this,
                                        valueTuple.Message.IdTypeGroup,
                                        valueTuple.Message.KeyGroup);
                                }
                            }
                        }

                        break;
                    case ActionSyncMessage.UpdateMessageOnly:
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(
                            this, "AddMessageObj",
                            (message, MessageTypeOperation.Update));
                        break;
                    case ActionSyncMessage.UpdateMessageAndGroup:
                        MessagingCenter.Send<object, (Message, MessageTypeOperation)>(
                            this, "AddMessageObj",
                            (message, MessageTypeOperation.Update));
                        GroupNewViewModel.UpdateGroupMessageObj(
                            this, message.IdTypeGroup, message.KeyGroup);
                        break;
                }

                // Runs after every action. The message is null for deletes, so folder publishing
                // applies only to parsed messages.
                if (message != null &&
                    _listFolderPersonal.TryGetValue(message.Key, out (string, string, int) folder))
                {
                    if (folder.Item3 == 1)
                    {
                        GroupNewViewModel.AddGroupObj(this, folder.Item1, folder.Item2);
                    }
                    else if (folder.Item3 == 2)
                    {
                        GroupNewViewModel.UpdateGroupObj(this, folder.Item1, folder.Item2);
                    }
                }
            }
            return fReturn;
        }

        /// <summary>
        /// Resolves both paths to absolute form and compares them as case-sensitive ordinal
        /// prefixes. The trailing separator stops "/a/img" from matching "/a/img2/x". An empty
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.Ordinal);
        }

    }
}
