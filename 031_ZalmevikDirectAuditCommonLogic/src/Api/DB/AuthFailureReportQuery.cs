/*
 * Runs a fixed report of authorization events against one audit database and turns each returned
 * row into a report output. Run builds a where-clause from TimeFilter and calls
 * AuditEventGetEventV2 with both authorization event types and a level of 1. It passes empty
 * strings for user, machine, roles and parameters. For each row, ReconstructOutput fills the event
 * message column before AuthFailReportTargetType parses the row. GetOutputPhaseProperties lists
 * the columns of that same target type, so the declared columns and the parsed rows come from one
 * source.
 */
extern alias audit;
extern alias gateway;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Zalmevik.Garratia;
using audit::Zalmevik.DirectAudit.AuditDatabase;
using audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using QueryRun = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class AuthFailureReportQuery : QueryBase
    {
        /// <summary>
        /// Two event type names joined by a semicolon, the same separator QueryEvent uses when it
        /// joins its type list; the stored procedure receives them as one string.
        /// </summary>
        private const string AUTHORIZATION_EVENT_TYPES = "Windows Authorization;UNIX Authorization";

        /// <summary>
        /// Starts true, so a new instance counts as predefined until a caller sets IsPredefined;
        /// unlike QueryEvent, IsEditable here does not look at this flag.
        /// </summary>
        private bool m_isPredefined = true;

        public AuthFailureReportQuery(Connection connection, string name, string description, Filter filter, string aqlString)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);

            Name = name;
            Description = description;
            TimeFilter = filter;
            Aql = aqlString;
        }

        public Filter TimeFilter { get; set; }

        public bool ExactSearch { get; set; }

        public override AqlCommand AqlCommand
        {
            get
            {
                // Parsed anew from a fixed string on every get, so it does not depend on the Aql
                // value set in the constructor.
                return AqlCommand.Parse("1 type=wingui, shellui");
            }
        }
        public override string Name { get; set; }

        public override string Description { get; set; }

        public override string Aql { get; set; }

        public override bool AllowModify
        {
            get
            {
                return true;
            }
        }
        public override void Commit()
        {
        }

        public override bool IsEditable
        {
            get
            {
                return true;
            }
        }

        public override bool SupportVersion1Database
        {
            get { return false; }
        }

        public bool IsPredefined
        {
            get { return m_isPredefined; }
            set { m_isPredefined = value; }
        }

        /// <summary>
        /// Each distinct property of AuthFailReportTargetType goes into commonProperties once,
        /// because the dictionary keys collapse repeats; uncommonProperties is always returned
        /// empty whatever iPhase is.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            var propCountMap = new Dictionary<Property, int>();

            var expectedPropertySource = new AuthFailReportTargetType();

            foreach (Property prop in expectedPropertySource.Properties)
            {
                int count;
                if (propCountMap.TryGetValue(prop, out count))
                {
                    propCountMap[prop] = count + 1;
                }
                else
                {
                    propCountMap.Add(prop, 1);
                }
            }

            foreach (var kvp in propCountMap)
            {
                commonProperties.Add(kvp.Key);
            }
        }

        /// <summary>
        /// As an iterator, Run does no work until the caller starts enumerating, so the stored
        /// procedure call and any error from it surface on the first MoveNext. Without a TimeFilter
        /// the where-clause is an empty string.
        /// </summary>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            string whereClause = TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty;
            var queryOutputFactory = new AuthFailReportTargetType();

            var queryEvent = AuditEventGetEventV2.Execute(Connection.ConnectionString,
                                                    new AuditEventGetEventV2.Input(string.Empty, string.Empty, whereClause,
                                                                                   AUTHORIZATION_EVENT_TYPES, 1,
                                                                                   string.Empty, string.Empty, auditDatabaseId, ExactSearch));
            
            foreach (QueryRun.Output queryOutput in queryEvent)
            {
                ReconstructOutput(queryOutput);
                Output output = queryOutputFactory.Parse(queryOutput);
                yield return output;
            }
        }

        /// <summary>
        /// Sets EventMsg on every row. The Text and EventLog columns go to
        /// AuditTrailFormat.StoredProcedure, event log first, and a null or empty result is stored
        /// as an empty string, so the column is always set before Parse.
        /// </summary>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object obj;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent.Text, out obj);
            var text = obj as String;

            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditEventStrings.EventLog, out obj);
            var eventLog = obj as String;

            String shortMessage = AuditTrailFormat.StoredProcedure(eventLog, text);
            if (!String.IsNullOrEmpty(shortMessage))
            {
                queryOutput.SetValue(AuthFailReportTargetType.AuthFailReportEnum.EventMsg, shortMessage);
            }
            else
            {
                queryOutput.SetValue(AuthFailReportTargetType.AuthFailReportEnum.EventMsg, string.Empty);
            }
        }
    }

}
