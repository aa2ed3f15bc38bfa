/*
 * Fetches individual monitored-command events for a user, machine and run-as user, one level below
 * the group-by report. Run builds a time clause, semicolon-joined command clauses and a result
 * code, then calls the gateway event query. For each row, ReconstructOutput rewrites the Event and
 * Error entries before MonitoredCommandReportTargetType parses the row. Unlike the group-by
 * queries that create it, it reports AllowModify and IsEditable as false.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.Logic.Properties;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class MonitoredCommandReportQuery : QueryBase
    {
        /// <summary>
        /// Run compares EventLevel against these texts, ignoring case.
        /// </summary>
        public const string EVENT_LEVEL_SUCCEEDED = "Succeeded";
        public const string EVENT_LEVEL_FAILED = "Failed";

        //event mask
        internal const int RESULT_ALL = -1;
        /// <summary>
        /// The result codes are sent as the event argument. RESULT_ALL is used when no level is
        /// given or the text matches neither constant.
        /// </summary>
        internal const int RESULT_SUCCEEDED = 1;
        internal const int RESULT_FAILED = 0;

        public MonitoredCommandReportQuery(Connection connection, string name, string description, string user, string machine, string runAsUser, string eventLevel)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);
            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            RunAsUser = runAsUser;
            EventLevel = eventLevel;
        }

        public string User { get; set; }
        public string Machine { get; set; }
        public string RunAsUser { get; set; }
        public Filter TimeFilter { get; set; }
        public List<Filter> CommandFilters { get; set; }
        public string EventLevel { get; set; }

        public override AqlCommand AqlCommand
        {
            get { return AqlCommand.Parse("1 type=shellui"); }
        }

        public override string Name { get; set; }
        public override string Description { get; set; }
        public override string Aql { get; set; }

        public override bool AllowModify
        {
            // False here, while the group-by queries leading to this one return true.
            get { return false; }
        }

        public override void Commit()
        {
        }

        public override bool IsEditable
        {
            get { return false; }
        }

        public override bool SupportVersion1Database
        {
            get { return false; }
        }

        /// <summary>
        /// Properties come from MonitoredCommandReportTargetType, and duplicates collapse into one
        /// entry. The count per property is never used, uncommonProperties stays empty and iPhase
        /// is ignored.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();
            var commonPropertieDic = new Dictionary<Property, int>();
            foreach (Property property in new MonitoredCommandReportTargetType().Properties)
            {
                int count;
                if (commonPropertieDic.TryGetValue(property, out count))
                {
                    commonPropertieDic[property] = ++count;
                }
                else
                {
                    commonPropertieDic.Add(property, 1);
                }
            }

            foreach (KeyValuePair<Property, int> commonProperty in commonPropertieDic)
            {
                commonProperties.Add(commonProperty.Key);
            }
        }

        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery, bool displayTotalLogonTime = false)
        {
            // Run is an iterator, so the filters are read and the query runs only when the result
            // is enumerated. A null TimeFilter gives an empty clause.
            var filter = TimeFilter == null ? string.Empty : TimeFilter.GetWhereClause();
            var commandFilterClause = new List<string>();
            if (CommandFilters != null)
            {
                foreach (var commandFilter in CommandFilters)
                {
                    // A NotFilter is reduced to its inner predicate, and the exclusion is sent as
                    // not(...).
                    var predicate = commandFilter is NotFilter ? ((NotFilter)commandFilter).Filter : (Predicate)commandFilter;
                    commandFilterClause.Add(string.Format(commandFilter is NotFilter ? "not({0} {1})" : "{0} {1}", "command", predicate.ToAql(false)));
                }
            }
            // A plain filter and a NotFilter with AQL text A and B join to "command A;not(command
            // B)". Without filters the string is empty.
            var combinedCommandFilterClause = string.Join(";", commandFilterClause);

            // For example, "failed" gives RESULT_FAILED (0), "SUCCEEDED" gives RESULT_SUCCEEDED
            // (1), and "Any" or an empty level gives RESULT_ALL (-1).
            var evt = (string.IsNullOrEmpty(EventLevel)) ? RESULT_ALL :
                EventLevel.Equals(EVENT_LEVEL_SUCCEEDED, StringComparison.OrdinalIgnoreCase) ?
                RESULT_SUCCEEDED :
                EventLevel.Equals(EVENT_LEVEL_FAILED, StringComparison.OrdinalIgnoreCase) ? 
                RESULT_FAILED : RESULT_ALL;

            OutputFactory eventOutput = new MonitoredCommandReportTargetType();
            // Unlike the group-by queries, no grouping argument is passed, and each returned row
            // becomes one event output.
            foreach (QueryRun.Output output in MonitoredCommandReportEventGet.Execute
                (Connection.ConnectionString,
                    new MonitoredCommandReportEventGet.Input(User, Machine, RunAsUser, filter, combinedCommandFilterClause, evt, auditDatabaseId)))
            {
                // ReconstructOutput must run before Parse so that the parsed output carries the
                // rewritten Event and Error values, which are set on this same row object.
                ReconstructOutput(output);
                yield return eventOutput.Parse(output);
            }
        }

        /// <summary>
        /// Turns the raw Succeeded and Errno values of a row into display text. Both the Event and
        /// Error entries are set on every path, so the parser always finds them.
        /// </summary>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object succeeded;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallCommand.Succeeded, out succeeded);
            // A bool Succeeded becomes the succeeded or failed resource text. Any non-bool value,
            // null included, leaves Event empty.
            if (succeeded is bool)
            {
                bool evt = (bool)succeeded;
                queryOutput.SetValue(MonitoredCommandReportTargetType.TargetEnum.Event, evt ? Resources.ACCESS_STATUS_SUCCEEDED : Resources.ACCESS_STATUS_FAILED);
            }
            else
            {
                queryOutput.SetValue(MonitoredCommandReportTargetType.TargetEnum.Event, string.Empty);
            }

            object errno;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallCommand.Errno, out errno);
            // An int errno is converted to its POSIX error message by PosixError.GetMessage. Any
            // other value gives an empty Error entry.
            if (errno is int)
            {
                int error = (int)errno;
                queryOutput.SetValue(MonitoredCommandReportTargetType.TargetEnum.Error, PosixError.GetMessage(error));
            }
            else
            {
                queryOutput.SetValue(MonitoredCommandReportTargetType.TargetEnum.Error, string.Empty);
            }
        }
    }
}
