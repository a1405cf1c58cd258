using System;
using System.Data;
using System.Data.SQLite;

namespace Zensaro.Data.SQLite
{
    /// <summary>
    /// Base class of the workflow script and history databases: one SQLite connection and the commands run on it
    /// </summary>
    public class SQLiteAccess
    {
        /// <summary>
        /// Null until Open and after Close; every command runs on it, so Open must come first.
        /// </summary>
        private SQLiteConnection connection;

        /// <summary>
        /// Opens a connection to the database file
        /// </summary>
        /// <param name="databaseFile"></param>
        public void Open(string databaseFile)
        {
            // Reopening disposes the previous connection first rather than leaving it open.
            Close();
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            // The builder quotes the path, so characters such as ';' in it cannot break the
            // connection string.
            builder.DataSource = databaseFile;
            connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public void Close()
        {
            if (connection != null)
            {
                connection.Dispose();
                // Setting null makes a second Close do nothing.
                connection = null;
            }
        }

        /// <summary>
        /// Runs a query and returns its rows
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string sql)
        {
            DataTable table = new DataTable();
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                // Load reads every row before the reader is disposed, so the table stays usable
                // after the using block.
                table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// Runs one statement, or a script of several, and returns the rows changed
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a query and returns the first column of its first row
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public object ExecuteScalar(string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                // Returns null when the query gives no rows.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Whether the table is in the database; the name compares without case
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool TableExists(string tableName)
        {
            // Doubling quotes keeps a name with an apostrophe inside the literal below.
            FixInvalidDBCharacters(ref tableName);
            string sqlCommand = string.Format("select count(*) from sqlite_master where type = 'table' and name = '{0}' collate nocase", tableName);
            // count(*) always yields one row, so the result is never null here.
            return Convert.ToInt32(ExecuteScalar(sqlCommand)) > 0;
        }

        /// <summary>
        /// Gets the text of a database value, or an empty string for DBNull
        /// </summary>
        /// <param name="value"></param>
        /// <param name="result"></param>
        protected static void GetDbString(object value, ref string result)
        {
            result = DBNull.Value.Equals(value) ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Doubles single quotes so the value is safe inside a '...' SQL literal
        /// </summary>
        /// <param name="value"></param>
        protected static void FixInvalidDBCharacters(ref string value)
        {
            // Only single quotes change, e.g. "sample's A.cel" becomes "sample''s A.cel". The
            // value must not be null.
            value = value.Replace("'", "''");
        }
    }
}
