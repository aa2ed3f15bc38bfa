extern alias audit;
extern alias gateway;
using GatewayDatabase = gateway::Zalmevik.DirectAudit.GatewayDatabase;
namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;

    using Zalmevik.Garratia;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using audit::Zalmevik.DirectAudit.AuditDatabase;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
    using GatewayDatabase.StoredProcedures;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables;


    /// <summary>
    /// report for all privileged activities
    /// It is actually unix shell (su/sudo) and windows privilege elevation
    /// </summary> 
    public class PrivilegedActivityReportQuery : QueryBase
    {
        /// <summary>
        /// es query should not treat unix/win/mac match same 
        /// </summary>
        public static string PRIV_EVENT_TYPES = "UNIX Privilege Elevation;Windows Privilege Elevation";
        /// <summary>
        /// Filled by PrepareQueryData on every Run with the audit store databases that the event
        /// groups are read from.
        /// </summary>
        Database[] m_databases;

        // predefined query.
        private bool m_isPredefined = true;

        /// <summary>
        /// Only the types from PRIV_EVENT_TYPES that some database reports as an event group, with
        /// no duplicates. It is cleared and rebuilt on each Run.
        /// </summary>
        private List<string> m_eventTypes = new List<string>();

        /// <summary>
        /// default 
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="user"></param>
        /// <param name="machine"></param>
        public PrivilegedActivityReportQuery(Connection connection, string name, string description, string user, string machine)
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
        public string User { get; set; }

        /// <summary>
        /// machine[computer] filter.
        /// </summary>
        public string Machine { get; set; }

        /// <summary>
        /// time filter
        /// </summary>
        public Filter TimeFilter { get; set; }

        /// <summary>
        /// time filter for event time in wash event table.
        /// </summary>
        public DateTimePredicate WashEventTimePredicate { get; set; }

        /// <summary>
        /// time filter for event time in audit event table.
        /// </summary>
        public Filter AuditEventTimeFilter { get; set; }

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
                // The AQL text is parsed again on each read, so each caller gets its own
                // AqlCommand.
                return AqlCommand.Parse("1 type=shellui, wingui");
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
        public bool IsPredefined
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
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>(); // there are no common properties, so leave uncommonProperties empty
            // PrivilegedActivityReportTargetType
            System.Collections.Generic.Dictionary<Property, int> statistics = new Dictionary<Property, int>();
            // Each distinct property of the target type is counted once. Only the keys are used,
            // so commonProperties gets the properties without duplicates, in the order the
            // dictionary enumerates them.
            foreach (Property property in ((OutputFactory)new PrivilegedActivityReportTargetType()).Properties)
            {
                int count;
                if (statistics.TryGetValue(property, out count))
                {
                    statistics[property] = count + 1;
                }
                else
                {
                    statistics.Add(property, 1);
                }
            }
            foreach (System.Collections.Generic.KeyValuePair<Property, int> pair in statistics)
            {
                commonProperties.Add(pair.Key);
            }
        }

        private void PrepareQueryData()
        {  
            AuditStoreDatabasesHelper asdh = new AuditStoreDatabasesHelper(this.Connection);

            // We are going to use one query for all anlaytic servers in one es. 
            m_databases = asdh.GetAuditStoreDatabases2(true);
            // Cleared before refilling, so a second Run does not keep types from an earlier one.
            m_eventTypes.Clear();

            // Passing true returns all event groups, not just the visible ones. The list is the
            // shared cache in AuditEventMetaData, so it must only be read here.
            List<string> serverEvents = AuditEventMetaData.GetAllEventGroups(this.Connection, m_databases, true);

            // Example: "UNIX Privilege Elevation;Windows Privilege Elevation" splits into two
            // names. A name that no database reports is dropped, and if both are missing the
            // stored procedure receives an empty type list.
            foreach (string cur in PRIV_EVENT_TYPES.Split(';')) // delimitied by ';'
            {
                if (serverEvents.Contains(cur) && !m_eventTypes.Contains(cur))
                {
                    m_eventTypes.Add(cur);
                }
            }

        }

        /// <summary>
        /// run.
        /// </summary>
        /// <param name="auditDatabaseId">database comes from AuditStoreDataSource.</param>
        /// <param name="expandedGroups"></param>
        /// <param name="isAuditRoleQuery"></param>
        /// <returns></returns>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            string timefilter = (this.TimeFilter != null) ? this.TimeFilter.GetWhereClause() : string.Empty;
            string washeventTimeFilter = string.Empty;
            string auditEventTimeFilter = string.Empty;

            // BigInt is necessary for wash event time
            if (this.TimeFilter != null)
            {
                // WashEventTimePredicate and AuditEventTimeFilter are only read when TimeFilter is
                // set, so both must be assigned whenever TimeFilter is non-null.
                washeventTimeFilter = this.WashEventTimePredicate.GetWhereClauseBigInt();
                auditEventTimeFilter = this.AuditEventTimeFilter.GetWhereClause(); 
            }

            // the output format.
            OutputFactory outputFactory = new PrivilegedActivityReportTargetType();

            // Runs inside the iterator, so the databases and event types are loaded only when the
            // caller starts enumerating, and again on each new enumeration.
            PrepareQueryData();

            // we call stored procedure to query database.
            IEnumerable<GatewayDatabase.StoredProcedures.QueryRun.Output> spOutput =
                PrivilegedActivityReportEventGetV2.Execute(
                    this.Connection.ConnectionString,
                    new PrivilegedActivityReportEventGetV2.Input(User, Machine, washeventTimeFilter, timefilter, auditEventTimeFilter, String.Join(";", this.m_eventTypes.ToArray()), auditDatabaseId));

            // if we get event data, we then reconstruct the output to display data directly.
            foreach (GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput in spOutput)
            {
                // The row must be rewritten before Parse so the display values come from the
                // timestamp and text set here.
                this.ReconstructOutput(queryOutput);
                // DisplayData calculator
                GatewayDatabase.Query.Output output = outputFactory.Parse(queryOutput);
                // return the display data
                yield return output;
            }
        }


        /// <summary>
        /// reconstruct output 
        /// privileged elevation is window privilege + unix privilege event
        /// </summary>
        /// <param name="queryOutput"></param>
        private void ReconstructOutput(GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            // raw data.
            object auditTrailData;
            object washData;
            object qApp;
            object eventTimeData;
            object desktopType;
            object desktopName;

            //Type of task: UnixCommand
            //Event text format: unix commands format
            //Event parameters: UNIX command and command arguments(surrounded with $unix-command$)
            //
            //Type of task: WindowsCommand
            //Event text format: "Windows commands format"
            //Event parameters: Full path to executable, process id as known to the Operating System, Command including arguments, time the event ocurred, Denotes if the column is a performance column, Hash of Message,  Desktop ID running the event.
            //
            //Type of task: window elevation
            //Event text format: "%1 %2 using role '%3' on desktop %4"
            //Event parameters: $desktop-name$, Full path to executable, Role, Desktop type, Desktop ID running the event, event type(Activated=3, Deactivated=4, Created=1).

            string washDataText = string.Empty;

            // The same parameter value is read again into qApp and auditTrailParmaterValue in the
            // branches below.
            queryOutput.TryGetValue(AuditTrailEvent.TaskParameterValue, out auditTrailData);
            queryOutput.TryGetValue(WashEvent.TaskExecID, out washData);
            queryOutput.TryGetValue(DesktopInfo.Key, out desktopType);
            queryOutput.TryGetValue(DesktopInfo.Value, out desktopName);

            DateTime eventTime;

            string wash = washData as string;
            string desktopTypeStr = desktopType as string;
            string desktopNameStr = desktopName as string;

            if (desktopNameStr == null)
                desktopNameStr = String.Empty;

            if (desktopTypeStr == null)
                desktopTypeStr = String.Empty;

            queryOutput.TryGetValue(GatewayDatabase.Tables.Command.EventTime, out eventTimeData);
            // The cast needs the row to carry a non-null DateTime event time. A missing or null
            // value throws here, before any text is built.
            eventTime = (DateTime)eventTimeData;

            // a wash execution id of $unix-command$ marks a Unix Command
            if (wash == "$unix-command$")
            {
                queryOutput.TryGetValue(AuditTrailEvent.TaskParameterValue, out qApp);
                washDataText = qApp as string;
            }
            else if (desktopTypeStr == "$desktop-name$")
            {
                object auditTrailParmaterValue, washEventText;
                // we ignore desktopType here
                queryOutput.TryGetValue(AuditTrailEvent.TaskParameterValue, out auditTrailParmaterValue);
                queryOutput.TryGetValue(WashEvent.TaskExecID, out washEventText);

                string parameterList = auditTrailParmaterValue as string;
                string textFormat = washEventText as string;
                // Example: parameters "a,b" give {0}=a and {1}=b. The format cannot reference an
                // index beyond the number of pieces without a FormatException. A comma inside a
                // value shifts every later argument.
                string[] qParams = (parameterList ?? string.Empty).Split(',');

                // A FormatException here is logged and the text is left empty, so the row is
                // still returned.
                try
                {
                    washDataText = string.Format(textFormat, qParams);
                }
                catch (FormatException ex)
                {
                    Log.Error(ex.Message);
                    washDataText = string.Empty;
                }
            }
            else
            {
                string path = auditTrailData as string;

                string operation = string.Empty;
                object eventType;
                queryOutput.TryGetValue(WashEvent.EventType, out eventType);
                // Unboxing requires the stored value to be exactly a byte. Any other numeric type
                // throws InvalidCastException.
                switch ((byte)eventType)
                {
                    case 1: // task created
                        operation = "is created";
                        break;
                    case 3: // task activated
                        operation = "is activated";
                        break;
                    case 4: // task deactivated
                        operation = "is deactivated";
                        break;
                    case 12: // window activated
                        operation = "window is activated";
                        break;
                    // An unknown type is only logged. The text still gets built, with an empty
                    // operation.
                    default:
                        Log.Verbose("unknown wash event type {0}", eventType);
                        break;
                }

                string app = UserActivityReportQuery.GetApplication(path, wash);

                // Example: app "x.exe" with type 3 gives "x.exe is activated using role 'R' on
                // desktop 'D'". The role slot is filled from DesktopInfo.Value and the desktop
                // slot from DesktopInfo.Key.
                washDataText = string.Format("{0} {1} using role '{2}' on desktop '{3}'", app, operation, desktopNameStr, desktopTypeStr);
            }

            // Only these two SetValue calls are covered. On a FormatException the text is set to
            // empty, so the row is still returned.
            try
            {
                queryOutput.SetValue(PrivilegedActivityReportTargetType.TargetEnum.EventTimestamp, eventTime);
                queryOutput.SetValue(PrivilegedActivityReportTargetType.TargetEnum.TaskParameterValue, washDataText);
            }
            catch (FormatException ex)
            {
                Log.Error(ex.Message);
                queryOutput.SetValue(PrivilegedActivityReportTargetType.TargetEnum.TaskParameterValue, string.Empty);
            }     
        }


    }
}
