/*
 * Runs a monitored-command report grouped by user, with drill-down into one user's events. Run
 * turns the time filter, the command filters and the event level into a where clause, a
 * semicolon-joined clause list and a result code. It sends them with the audit database id to the
 * gateway group-by query and parses each row through the user-group factory. GetNextLevelQuery
 * hands the selected user, together with machine, run-as user, event level, AQL text and the same
 * filter objects, to a MonitoredCommandReportQuery.
 */
extern alias gateway;
using System;
using System.Collections.Generic;
using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Groups;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class MonitoredCommandReportGroupByQuery : QueryBase
    {
        public MonitoredCommandReportGroupByQuery(Connection connection, string name, string description, string user, string machine, string runAsUser, string eventLevel, TypeOfGroupBy typeOfGroupBy)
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
            GroupBy = typeOfGroupBy;
        }

        public string User { get; set; }
        public string Machine { get; set; }
        public string RunAsUser { get; set; }
        public Filter TimeFilter { get; set; }
        public List<Filter> CommandFilters { get; set; }

        public string EventLevel { get; set; }           

        public override AqlCommand AqlCommand
        {
            // Every read parses the same fixed string into a new AqlCommand; setting Aql does not
            // change it.
            get { return AqlCommand.Parse("1 type=shellui"); }
        }

        public override string Name { get; set; }
        public override string Description { get; set; }
        public override string Aql { get; set; }

        public override bool AllowModify
        {
            get { return true; }
        }        

        public override void Commit()
        {
        }

        public override bool IsEditable
        {
            get { return true; }
        }

        public override bool SupportVersion1Database
        {
            get { return false; }
        }

        public Enum GroupBy { get; set; }

        /// <summary>
        /// Properties come from the monitored-command user-group factory, and a property listed
        /// twice is returned once. The per-property count is discarded, no uncommon properties are
        /// produced and iPhase is not consulted.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();
            var commonPropertieDic = new Dictionary<Property, int>();
            foreach (Property property in new MonitoredCommandReportUserGroupFactory().Properties)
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
            // Being an iterator, Run does no work until enumeration begins. Without a TimeFilter
            // the time clause is empty.
            var filter = TimeFilter == null ? string.Empty : TimeFilter.GetWhereClause();
            var commandFilterClause = new List<string>();
            if (CommandFilters != null)
            {
                foreach (var commandFilter in CommandFilters)
                {
                    // A NotFilter is reduced to its inner predicate, and the clause is wrapped in
                    // not(...) so the negation is carried over.
                    var predicate = commandFilter is NotFilter ? ((NotFilter)commandFilter).Filter : (Predicate)commandFilter;
                    // Each clause reads "command X", or "not(command X)" for a NotFilter, where X
                    // is the inner predicate's AQL.
                    commandFilterClause.Add(string.Format(commandFilter is NotFilter ? "not({0} {1})" : "{0} {1}", "command", predicate.ToAql(false)));
                }
            }
            // Two filters, the second negated, with AQL text A and B, combine to "command
            // A;not(command B)". A null or empty list gives an empty string.
            var combinedCommandFilterClause = string.Join(";", commandFilterClause);

            // Same codes as MonitoredCommandReportQuery: 1 for "Succeeded" and 0 for "Failed",
            // both compared ignoring case. Null, empty or unrecognised text gives -1.
            var evt = (string.IsNullOrEmpty(EventLevel)) ? -1 : EventLevel.Equals("Succeeded", StringComparison.OrdinalIgnoreCase) ? 1 : EventLevel.Equals("Failed", StringComparison.OrdinalIgnoreCase) ? 0 : -1;

            var userGroupFactory = new MonitoredCommandReportUserGroupFactory();
            // The group-by argument is fixed to TypeOfGroupBy.User rather than taken from GroupBy.
            foreach (QueryRun.Output output in GroupByMonitoredCommandReportQuery.Execute
                (Connection.ConnectionString,
                    new GroupByMonitoredCommandReportQuery.Input(User, Machine, RunAsUser, filter, combinedCommandFilterClause, evt, TypeOfGroupBy.User.ToString(), auditDatabaseId)))
            {
                // The factory created before the loop is reused to parse each returned row.
                Output group = userGroupFactory.Parse(output);
                yield return group;
            }
        }

        public override QueryBase GetNextLevelQuery(Output groupOutput)
        {
            // A value that is not a string becomes null through the as cast. It is used as both
            // name and User of the drill-down query, with an empty description.
            var userName = groupOutput[MonitoredCommandReportUserGroupFactory.UserName] as string;
            // The drill-down query receives the same TimeFilter and CommandFilters objects, so
            // later edits to the list show in both.
            return new MonitoredCommandReportQuery(Connection, userName, string.Empty, userName, Machine, RunAsUser, EventLevel)
                {
                    Aql = Aql,
                    TimeFilter = TimeFilter,
                    CommandFilters = CommandFilters
                };
        }
    }
}
