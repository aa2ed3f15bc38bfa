/*
 * Runs a user-configurable audit event query against one audit database. Run first calls
 * PrepareQueryData, which loads the audit store databases and rebuilds a distinct list of event
 * types from the semicolon-separated EventTypes string. It then passes user, machine, the time
 * where-clause, the joined types, the converted level, roles and parameters to
 * AuditEventGetEventV2. ReconstructOutput adds a short description and a success column to each
 * row before TargetEventType parses it. Editability follows IsPredefined, which starts false here.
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
    public class QueryEvent : QueryBase
    {
        /// <summary>
        /// Defaults to false, unlike the fixed report queries, so IsEditable is true until a caller
        /// marks the query predefined.
        /// </summary>
        private bool m_isPredefined;
        private Database[] m_databases;
        /// <summary>
        /// Rebuilt on every Run by PrepareQueryData and joined back into one semicolon-separated
        /// string for the stored procedure.
        /// </summary>
        private List<string> m_eventTypes = new List<string>();

        public QueryEvent(Connection connection, string name, string description, string user, string machine, string eventTypes, 
            string eventLevel, string eventRole, string eventParams)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);

            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            EventTypes = eventTypes;
            EventLevel = eventLevel;
            EventRoles = eventRole;
            EventParams = eventParams;
        }

        public string User { get; set; }

        public string Machine { get; set; }

        public string EventTypes { get; set; }

        public string EventLevel { get; set; }

        public string EventRoles { get; set; }

        public string EventParams { get; set; }

        public Filter TimeFilter { get; set; }

        public bool ExactSearch { get; set; }

        public override AqlCommand AqlCommand
        { 
            get 
            {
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
                return !IsPredefined;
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
        /// Same column listing as the other report queries, built from TargetEventType: each
        /// distinct property goes to commonProperties once and uncommonProperties stays empty.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            var propCountMap = new Dictionary<Property, int>();

            var expectedPropertySource = new TargetEventType();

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
        /// GetAuditStoreDatabases2(true) leaves out version 1 databases. Clearing m_eventTypes
        /// first keeps a second Run from appending the same types again. Empty entries and repeats
        /// are dropped with case-sensitive matching, so "Login;;Logout;Login" becomes "Login" and
        /// "Logout", which Run joins as "Login;Logout".
        /// </summary>
        void PrepareQueryData()
        {
            var adbHelper = new AuditStoreDatabasesHelper(Connection);
            m_databases = adbHelper.GetAuditStoreDatabases2(true);

            m_eventTypes.Clear();

            if (!string.IsNullOrEmpty(EventTypes))
            {
                string [] eventGroups = EventTypes.Split(';');
                foreach (string group in eventGroups)
                {
                    Log.Verbose("EventGroup from query definition: {0}", group);
                    if (!string.IsNullOrEmpty(group) && !m_eventTypes.Contains(group))
                        m_eventTypes.Add(group);

                }
            }
        }

        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups,bool isAuditRoleQuery)
        {

            var outputFactory = new TargetEventType();

            // Unlike the other report queries, a missing TimeFilter gives a null where-clause
            // here, not an empty string.
            string whereClause = TimeFilter != null ? TimeFilter.GetWhereClause() : null;

            // Called inside the iterator, so it runs only once enumeration starts, and each
            // enumeration reloads the databases and the type list.
            PrepareQueryData();

            // The placeholder match ignores case, and the property itself is overwritten with an
            // empty string, so the change outlives this run.
            if (!string.IsNullOrEmpty(User) && string.Equals(User, "<All Users>", StringComparison.OrdinalIgnoreCase))
                User = string.Empty;

            if (!string.IsNullOrEmpty(Machine) && string.Equals(Machine, "<All Machines>", StringComparison.OrdinalIgnoreCase))
                Machine = string.Empty;
            
            // EventRoles and EventParams go to the stored procedure unchanged, while the type list
            // is the cleaned one from PrepareQueryData rather than the raw EventTypes string.
            IEnumerable<QueryRun.Output> events = AuditEventGetEventV2.Execute(Connection.ConnectionString,
                      new AuditEventGetEventV2.Input(User, Machine, whereClause, 
                      string.Join(";", m_eventTypes.ToArray()), AuditEventMetaData.ConvertLevel(EventLevel), EventRoles, EventParams,
                          auditDatabaseId, ExactSearch));
                  
            foreach (QueryRun.Output queryOutput in events)
            {
                ReconstructOutput(queryOutput);
                var output = outputFactory.Parse(queryOutput);
                yield return output;
            }
        }


        /// <summary>
        /// The Parameters column, held in text, and the FormatString column, held in eventLog, go
        /// to AuditTrailFormat.StoredProcedure with the format first. Its result becomes TextShort,
        /// and a null or empty result is stored as an empty string.
        /// </summary>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object obj;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent.Parameters, out obj);
            var text = obj as String;

            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditEventStrings.FormatString, out obj);
            var eventLog = obj as String;

            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditEventGroup.Level, out obj);
            var statusCode = obj;

            String shortMessage = AuditTrailFormat.StoredProcedure(eventLog, text);
            if (!String.IsNullOrEmpty(shortMessage))
            {
                queryOutput.SetValue(TargetEventType.EventDescription.TextShort, shortMessage);
            }
            else
            {
                queryOutput.SetValue(TargetEventType.EventDescription.TextShort, string.Empty);
            }

            //now added the access granted success and faield to the event type output column  
            if (null != statusCode)
            {
                try
                {
                    // Success is read from the Level column here, not from StatusCode as in
                    // LoginReportQuery. A level that parses to 0 gives "Succeeded" and any other
                    // integer gives "Failed". A value int.Parse rejects is logged and gives
                    // "Unknown".
                    if (int.Parse(statusCode.ToString()) == 0)
                    {
                        queryOutput.SetValue(TargetEventType.AccessGrantedValue.Text, "Succeeded");
                    }
                    else
                    {
                        queryOutput.SetValue(TargetEventType.AccessGrantedValue.Text, "Failed");
                    }
                }
                catch(Exception ex)
                {
                    Log.Error("Execption: {0}", ex);
                    queryOutput.SetValue(TargetEventType.AccessGrantedValue.Text, "Unknown");
                }
            }
            else 
            {
                //no this column, do not know success or failed. 
                queryOutput.SetValue(TargetEventType.AccessGrantedValue.Text, " - ");
            }
        }
       
    }
}
