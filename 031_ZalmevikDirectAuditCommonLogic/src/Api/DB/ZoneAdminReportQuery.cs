extern alias audit;
extern alias gateway;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    using Zalmevik.Garratia;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using audit::Zalmevik.DirectAudit.AuditDatabase;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;

    /// <summary>
    /// Report of zone administration events. Each row's event text template is filled from its
    /// comma-separated parameter value.
    /// </summary>
    public class ZoneAdminReportQuery : QueryBase
    {
        /// <summary>
        /// Only one group today. It is still split on ';' below so more groups can be listed the
        /// same way.
        /// </summary>
        private const String ZONE_ADMIN_EVENT_TYPES = "Zone Administration";
        private Database[] m_databases;

        // predefined query.
        private Boolean m_isPredefined = true;

        /// <summary>
        /// Rebuilt on each Run. It holds the zone administration group only when some database
        /// reports it.
        /// </summary>
        private List<String> m_eventTypes = new List<String>();
        
        /// <summary>
        /// default 
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="user"></param>
        /// <param name="machine"></param>
        public ZoneAdminReportQuery(Connection connection, String name, String description, String user, String machine)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);
            // query means.
            Name = name;
            Description = description;
            // condition settings.
            User = user;
            Machine = machine;
        }

        /// <summary>
        /// user filter.
        /// </summary>
        public String User { get; set; }

        /// <summary>
        /// machine[computer] filter.
        /// </summary>
        public String Machine { get; set; }

        /// <summary>
        /// time filter
        /// </summary>
        public Filter TimeFilter { get; set; }

        /// <summary>
        /// whether exact search or not
        /// </summary>
        public bool ExactSearch { get; set; }
        
        /// <summary>
        /// the aql command.
        /// </summary>
        public override AqlCommand AqlCommand
        {
            get
            {
                return AqlCommand.Parse("1 type=wingui");
            }
        }

        /// <summary>
        /// get/set
        /// </summary>
        public override String Name { get; set; }

        /// <summary>
        /// get/set
        /// </summary>
        public override String Description { get; set; }

        /// <summary>
        /// get/set
        /// </summary>
        public override String Aql { get; set; }

        /// <summary>
        /// get/set
        /// </summary>
        public override Boolean AllowModify
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// commit changed.
        /// </summary>
        public override void Commit()
        {
        }

        /// <summary>
        /// get/set
        /// </summary>
        public override Boolean IsEditable
        {
            get
            {
                // we can only update the query except some predefined Name and Description because the relationship between query.Name and SQL server tables [AuditDb.][QueryDefinition].
                return false;
            }
        }

        /// <summary>
        /// get/set
        /// It is old version query (v1) if the property is false
        /// </summary>
        public override Boolean SupportVersion1Database
        {
            get
            {
                return false; // only support report version2
            }
        }

        /// <summary>
        /// a new condition to determine if it's predefined query when create,
        /// if it is predefined, the name and description will be localized text,
        /// or else, means it's saved query, only its owner can change its name and description
        /// </summary>
        public Boolean IsPredefined
        {
            get
            {
                return m_isPredefined;
            }
            set
            {
                m_isPredefined = value;
            }
        }

        /// <summary>
        /// get query properties : 
        /// </summary>
        /// <param name="iPhase"></param>
        /// <param name="commonProperties"></param>
        /// <param name="uncommonProperties"></param>
        public override void GetOutputPhaseProperties(Int32 iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>(); // there are no common properties, so leave uncommonProperties empty
            // ZoneAdminReportTargetType
            System.Collections.Generic.Dictionary<Property, Int32> statistics = new Dictionary<Property, Int32>();
            // Each distinct property of the target type is added once to commonProperties.
            // uncommonProperties always stays empty.
            foreach (Property property in ((OutputFactory)new ZoneAdminReportTargetType()).Properties)
            {
                Int32 count;
                if (statistics.TryGetValue(property, out count))
                {
                    statistics[property] = count + 1;
                }
                else
                {
                    statistics.Add(property, 1);
                }
            }
            foreach (System.Collections.Generic.KeyValuePair<Property, Int32> pair in statistics)
            {
                commonProperties.Add(pair.Key);
            }
        }

        private void PrepareQueryData()
        {
            AuditStoreDatabasesHelper asdh = new AuditStoreDatabasesHelper(this.Connection);
            
            // We are going to use one query for all anlaytic servers in one es. 
            m_databases = asdh.GetAuditStoreDatabases2(true);
            m_eventTypes.Clear();

            List<string> serverEvents = AuditEventMetaData.GetAllEventGroups(this.Connection, m_databases, true);

            foreach (string cur in ZONE_ADMIN_EVENT_TYPES.Split(';')) // delimitied by ';'
            {
                if (serverEvents.Contains(cur) && !m_eventTypes.Contains(cur))
                {
                    m_eventTypes.Add(cur);
                }
            }
        }

        /// <summary>
        /// run audit report query.
        /// </summary>
        /// <param name="auditDatabaseId">database comes from AuditStoreDataSource.</param>
        /// <param name="expandedGroups"></param>
        /// <param name="isAuditRoleQuery"></param>
        /// <returns></returns>
        public override IEnumerable<Output> Run(Int32 auditDatabaseId, IList<Group> expandedGroups, Boolean isAuditRoleQuery)
        {
            // A null TimeFilter sends an empty where clause, so the stored procedure gets no time
            // restriction.
            string timefilter = (TimeFilter != null) ? TimeFilter.GetWhereClause() : string.Empty;

            // the output format.
            OutputFactory outputFactory = new ZoneAdminReportTargetType();

            // we call stored procedure to query database.
            PrepareQueryData();

            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> spOutput =
                AuditEventGetEventV2.Execute(
                    this.Connection.ConnectionString,
                    new AuditEventGetEventV2.Input(this.User, this.Machine, timefilter,
                        string.Join(";", this.m_eventTypes.ToArray()), (short)-1, string.Empty, string.Empty, auditDatabaseId, this.ExactSearch));

            // if we get event data, we then reconstruct the output to display data directly.
            foreach (GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput in spOutput)
            {
                this.ReconstructOutput(queryOutput);
                // DisplayData calculator
                GatewayDatabase.Query.Output output = outputFactory.Parse(queryOutput);
                // return the display data
                yield return output;
            }
        }

        private void ReconstructOutput(GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            // raw data.
            object desktopName, eventText;

            queryOutput.TryGetValue(GatewayDatabase.Tables.AuditTrailEvent.TaskParameterValue, out desktopName);
            queryOutput.TryGetValue(GatewayDatabase.Tables.AuditEventStrings.TaskText, out eventText);

            string desktopNameStr = desktopName as string;
            string eventTextFormat = eventText as string;

            // A null parameter value is split as an empty string, so the row is still rendered.
            string[] dnSplit = (desktopNameStr ?? string.Empty).Split(',');

            try
            {
                // Example: template "{0} changed {1}" with value "z1,u2" gives "z1 changed u2". A
                // template with more placeholders than pieces raises FormatException and the text
                // becomes empty.
                queryOutput.SetValue(ZoneAdminReportTargetType.TargetEnum.TaskParameterValue, string.Format(eventTextFormat, dnSplit));
            }
            catch (FormatException ex)
            {
                Log.Error(ex.Message);
                queryOutput.SetValue(ZoneAdminReportTargetType.TargetEnum.TaskParameterValue, string.Empty);
            }
        }
    }
}
