/*
 * Runs a fixed login report against one audit database and turns each returned row into a report
 * output. Run turns TimeFilter into a where-clause and maps the "<All Users>" and "<All Machines>"
 * choices to empty strings. It then calls AuditEventGetEventV2 for the login event type at the
 * level converted from EventLevel. ReconstructOutput adds a success column derived from each row's
 * status code before LoginReportTargetType parses the row. GetOutputPhaseProperties lists the
 * columns of the same target type, and the query reports itself as neither editable nor
 * modifiable.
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
    public class LoginReportQuery : QueryBase
    {
        /// <summary>
        /// The single event type name sent as the type filter; being a static field, it is shared
        /// by every instance.
        /// </summary>
        public static string LOGIN_EVENT_TYPES = "Login Event";

        private bool m_isPredefined = true;

        /// <summary>
        /// TimeFilter and ExactSearch are not set here, so they stay null and false until a caller
        /// assigns them; with no TimeFilter, Run passes an empty where-clause.
        /// </summary>
        public LoginReportQuery(Connection connection, string name, string description, string user, string machine, string eventLevel)
            : base(connection)
        {

            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);

            Name = name;
            Description = description;
            User = user;
            Machine = machine;
            EventLevel = eventLevel;
        }

        public string User { get; set; }

        public string Machine { get; set; }

        public string EventLevel { get; set; }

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
                return false;
            }
        }

        public override void Commit()
        {
        }

        public override bool IsEditable
        {
            get
            {
                return false;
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
        /// Each distinct property of LoginReportTargetType is added to commonProperties once, with
        /// repeats collapsed by the dictionary key; uncommonProperties is always empty.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            var propCountMap = new Dictionary<Property, int>();

            var expectedPropertySource = new LoginReportTargetType();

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
        /// The placeholder replacement writes back to the User and Machine properties, so after one
        /// run the instance holds empty strings instead. The match ignores case, so "&lt;all
        /// users&gt;" is cleared too. Nothing here runs until enumeration starts.
        /// </summary>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            string whereClause = TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty;
            var queryOutputFactory = new LoginReportTargetType();

            if (!string.IsNullOrEmpty(User) && string.Equals(User, "<All Users>", StringComparison.OrdinalIgnoreCase))
                User = string.Empty;

            if (!string.IsNullOrEmpty(Machine) && string.Equals(Machine, "<All Machines>", StringComparison.OrdinalIgnoreCase))
                Machine = string.Empty;

            var queryEvent = AuditEventGetEventV2.Execute(Connection.ConnectionString,
                                                    new AuditEventGetEventV2.Input(User, Machine, whereClause,
                                                                                   LOGIN_EVENT_TYPES, AuditEventMetaData.ConvertLevel(EventLevel),
                                                                                   string.Empty, string.Empty, auditDatabaseId, ExactSearch));

            foreach (QueryRun.Output queryOutput in queryEvent)
            {
                ReconstructOutput(queryOutput);
                var output = queryOutputFactory.Parse(queryOutput);
                yield return output;
            }
        }

        /// <summary>
        /// Fills the access-granted column from StatusCode. A value that parses to 0 gives
        /// "Succeeded", and any other integer, such as 5 or -1, gives "Failed". A value int.Parse
        /// rejects is logged and gives "Unknown".
        /// </summary>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object obj;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditEventGroup.StatusCode, out obj);
            var statusCode = obj;

            //now added the access granted success and faield to the event type output column  
            if (null != statusCode)
            {
                try
                {
                    // statusCode is an object, so it is turned into text first; parsing its
                    // ToString handles boxed integers and numeric strings alike.
                    if (int.Parse(statusCode.ToString()) == 0)
                    {
                        queryOutput.SetValue(LoginReportTargetType.AccessGrantedValue.Text, "Succeeded");
                    }
                    else
                    {
                        queryOutput.SetValue(LoginReportTargetType.AccessGrantedValue.Text, "Failed");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Execption: {0}", ex);
                    queryOutput.SetValue(LoginReportTargetType.AccessGrantedValue.Text, "Unknown");
                }
            }
            else
            {
                //no this column, do not know success or failed. 
                queryOutput.SetValue(LoginReportTargetType.AccessGrantedValue.Text, " - ");
            }
        }
    }
}
