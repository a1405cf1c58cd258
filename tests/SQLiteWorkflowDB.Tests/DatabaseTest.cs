using System;
using System.Data;
using System.IO;
using System.Linq;
using Zensaro.Data.SQLite;

namespace SQLiteWorkflowDB.Tests
{
    /// <summary>
    /// A database in a temp folder, built from the shipped schema file through SQLiteAccess
    /// </summary>
    public abstract class DatabaseTest<T> : IDisposable where T : SQLiteAccess, new()
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the folder already exists when
        /// Open is called.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("SQLiteWorkflowDB").FullName;
        protected readonly T database = new T();

        protected DatabaseTest(string schemaName)
        {
            database.Open(Path.Combine(folder, schemaName + ".db"));
            database.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema", schemaName + ".sql")));
        }

        public void Dispose()
        {
            database.Close();
            Directory.Delete(folder, true);
        }

        protected static object[] Column(DataTable table, string columnName)
        {
            // Returns object[] so that asserts can compare against boxed values such as 1L or
            // DBNull.Value.
            return table.Rows.Cast<DataRow>().Select(row => row[columnName]).ToArray();
        }
    }
}
