using System;
using System.IO;
using Xunit;
using Zensaro.Data.SQLite;

namespace SQLiteWorkflowDB.Tests
{
    public class WorkflowScriptTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("SQLiteWorkflowDB").FullName;
        private readonly WorkflowScript script = new WorkflowScript();

        public WorkflowScriptTests()
        {
            script.Open(Path.Combine(folder, "WorkflowScript.db"));
            script.ExecuteNonQuery("create table WorkflowRuns(workflow_id text, display_name text, priority integer, status text, status_text text, create_date text)");
        }

        public void Dispose()
        {
            script.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UpdateWorkflowStatusOnMissingWorkflowThrowsResourceMessage()
        {
            Exception e = Assert.Throws<Exception>(() => script.UpdateWorkflowStatus("wf-none", "Done", "finished"));
            Assert.Equal("Unable to update the submitted workflow run status for Exception(s):  Workflow_ID =  wf-none " +
                         "Unable to locate the workflow job run record for Workflow_ID =  wf-none", e.Message);
        }
    }
}
