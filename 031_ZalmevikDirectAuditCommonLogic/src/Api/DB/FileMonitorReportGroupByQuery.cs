/*
 * Runs a file-monitor report grouped by user and supports drilling into a single group. Run
 * reduces the time filter, the file name filters, the access type filter and the event level to
 * plain arguments. It passes them with the audit database id to the gateway group-by query and
 * parses each row into a group output. GetNextLevelQuery then builds a FileMonitorReportQuery for
 * the chosen group's user, passing on machine, run-as user, event level, AQL text and every filter
 * object.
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
    public class FileMonitorReportGroupByQuery : QueryBase
    {
        public FileMonitorReportGroupByQuery(Connection connection, string name, string description, string user, string machine, string runAsUser, string eventLevel, TypeOfGroupBy typeOfGroupBy)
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
        public List<Filter> FileNameFilters { get; set; }
        public Filter AccessTypeFilter { get; set; }
        public string EventLevel { get; set; }           

        public override AqlCommand AqlCommand
        {
            // Parsed afresh from a fixed string on each read, independent of the Aql property.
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
        /// Each distinct property of the user-group factory is returned as common, since duplicates
        /// fold into one dictionary key. The tally is never read, uncommonProperties is always
        /// empty and iPhase is ignored.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();
            var commonPropertieDic = new Dictionary<Property, int>();
            foreach (Property property in new FileMonitorReportUserGroupFactory().Properties)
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
            // Nothing here runs until the returned sequence is enumerated, because Run is an
            // iterator. A null TimeFilter gives an empty time clause.
            var filter = TimeFilter == null ? string.Empty : TimeFilter.GetWhereClause();
            // The access type filter is cast straight to Predicate, so any other Filter type
            // throws here. Null sends an empty clause.
            var accessTypeFilterClause = AccessTypeFilter == null ? string.Empty : ((Predicate)AccessTypeFilter).ToAql(false);
            var fileNameFilterClause = new List<string>();
            if (FileNameFilters != null)
            {
                foreach (var fileNameFilter in FileNameFilters)
                {
                    // A NotFilter is reduced to its inner predicate; the negation is kept as
                    // not(...) around the clause text.
                    var predicate = fileNameFilter is NotFilter ? ((NotFilter)fileNameFilter).Filter : (Predicate)fileNameFilter;
                    // Unlike the command reports, no field name is put in front; the clause is the
                    // predicate's AQL alone or wrapped in not(...).
                    fileNameFilterClause.Add(string.Format(fileNameFilter is NotFilter ? "not({0})" : "{0}", predicate.ToAql(false)));
                }
            }
            // Joined with semicolons: a plain filter and a NotFilter with AQL text A and B give
            // "A;not(B)", and no filters give an empty string.
            var combinedFileNameFilterClause = string.Join(";", fileNameFilterClause);

            // A null or empty level gives -1, "Succeeded" ignoring case gives 1, "Failed" gives 0,
            // and any other text gives -1.
            var evt = (string.IsNullOrEmpty(EventLevel)) ? -1 : EventLevel.Equals("Succeeded", StringComparison.OrdinalIgnoreCase) ? 1 : EventLevel.Equals("Failed", StringComparison.OrdinalIgnoreCase) ? 0 : -1;

            var userGroupFactory = new FileMonitorReportUserGroupFactory();
            // Grouping is always sent as User regardless of GroupBy, which matches the user name
            // read back in GetNextLevelQuery.
            foreach (QueryRun.Output output in GroupByFileMonitorReportQuery.Execute
                (Connection.ConnectionString,
                    new GroupByFileMonitorReportQuery.Input(User, Machine, RunAsUser, filter, combinedFileNameFilterClause, accessTypeFilterClause, evt, TypeOfGroupBy.User.ToString(), auditDatabaseId)))
            {
                // A single factory created before the loop parses every returned row.
                Output group = userGroupFactory.Parse(output);
                yield return group;
            }
        }

        public override QueryBase GetNextLevelQuery(Output groupOutput)
        {
            // The as cast yields null when the value is not a string. The name is then used as
            // both the query name and its User, with an empty description.
            var userName = groupOutput[FileMonitorReportUserGroupFactory.UserName] as string;
            // Filter objects, including both filter lists, are shared by reference with the new
            // query, not copied.
            return new FileMonitorReportQuery(Connection, userName, string.Empty, userName, Machine, RunAsUser, EventLevel)
                {
                    Aql = Aql,
                    TimeFilter = TimeFilter,
                    FileNameFilters = FileNameFilters,
                    AccessTypeFilter = AccessTypeFilter
                };
        }
    }
}
