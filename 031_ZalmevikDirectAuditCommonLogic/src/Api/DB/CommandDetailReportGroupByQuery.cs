/*
 * Runs a command-detail report grouped by user and lets a caller drill into one group. Run reduces
 * the time filter, the command filters and the event level to plain arguments, sends them with the
 * audit database id to the gateway group-by query, and parses each returned row into a group
 * output. GetNextLevelQuery then builds a CommandDetailReportQuery for the chosen group's user. It
 * passes on the same machine, run-as user, event level, AQL text and filter objects. Filters are
 * set as properties after construction, and a null one adds nothing.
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
    public class CommandDetailReportGroupByQuery : QueryBase
    {
        public CommandDetailReportGroupByQuery(Connection connection, string name, string description, string user, string machine, string runAsUser, string eventLevel, TypeOfGroupBy typeOfGroupBy)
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
            // A new AqlCommand is parsed from a fixed string on every read, and it does not
            // reflect the Aql property.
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
        /// Each property from the user-group factory becomes a common property once, because the
        /// dictionary folds repeats into one key. The counts are kept but never read,
        /// uncommonProperties stays empty and iPhase has no effect.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();
            var commonPropertieDic = new Dictionary<Property, int>();
            foreach (Property property in new CommandDetailReportUserGroupFactory().Properties)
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
            // Run is an iterator, so this clause building and the query itself happen only when
            // the caller starts enumerating.
            var filter = TimeFilter == null ? string.Empty : TimeFilter.GetWhereClause();
            var commandFilterClause = new List<string>();
            if (CommandFilters != null)
            {
                foreach (var commandFilter in CommandFilters)
                {
                    // A NotFilter contributes its inner predicate wrapped in not(...), so the
                    // negation is carried into the clause.
                    var predicate = commandFilter is NotFilter ? ((NotFilter)commandFilter).Filter : (Predicate)commandFilter;
                    commandFilterClause.Add(string.Format(commandFilter is NotFilter ? "not({0} {1})" : "{0} {1}", "command", predicate.ToAql(false)));
                }
            }
            // Clauses are joined with semicolons. A plain filter followed by a NotFilter, with AQL
            // text A and B, yields "command A;not(command B)". No filters give an empty string.
            var combinedCommandFilterClause = string.Join(";", commandFilterClause);

            // The event level maps to a result code. Null or empty gives -1, "Succeeded" in any
            // letter case gives 1, "Failed" gives 0, and any other text falls back to -1.
            var evt = (string.IsNullOrEmpty(EventLevel)) ? -1 : EventLevel.Equals("Succeeded", StringComparison.OrdinalIgnoreCase) ? 1 : EventLevel.Equals("Failed", StringComparison.OrdinalIgnoreCase) ? 0 : -1;

            var userGroupFactory = new CommandDetailReportUserGroupFactory();
            // The grouping sent is always TypeOfGroupBy.User, whatever GroupBy holds, and
            // GetNextLevelQuery reads a user name from each group to match.
            foreach (QueryRun.Output output in GroupByCommandDetailReportQuery.Execute
                (Connection.ConnectionString,
                    new GroupByCommandDetailReportQuery.Input(User, Machine, RunAsUser, filter, combinedCommandFilterClause, evt, TypeOfGroupBy.User.ToString(), auditDatabaseId)))
            {
                // One factory instance, created above, parses every row of this run.
                Output group = userGroupFactory.Parse(output);
                yield return group;
            }
        }

        public override QueryBase GetNextLevelQuery(Output groupOutput)
        {
            // The as cast gives null when the value is not a string. That value then serves as
            // both the new query's name and its User filter, with an empty description.
            var userName = groupOutput[CommandDetailReportUserGroupFactory.UserName] as string;
            // The new query is handed the same filter instances rather than copies, so changing a
            // list afterwards affects both queries.
            return new CommandDetailReportQuery(Connection, userName, string.Empty, userName, Machine, RunAsUser, EventLevel)
                {
                    Aql = Aql,
                    TimeFilter = TimeFilter,
                    CommandFilters = CommandFilters
                };
        }
    }
}
