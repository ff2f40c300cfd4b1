using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace ZaltaZo
{
    /// <summary>
    /// Chat messages and library images over the connection given by SetNewDB. The group tables
    /// keep a preview of their last message: KeyMessage, LastMessage, StateMessage (the state of
    /// the user's own message, empty for others' messages), DateLastMessage and CountMessagesNew.
    /// nameTable is the table of the message's group and is joined into the SQL.
    /// </summary>
    public class DataServiceMessages
    {
        private SQLiteConnection _database;

        public void SetNewDB(SQLiteConnection db)
        {
            _database = db;
        }

        /// <summary>
        /// Preview text of a message: the body, after the author's name when the author is not the
        /// user.
        /// </summary>
        private static string TextLastMessage(bool isMine, string authorName, string body)
        {
            return isMine || string.IsNullOrEmpty(authorName) ? body : authorName + ": " + body;
        }

        public Message GetMessage(string key)
        {
            return _database.Query<Message>("SELECT * FROM Messages WHERE Key = ?", key).FirstOrDefault();
        }

        /// <summary>
        /// Page of a group's messages counted back from the newest, skipping the skip newest ones,
        /// oldest first.
        /// </summary>
        public List<Message> GetMessages(string keyGroup, int limit, int skip)
        {
            return _database.Query<Message>("SELECT * FROM (SELECT * FROM Messages WHERE KeyGroup = ? ORDER BY WhenDateTime DESC LIMIT ? OFFSET ?) ORDER BY WhenDateTime",
                keyGroup, limit, skip);
        }

        public int CountMessages(string keyGroup)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM Messages WHERE KeyGroup = ?", keyGroup);
        }

        /// <summary>
        /// Newest message of a group, or null.
        /// </summary>
        public Message GetLastMessage(string keyGroup)
        {
            return _database.Query<Message>("SELECT * FROM Messages WHERE KeyGroup = ? ORDER BY WhenDateTime DESC LIMIT 1", keyGroup).FirstOrDefault();
        }

        public List<Message> GetMessagesFromUser(string keyUser)
        {
            return _database.Query<Message>("SELECT * FROM Messages WHERE KeyUserAuthor = ?", keyUser);
        }

        /// <summary>
        /// Unread messages of a group: the alerts, or the other ones.
        /// </summary>
        public List<IRead> GetMessagesNotRead(string keyGroup, bool isAlert)
        {
            return _database.Query<Message>("SELECT * FROM Messages WHERE KeyGroup = ? AND NOT IsRead AND IsAlert = ?", keyGroup, isAlert)
                .ToList<IRead>();
        }

        public int GetCountMessagesNotRead(string keyGroup)
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM Messages WHERE KeyGroup = ? AND NOT IsRead", keyGroup);
        }

        public void SetMessageRead(string key, bool isRead)
        {
            _database.Execute("UPDATE Messages SET IsRead = ? WHERE Key = ?", isRead, key);
        }

        /// <summary>
        /// Makes a stored message the group's last one; a message of another author that is not
        /// read adds one to the unread count. Returns the preview text and whether it was counted.
        /// </summary>
        public (string, bool) SetLastMessage(string nameTable, Message message, string keyUserAuthor, string authorName, string keyUserCurrent)
        {
            bool isMine = keyUserAuthor == keyUserCurrent;
            bool unread = !isMine && !message.IsRead;
            string text = TextLastMessage(isMine, authorName, message.Body);
            _database.Execute("UPDATE " + nameTable + " SET KeyMessage = ?, LastMessage = ?, StateMessage = ?, DateLastMessage = ?, CountMessagesNew = CountMessagesNew + ? WHERE KeyGroup = ?",
                message.Key, text, isMine ? message.State.ToString() : string.Empty, message.WhenDateTime, unread ? 1 : 0, message.KeyGroup);
            return (text, unread);
        }

        /// <summary>
        /// Raises the state of a message, and of its group's preview when it is the last message;
        /// like a member's state it never goes back (a receipt may come before the send's reply).
        /// </summary>
        public void SetStateMessageGroup(string nameTable, string keyGroup, string keyMessage, int state)
        {
            if (_database.Execute("UPDATE Messages SET State = ? WHERE Key = ? AND State < ?", state, keyMessage, state) > 0)
            {
                _database.Execute("UPDATE " + nameTable + " SET StateMessage = ? WHERE KeyGroup = ? AND KeyMessage = ?",
                    state.ToString(), keyGroup, keyMessage);
            }
        }

        /// <summary>
        /// Sets the unread count of a group; returns the number of rows that changed.
        /// </summary>
        public int SetCountMessagesNew(string keyGroup, string nameTable, int count)
        {
            return _database.Execute("UPDATE " + nameTable + " SET CountMessagesNew = ? WHERE KeyGroup = ? AND CountMessagesNew <> ?",
                count, keyGroup, count);
        }

        /// <summary>
        /// Changes the text of a message; returns true when it is its group's last message, whose
        /// preview changes too.
        /// </summary>
        public bool UpdateMessage(string nameTable, string key, string body, string videoSource)
        {
            _database.Execute("UPDATE Messages SET Body = ?, VideoSource = ? WHERE Key = ?", body, videoSource, key);
            Message message = GetMessage(key);
            if (message == null)
            {
                return false;
            }
            // Only the user's own last message has a StateMessage.
            return _database.Execute("UPDATE " + nameTable + " SET LastMessage = CASE WHEN IFNULL(StateMessage, '') = '' THEN ? ELSE ? END WHERE KeyGroup = ? AND KeyMessage = ?",
                TextLastMessage(false, message.AuthorText, body), body, message.KeyGroup, key) > 0;
        }

        /// <summary>
        /// Deletes a message. An unread one is taken off its group's count, and the last one leaves
        /// the "deleted" text as preview. Returns the number of group rows changed.
        /// </summary>
        public int DeleteMessage(string key, string nameTable)
        {
            Message message = GetMessage(key);
            if (message == null)
            {
                return 0;
            }
            _database.Execute("DELETE FROM Messages WHERE Key = ?", key);
            int changed = 0;
            if (!message.IsRead)
            {
                changed += _database.Execute("UPDATE " + nameTable + " SET CountMessagesNew = CountMessagesNew - 1 WHERE KeyGroup = ? AND CountMessagesNew > 0",
                    message.KeyGroup);
            }
            changed += _database.Execute("UPDATE " + nameTable + " SET LastMessage = ?, StateMessage = ? WHERE KeyGroup = ? AND KeyMessage = ?",
                Resx.AppResources.MessageDeleted, string.Empty, message.KeyGroup, key);
            return changed;
        }

        /// <summary>
        /// Deletes every message of a group.
        /// </summary>
        public void DeleteMessages(string keyGroup)
        {
            _database.Execute("DELETE FROM Messages WHERE KeyGroup = ?", keyGroup);
        }

        public ImagePelican GetImagePelican(string key)
        {
            return _database.Query<ImagePelican>("SELECT * FROM ImagePelicans WHERE Key = ?", key).FirstOrDefault();
        }

        /// <summary>
        /// Images of the local library, the most recently used first.
        /// </summary>
        public List<ImagePelican> GetImagePelicans()
        {
            return _database.Query<ImagePelican>("SELECT * FROM ImagePelicans ORDER BY DateDownload DESC");
        }

        public void UpdateImagePelican(ImagePelican image)
        {
            _database.Update(image);
        }
    }
}
