/*
 * Reads and writes a SQLite workflow script database. WorkflowScriptColumns gathers the column
 * names callers use to read the returned DataTables, and WorkflowScript builds each SQL statement
 * as text with string.Format and runs it through the inherited ExecuteDataTable, ExecuteNonQuery
 * and ExecuteScalar. Most text arguments pass through EscapeSql, while file names go through
 * FixInvalidDBCharacters instead. Setup calls fill WorkflowInstance, JobInstance, WorkflowRuns and
 * WorkflowRunJobs, and the workflow and job lookups then join those tables with JobConstants.
 * Several queries, and SetActiveAnalysis, take a different shape when TableExists reports a
 * SupportedAnalyses table, adding or filtering by an analysis column.
 */
using System;
using System.Data;
using SQLiteWorkflowDB;
using System.Collections.Generic;

namespace Zensaro.Data.SQLite
{
    /// <summary>
    /// Column names of the workflow script tables
    /// </summary>
    /// <remarks>
    ///	23Sep2011 - Update for .Net 4.0
    /// </remarks>
    public struct WorkflowScriptColumns
    {
        /// <summary>
        /// Holds the same column name as AllowConcurrent in the WorkflowConstant group, so either
        /// constant reads the same column.
        /// </summary>
        public const string AllowConcurrentWorkflowsstring = "allow_concurrent_workflows";
        public const string ArrayType = "array_type";
        public const string CallingAppId = "calling_app_id";
        public const string CallingAppName = "calling_app_name";
        public const string CancelJobId = "cancel_job_id";
        public const string CreateDate = "create_date";
        public const string DefaultParamFile = "default_param_file";
        public const string DefaultPriority = "default_priority";
        public const string DisplayName = "display_name";
        public const string ExecutableName = "executable_name";
        public const string FailureJobId = "failure_job_id";
        /// <summary>
        /// Its value is "intendedUse", unlike InformationIntendedUse, which is "intended_use", so
        /// the two cannot be swapped.
        /// </summary>
        public const string IntendedUse = "intendedUse";
        public const string JobId = "job_id";
        public const string JobName = "job_name";
        public const string JobOrder = "job_order";
        public const string JobType = "job_type";
        public const string ParamFile = "param_file";
        public const string Status = "status";
        public const string StatusText = "status_text";
        public const string SuccessJobId = "success_job_id";
        public const string WorkflowInstanceId = "workflow_instance_id";
        public const string WorkflowId = "workflow_id";
        public const string WorkflowType = "workflow_type";
        public const string CriticalJob = "critical_job";
        public const string Description = "description";
        public const string SubmitDate = "submit_date";
        public const string WorkflowName = "workflow_name";
        public const string WorkflowPath = "workflow_path";
        public const string WFStepType = "wfstep_type";
        public const string RestartJobId = "restart_job_id";
        public const string ResumeJobId = "resume_job_id";
        public const string Extension = "extension";
        public const string DeleteJobId = "delete_workflow_job_id";
        public const string DeleteWorkflowParamFile = "delete_workflow_job";
        public const string WorkflowFolderName = "short_name";
        public const string AllowResume = "allow_resume";

        //historyDatabase
        public const string FileName = "file_name";
        /// <summary>
        /// These four names match the columns of the LockedFiles rows that record which files are
        /// locked.
        /// </summary>
        public const string LockTime = "lock_time";
        public const string MacAddress = "mac_address";
        public const string FilePath = "file_path";

        //submitFileDefinition
        public const string Row = "row";
        public const string DataSourceId = "datasource_id";
        public const string DataSourceType = "datasource_type";
        public const string ColumnName = "column_name";
        public const string Optional = "optional";
        public const string DisplayIndex = "display_index";
        public const string DisplayPath = "display_path";
        public const string LockSource = "lock_source";
        public const string CopyToLocal = "copy_to_local";
        public const string PrimarySource = "primary_source";
        public const string PrimaryResults = "primary_results";
        public const string PathOption = "path_option";
        /// <summary>
        /// Matches the alias that GetDataSourceInformation gives to the related data source's
        /// column name, not a column stored in DataSources.
        /// </summary>
        public const string RelatedDataSource = "related_column_name";

        //Status
        public const string WorkflowStatus = "workflow_status";
        /// <summary>
        /// These two names are the aliases GetWorkflowScriptByWorkflowId gives to the run status
        /// and the job status, since both tables have a status column.
        /// </summary>
        public const string JobStatus = "job_status";

        //Information Title
        public const string key = "key";
        /// <summary>
        /// The Information table is read as key/value pairs, and the InformationXxx names below are
        /// key values, not column names.
        /// </summary>
        public const string value = "value";
        public const string InformationAnalysisType = "analysis_type";
        /// <summary>
        /// Its value equals ArrayType, and InformationCreateDate and InformationDisplayName
        /// likewise equal CreateDate and DisplayName.
        /// </summary>
        public const string InformationArrayType = "array_type";
        public const string InformationContentVersion = "content_version";
        public const string InformationCreateDate = "create_date";
        public const string InformationDisplayName = "display_name";
        public const string InformationIntendedUse = "intended_use";
        public const string InformationNAVersion = "na_version";
        public const string InformationSchemaVersion = "schema_version";

        //supportFiles
        public const string SupportFilesQCConfigurationFile = "qc_configuration_file";
        public const string SupportFilesNAGAFile = "naga_file";
        public const string SupportFilesAnnotFile = "annot_file";
        public const string SupportFilesAFVFile = "afv";

        //jobProgress
        public const string ProgressNumSteps = "num_steps";
        public const string ProgressStepsPerSourceFile = "steps_per_sourcefile";
        public const string ProgressRate = "rate";

        //WorkflowConstant
        public const string ConfigId = "config_id";
        public const string AllowConcurrent = "allow_concurrent_workflows";
        public const string AllowProgressbar = "allow_progressbar";
        public const string AllowViewResults = "allow_viewresults";
    }

    /// <summary>
    /// Each method builds one statement, or a short sequence of statements, over the database that
    /// the SQLiteAccess base class opens.
    /// </summary>
    public class WorkflowScript : SQLiteAccess
    {
        // get the information to display in the ProcessContext window
        public DataTable GetWorkflowInstance()
        {
            // The FROM clause lists both tables with no join condition, so each workflowInstance
            // row is paired with each jobInstance row; one instance with five job instances gives
            // five rows.
            return ExecuteDataTable("select wi.[workflow_instance_id], wi.display_name, wi.calling_app_name, wi.calling_app_id, wi.create_date,\r\n" +
                                    "                ji.job_id, ji.executable_name, ji.param_file from workflowInstance wi, jobInstance ji");
        }

        public DataTable GetJobConstants()
        {
            // The text stops after delete_workflow_job_id so that the branch below can either add
            // the analysis column and then the FROM clause, or add the FROM clause alone.
            string sqlStr = "select job_id, job_order, job_name, description, executable_name, default_param_file, job_type, critical_job, " +
                                "wfstep_type, delete_workflow_job_id";
            // When a SupportedAnalyses table exists, JobConstants carries an analysis column.
            // Sorting by job_id and then analysis keeps the rows for one job together.
            if (TableExists("SupportedAnalyses"))
                sqlStr = sqlStr + ", analysis from jobConstants order by job_id, analysis";
            else
                sqlStr = sqlStr + " from jobConstants order by job_id";

            return ExecuteDataTable(sqlStr);
        }

        public DataTable GetWorkflowConstants()
        {
            return ExecuteDataTable("select config_id, workflow_type, default_priority, allow_concurrent_workflows, allow_progressbar, allow_viewresults\r\n" +
                                    "                    from workflowConstants Order by config_id ASC");
        }

        /// <summary>
        /// Get prejob job constants
        /// </summary>
        /// <returns></returns>
        public DataTable GetPreWorkflowJobConstants()
        {
            // Uses the same column list as the base query of GetJobConstants, but reads
            // PreWorkflowJobConstants and never adds the analysis column.
            return ExecuteDataTable("select job_id, job_order, job_name, description, executable_name, default_param_file, job_type, \r\n" +
                                    "                    critical_job, wfstep_type, delete_workflow_job_id from PreWorkflowJobConstants order by job_id");
        }

        public DataTable GetWFTemplateInformation()
        {
            return ExecuteDataTable("select key, value from Information");
        }

        // get only the workflowConstants
        public DataTable GetWorkflowConfiguration()
        {
            return ExecuteDataTable("select config_id, workflow_type,  default_priority, allow_concurrent_workflows from workflowConstants");
        }

        // get the jobs only in the workflow and the parameter files from jobinstance table 
        public DataTable GetJobsForNewWorkflowRun()
        {
            // Only jobs with a job_order take part in a run. Rows with a null job_order drop out,
            // and so do jobs that have no JobInstance row, because of the equality join.
            string sqlStr = "select j.job_id, j.job_order as job_order, j.job_name,j.job_type, j.description, i.param_file, i.executable_name \r\n" +
               "               from jobConstants j, jobInstance i where  j.[job_order] is not null and j.job_id = i.job_id order by j.job_order";

            return ExecuteDataTable(sqlStr);
        }

        public DataTable GetJobInstanceByJobId(String jobId)
        {
            // Returns every JobInstance column for the job. An empty table means no instance
            // record was created for that id.
            string sqlStr = string.Format("select * from JobInstance where job_id = '{0}'", EscapeSql(jobId));
            return ExecuteDataTable(sqlStr);
        }

        public DataTable GetParameters()
        {
            return ExecuteDataTable("select * from parameters");
        }

        public DataTable GetWorkflowDefaults()
        {
            return ExecuteDataTable("select * from workflowdefaults");
        }

        public DataTable GetWorkflowScriptByWorkflowId(string workflowId)
        {
            // Joins the run, its run jobs, their constants and instances, ordered by the run job
            // order. The aliases workflow_status and job_status keep the two status columns apart.
            // workflowInstance appears without a join condition, so each matching job row repeats
            // once per instance row.
            string sqlCommand = string.Format("select workflowInstance.calling_app_id, w.workflow_id, workflowrunjobs.job_id, workflowrunjobs.[job_order], w.status as workflow_status, workflowrunjobs.[status] as job_status, jobInstance.[param_file],jobInstance.[executable_name], jobconstants.[job_type], jobconstants.[success_job_id], jobconstants.[failure_job_id], jobconstants.[cancel_job_id], jobconstants.[allow_resume], jobconstants.[allow_concurrent_job], jobconstants.[critical_job], jobconstants.[wfstep_type], jobconstants.[restart_job_id], jobconstants.[delete_workflow_job_id], jobconstants.[resume_job_id] from workflowRuns w, workflowrunjobs, jobconstants, jobInstance, workflowInstance where w.workflow_id = workflowrunjobs.workflow_id and workflowrunjobs.[job_id] = jobconstants.job_id and jobconstants.[job_id] = jobInstance.job_id and w.workflow_id = '{0}' order by workflowrunjobs.[job_order]", EscapeSql(workflowId));
            return ExecuteDataTable(sqlCommand);
        }

        public DataTable GetJobByWorkflowAndJobId(string workflowId, string jobId)
        {
            // The workflow id and the job id are the two placeholders. jobConstants and
            // jobInstance are tied to the run job by job_id, while workflowInstance has no
            // condition and is paired with each match.
            const string sql = "select workflowRunJobs.workflow_id, workflowRunJobs.job_id, workflowRunJobs.job_order, workflowRunJobs.status, workflowInstance.[calling_app_id], jobInstance.[param_file], jobInstance.[executable_name], jobConstants.[description], jobConstants.[allow_resume] from workflowInstance, workflowRunJobs, jobInstance, jobConstants where workflowRunJobs.workflow_id = '{0}' and jobConstants.job_id = jobInstance.job_id and jobInstance.job_id = workflowRunJobs.job_id and workflowRunJobs.job_id = '{1}'";
            string sqlCommand = string.Format(sql, EscapeSql(workflowId), EscapeSql(jobId));
            return ExecuteDataTable(sqlCommand);
        }

        public void CreateWorkflowInstanceRecord(string instanceGuid, string workflowName, string callingAppName, string callingAppId)
        {
            // The instance row is always tied to config_id 1, the first workflowConstants
            // configuration in GetWorkflowConstants order only if ids start at 1.
            const int configId = 1;
            // datetime() with no argument stores the current UTC time in SQLite's "YYYY-MM-DD
            // HH:MM:SS" text form. The ordering by create_date in GetWorkflowCallingInstance
            // depends on that text sorting in time order.
            string sqlStr = "insert into WorkflowInstance (config_id, workflow_instance_id, display_name, calling_app_name, calling_app_id, create_date) values ({0}, '{1}', '{2}', '{3}', '{4}', datetime())";
            sqlStr = string.Format(sqlStr, configId, EscapeSql(instanceGuid), EscapeSql(workflowName), EscapeSql(callingAppName), EscapeSql(callingAppId));
            ExecuteNonQuery(sqlStr);
        }

        public void CreateJobInstanceRecord(string job_id, string executableName, string paramFileName)
        {
            // Null or empty arguments become string.Empty, so the statement stores an empty string
            // in these columns.
            if (string.IsNullOrEmpty(executableName))
            {
                executableName = string.Empty;
            }

            if (string.IsNullOrEmpty(paramFileName))
            {
                paramFileName = string.Empty;
            }
            // The job id is stored as text, the form GetJobInstanceByJobId compares against.
            string sqlStr = string.Format("insert into JobInstance "
                + "(job_id, executable_name, param_file) "
                + "values ('{0}', '{1}', '{2}')", EscapeSql(job_id), EscapeSql(executableName), EscapeSql(paramFileName));
            ExecuteNonQuery(sqlStr);
        }

        public void SetActiveAnalysis(string activeAnalysis)
        {
            string sqlCommand = string.Empty;
            string analysis = string.Empty;

            // With no SupportedAnalyses table the method does nothing: it deletes no rows and sets
            // no flag.
            if (TableExists("SupportedAnalyses"))
            {
                // Lists each analysis once per row of SupportedAnalyses. The same variable is
                // reused for each row, filled by GetDbString.
                DataTable dt = ExecuteDataTable(@"select analysis  from SupportedAnalyses");
                for (int rowIdx = 0; rowIdx < dt.Rows.Count; rowIdx++)
                {
                    GetDbString(dt.Rows[rowIdx][0], ref analysis);
                    // Rows for each analysis other than the chosen one are removed from both
                    // DataSources and JobConstants. If activeAnalysis matches no row, the rows of
                    // every analysis listed are removed.
                    if (analysis != activeAnalysis)
                    {
                        // Remove the jobs in DataSources and JobConstants that are not the active analysis
                        sqlCommand = string.Format(@"delete from DataSources where analysis = '{0}'", EscapeSql(analysis));
                        ExecuteNonQuery(sqlCommand);
                        sqlCommand = string.Format(@"delete from JobConstants where analysis  = '{0}'", EscapeSql(analysis));
                        ExecuteNonQuery(sqlCommand);
                    }
                }
                // SQLite refuses to build a unique index while duplicate job_id values exist. The
                // index therefore comes after the deletes, which leave one analysis's rows in
                // place. If job_id values repeat only across analyses, they are unique by now; if
                // a job_id repeats within the kept analysis, this statement fails.
                sqlCommand = "create unique index if not exists JobIdIndex ON JobConstants (job_id)";
                ExecuteNonQuery(sqlCommand);

                // Flag all other supported analyses as not active
                sqlCommand = string.Format(@"update SupportedAnalyses set active = 0 where analysis != '{0}'", EscapeSql(activeAnalysis));
                ExecuteNonQuery(sqlCommand);

                // Set the active analysis in the SupportedAnalysis table
                sqlCommand = string.Format(@"update SupportedAnalyses set active = 1 where analysis = '{0}'", EscapeSql(activeAnalysis));
                ExecuteNonQuery(sqlCommand);
            }
        }

        public List<string> GetSupportedAnalyses()
        {
            // Returns an empty list when no SupportedAnalyses table exists. Otherwise it returns
            // one entry per row, in the order the query returns them.
            List<string> analyses = new List<string>();
            string analysis = string.Empty;

            if (TableExists("SupportedAnalyses"))
            {
                DataTable dt = ExecuteDataTable(@"select analysis  from SupportedAnalyses");
                for (int rowIdx = 0; rowIdx < dt.Rows.Count; rowIdx++)
                {
                    GetDbString(dt.Rows[rowIdx][0], ref analysis);
                    analyses.Add(analysis);
                }
            }
            return analyses;
        }

        public void CreateWorkflowRunsRecord(string workflow_id, string displayName, int priority, string status)
        {
            // Priority goes into a quoted literal, so it arrives as text, and SQLite's column
            // affinity decides how it is stored.
            string sqlCommand = "insert into WorkflowRuns (workflow_id, display_name, priority, status, create_date) values ('{0}', '{1}', '{2}', '{3}', datetime())";
            sqlCommand = string.Format(sqlCommand, EscapeSql(workflow_id), EscapeSql(displayName), priority, EscapeSql(status));
            ExecuteNonQuery(sqlCommand);
        }

        public void CreateJobRunsRecords(string workflow_id, string job_id, int job_order, string status)
        {
            // job_order is written without quotes, so the number is stored as a numeric literal.
            // GetWorkflowScriptByWorkflowId sorts the run's jobs by this value.
            string sqlCommand = "insert into WorkflowRunJobs (workflow_id, job_id, job_order, status) values ('{0}', '{1}', {2}, '{3}')";
            sqlCommand = string.Format(sqlCommand, EscapeSql(workflow_id), EscapeSql(job_id), job_order, EscapeSql(status));
            ExecuteNonQuery(sqlCommand);
        }

        public void UpdateJobStatus(string workflow_id, string job_id, string status)
        {
            try
            {
                // The count comes first so that a missing pair, or a pair present more than once,
                // raises an error instead of an update silently touching zero or several rows.
                string sqlCommand = string.Format("select count(*) from WorkflowRunJobs where workflow_id = '{0}' and job_id = '{1}'", EscapeSql(workflow_id), EscapeSql(job_id));
                object result = ExecuteScalar(sqlCommand);
                // A count of zero throws. So does a count above one, and that branch reuses the
                // same "unable to locate" message format.
                if (DBNull.Value.Equals(result) || Convert.ToInt32(result) == 0)
                {
                    throw new Exception(string.Format(ConstResource.UpdateJobStatusUnlocate, workflow_id, job_id));
                }
                else if (Convert.ToInt32(result) == 1) //update only allow 1 row
                {
                    sqlCommand = string.Format("update WorkflowRunJobs set status = '{0}' where workflow_id = '{1}' and job_id = '{2}'", EscapeSql(status), EscapeSql(workflow_id), EscapeSql(job_id));
                    ExecuteNonQuery(sqlCommand);
                }
                else
                {
                   throw new Exception(string.Format(ConstResource.UpdateJobStatusUnlocate, workflow_id, job_id));
                }
            }
            catch (Exception e)
            {
                // Every failure, including the checks above, is rethrown as a new plain Exception.
                // The message is the ConstResource prefix plus the inner message, so for the check
                // failures the workflow and job ids appear twice, and the original exception type
                // and stack trace are not kept.
                string msg = string.Format(ConstResource.UpdateJobStatusException, workflow_id, job_id);
                throw new Exception(msg + e.Message);
            }
        }

        public void UpdateWorkflowStatus(string workflow_id, string statusValue, string statusDescription)
        {
            try
            {
                // Uses the same count-then-update pattern as UpdateJobStatus, but a count above
                // one has its own message format.
                string sqlCommand = string.Format("select count(*) from WorkflowRuns where workflow_id = '{0}'", EscapeSql(workflow_id));
                object result = ExecuteScalar(sqlCommand);
                if (DBNull.Value.Equals(result) || Convert.ToInt32(result) == 0)
                {
                    throw new Exception(string.Format(ConstResource.UpdateWorkflowStatusUnlocate, workflow_id));
                }
                else if (Convert.ToInt32(result) == 1)
                {
                    // The status code and its descriptive text are written together in one
                    // statement.
                    sqlCommand = string.Format("update WorkflowRuns set status = '{0}', status_text = '{1}' where workflow_id = '{2}'", EscapeSql(statusValue), EscapeSql(statusDescription), EscapeSql(workflow_id));
                    ExecuteNonQuery(sqlCommand);
                }
                else
                {
                   throw new Exception(string.Format(ConstResource.UpdateWorkflowStatusMoreOneError, workflow_id));
                }
            }
            catch (Exception e)
            {
                string msg = string.Format(ConstResource.UpdateWorkflowStatusException, workflow_id);
                throw new Exception(msg + e.Message);
            }
        }

        public void UpdateAllowResume(string workflowId, string jobType, bool allowResume)
        {
            try
            {
                // bool.ToString() writes "True" or "False" as text. The update applies to every
                // jobConstants row with this job_type, across all workflows, and workflowId plays
                // no part in it.
                string sqlCommand = string.Format("update jobConstants set allow_resume = '{0}' where job_type = '{1}'", allowResume.ToString(), EscapeSql(jobType));
                ExecuteNonQuery(sqlCommand);
            }
            catch (Exception e)
            {
                string msg = string.Format("Unable to update the allow resume flag for Job_Type = {0}. ", jobType);
                throw new Exception(msg + e.Message);
            }
        }

        public string GetDefaultParamFile(string jobType)
        {
            try
            {
                // Looks the row up by job type, not job id. A DBNull value comes back as an empty
                // string; any other value is returned as its text form.
                string sqlCommand = string.Format("select default_param_file from JobConstants where job_Type = '{0}'", EscapeSql(jobType));
                object result = ExecuteScalar(sqlCommand);
                if (System.DBNull.Value.Equals(result))
                    return string.Empty;

                return result.ToString();
            }
            catch (Exception e)
            {
                string msg = string.Format(ConstResource.GetDefaultParamFileException, jobType);
                throw new Exception(msg + e.Message);
            }
        }

        public string GetJobName(string jobType)
        {
            try
            {
                // Follows the same lookup and DBNull handling as GetDefaultParamFile, but reads
                // job_name.
                string sqlCommand = string.Format("select job_name from JobConstants where job_Type = '{0}'", EscapeSql(jobType));
                object result = ExecuteScalar(sqlCommand);
                if (System.DBNull.Value.Equals(result))
                    return string.Empty;

                return result.ToString();
            }
            catch (Exception e)
            {
                string msg = string.Format(ConstResource.GetJobNameException, jobType);
                throw new Exception(msg + e.Message);
            }
        }




        public DataTable GetWorkflowStatus()
        {
            // "limit 0,1" means skip 0 rows and take 1, so the table holds at most the single
            // earliest run by create_date.
            string sqlCommand = "select workflow_id,status,status_text from WorkflowRuns order by create_date limit 0,1";
            return ExecuteDataTable(sqlCommand);
        }

        public DataTable GetWorkflowCallingInstance()
        {
            // Returns the earliest instance by create_date, or an empty table when none exists.
            string sqlCommand = "select workflow_instance_id,calling_app_id from WorkflowInstance order by create_date limit 0,1";
            return ExecuteDataTable(sqlCommand);
        }

        public void InsertSourcefiles(string filename)
        {
            // The name is adjusted in place before both the lookup and the insert, so the
            // duplicate check compares the same text that gets stored.
            FixInvalidDBCharacters(ref filename);

            string sqlCommand = string.Format("select count(*) from SourceFiles where file_name = '{0}'", filename);
            object result = ExecuteScalar(sqlCommand);
            // The name is inserted only when no row already holds it, so repeated calls with the
            // same file leave one row. The check and the insert are separate statements.
            if (DBNull.Value.Equals(result) || Convert.ToInt32(result) == 0)
            {
                sqlCommand = string.Format("insert into SourceFiles values('{0}')", filename);
                ExecuteNonQuery(sqlCommand);
            }
        }

        public DataTable GetSourcefiles()
        {
            string sqlCommand = "select * from SourceFiles";
            return ExecuteDataTable(sqlCommand);
        }

        public void InsertResultsFiles(string filename)
        {
            // Follows the same adjust, check and insert steps as InsertSourcefiles, but against
            // ResultsFiles.
            FixInvalidDBCharacters(ref filename);

            string sqlCommand = string.Format("select count(*) from ResultsFiles where file_name = '{0}'", filename);
            object result = ExecuteScalar(sqlCommand);
            if (DBNull.Value.Equals(result) || Convert.ToInt32(result) == 0)
            {
                sqlCommand = string.Format("insert into ResultsFiles values('{0}')", filename);
                ExecuteNonQuery(sqlCommand);
            }
        }

        public void ClearResultsFileTable()
        {
            string sqlCommand = "delete from ResultsFiles";
            ExecuteNonQuery(sqlCommand);
        }

        public void ClearSourceFileTable()
        {
            string sqlCommand = "delete from SourceFiles";
            ExecuteNonQuery(sqlCommand);
        }

        public DataTable GetResultfiles()
        {
            string sqlCommand = "select * from ResultsFiles";
            return ExecuteDataTable(sqlCommand);
        }

        public DataTable GetResultsFileExtensions()
        {
            string sqlCommand = "select * from ResultsFileExtensions";
            return ExecuteDataTable(sqlCommand);
        }

        public DataTable GetRules()
        {
            string sqlCommand = "select * from Rules";
            return ExecuteDataTable(sqlCommand);
        }

        public DataTable GetSupportFiles()
        {
            const string sqlSupportFiles = "select key, value from SupportFiles";
            return ExecuteDataTable(sqlSupportFiles);
        }

        public DataTable GetJobProgress()
        {
            // In SQLite "==" is the same as "=", so this joins the progress rows to JobConstants
            // and orders them by the jobs' run order.
            const string sqlJobProgress = "select t1.[job_id], job_order, num_steps, steps_per_sourcefile, rate from JobProgress as t1, JobConstants as t2 where t1.[job_id]== t2.[job_id] order by job_order asc";
            return ExecuteDataTable(sqlJobProgress);
        }

        public DataTable GetDataSourceInformation()
        {
            string sqlCommand = string.Empty;
            // Both branches self-join datasources so that related_datasource_id becomes the
            // related source's column_name. A left outer join keeps sources with no related id,
            // with related_column_name as null. The analysis column is added only when
            // SupportedAnalyses exists.
            if (TableExists("SupportedAnalyses"))
            {
                sqlCommand = "select d1.datasource_id, d1.column_name, d1.datasource_type, d1.extension, d1.optional, d1.display_index, d1.display_name, d1.display_path, \r\n" +
                "                d1.lock_source, d1.copy_to_local, d1.primary_source, d1.primary_results, d1.path_option, d2.column_name as related_column_name, d1.analysis from datasources d1\r\n" +
                "                left outer join datasources d2 on d1.related_datasource_id = d2.datasource_id";
            }
            else
            {
                sqlCommand = "select d1.datasource_id, d1.column_name, d1.datasource_type, d1.extension, d1.optional, d1.display_index, d1.display_name, d1.display_path, \r\n" +
                "                d1.lock_source, d1.copy_to_local, d1.primary_source, d1.primary_results, d1.path_option, d2.column_name as related_column_name from datasources d1\r\n" +
                "                left outer join datasources d2 on d1.related_datasource_id = d2.datasource_id";
            }
            return ExecuteDataTable(sqlCommand);
        }

        public DataTable GetDataFiles()
        {
            // SQLite accepts INNER JOIN without ON; the WHERE condition does the joining. Rows
            // come back grouped by data row, then by data source.
            string sqlCommand = "select row, dataSources.datasource_id, file_name from datafiles inner join datasources where dataFiles.datasource_id = dataSources.datasource_id" +
                                " order by row, dataFiles.datasource_id";
            return ExecuteDataTable(sqlCommand);
        }

        public bool InsertDataFile(int row, string columnName, string fileName)
        {
            try
            {
                FixInvalidDBCharacters(ref fileName);

                // INSERT ... SELECT adds one DataFiles row per DataSources row whose column_name
                // matches. With no match nothing is inserted, yet the method still returns true.
                // For row 3 and one matching source, one row (3, its datasource_id, fileName) is
                // added.
                string sqlCommand = string.Format("insert into DataFiles select {0}, dataSource_id, '{1}' from DataSources where " +
                                                   "column_name = '{2}'", row, fileName, EscapeSql(columnName));
                ExecuteNonQuery(sqlCommand);
            }
            catch
            {
                // Any exception, from the name fix or the insert, is swallowed and reported only
                // as a false return.
                return false;
            }
            return true;
        }

        public DataTable GetResultsFilesFromDataFiles()
        {
            // Only sources flagged primary_results = 1 are returned, ordered by data row and then
            // data source.
            const string sqlDataFiles = @"select file_name, datasource_type, extension from DataFiles inner join " +
        @"datasources where DataFiles.datasource_id = DataSources.datasource_id and primary_results = 1 order by row, DataFiles.datasource_id";

            return ExecuteDataTable(sqlDataFiles);
        }

        public DataTable GetSourceFilesFromDataFiles()
        {
            // Keeps input sources with display_index above -1. It sorts by data source first and
            // then by row, the reverse of the results query, so each input column's files come out
            // together.
            const string sqlDataFiles = @"select file_name, datasource_type, extension from DataFiles inner join " +
                @"datasources where DataFiles.datasource_id = DataSources.datasource_id and display_index > -1 and datasource_type = 'Input' " +
                @"order by DataFiles.datasource_id, row";

            return ExecuteDataTable(sqlDataFiles);
        }
        public void ClearDataFiles()
        {
            string sqlCommand = "delete from DataFiles";
            ExecuteNonQuery(sqlCommand);
        }

        public DataTable GetResultsFileExtensionsFromDataSources()
        {
            // Reads extensions from the Output sources' definitions, not from stored files, so the
            // result does not depend on what DataFiles holds.
            const string sqlRF = "select extension from DataSources where datasource_type = 'Output'";
            return ExecuteDataTable(sqlRF);
        }
        public DataTable GetInputFileExtensionsFromDataSources()
        {
            const string sqlRF = "select column_name, extension from DataSources where datasource_type = 'Input'";
            return ExecuteDataTable(sqlRF);
        }

        /// <summary>
        /// Doubles each single quote so that text fits inside the '...' literals, for example
        /// "it's" becomes "it''s". A null stays null, and string.Format renders a null argument as
        /// an empty string, so the literal becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
