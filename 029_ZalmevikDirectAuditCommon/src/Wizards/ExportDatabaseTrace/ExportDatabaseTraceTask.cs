extern alias gateway;
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = gateway::Zalmevik.DirectAudit.GatewayDatabase.DatabaseType;
using Zalmevik.DirectAudit.Common.Properties;
using System.Globalization;
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Common.Wizards.ExportDatabaseTrace
{
	/// <summary>
	/// Represents all data needed to export trace for a specific database. Data is populated from the selections
	/// a user made for exporting trace.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	public struct ExportDatabaseTraceData
	{
		#region Public properties

		/// <summary>
		/// ID of the audit store associated with the database. This is only valid for audit store databases.
		/// </summary>
		public int AuditStoreId { get; set; }

		/// <summary>
		/// ID of database to export trace. This can be ID of a management database or audit store database.
		/// </summary>
		public int DatabaseId { get; set; }

		/// <summary>
		/// Type of database (Management/AuditStore) to export.
		/// </summary>
		public DatabaseType DatabaseType { get; set; }

		/// <summary>
		/// Name of the database.
		/// </summary>
		public string DatabaseName { get; set; }

		/// <summary>
		/// Start time for the time range.
		/// </summary>
		public DateTime FromDateTime { get; set; }

		/// <summary>
		/// End time for the time range.
		/// </summary>
		public DateTime ToDateTime { get; set; }

		/// <summary>
		/// list of user names for the incoming filter.
		/// </summary>
		public IList<string> IncomingUsers { get; set; }

		/// <summary>
		/// List of incoming collector names.
		/// </summary>
		public IList<string> IncomingCollectors { get; set; }

		/// <summary>
		/// List of incoming database names.
		/// </summary>
		public IList<string> IncomingDatabases { get; set; }

		/// <summary>
		/// File path of the new database file.
		/// </summary>
		public string ExportFilePath { get; set; }

		#endregion Public properties
	}

    /// <summary>
    /// Represents the result of the export database task.
    /// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	public struct ExportDatabaseTraceResult
	{
		#region Public properties

		/// <summary>
		/// Gets or sets errors occurred.
		/// </summary>
		public string ErrorMessages
		{
			get
			{
				return m_errors;
			}

			set
			{
				m_errors = value;
			}
		}

		#endregion Public properties

		private string m_errors;
	}

    /// <summary>
    /// Represents an export database trace task.
    /// </summary>
	public class ExportDatabaseTraceTask : Logic.Task
	{
		#region Constructors and destructors

		/// <summary>
		/// Creates a new instance of the task.
		/// </summary>
		/// <param name="connection">Connection to the Gateway.</param>
		/// <param name="dataList">Data of database trace to be exported.</param>
		/// <param name="progFunc">Progress reporting function.</param>
		public ExportDatabaseTraceTask(Connection connection, IList<ExportDatabaseTraceData> dataList, ProgressFunc progFunc)
			: base(progFunc)
		{
			m_connection = connection;
			m_dataList = dataList;
		}

		#endregion Constructors and destructors

		#region Implemented/Overridden methods

		/// <summary>
		/// Gets maximum progress value. Default value is 100.
		/// </summary>
		protected override int ProgressMax
		{
			// Each database gets a budget of 100 progress units, so three databases give a maximum
			// of 300. An empty list gives 0.
			get { return m_dataList.Count * 100; }
		}

		/// <summary>
		/// Gets progress status. Default is empty string.
		/// </summary>
		protected override string ProgressStatus
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Main task.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public ExportDatabaseTraceResult Run()
		{
			//
			// Keep track of the progress value.
			//
			int progressPercentage = 0;

			//
			// Keep track of errors to be reported.
			//
			StringBuilder errors = new StringBuilder();

			//
			// Structure to hold the task result.
			//
			ExportDatabaseTraceResult result = new ExportDatabaseTraceResult();

			// Databases are exported one after another. Only the per-file export call below is
			// guarded, so an exception from loading the installation, resolving a database or
			// listing its trace files ends the whole run.
			foreach (ExportDatabaseTraceData data in m_dataList)
			{
				Log.Verbose("Export database trace");
				// The incoming lists must be non-null: ToArray reads Count here, and AddRange
				// below rejects null.
				Log.Verbose("Database ID: {0}, Database Type: {1}, DatabaseName: {2}, FromDateTime: {3}, ToDateTime: {4}, IncomingUsers: {5}, IncomingCollectors: {6}, IncomingDatabases: {7}, ExportFilePath: {8}",
					data.DatabaseId,
					data.DatabaseType,
					data.DatabaseName,
					data.FromDateTime,
					data.ToDateTime,
					Log.ArrayToString(ToArray(data.IncomingUsers)),
					Log.ArrayToString(ToArray(data.IncomingCollectors)),
					Log.ArrayToString(ToArray(data.IncomingDatabases)),
					data.ExportFilePath);

				//
				// Delegate for exporting traces for a specific database.
				//
				ExportTraceDelegate exportTraceApi = null;

				//
				// List of trace files of interest.
				//
				IList<string> traceFiles = null;

				//
				// Get a list of all trace files.
				//
				Installation gwInstall = m_connection.LoadInstall();
				// An unrecognised type leaves traceFiles and exportTraceApi null. The check below
				// then skips this database, and only the message reaches the result.
				switch (data.DatabaseType)
				{
					case DatabaseType.Management:
						{
							//
							// Get management database trace files.
							//
							ManagementDatabase managementDb = gwInstall.GetManagementDatabase(data.DatabaseId);
							traceFiles = managementDb.GetTraceFiles();
							exportTraceApi = managementDb.ExportTrace;
						}
						break;
					case DatabaseType.Audit:
						{
							//
							// Get audit store database trace files.
							//
							AuditStoreDatabase auditDb = gwInstall.GetAuditStore(data.AuditStoreId).GetAuditStoreDatabase(data.DatabaseId);
							traceFiles = auditDb.GetTraceFiles();
							exportTraceApi = auditDb.ExportTrace;
						}
						break;
					default:
						{
							string msg = "Invalid database type.";
							Log.Error(msg, data.DatabaseType);
							errors.Append(msg);
						}
						break;
				}

				//
				// Make sure trace file exist.
				//
				if (traceFiles != null && exportTraceApi != null)
				{
					//
					// Get total number of files.
					//
					int numFiles = traceFiles.Count;
					Log.Verbose("Trace file count: {0}", numFiles);
					// Progress passed per file for this database, using integer division first: 3
					// files give 100 / 3 = 33, 7 files give 14. Zero files give 0 instead of
					// dividing by zero.
					progressPercentage = numFiles == 0 ? 0 : Convert.ToInt32(System.Math.Ceiling(Convert.ToDouble(100 / numFiles)));

					// Collector and database names are passed to the export call as one combined
					// filter list. Users are passed separately.
					List<string> incomingFilters = new List<string>();
					incomingFilters.AddRange(data.IncomingCollectors);
					incomingFilters.AddRange(data.IncomingDatabases);

					//
					// Get an Exporter object.
					//
					using (IDataReaderExporter exporter = DataReaderExporterFactory.Get(data.ExportFilePath))
					{
						foreach (string file in traceFiles)
						{
							Log.Verbose(@"Exporting trace file: " + file);

							//
							// Report progress.
							//
							string progressStr =
								string.Format(CultureInfo.CurrentCulture,
								Resources.EXPORT_TRACE_PROGRESS_FORMAT,
								System.IO.Path.GetFileName(file));
							// Progress is reported before the file is exported, so a file that
							// then fails still counts toward the shown progress.
							ReportProgress(progressPercentage, progressStr);

							try
							{
								//
								// Export.
								//
								exportTraceApi(file, data.FromDateTime, data.ToDateTime, data.IncomingUsers, incomingFilters, exporter);
							}
							catch (Exception ex)
							{
								// A failing file is only logged, and the loop moves on to the next
								// file. It does not appear in the returned ErrorMessages.
								Log.Warning("Failed to export trace file {0}. Reason: {1}", file, ex.Message);
							}
						}
					}
				}
			}

			// This holds only database-level errors, such as an unknown type. It is an empty
			// string when there are none.
			result.ErrorMessages = errors.ToString();

			return result;
		}
		#endregion Implemented/Overridden methods

		#region Helper methods

		/// <summary>
		/// Copies the list for logging. A null list throws here.
		/// </summary>
		private static T[] ToArray<T>(IList<T> list)
		{
			T[] array = new T[list.Count];
			list.CopyTo(array, 0);
			return array;
		}

		#endregion Helper methods

		#region Member variables

		private Connection m_connection;
		private IList<ExportDatabaseTraceData> m_dataList;

		#endregion Member variables
	}
}
