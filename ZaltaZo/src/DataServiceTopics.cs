using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace ZaltaZo
{
    /// <summary>
    /// Topics over the connection given by SetNewDB. A group lists the keys of its topics,
    /// comma-separated, in TopicPersonalIds, and each pair has a TopicGroups row.
    /// </summary>
    public class DataServiceTopics
    {
        private SQLiteConnection _database;

        public void SetNewDB(SQLiteConnection db)
        {
            _database = db;
        }

        public TopicObj GetTopic(string key)
        {
            return _database.Query<TopicObj>("SELECT * FROM TopicObjs WHERE Key = ?", key).FirstOrDefault();
        }

        public List<TopicObj> GetListTopics()
        {
            return _database.Query<TopicObj>("SELECT * FROM TopicObjs");
        }

        /// <summary>
        /// Topics that have at least one group.
        /// </summary>
        public List<TopicObj> GetListTopicsInGroups()
        {
            return _database.Query<TopicObj>("SELECT * FROM TopicObjs WHERE Key IN (SELECT KeyTopic FROM TopicGroups)");
        }

        /// <summary>
        /// Moves a group from the topics of idsOld to those of idsNew; with updateColumn the list is
        /// also written to the group's column nameColumn. Returns false when it failed.
        /// </summary>
        public bool UpdateTopic(string idTypeGroup, string keyGroup, string nameColumn, string idsOld, string idsNew, bool updateColumn)
        {
            try
            {
                List<string> olds = SplitIds(idsOld);
                List<string> news = SplitIds(idsNew);
                foreach (string keyTopic in olds.Except(news))
                {
                    _database.Execute("DELETE FROM TopicGroups WHERE KeyTopic = ? AND KeyGroup = ?", keyTopic, keyGroup);
                }
                foreach (string keyTopic in news.Except(olds))
                {
                    _database.InsertOrReplace(new TopicGroup { Key = keyTopic + "_" + keyGroup, KeyTopic = keyTopic, IdTypeGroup = idTypeGroup, KeyGroup = keyGroup });
                }
                if (updateColumn)
                {
                    _database.Execute("UPDATE " + TypeGroupViewModel.GetNameTable(idTypeGroup) + " SET " + nameColumn + " = ? WHERE KeyGroup = ?", idsNew, keyGroup);
                }
                return true;
            }
            catch (SQLiteException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a topic and takes it out of the topics of its groups.
        /// </summary>
        public void DeleteTopic(string key)
        {
            foreach (TopicGroup topicGroup in _database.Query<TopicGroup>("SELECT * FROM TopicGroups WHERE KeyTopic = ?", key))
            {
                string nameTable = TypeGroupViewModel.GetNameTable(topicGroup.IdTypeGroup);
                string ids = _database.ExecuteScalar<string>("SELECT TopicPersonalIds FROM " + nameTable + " WHERE KeyGroup = ?", topicGroup.KeyGroup);
                _database.Execute("UPDATE " + nameTable + " SET TopicPersonalIds = ? WHERE KeyGroup = ?",
                    string.Join(",", SplitIds(ids).Where(k => k != key)), topicGroup.KeyGroup);
            }
            _database.Execute("DELETE FROM TopicGroups WHERE KeyTopic = ?", key);
            _database.Execute("DELETE FROM TopicObjs WHERE Key = ?", key);
        }

        private static List<string> SplitIds(string ids)
        {
            return string.IsNullOrEmpty(ids) ? new List<string>() : ids.Split(',').Where(k => k.Length > 0).ToList();
        }
    }
}
