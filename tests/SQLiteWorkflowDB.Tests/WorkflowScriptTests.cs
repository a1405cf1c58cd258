/*
 * Tests WorkflowScript on a database seeded for each test with two analyses: Genotyping has two
 * jobs and CopyNumber has one. The seed also adds a pre-workflow job, the key/value settings
 * tables and three data sources. The tests cover template reads, filtering by the active analysis,
 * instance creation, run tracking, the exact error messages, file lists and data files. Because
 * every test starts from this seed, counts such as three jobs or three data sources depend on it.
 */
using System;
using System.Data;
using Xunit;
using Zensaro.Data.SQLite;
using C = Zensaro.Data.SQLite.WorkflowScriptColumns;

namespace SQLiteWorkflowDB.Tests
{
    /// <summary>
    /// The workflow script jobs on a workflow script database built from Schema/WorkflowScript.sql, with a template of two analyses
    /// </summary>
    public class WorkflowScriptTests : DatabaseTest<WorkflowScript>
    {
        public WorkflowScriptTests()
            : base("WorkflowScript")
        {
            // JobConstants is seeded without executable_name, and JobProgress rows go in as job 2
            // then job 1, so ReadsWorkflowTemplate also checks the order the getter returns, which
            // is expected to be 10 then 20.
            database.ExecuteNonQuery(
                "insert into Information values ('schema_version', '2.0');" +
                "insert into WorkflowConstants values (1, 'Genotyping', 5, 0, 1, 1);" +
                "insert into JobConstants (job_id, job_order, job_name, default_param_file, job_type, allow_resume, analysis) values " +
                "(1, 1, 'QC', 'qc.param', 'QualityControl', 'False', 'Genotyping'), (2, 2, 'Call', 'call.param', 'GenotypeCalling', 'False', 'Genotyping'), " +
                "(3, 1, 'CopyNumber', 'cn.param', 'CopyNumber', 'False', 'CopyNumber');" +
                "insert into PreWorkflowJobConstants (job_id, job_order, job_name, job_type) values (10, 1, 'Prepare', 'Prepare');" +
                "insert into JobProgress values (2, 20, 4, 1.5), (1, 10, 2, 0.5);" +
                "insert into Parameters values ('threads', '4'); insert into WorkflowDefaults values ('priority', '5');" +
                "insert into Rules values ('max_files', '96'); insert into SupportFiles values ('annot_file', 'a.annot');" +
                "insert into ResultsFileExtensions values ('.chp');" +
                "insert into DataSources (datasource_id, column_name, datasource_type, extension, display_index, primary_results, related_datasource_id, analysis) values " +
                "(1, 'CEL', 'Input', '.cel', 0, 0, null, 'Genotyping'), (2, 'CHP', 'Output', '.chp', 1, 1, 1, 'Genotyping'), " +
                "(3, 'CNCHP', 'Output', '.cnchp', 2, 1, 1, 'CopyNumber');" +
                "insert into SupportedAnalyses values ('Genotyping', 0), ('CopyNumber', 0);");
        }

        /// <summary>
        /// Shared setup for the instance and run tests; the job ids match the seeded jobs 1 and 2.
        /// </summary>
        private void CreateInstance()
        {
            database.CreateWorkflowInstanceRecord("instance-1", "Run 1", "GenomeApp", "app-1");
            database.CreateJobInstanceRecord("1", "qc", "run1/qc.param");
            database.CreateJobInstanceRecord("2", "call", "run1/call.param");
        }

        [Fact]
        public void ReadsWorkflowTemplate()
        {
            DataRow constants = database.GetWorkflowConstants().Rows[0];
            Assert.Equal("Genotyping", constants[C.WorkflowType]);
            // SQLite integers come back as long, hence 1L and not 1.
            Assert.Equal(1L, constants[C.AllowViewResults]);
            Assert.Equal(5L, database.GetWorkflowConfiguration().Rows[0][C.DefaultPriority]);
            // No analysis is active yet, so the jobs of both analyses are returned.
            Assert.Equal(new object[] { "QC", "Call", "CopyNumber" }, Column(database.GetJobConstants(), C.JobName));
            Assert.Equal("Prepare", database.GetPreWorkflowJobConstants().Rows[0][C.JobType]);
            Assert.Equal(new object[] { "schema_version", "2.0" }, database.GetWFTemplateInformation().Rows[0].ItemArray);
            Assert.Equal(new object[] { "threads", "4" }, database.GetParameters().Rows[0].ItemArray);
            Assert.Equal(new object[] { "priority", "5" }, database.GetWorkflowDefaults().Rows[0].ItemArray);
            Assert.Equal(new object[] { "max_files", "96" }, database.GetRules().Rows[0].ItemArray);
            Assert.Equal("a.annot", database.GetSupportFiles().Rows[0][C.value]);
            Assert.Equal(".chp", database.GetResultsFileExtensions().Rows[0][C.Extension]);
            DataTable progress = database.GetJobProgress();
            Assert.Equal(new object[] { 10L, 20L }, Column(progress, C.ProgressNumSteps));
            Assert.Equal(new object[] { 2L, 4L }, Column(progress, C.ProgressStepsPerSourceFile));
            Assert.Equal(new object[] { 0.5, 1.5 }, Column(progress, C.ProgressRate));
        }

        [Fact]
        public void SetActiveAnalysisKeepsOnlyItsJobsAndDataSources()
        {
            // The list follows the SupportedAnalyses table order.
            Assert.Equal(new[] { "Genotyping", "CopyNumber" }, database.GetSupportedAnalyses());
            database.SetActiveAnalysis("CopyNumber");

            // After CopyNumber is activated, only its job and its data source remain visible.
            Assert.Equal(new object[] { "CopyNumber" }, Column(database.GetJobConstants(), "analysis"));
            Assert.Equal(new object[] { "CNCHP" }, Column(database.GetDataSourceInformation(), C.ColumnName));
            DataTable analyses = database.ExecuteDataTable("select analysis, active from SupportedAnalyses");
            // Only the chosen analysis has active = 1; the other stays 0.
            Assert.Equal(new object[] { 0L, 1L }, Column(analyses, "active"));
        }

        [Fact]
        public void WithoutSupportedAnalysesTableAnalysisIsLeftOut()
        {
            // Dropping the table takes the code path for a schema without analyses.
            database.ExecuteNonQuery("drop table SupportedAnalyses");

            Assert.Empty(database.GetSupportedAnalyses());
            // Expected not to throw even though no analysis can be marked.
            database.SetActiveAnalysis("CopyNumber");
            DataTable jobs = database.GetJobConstants();
            Assert.Equal(3, jobs.Rows.Count);
            // With no analysis support, the tests expect all rows and no analysis column.
            Assert.False(jobs.Columns.Contains("analysis"));
            DataTable dataSources = database.GetDataSourceInformation();
            Assert.Equal(3, dataSources.Rows.Count);
            Assert.False(dataSources.Columns.Contains("analysis"));
        }

        [Fact]
        public void CreatesWorkflowInstance()
        {
            CreateInstance();

            Assert.Equal(new object[] { 1L, 2L }, Column(database.GetWorkflowInstance(), C.JobId));
            DataRow calling = database.GetWorkflowCallingInstance().Rows[0];
            Assert.Equal("instance-1", calling[C.WorkflowInstanceId]);
            Assert.Equal("app-1", calling[C.CallingAppId]);
            Assert.Equal("run1/call.param", database.GetJobInstanceByJobId("2").Rows[0][C.ParamFile]);
            DataTable jobs = database.GetJobsForNewWorkflowRun();
            Assert.Equal(new object[] { "QC", "Call" }, Column(jobs, C.JobName));
            // JobConstants was seeded without executable names, so "call" has to come from the job
            // instance created by CreateInstance.
            Assert.Equal("call", jobs.Rows[1][C.ExecutableName]);
        }

        [Fact]
        public void RunsAndTracksWorkflow()
        {
            CreateInstance();
            database.CreateWorkflowRunsRecord("wf-1", "Run 1", 5, "Queued");
            database.CreateJobRunsRecords("wf-1", "2", 2, "Queued");
            database.CreateJobRunsRecords("wf-1", "1", 1, "Queued");
            database.UpdateJobStatus("wf-1", "1", "Done");
            database.UpdateWorkflowStatus("wf-1", "Running", "QC done");
            database.UpdateAllowResume("wf-1", "GenotypeCalling", true);

            Assert.Equal(new object[] { "wf-1", "Running", "QC done" }, database.GetWorkflowStatus().Rows[0].ItemArray);
            DataTable run = database.GetWorkflowScriptByWorkflowId("wf-1");
            Assert.Equal(new object[] { "Done", "Queued" }, Column(run, C.JobStatus));
            // The workflow status is repeated on each job row of the run.
            Assert.Equal(new object[] { "Running", "Running" }, Column(run, C.WorkflowStatus));
            DataRow job = database.GetJobByWorkflowAndJobId("wf-1", "2").Rows[0];
            Assert.Equal("Queued", job[C.Status]);
            Assert.Equal("True", job[C.AllowResume]);
            Assert.Equal("app-1", job[C.CallingAppId]);
        }

        [Fact]
        public void UpdateStatusOnMissingOrDoubledRecordThrowsResourceMessage()
        {
            Exception e = Assert.Throws<Exception>(() => database.UpdateWorkflowStatus("wf-1", "Done", "finished"));
            // The messages are compared word for word, spaces included, so any change to their
            // text breaks this test.
            Assert.Equal("Unable to update the submitted workflow run status for Exception(s):  Workflow_ID =  wf-1 " +
                         "Unable to locate the workflow job run record for Workflow_ID =  wf-1", e.Message);
            e = Assert.Throws<Exception>(() => database.UpdateJobStatus("wf-1", "1", "Done"));
            Assert.Equal("Unable to update the workflow run job status for Exception(s):  Workflow_ID = wf-1  Job_ID = 1 " +
                         "Unable to locate the workflow job run record for Workflow_ID = wf-1 and Job_ID = 1.", e.Message);

            database.CreateWorkflowRunsRecord("wf-1", "Run 1", 5, "Queued");
            // Duplicate run and job records are created on purpose to test the more-than-one-match
            // case.
            database.CreateWorkflowRunsRecord("wf-1", "Run 1", 5, "Queued");
            database.CreateJobRunsRecords("wf-1", "1", 1, "Queued");
            database.CreateJobRunsRecords("wf-1", "1", 1, "Queued");
            e = Assert.Throws<Exception>(() => database.UpdateWorkflowStatus("wf-1", "Done", "finished"));
            // The workflow update refuses to proceed when more than one record matches.
            Assert.EndsWith("updated row to more than one record for Workflow_ID = wf-1", e.Message);
            e = Assert.Throws<Exception>(() => database.UpdateJobStatus("wf-1", "1", "Done"));
            // The job update reports duplicates with the same "unable to locate" text it uses for
            // a missing record.
            Assert.EndsWith("Unable to locate the workflow job run record for Workflow_ID = wf-1 and Job_ID = 1.", e.Message);
            // Neither failed update changed a job row; both stay Queued.
            Assert.Equal(new object[] { "Queued", "Queued" }, Column(database.ExecuteDataTable("select status from WorkflowRunJobs"), C.Status));
        }

        [Fact]
        public void LooksUpJobByType()
        {
            // The lookups go by job type; GenotypeCalling belongs to job 2, "Call".
            Assert.Equal("call.param", database.GetDefaultParamFile("GenotypeCalling"));
            Assert.Equal("Call", database.GetJobName("GenotypeCalling"));
        }

        [Fact]
        public void UnknownJobTypeThrowsResourceMessage()
        {
            Exception e = Assert.Throws<Exception>(() => database.GetDefaultParamFile("Unknown"));
            Assert.StartsWith("Unable to get the default parameter file for  Job_Type =  Unknown", e.Message);
            e = Assert.Throws<Exception>(() => database.GetJobName("Unknown"));
            Assert.StartsWith("Unable to get the Job_Name for Job_Type = Unknown", e.Message);
        }

        [Fact]
        public void KeepsSourceAndResultsFileLists()
        {
            database.InsertSourcefiles("sample's A.cel");
            database.InsertSourcefiles("sample B.cel");
            // Duplicates are expected to collapse, leaving one source file entry and one results
            // file entry.
            database.InsertSourcefiles("sample B.cel");
            database.InsertResultsFiles("sample B.chp");
            database.InsertResultsFiles("sample B.chp");

            // The apostrophe survives storage, and the rows keep their insertion order.
            Assert.Equal(new object[] { "sample's A.cel", "sample B.cel" }, Column(database.GetSourcefiles(), C.FileName));
            Assert.Equal(new object[] { "sample B.chp" }, Column(database.GetResultfiles(), C.FileName));
            database.ClearSourceFileTable();
            database.ClearResultsFileTable();
            Assert.Empty(database.GetSourcefiles().Rows);
            Assert.Empty(database.GetResultfiles().Rows);
        }

        [Fact]
        public void KeepsDataSourcesAndDataFiles()
        {
            DataTable dataSources = database.GetDataSourceInformation();
            // The related source is shown by its column name, CEL, with DBNull where there is
            // none.
            Assert.Equal(new object[] { DBNull.Value, "CEL", "CEL" }, Column(dataSources, C.RelatedDataSource));
            Assert.Equal(new object[] { "CEL" }, Column(database.GetInputFileExtensionsFromDataSources(), C.ColumnName));
            // With no active analysis, Output extensions from both analyses are listed.
            Assert.Equal(new object[] { ".chp", ".cnchp" }, Column(database.GetResultsFileExtensionsFromDataSources(), C.Extension));

            Assert.True(database.InsertDataFile(1, "CEL", "sample's A.cel"));
            Assert.True(database.InsertDataFile(1, "CHP", "sample A.chp"));
            Assert.Equal(new object[] { 1L, 2L }, Column(database.GetDataFiles(), C.DataSourceId));
            // Input and output data files are split by their data source type.
            Assert.Equal(new object[] { "sample's A.cel" }, Column(database.GetSourceFilesFromDataFiles(), C.FileName));
            Assert.Equal(new object[] { "sample A.chp" }, Column(database.GetResultsFilesFromDataFiles(), C.FileName));
            database.ClearDataFiles();
            Assert.Empty(database.GetDataFiles().Rows);
        }
    }
}
