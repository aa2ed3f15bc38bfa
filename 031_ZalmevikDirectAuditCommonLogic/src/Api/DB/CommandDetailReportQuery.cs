extern alias gateway;
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Represents a query that reports the "Command Detail" events that are present in a single database.
    /// </summary>
    public class CommandDetailReportQuery : QueryBase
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
        /// Initializes a new instance of the <see cref="CommandDetailReportQuery"/> class.
        /// </summary>
        /// <param name="connection">The connection used to connect to the SQL server.</param>
        /// <param name="name">The name of the query (this is not saved as part of the query, it is only used for labeling in console output).</param>
        /// <param name="description">The description of the query (this is not saved as part of the query, it is only used for labeling in console output).</param>
        /// <param name="user">The user's name.</param>
        /// <param name="machine">The machine's name.</param>
        /// <param name="runAsUser">The run as user's name.</param>
        /// <param name="eventLevel">Event succeeded or failed.</param>
        public CommandDetailReportQuery(Connection connection, string name, string description, string user, string machine, string runAsUser, string eventLevel)
            : base(connection)
        {
            // Only the name and description are logged; the filter values are not written to the
            // log here.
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
        /// Gets or sets the command filters.
        /// </summary>
        public List<Filter> CommandFilters { get; set; }

        /// <summary>
        /// Gets or sets the fail status.
        /// </summary>
        public string EventLevel { get; set; }

        /// <summary>
        /// Gets or sets the related session id
        /// </summary>
        public string SessionId { get; set; }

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
            // ends up as common and the uncommon list always stays empty.
            foreach (Property prop in (new CommandDetailReportTargetType()).Properties)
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
            string timerangeWhereClause = (this.TimeFilter != null) ? this.TimeFilter.GetWhereClause() : string.Empty;

            // string match filter in Session-Browser.
            List<string> commandConditions = new List<string>();
            if (this.CommandFilters != null)
            {
                foreach (Filter filter in this.CommandFilters)
                {
                    Predicate predicate;
                    // A NotFilter is unwrapped and its inner predicate used; the negation is
                    // carried into the condition string as not(...).
                    if (filter is NotFilter)
                    {
                        predicate = ((NotFilter)filter).Filter;
                    }
                    else
                    {
                        predicate = filter;
                    }
                    // Each condition is prefixed with the column name, so a predicate rendered as
                    // "like 'ls'" is sent as "command like 'ls'", or "not(command like 'ls')".
                    commandConditions.Add(string.Format((filter is NotFilter) ? "not({0} {1})" : "{0} {1}", "command", predicate.ToAql(false)));
                }
            }

            // Conditions are joined with semicolons; no filters give an empty string rather than
            // null.
            string commandFilterAql = string.Join(";", commandConditions);

            // Null or empty maps to -1 (all); "Succeeded" or "Failed" in any letter case maps to 1
            // or 0; any other text also maps to -1.
            int eventLevel = string.IsNullOrEmpty(this.EventLevel) ? RESULT_ALL : this.EventLevel.Equals(EVENT_LEVEL_SUCCEEDED, StringComparison.OrdinalIgnoreCase) ? RESULT_SUCCEEDED : (this.EventLevel.Equals(EVENT_LEVEL_FAILED, StringComparison.OrdinalIgnoreCase) ? RESULT_FAILED : RESULT_ALL);

            OutputFactory factory = new CommandDetailReportTargetType();

            // Deferred like any iterator: the stored procedure runs only when the caller
            // enumerates the result.
            foreach (QueryRun.Output queryOutput in CommandDetailReportEventGet.Execute(this.Connection.ConnectionString, new CommandDetailReportEventGet.Input(
                // Session id should not be null
                SessionId == null ? string.Empty : SessionId, this.User, this.Machine, this.RunAsUser, timerangeWhereClause, commandFilterAql, eventLevel, auditDatabaseId)))
            {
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
            object commandLevelValue;

            queryOutput.TryGetValue(CommandDetailReportEventGet.Cte.CommandLevel, out commandLevelValue);

            // When the command level is missing or not an int, the execute string is left exactly
            // as the database returned it, with no indentation.
            if (commandLevelValue is int)
            {
                object execStringValue;
                queryOutput.TryGetValue(Tables.SyscallCommand.command, out execStringValue);

                string executeString = execStringValue is string ? execStringValue as string : string.Empty;
                int commandLevel = (int)commandLevelValue;
                // Each nesting level adds five leading spaces; "ls" at level 2 becomes 10 spaces
                // followed by "ls", which shows child commands under their parent.
                executeString = executeString.PadLeft(executeString.Length + commandLevel * 5);

                queryOutput.SetValue(CommandDetailReportTargetType.TargetEnum.ExecuteString, executeString);
            }

            object succeedValue;

            queryOutput.TryGetValue(Tables.SyscallCommand.succeed, out succeedValue);

            // Anything that is not a bool, including a missing value, gives an empty status label.
            if (succeedValue is bool)
            {
                queryOutput.SetValue(CommandDetailReportTargetType.TargetEnum.EventLevel, ((bool)succeedValue) ? Properties.Resources.ACCESS_STATUS_SUCCEEDED : Properties.Resources.ACCESS_STATUS_FAILED);
            }
            else
            {
                queryOutput.SetValue(CommandDetailReportTargetType.TargetEnum.EventLevel, string.Empty);
            }

            object errorValue;

            queryOutput.TryGetValue(Tables.SyscallCommand.errorno, out errorValue);

            // A non-int error value, including a database null, gives an empty message instead of
            // a lookup.
            if (errorValue is int)
            {
                int errorCode = (int)errorValue;
                queryOutput.SetValue(CommandDetailReportTargetType.TargetEnum.ErrorMessage, PosixError.GetMessage(errorCode));
            }
            else
            {
                queryOutput.SetValue(CommandDetailReportTargetType.TargetEnum.ErrorMessage, string.Empty);
            }
        }
    }
}
