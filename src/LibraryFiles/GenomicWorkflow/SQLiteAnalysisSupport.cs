using System;
using System.Data;

namespace Zensaro.Data.SQLite
{
	/// <summary>
	/// SQLiteAnalysisSupport Class
	/// </summary>
	/// <remarks>
	///	August 2012 - Initial Version
	/// </remarks>
	public class SQLiteAnalysisSupport : SQLiteAccess
	{
		/// <summary>
		/// Fixed-width and zero-padded, so text comparison of submit_date follows time order. For
		/// example, 9:05:03 plus 2 ms renders as "09:05:03.002". Equality matches on submit_date
		/// need the same value to the millisecond.
		/// </summary>
		const string timestampformat = "yyyy-MM-dd HH:mm:ss.fff";
		
		//workflow history
		public DataTable GetAllWorkflows()
		{
			string sqlCommand = string.Format("select * from  WorkflowHistory");
			return ExecuteDataTable(sqlCommand);
		}

		/// <summary>
		/// Gets all the submitted jobs filtrered by days.
		/// </summary>
		/// <param name="totalDays"></param>
		/// <returns></returns>
		public DataTable GetWorkflowBySubmitDate(int totalDays)
		{
			string limitedDate, sqlCommand;
			DateTime now = DateTime.Now;
			// The cutoff is local time minus totalDays whole days, so totalDays 7 gives 168 hours
			// before now. A negative value moves the cutoff into the future.
			limitedDate = (now.AddDays(-1 * totalDays)).ToString(timestampformat);
			// SQLite datetime() drops the milliseconds, and the comparison is textual against
			// submit_date.
			sqlCommand = string.Format("select * from  WorkflowHistory where submit_date >= datetime('{0}') order by submit_date asc", limitedDate);
			return ExecuteDataTable(sqlCommand);
		}

		/// <summary>
		/// Gets all the submitted jobs filrrered by the delete date
		/// </summary>
		/// <param name="totalDays"></param>
		/// <returns></returns>
		public DataTable GetWorkflowByDeleteDate(int totalDays)
		{

			string limitedDate, sqlCommand;
			DateTime now = DateTime.Now;
			limitedDate = (now.AddDays(-1 * totalDays)).ToString(timestampformat);
			// Complement of GetWorkflowBySubmitDate(int) for the same totalDays, and the same rows
			// DeleteWorkflow would remove at this moment.
			sqlCommand = string.Format("select * from  WorkflowHistory where submit_date < datetime('{0}') order by submit_date asc", limitedDate);
			return ExecuteDataTable(sqlCommand);
		}

		/// <summary>
		/// Insert new submitted job
		/// </summary>
		/// <param name="submitDate"></param>
		/// <param name="workflowName"></param>
		/// <param name="workflowPath"></param>
		/// <param name="displayName"></param>
		/// <param name="shortName"></param>
		/// <param name="deleteWorkflowParamFile"></param>
		public void InsertWorkflow(DateTime submitDate, string workflowName, string workflowPath, string displayName, string shortName, string deleteWorkflowParamFile)
		{

			// Values are positional, so their order must follow the WorkflowHistory column order.
			// submitDate fills both the first and the fourth position.
			string sqlCommand = "insert into WorkflowHistory values('{0}', '{1}','{2}','{3}', '{4}', '{5}',  '{6}')";
			sqlCommand = string.Format(sqlCommand, submitDate.ToString(timestampformat),
				EscapeSql(workflowName), EscapeSql(workflowPath), submitDate.ToString(timestampformat), EscapeSql(displayName), EscapeSql(shortName), EscapeSql(deleteWorkflowParamFile));
			ExecuteNonQuery(sqlCommand);
		}

		/// <summary>
		/// Gets the submitted jobs by submit date
		/// </summary>
		/// <param name="submitDate"></param>
		/// <returns></returns>
		public DataTable GetWorkflowBySubmitDate(DateTime submitDate)
		{
			// submit_date serves as the row key here and in the update and remove methods below,
			// so the caller must pass the DateTime that was originally inserted.
			string sqlCommand = string.Format("select * from  WorkflowHistory where submit_date = '{0}' order by submit_date asc", submitDate.ToString(timestampformat));
			return ExecuteDataTable(sqlCommand);
		}

		/// <summary>
		/// Update the workflow path in the database when using move or rename workflow
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		public void UpdateWorkflowPath(string source, string destination)
		{
			try
			{
				string sqlCommand = string.Format("select count(*) from WorkflowHistory where workflow_path = '{0}'", EscapeSql(source));
				object result = ExecuteScalar(sqlCommand);
				// Checked first so an unknown source path raises instead of updating nothing.
				// Every row with that path is updated.
				if (DBNull.Value.Equals(result) || Convert.ToInt32(result) == 0)
				{
					throw new Exception(string.Format("Unable to locate the record for the workflow '{0}'", source));
				}
				sqlCommand = string.Format("update WorkflowHistory set workflow_path ='{0}' where workflow_path = '{1}'", EscapeSql(destination), EscapeSql(source));
				ExecuteNonQuery(sqlCommand);

			}
			catch (Exception e)
			{
				// Callers get a plain Exception holding only the message text.
				throw new Exception(e.Message);
			}

		}

		/// <summary>
		/// Update the workflow path by submit date
		/// </summary>
		/// <param name="submitDate"></param>
		/// <param name="workflowPath"></param>
		public void UpdateWorkflowPath(DateTime submitDate, string workflowPath)
		{
			string sqlCommand = string.Format("update WorkflowHistory set workflow_path ='{0}' where submit_date = '{1}'"
				, EscapeSql(workflowPath), submitDate.ToString(timestampformat));
			ExecuteNonQuery(sqlCommand);
		}

		/// <summary>
		/// Update the workflow date when the date-time is different between the workflow opened and
		/// the folder org date-time
		/// </summary>
		/// <param name="submitDate"></param>
		/// <param name="updatedDate"></param>
		public void UpdateWorkflowDate(DateTime submitDate, DateTime updatedDate)
		{
			string sqlCommand = string.Format("update WorkflowHistory set updated_date ='{0}' where submit_date = '{1}'"
				, updatedDate.ToString(timestampformat), submitDate.ToString(timestampformat));
			ExecuteNonQuery(sqlCommand);
		}

		/// <summary>
		/// Delete the jobs that are greater than the keep days
		/// </summary>
		/// <param name="keepTotalDays"></param>
		
		public void DeleteWorkflow(int keepTotalDays)
		{
			string limitedDate, sqlCommand;
			DateTime now = DateTime.Now;
			limitedDate = (now.AddDays(-1 * keepTotalDays)).ToString(timestampformat);
			sqlCommand = string.Format("delete from  WorkflowHistory where submit_date < datetime('{0}')", limitedDate);
			ExecuteNonQuery(sqlCommand);		
		}


		/// <summary>
		/// Delete record matching the delete workflow record.
		/// </summary>
		/// <param name="submitDate"></param>
		
		public void RemoveWorkflow(DateTime submitDate)
		{
			string datetime = submitDate.ToString(timestampformat);
			string sqlCommand = string.Format("delete from  WorkflowHistory where submit_date = '{0}'", datetime);
			ExecuteNonQuery(sqlCommand);
		}

		public void RemoveWorkflow(string deleteWorkflowJobName)
		{
			// delete_workflow_job is the column that WorkflowScriptColumns names
			// DeleteWorkflowParamFile.
			string sqlCommand = string.Format("delete from  WorkflowHistory where delete_workflow_job = '{0}'", EscapeSql(deleteWorkflowJobName));
			ExecuteNonQuery(sqlCommand);
		}


		//History Database

		public DataTable GetHistoryDatabaseInformation()
		{
			return ExecuteDataTable("select * from Information");
		}


		//LockedFiles table
		
		/// <summary>
		/// Adds the submit file to the database to track which files are locked by archive.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="lockedDateTime"></param>
		/// <param name="filePath"></param>
		/// <param name="macAddress"></param>

		public void InsertSourceFile(string fileName, DateTime lockedDateTime, string filePath, string macAddress)
		{

			// This is a positional insert, so the order must match the LockedFiles columns.
			string sqlCommand = "insert into LockedFiles values('{0}','{1}','{2}','{3}')";
			sqlCommand = string.Format(sqlCommand, EscapeSql(fileName), lockedDateTime.ToString(timestampformat), EscapeSql(filePath), EscapeSql(macAddress));
			ExecuteNonQuery(sqlCommand);
		}


		/// <summary>
		/// Gets the submit files by the file name.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>

		public DataTable GetSourceFileByFileName(string fileName)
		{
			string sqlCommand = string.Format("select * from LockedFiles where file_name = '{0}'", EscapeSql(fileName));
			return ExecuteDataTable(sqlCommand);
		}
		/// <summary>
		/// Delete any submit files from the history table
		/// </summary>
		/// <param name="fileName"></param>

		public void DeleteSourceFile(string fileName)
		{
			string sqlCommand = string.Format("delete from LockedFiles where file_name = '{0}'", EscapeSql(fileName));
			ExecuteNonQuery(sqlCommand);
		}

		private static string EscapeSql(string value)
		{
			// Doubling single quotes keeps the value inside a quoted SQL literal. Null stays null,
			// and string.Format writes null as an empty string, giving ''.
			return value == null ? null : value.Replace("'", "''");
		}

	}

}
