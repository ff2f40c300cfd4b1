using SQLite;
using System.Collections.Generic;
using System.Linq;
using ZaltaZo.Common;

namespace ZaltaZo
{
    /// <summary>
    /// Sync data over the connection given by SetNewDB: the queue of operations to send, the
    /// receipts stored until the server is told, and the id counters of the Ids table.
    /// </summary>
    public class DataServiceSync
    {
        /// <summary>Ids row holding the KeyOp of the last server operation applied.</summary>
        private const string KEY_NEXT_OPERATION = "NextOperation";

        private static readonly object _lockIds = new object();

        private SQLiteConnection _database;

        public void SetNewDB(SQLiteConnection db)
        {
            _database = db;
        }

        /// <summary>
        /// Hands out the next number of the counter of a key in a table, starting at 1.
        /// </summary>
        public long GetNextId(string key, string nameTable)
        {
            string keyIds = nameTable + "_" + key;
            lock (_lockIds)
            {
                _database.Execute("INSERT OR IGNORE INTO Ids (Key, Next) VALUES (?, ?)", keyIds, 1);
                long next = _database.ExecuteScalar<long>("SELECT Next FROM Ids WHERE Key = ?", keyIds);
                _database.Execute("UPDATE Ids SET Next = ? WHERE Key = ?", next + 1, keyIds);
                return next;
            }
        }

        /// <summary>
        /// Id for a new phone notification.
        /// </summary>
        public int GetNextIdAlarm()
        {
            return (int)GetNextId(AlarmStandBy.NameTable, AlarmStandBy.NameTable);
        }

        /// <summary>
        /// KeyOp of the last server operation applied, 0 before the first one.
        /// </summary>
        public long GetNextOperation()
        {
            return _database.ExecuteScalar<long>("SELECT Next FROM Ids WHERE Key = ?", KEY_NEXT_OPERATION);
        }

        /// <summary>
        /// Records the server operation keyOp as the last one applied.
        /// </summary>
        public void SetNext(string keyOp)
        {
            _database.InsertOrReplace(new Ids { Key = KEY_NEXT_OPERATION, Next = NumberText.ConvertToNum(keyOp) });
        }

        /// <summary>
        /// Operations to send of a group, or all of them when keyGroup is empty, in the order they
        /// were queued.
        /// </summary>
        public List<OperationToSend> GetOperationsToSend(string keyGroup)
        {
            return _database.Query<OperationToSend>("SELECT * FROM OperationsToSend WHERE ? = '' OR KeyGroup = ? ORDER BY DateCreated, rowid",
                keyGroup, keyGroup);
        }

        /// <summary>
        /// Number of operations waiting to be sent.
        /// </summary>
        public int GetOperationsToSendCount()
        {
            return _database.ExecuteScalar<int>("SELECT COUNT(*) FROM OperationsToSend");
        }

        public void DeleteOperationToSend(string key)
        {
            _database.Execute("DELETE FROM OperationsToSend WHERE Key = ?", key);
        }

        /// <summary>
        /// Stores a delivery (Received) or read (Readed) receipt until the server is told it
        /// arrived.
        /// </summary>
        public void InsertOperationProcessRead(string keyEntryServer, int state)
        {
            if (state == OperationProcessRead.OperationProcessReadState.Received)
            {
                _database.InsertOrReplace(new OperationProcess { KeyEntryServer = keyEntryServer });
            }
            else if (state == OperationProcessRead.OperationProcessReadState.Readed)
            {
                _database.InsertOrReplace(new OperationRead { KeyEntryServer = keyEntryServer });
            }
        }

        /// <summary>
        /// Delivery receipts stored for this installation (the tables hold no other one), for the
        /// server to delete.
        /// </summary>
        public List<string> GetOperationsProcessedToDelete(string codeInstall)
        {
            return _database.Query<OperationProcess>("SELECT * FROM OperationsProcess").Select(o => o.KeyEntryServer).ToList();
        }

        /// <summary>
        /// Read receipts stored for this installation (the tables hold no other one), for the server
        /// to delete.
        /// </summary>
        public List<string> GetOperationsReadToDelete(string codeInstall)
        {
            return _database.Query<OperationRead>("SELECT * FROM OperationsRead").Select(o => o.KeyEntryServer).ToList();
        }

        /// <summary>
        /// Drops the delivery receipts the server was told about.
        /// </summary>
        public void OperationsProcessedToDeleteSent(List<string> keysEntryServer)
        {
            foreach (string key in keysEntryServer)
            {
                _database.Execute("DELETE FROM OperationsProcess WHERE KeyEntryServer = ?", key);
            }
        }

        /// <summary>
        /// Drops the read receipts the server was told about.
        /// </summary>
        public void OperationsReadToDeleteSent(List<string> keysEntryServer)
        {
            foreach (string key in keysEntryServer)
            {
                _database.Execute("DELETE FROM OperationsRead WHERE KeyEntryServer = ?", key);
            }
        }
    }
}
