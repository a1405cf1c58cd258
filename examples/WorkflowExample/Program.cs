/*
 * Builds a workflow script database and a workflow history database in a fresh temp folder, then
 * calls each library job once and prints the resulting tables. Each database is opened first, then
 * built by running its schema script from the Schema folder beside the executable, and only then
 * seeded and queried. The script database goes through these stages in order: reading the
 * template, choosing the analysis, creating the instance, tracking a run, and handling file lists
 * and data files. Both connections are closed before the folder is deleted recursively, so the
 * database files are released first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Zensaro.Data.SQLite;

namespace WorkflowExample
{
    /// <summary>
    /// Builds both databases from the shipped schema in a temp folder and does each job of the library once
    /// </summary>
    class Program
    {
        static void Main()
        {
            // CreateTempSubdirectory makes a new, uniquely named folder under the system temp
            // path, so repeated runs never share database files.
            string folder = Directory.CreateTempSubdirectory("WorkflowExample").FullName;
            // The .sql schema files are found relative to the build output, so they must be copied
            // there alongside the executable.
            string schema = Path.Combine(AppContext.BaseDirectory, "Schema");

            WorkflowScript script = new WorkflowScript();
            // Open closes any earlier connection before connecting, and SQLite creates the file if
            // it does not exist yet.
            script.Open(Path.Combine(folder, "WorkflowScript.db"));
            // The whole schema script runs as one ExecuteNonQuery call; the tables must exist
            // before the seed inserts below.
            script.ExecuteNonQuery(File.ReadAllText(Path.Combine(schema, "WorkflowScript.sql")));
            // Seeds one analysis, "Genotyping", with two jobs and two data sources, where CHP
            // points back to data source 1 (CEL). allow_resume is stored as the text 'False'.
            script.ExecuteNonQuery(
                "insert into Information values ('schema_version', '1.0');" +
                "insert into WorkflowConstants values (1, 'Genotyping', 5, 0, 1, 1);" +
                "insert into JobConstants (job_id, job_order, job_name, executable_name, default_param_file, job_type, allow_resume, analysis) " +
                "values (1, 1, 'QC', 'qc', 'qc.param', 'QualityControl', 'False', 'Genotyping'), " +
                "(2, 2, 'Call', 'call', 'call.param', 'GenotypeCalling', 'False', 'Genotyping');" +
                "insert into JobProgress values (1, 10, 2, 0.5), (2, 20, 4, 1.5);" +
                "insert into DataSources (datasource_id, column_name, datasource_type, extension, display_index, primary_results, related_datasource_id, analysis) " +
                "values (1, 'CEL', 'Input', '.cel', 0, 0, null, 'Genotyping'), (2, 'CHP', 'Output', '.chp', 1, 1, 1, 'Genotyping');" +
                "insert into SupportedAnalyses values ('Genotyping', 0);");

            Console.WriteLine("Read a workflow template");
            Print("WorkflowConstants", script.GetWorkflowConstants());
            Print("JobConstants", script.GetJobConstants());
            Print("JobProgress", script.GetJobProgress());
            Print("Information", script.GetWFTemplateInformation());

            Console.WriteLine("Choose the analysis");
            List<string> analyses = script.GetSupportedAnalyses();
            // analyses[0] would throw if the list came back empty; the seed above guarantees one
            // entry. The tests expect later job and data source reads to be limited to the chosen
            // analysis.
            script.SetActiveAnalysis(analyses[0]);
            // Read with raw SQL so the active flag that SetActiveAnalysis set is visible.
            Print("SupportedAnalyses", script.ExecuteDataTable("select * from SupportedAnalyses"));

            Console.WriteLine("Create a workflow instance");
            // The instance record comes first; the job instance ids "1" and "2" match the job_id
            // values seeded in JobConstants.
            script.CreateWorkflowInstanceRecord("instance-1", "Run 1", "GenomeApp", "app-1");
            script.CreateJobInstanceRecord("1", "qc", "run1/qc.param");
            script.CreateJobInstanceRecord("2", "call", "run1/call.param");
            Print("WorkflowInstance", script.GetWorkflowInstance());
            Print("CallingInstance", script.GetWorkflowCallingInstance());
            Print("JobInstance 2", script.GetJobInstanceByJobId("2"));
            Print("JobsForNewWorkflowRun", script.GetJobsForNewWorkflowRun());

            Console.WriteLine("Run and track a workflow");
            // The run record has to exist before the updates below, because the tests show that
            // UpdateWorkflowStatus throws when no record matches.
            script.CreateWorkflowRunsRecord("wf-1", "Run 1", 5, "Queued");
            script.CreateJobRunsRecords("wf-1", "1", 1, "Queued");
            script.CreateJobRunsRecords("wf-1", "2", 2, "Queued");
            // Only job 1 is marked Done, so job 2 stays Queued in the printed run.
            script.UpdateJobStatus("wf-1", "1", "Done");
            script.UpdateWorkflowStatus("wf-1", "Running", "QC done");
            // The job is chosen by its job type, so this sets allow-resume on job 2 ("Call").
            script.UpdateAllowResume("wf-1", "GenotypeCalling", true);
            Print("WorkflowStatus", script.GetWorkflowStatus());
            Print("WorkflowScript", script.GetWorkflowScriptByWorkflowId("wf-1"));
            Print("Job 2", script.GetJobByWorkflowAndJobId("wf-1", "2"));

            Console.WriteLine("Look up a job by type");
            // Both lookups go by job type and throw on an unknown type; here they print "Call:
            // call.param".
            Console.WriteLine("  {0}: {1}", script.GetJobName("GenotypeCalling"), script.GetDefaultParamFile("GenotypeCalling"));

            Console.WriteLine("Keep the source and results file lists");
            // The apostrophe exercises quoting inside SQL literals; the tests expect the name to
            // come back unchanged.
            script.InsertSourcefiles("sample's A.cel");
            script.InsertSourcefiles("sample B.cel");
            script.InsertResultsFiles("sample B.chp");
            Print("SourceFiles", script.GetSourcefiles());
            Print("ResultsFiles", script.GetResultfiles());
            // Both lists are cleared so that later runs against this database start empty.
            script.ClearSourceFileTable();
            script.ClearResultsFileTable();

            Console.WriteLine("Data sources and data files");
            Print("DataSources", script.GetDataSourceInformation());
            // The tests expect input extensions to come from Input data sources and results
            // extensions from Output ones.
            Print("InputExtensions", script.GetInputFileExtensionsFromDataSources());
            Print("ResultsExtensions", script.GetResultsFileExtensionsFromDataSources());
            // The second argument is a DataSources column_name; the tests expect it to resolve to
            // that source's datasource_id (CEL to 1, CHP to 2).
            script.InsertDataFile(1, "CEL", "sample B.cel");
            script.InsertDataFile(1, "CHP", "sample B.chp");
            Print("DataFiles", script.GetDataFiles());
            Print("SourceFilesFromDataFiles", script.GetSourceFilesFromDataFiles());
            Print("ResultsFilesFromDataFiles", script.GetResultsFilesFromDataFiles());
            script.ClearDataFiles();
            script.Close();

            SQLiteAnalysisSupport history = new SQLiteAnalysisSupport();
            history.Open(Path.Combine(folder, "WorkflowHistory.db"));
            history.ExecuteNonQuery(File.ReadAllText(Path.Combine(schema, "WorkflowHistory.sql")));
            history.ExecuteNonQuery("insert into Information values ('schema_version', '1.0')");

            Console.WriteLine("Workflow history");
            // Captured once because UpdateWorkflowDate finds the record by this exact submit date,
            // and dates are stored with millisecond precision.
            DateTime submitted = DateTime.Now;
            history.InsertWorkflow(submitted, "Run 1", "/data/run1", "Run 1", "run1", "delete-run1");
            // Finds the record by its current path; the tests show an unknown path throws.
            history.UpdateWorkflowPath("/data/run1", "/archive/run1");
            history.UpdateWorkflowDate(submitted, submitted.AddHours(1));
            Print("Submitted in the last 7 days", history.GetWorkflowBySubmitDate(7));
            // The workflow was just submitted, so the 30-day cutoff leaves this table empty and
            // DeleteWorkflow(30) removes nothing.
            Print("Submitted before 30 days ago", history.GetWorkflowByDeleteDate(30));
            history.DeleteWorkflow(30);
            // Removes the run by its delete parameter file name, so the next print shows 0 rows.
            history.RemoveWorkflow("delete-run1");
            Print("All after removing", history.GetAllWorkflows());

            Console.WriteLine("History database information");
            Print("Information", history.GetHistoryDatabaseInformation());

            Console.WriteLine("Locked files");
            history.InsertSourceFile("sample B.cel", DateTime.Now, "/data", "00:11:22:33:44:55");
            Print("LockedFiles", history.GetSourceFileByFileName("sample B.cel"));
            history.DeleteSourceFile("sample B.cel");
            history.Close();

            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Prints each row of the table as column=value pairs
        /// </summary>
        /// <param name="title"></param>
        /// <param name="table"></param>
        static void Print(string title, DataTable table)
        {
            Console.WriteLine("  {0}: {1} row(s)", title, table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                List<string> cells = new List<string>();
                foreach (DataColumn column in table.Columns)
                {
                    // A DBNull cell formats as an empty string, so null columns print as "name=".
                    cells.Add(string.Format("{0}={1}", column.ColumnName, row[column]));
                }
                Console.WriteLine("    " + string.Join(", ", cells));
            }
        }
    }
}
