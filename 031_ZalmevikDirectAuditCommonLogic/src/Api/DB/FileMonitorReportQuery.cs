extern alias gateway;
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.Common.Logic.Properties;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Represents a query that reports the "File Monitoring" events that are present in a single database.
    /// </summary>
    public class FileMonitorReportQuery : QueryBase
    {
        /// <summary>
        /// The event level is succeeded.
        /// </summary>
        public const string EVENT_LEVEL_SUCCEEDED = "Succeeded";

        /// <summary>
        /// The event level is failed.
        /// </summary>
        public const string EVENT_LEVEL_FAILED = "Failed";

        /// <summary>
        /// The event level is succeeded or failed
        /// </summary>
        internal const int RESULT_ALL = -1;

        /// <summary>
        /// The event level is succeeded.
        /// </summary>
        internal const int RESULT_SUCCEEDED = 1;

        /// <summary>
        /// The event level is failed.
        /// </summary>
        internal const int RESULT_FAILED = 0;

        /// <summary>
        /// Get string for file access type.
        /// </summary>
        /// <param name="accessType">File access type.</param>
        /// <returns>The descriptive string for the specified file access type.</returns>
        public static string GetAccessTypeString(FileAccessType accessType)
        {
            // Any access type other than the four listed falls through and yields an empty string,
            // so an unrecognised or combined value shows a blank cell rather than throwing.
            string text = string.Empty;
            switch (accessType)
            {
                case FileAccessType.Read:
                    text = Resources.FILE_ACCESS_TYPE_READ;
                    break;
                case FileAccessType.Write:
                    text = Resources.FILE_ACCESS_TYPE_WRITE;
                    break;
                case FileAccessType.Execute:
                    text = Resources.FILE_ACCESS_TYPE_EXECUTE;
                    break;
                case FileAccessType.ChangeAttribute:
                    text = Resources.FILE_ACCESS_TYPE_CHANGE_ATTRIBUTE;
                    break;
            }
            return text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileMonitorReportQuery"/> class.
        /// </summary>
        /// <param name="connection">The connection used to connect to the SQL server.</param>
        /// <param name="name">The name of the query (this is not saved as part of the query, it is only used for labeling in console output).</param>
        /// <param name="description">The description of the query (this is not saved as part of the query, it is only used for labeling in console output).</param>
        /// <param name="user">The user's name.</param>
        /// <param name="machine">The machine's name.</param>
        /// <param name="runAsUser">The run as user's name.</param>
        /// <param name="eventLevel">Event succeeded or failed.</param>
        public FileMonitorReportQuery(Connection connection, string name, string description, string user, string machine, string runAsUser, string eventLevel)
            : base(connection)
        {
            // Only the name and description are logged; the user, machine and run-as filters are
            // not written to the log here.
            Cfw.Log.Verbose("Name: {0}", name);
            Cfw.Log.Verbose("Description: {0}", description);

            this.Name = name;
            this.Description = description;
            this.User = user;
            this.Machine = machine;
            this.RunAsUser = runAsUser;
            this.EventLevel = eventLevel;
        }

        /// <summary>
        /// Gets or sets the user's name.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the machine's name.
        /// </summary>
        public string Machine { get; set; }

        /// <summary>
        /// Gets or sets the run as user's name.
        /// </summary>
        public string RunAsUser { get; set; }

        /// <summary>
        /// Gets or sets the time range.
        /// </summary>
        public Filter TimeFilter { get; set; }

        /// <summary>
        /// Gets or sets the file name filters.
        /// </summary>
        public List<Filter> FileNameFilters { get; set; }

        /// <summary>
        /// Gets or sets the access type filters.
        /// </summary>
        public Filter AccessTypeFilter { get; set; }

        /// <summary>
        /// Gets or sets the fail status.
        /// </summary>
        public string EventLevel { get; set; }


        /// <summary>
        /// Gets a value defining whether this query allows the user to edit the aql string or not.
        /// </summary>
        public override bool IsEditable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this query supports audit databases of version 1.
        /// </summary>
        public override bool SupportVersion1Database
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the AQL command.
        /// </summary>
        /// <value>The AQL command.</value>
        public override AqlCommand AqlCommand
        {
            // The query never uses this AQL for its results; Run calls a dedicated stored
            // procedure, so this parsed command only satisfies the base class contract.
            get { return AqlCommand.Parse("\x31 type=shellui"); }
        }

        /// <summary>
        /// Gets the name of the query.
        /// </summary>
        /// <value>The name of the query.</value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets the description of the query.
        /// </summary>
        /// <value>The description of the query.</value>
        public override string Description { get; set; }

        /// <summary>
        /// Gets the AQL (Audit Query Language) string for the query.
        /// </summary>
        /// <value>The AQL (Audit Query Language) string for the query.</value>
        public override string Aql { get; set; }

        /// <summary>
        /// Gets a value indicating whether this query can be run.
        /// </summary>
        /// <value><c>true</c> if this query can be run; otherwise, <c>false</c>.</value>
        public override bool AllowModify
        {
            get { return false; }
        }

        /// <summary>
        /// Saves any pending changes to the current instance.
        /// </summary>
        public override void Commit()
        {
        }

        /// <summary>
        /// Gets the properties of a phase column.
        /// </summary>
        /// <param name="iPhase">The index of the phase.</param>
        /// <param name="commonProperties">The common properties.</param>
        /// <param name="uncommonProperties">The uncommon properties.</param>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            // First grab all the properties used by the line. 
            Dictionary<Property, int> counterDictionary = new Dictionary<Property, int>();
            // The counter exists only to collapse duplicate properties; every distinct property
            // ends up as common and the uncommon list always stays empty, whatever the phase
            // index.
            foreach (Property prop in (new FileMonitorReportTargetType()).Properties)
            {
                int count;
                if (counterDictionary.TryGetValue(prop, out count))
                {
                    counterDictionary[prop] = count + 1;
                }
                else
                {
                    counterDictionary.Add(prop, 1);
                }
            }

            // Add all common properties
            foreach (KeyValuePair<Property, int> counter in counterDictionary)
            {
                // Order follows dictionary enumeration, which for a dictionary with only additions
                // matches first insertion, so columns keep the order of the target type's property
                // list.
                commonProperties.Add(counter.Key);
            }
        }

        /// <summary>
        /// Runs the specified query.
        /// </summary>
        /// <param name="auditDatabaseId">Audit database ID</param>
        /// <param name="expandedGroups">not used</param>
        /// <param name="isAuditRoleQuery">not used</param>
        /// <param name="displayTotalLogonTime">not used</param>
        /// <returns>
        /// An enumeration of an <see cref="Output"/> class.
        /// </returns>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery, bool displayTotalLogonTime = false)
        {
            // A null time filter becomes an empty clause, which the stored procedure receives as
            // "no time restriction" in place of a null argument.
            string timerangeWhereClause = (this.TimeFilter != null) ? this.TimeFilter.GetWhereClause() : string.Empty;
            string accessTypeCondition = (this.AccessTypeFilter != null) ? this.AccessTypeFilter.ToAql(false) : string.Empty;

            // string match filter in Session-Browser.
            List<string> fileNameConditions = new List<string>();
            if (this.FileNameFilters != null)
            {
                foreach (Filter filter in this.FileNameFilters)
                {
                    // A NotFilter is unwrapped and its inner predicate used; the negation is sent
                    // as not(...) around the inner predicate's AQL.
                    Predicate predicate;
                    if (filter is NotFilter)
                    {
                        predicate = ((NotFilter)filter).Filter;
                    }
                    else
                    {
                        predicate = filter;
                    }
                    fileNameConditions.Add(string.Format((filter is NotFilter) ? "not({0})" : "{0}", predicate.ToAql(false)));
                }
            }

            // Conditions are joined with semicolons, so two filters give "a;b", and no filters
            // give an empty string rather than null.
            string fileNameFilterAql = string.Join(";", fileNameConditions);

            // Null or empty maps to -1 (all); "Succeeded" or "Failed" in any letter case maps to 1
            // or 0; any other text also maps to -1 instead of failing.
            int eventLevel = string.IsNullOrEmpty(this.EventLevel) ? RESULT_ALL : this.EventLevel.Equals(EVENT_LEVEL_SUCCEEDED, StringComparison.OrdinalIgnoreCase) ? RESULT_SUCCEEDED : (this.EventLevel.Equals(EVENT_LEVEL_FAILED, StringComparison.OrdinalIgnoreCase) ? RESULT_FAILED : RESULT_ALL);

            OutputFactory factory = new FileMonitorReportTargetType();

            // Because Run is an iterator, the stored procedure is not called until the caller
            // starts enumerating, and each row is reformatted just before it is yielded.
            foreach (QueryRun.Output queryOutput in FileMonitorReportEventGet.Execute(this.Connection.ConnectionString, new FileMonitorReportEventGet.Input(this.User, this.Machine, this.RunAsUser, timerangeWhereClause, fileNameFilterAql, accessTypeCondition, eventLevel, auditDatabaseId)))
            {
                // Raw columns must be turned into display strings before Parse, since the factory
                // reads the target values that this call sets.
                this.ReconstructOutput(queryOutput);

                Output output = factory.Parse(queryOutput);
                yield return output;
            }
        }

        /// <summary>
        /// Reconstruct the output values.
        /// </summary>
        /// <param name="queryOutput">Query output.</param>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object fileAccessTypeValue;

            queryOutput.TryGetValue(Tables.SyscallFilemon.file_access_type, out fileAccessTypeValue);

            // A missing column or a database null leaves a non-int value, in which case the access
            // type column is set to an empty string so every row still has the value.
            if (fileAccessTypeValue is int)
            {
                int accessType = (int)fileAccessTypeValue;
                queryOutput.SetValue(FileMonitorReportTargetType.TargetEnum.FileAccessType, GetAccessTypeString((FileAccessType)accessType));
            }
            else
            {
                queryOutput.SetValue(FileMonitorReportTargetType.TargetEnum.FileAccessType, string.Empty);
            }

            object succeedValue;

            queryOutput.TryGetValue(Tables.SyscallFilemon.succeed, out succeedValue);

            // The succeed flag becomes a localized Succeeded or Failed label; anything that is not
            // a bool, including a missing value, gives an empty label.
            if (succeedValue is bool)
            {
                queryOutput.SetValue(FileMonitorReportTargetType.TargetEnum.EventLevel, ((bool)succeedValue) ? Resources.ACCESS_STATUS_SUCCEEDED : Resources.ACCESS_STATUS_FAILED);
            }
            else
            {
                queryOutput.SetValue(FileMonitorReportTargetType.TargetEnum.EventLevel, string.Empty);
            }

            object errorValue;

            queryOutput.TryGetValue(Tables.SyscallFilemon.errorno, out errorValue);

            // The error number is shown through the POSIX error message table; a non-int value
            // such as a database null gives an empty message.
            if (errorValue is int)
            {
                int errorCode = (int)errorValue;
                queryOutput.SetValue(FileMonitorReportTargetType.TargetEnum.ErrorMessage, PosixError.GetMessage(errorCode));
            }
            else
            {
                queryOutput.SetValue(FileMonitorReportTargetType.TargetEnum.ErrorMessage, string.Empty);
            }
        }
    }
}
