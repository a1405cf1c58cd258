/*
 * Tests SQLiteAnalysisSupport on a fresh history database built for each test through
 * DatabaseTest. The now field is read once per test, so inserts, updates and lookups that go by
 * submit date all use the same timestamp. Stored dates are expected back as strings in the
 * yyyy-MM-dd HH:mm:ss.fff form.
 */
using System;
using System.Data;
using Xunit;
using Zensaro.Data.SQLite;
using C = Zensaro.Data.SQLite.WorkflowScriptColumns;

namespace SQLiteWorkflowDB.Tests
{
    /// <summary>
    /// The history jobs on a history database built from Schema/WorkflowHistory.sql
    /// </summary>
    public class AnalysisSupportTests : DatabaseTest<SQLiteAnalysisSupport>
    {
        /// <summary>
        /// Shared by every call within one test so that date keys match exactly, down to the
        /// millisecond.
        /// </summary>
        private readonly DateTime now = DateTime.Now;

        public AnalysisSupportTests()
            : base("WorkflowHistory")
        {
        }

        [Fact]
        public void KeepsWorkflowHistory()
        {
            // Five minutes earlier gives a distinct submit date that still falls within the same
            // day.
            DateTime earlier = now.AddMinutes(-5);
            database.InsertWorkflow(earlier, "Run 1", "/data/run1", "Run 1", "run1", "delete-run1");
            database.InsertWorkflow(now, "Run 2", "/data/run2", "Run 2", "run2", "delete-run2");
            database.UpdateWorkflowPath("/data/run1", "/archive/run1");
            // This overload finds the record by submit date instead of by its old path.
            database.UpdateWorkflowPath(now, "/archive/run2");
            database.UpdateWorkflowDate(now, now.AddHours(1));

            Assert.Equal(new object[] { "/archive/run1", "/archive/run2" }, Column(database.GetAllWorkflows(), C.WorkflowPath));
            // The DateTime overload matches one exact submit date, unlike the integer overload,
            // which takes a number of days.
            DataRow run2 = database.GetWorkflowBySubmitDate(now).Rows[0];
            Assert.Equal("Run 2", run2[C.WorkflowName]);
            // The updated date is stored as formatted text, so it is compared with a string and
            // not with a DateTime.
            Assert.Equal(now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss.fff"), run2["updated_date"]);
            Assert.Equal("run2", run2[C.WorkflowFolderName]);
            // Removing by submit date leaves only Run 2, as the next assert shows.
            database.RemoveWorkflow(earlier);
            Assert.Equal(new object[] { "delete-run2" }, Column(database.GetAllWorkflows(), C.DeleteWorkflowParamFile));
            database.RemoveWorkflow("delete-run2");
            Assert.Empty(database.GetAllWorkflows().Rows);
        }

        [Fact]
        public void DateFiltersSplitOldAndNewWorkflows()
        {
            // At 60 days old against a 30-day cutoff, Old falls only in the delete filter and New
            // falls only in the submit filter.
            database.InsertWorkflow(now.AddDays(-60), "Old", "/data/old", "Old", "old", "delete-old");
            database.InsertWorkflow(now, "New", "/data/new", "New", "new", "delete-new");

            Assert.Equal(new object[] { "New" }, Column(database.GetWorkflowBySubmitDate(30), C.WorkflowName));
            Assert.Equal(new object[] { "Old" }, Column(database.GetWorkflowByDeleteDate(30), C.WorkflowName));
            database.DeleteWorkflow(30);
            Assert.Equal(new object[] { "New" }, Column(database.GetAllWorkflows(), C.WorkflowName));
        }

        [Fact]
        public void UpdateWorkflowPathOnUnknownPathThrows()
        {
            // Assert.Throws needs the exact type, so the library is expected to throw the base
            // Exception and not a subclass.
            Exception e = Assert.Throws<Exception>(() => database.UpdateWorkflowPath("/data/none", "/archive/none"));
            Assert.Equal("Unable to locate the record for the workflow '/data/none'", e.Message);
        }

        [Fact]
        public void ReadsHistoryDatabaseInformation()
        {
            database.ExecuteNonQuery("insert into Information values ('schema_version', '1.0'), ('create_date', '2026-01-01')");

            // Rows are expected in the order they were inserted.
            Assert.Equal(new object[] { "schema_version", "create_date" }, Column(database.GetHistoryDatabaseInformation(), C.key));
        }

        [Fact]
        public void KeepsLockedFiles()
        {
            database.InsertSourceFile("sample A.cel", now, "/data", "00:11:22:33:44:55");
            database.InsertSourceFile("sample B.cel", now, "/data", "00:11:22:33:44:66");

            DataRow locked = database.GetSourceFileByFileName("sample B.cel").Rows[0];
            // ItemArray order is file name, date text, folder, then the fourth value stored as
            // given.
            Assert.Equal(new object[] { "sample B.cel", now.ToString("yyyy-MM-dd HH:mm:ss.fff"), "/data", "00:11:22:33:44:66" }, locked.ItemArray);
            database.DeleteSourceFile("sample B.cel");
            Assert.Empty(database.GetSourceFileByFileName("sample B.cel").Rows);
            // Deleting by name leaves the other locked file in place.
            Assert.Single(database.GetSourceFileByFileName("sample A.cel").Rows);
        }
    }
}
