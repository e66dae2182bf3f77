/*
 * Wraps one SQLite database connection: Connect opens it and prepares a shared command, then
 * ExecuteNonQuery runs statements on short-lived commands, ExecuteQueryDS loads results into a
 * DataSet, and ExecuteQuery opens a forward-only reader on the shared command. The Read methods
 * walk that reader row by row, returning a default value when no reader is open. Connect and the
 * Execute methods return 0 on success, and on failure they return -1 and store text in
 * ErrorMessage instead of throwing. At most one reader is open at a time, because ExecuteQuery and
 * ClearReader close the previous one.
 */
using System.Data.SQLite;
using System.Data;

namespace SQLite
{
    public class SQLiteWrapper
    {
        /// <summary>
        /// Null until Connect succeeds, and set back to null when a Connect fails.
        /// </summary>
        public SQLiteConnection m_connection;
        /// <summary>
        /// Created by Connect and reused by ExecuteQuery, so the current reader always comes from
        /// this command.
        /// </summary>
        SQLiteCommand m_command;
        /// <summary>
        /// The result opened by the last ExecuteQuery; null means no result is open and the Read
        /// methods return defaults.
        /// </summary>
        SQLiteDataReader m_reader;

        /// <summary>
        /// Successful calls do not clear this, so read it only after a call returns -1.
        /// </summary>
        public string ErrorMessage
        {
            get;
            set;
        }

        ~SQLiteWrapper()
        {
            if (m_connection != null)
            {
                m_connection.Close();
                m_connection.Dispose();
            }
            if (m_command != null)
            {
                m_command.Dispose();
            }
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader.Dispose();
            }
        }

        /// <summary>
        /// The path goes into the connection string unchanged.
        /// </summary>
        public int Connect(string path)
        {
            try
            {
                // A later Connect replaces the connection, so the previous one is released first.
                ClearReader();
                if (m_command != null)
                {
                    m_command.Dispose();
                    m_command = null;
                }
                if (m_connection != null)
                {
                    m_connection.Dispose();
                }
                m_connection = new SQLiteConnection(
                    "Data Source=" + path + ";" +
                    "Version=3;" +
                    "New=False;" +
                    "Compress=True;" +
                    // The native SQLite enforces foreign keys by default; the tables' links are
                    // kept by the callers (a zone row goes before its layout links).
                    "Foreign Keys=False;"
                    );
                if (m_connection != null)
                {
                    m_connection.Open();
                    m_command = m_connection.CreateCommand();
                }
            }
            catch (System.Exception e)
            {
                // A connection that failed to open is released too.
                if (m_connection != null)
                {
                    m_connection.Dispose();
                    m_connection = null;
                }
                ErrorMessage = string.Format("[SQLiteWrapper] [Connect] {0}", e.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The adapter fills the DataSet with one table per result set; on failure ds is disposed
        /// and set to null, so callers must check the return value before using it.
        /// </summary>
        public int ExecuteQueryDS(string command, out DataSet ds)
        {
            ds = new DataSet();
            try
            {
                using SQLiteDataAdapter adapter = new SQLiteDataAdapter(command, m_connection);
                adapter.Fill(ds);
            }
            catch (System.Exception e)
            {
                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }

                ErrorMessage = string.Format("[SQLiteWrapper] [ExecuteQueryDS] sql ({0}) : {1}", command, e.Message);
                return -1;
            }
            return 0;
        }

        public int ExecuteNonQuery(string command)
        {
            try
            {
                using SQLiteCommand cmd = m_connection.CreateCommand();
                cmd.CommandText = command;
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                ErrorMessage = string.Format("[SQLiteWrapper] [ExecuteNonQuery] sql ({0}): {1}", command, e.Message);
                return -1;
            }
            return 0;
        }

        public int ExecuteQuery(string command)
        {
            try
            {
                // The shared command cannot run again while its previous reader is still open.
                if (m_reader != null)
                {
                    m_reader.Close();
                    m_reader = null;
                }
                m_command.CommandText = command;
                m_reader = m_command.ExecuteReader();
            }
            catch (System.Exception e)
            {
                ErrorMessage = string.Format("[SQLiteWrapper] [ExecuteQuery] sql ({0}): {1}", command, e.Message);
                return -1;
            }
            return 0;
        }

        public bool Read()
        {
            if (m_reader == null)
            {
                return false;
            }
            // Moves to the next row; false at the end of the result or when no query is open.
            return m_reader.Read();
        }

        public object ReadObject(string key)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader[key];
        }

        public int ReadInt(string key)
        {
            if (m_reader == null)
            {
                return 0;
            }
            // DBNull becomes the string "0", which Convert.ToInt32 turns into 0; other values
            // convert by their type, so a stored 7 gives 7.
            return System.Convert.ToInt32(m_reader[key] == System.DBNull.Value ? "0" : m_reader[key]);
        }

        public float ReadFloat(string key)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return System.Convert.ToSingle(m_reader[key] == System.DBNull.Value ? "0" : m_reader[key]);
        }

        public double ReadDouble(string key)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return System.Convert.ToDouble(m_reader[key] == System.DBNull.Value ? "0" : m_reader[key]);
        }

        public string ReadString(string key)
        {
            if (m_reader == null)
            {
                return "";
            }
            // Both a missing reader and a NULL column give an empty string, so the two cannot be
            // told apart.
            if (m_reader[key] != System.DBNull.Value)
            {
                return m_reader[key].ToString();
            }
            else
            {
                return "";
            }
        }

        public ulong ReadULong(string key)
        {
            if (m_reader == null)
            {
                return 0;
            }
            // The value is formatted as text and then parsed, so a column holding 42 gives "42"
            // and then 42; text that is not an unsigned integer makes Parse throw, and nothing
            // here catches it.
            return System.UInt64.Parse(m_reader[key] == System.DBNull.Value ? "0" : m_reader[key].ToString());		
        }

        public long ReadLong(string key)
        {
            if (m_reader == null)
            {
                return 0L;
            }
            return System.Int64.Parse(m_reader[key] == System.DBNull.Value ? "0" : m_reader[key].ToString());
        }

        /// <summary>
        /// Does nothing when no reader is open; afterwards the Read methods return defaults until
        /// ExecuteQuery runs again.
        /// </summary>
        public void ClearReader()
        {
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }
        }

        /// <summary>
        /// Leaves the command and reader fields set.
        /// </summary>
        public void Close()
        {
            if (m_connection != null)
            {
                // The object is kept, and a later Connect releases and replaces the connection.
                m_connection.Close();
            }
        }
    }
}
