/*
 * Builds a user activity report from the command and window events of one audit database. Run
 * turns TimeFilter into a where-clause, adds a second clause from
 * WashEventTimePredicate.GetWhereClauseBigInt, and calls UserActivityReportEventGet with user and
 * machine as given. ReconstructOutput gives each row a start time and a readable message, using
 * GetApplication to pull an application name out of the Module column.
 * UserActivityReportTargetType then parses the row into an output.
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
    public class UserActivityReportQuery : QueryBase
    {
        private bool m_isPredefined = true;

        public UserActivityReportQuery(Connection connection, string name, string description, string user, string machine)
            : base(connection)
        {
            Log.Verbose("Name: {0}", name);
            Log.Verbose("Description: {0}", description);

            Name = name;
            Description = description;
            User = user;
            Machine = machine;
        }

        public string User { get; set; }

        public string Machine { get; set; }

        public Filter TimeFilter { get; set; }

        /// <summary>
        /// Read by Run only when TimeFilter is set, so the second where-clause stays empty whenever
        /// there is no TimeFilter.
        /// </summary>
        public DateTimePredicate WashEventTimePredicate { get; set; }

        public bool ExactSearch { get; set; }

        public override AqlCommand AqlCommand
        {
            get
            {
                // The type order in this AQL string is reversed from the other report queries,
                // which list wingui first.
                return AqlCommand.Parse("1 type=shellui, wingui");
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

        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            var propCountMap = new Dictionary<Property, int>();

            var expectedPropertySource = new UserActivityReportTargetType();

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
        /// Unlike LoginReportQuery and QueryEvent, the "&lt;All Users&gt;" and "&lt;All
        /// Machines&gt;" placeholders are passed through as given. Without a TimeFilter both
        /// where-clauses are empty strings. Nothing here runs until enumeration starts.
        /// </summary>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery)
        {
            string whereClause = TimeFilter != null ? TimeFilter.GetWhereClause() : string.Empty;
            string whereClauseBigInt = string.Empty;
            if (TimeFilter != null)
            {
                whereClauseBigInt = WashEventTimePredicate.GetWhereClauseBigInt();
            }
            OutputFactory queryOutputFactory = new UserActivityReportTargetType();

            var queryEvent = UserActivityReportEventGet.Execute(Connection.ConnectionString,
                                                    new UserActivityReportEventGet.Input(User, Machine, whereClauseBigInt, whereClause, auditDatabaseId));

            foreach (QueryRun.Output queryOutput in queryEvent)
            {
                ReconstructOutput(queryOutput);
                Output output = queryOutputFactory.Parse(queryOutput);
                yield return output;
            }
        }

        /// <summary>
        /// Extracts an application name from a pipe-separated module string. A pipe counts only
        /// past the first character, since IndexOf must be above 0. A non-empty third field wins,
        /// trimmed. Otherwise the first field is trimmed and a trailing ".exe" in any case is
        /// removed. So "notepad.exe|x|" gives "notepad" and "a|b| Word " gives "Word". An empty
        /// module falls back to text, and a null module with null text gives "unknown application".
        /// </summary>
        internal static string GetApplication(string module, string text)
        {
            Log.Verbose("module: '{0}' text: '{1}'", module != null ? module : "<null>", text != null ? text : "<null>");
            string temp = null;
            string result;
            if (module != null && module.IndexOf('|') > 0)
            {
                string[] tokens = module.Split('|');
                // Fewer than three fields leave temp null and fall through to the first field, so
                // "app.exe|x" gives "app".
                if (tokens.Length >= 3 && !String.IsNullOrEmpty(tokens[2]))
                {
                    temp = tokens[2].Trim();
                }
                if (string.IsNullOrEmpty(temp) && tokens.Length > 0)
                {
                    module = tokens[0] != null ? tokens[0].Trim() : string.Empty;
                    if (module.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        module = module.Substring(0, module.Length - ".exe".Length);
                    }
                }
                else
                {
                    module = temp;
                }
            }

            // A module with no usable pipe, such as "calc.exe", keeps its ".exe". Only a module
            // that is empty at this point, e.g. " |x" after trimming, falls back to text.
            if (string.IsNullOrEmpty(module) && !string.IsNullOrEmpty(text))
                module = text;

            result = module != null ? module.Trim() : "unknown application";
            Log.Verbose("application: '{0}'", result);
            return result;
        }

        /// <summary>
        /// Copies the start time back unchanged and rebuilds the event message. Rows whose target
        /// type is "$unix-command$" use the Module text as the message. Other rows pair the
        /// application name from GetApplication, which gets Module and falls back to the target
        /// type, with a verb from the event type byte. For example, Module "notepad.exe|x|" with
        /// NewWindowCreated gives "notepad is created".
        /// </summary>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object obj;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Module, out obj);
            var text = obj;

            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.WashEvent.TargetType, out obj);
            String eventLog = obj as String;
            queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.StartTime, out obj);

            DateTime dateTime = (DateTime)obj;
            string eventMsg;

            if (eventLog == "$unix-command$")
            {
                queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.Command.Module, out obj);
                eventMsg = obj as String;
            }
            else
            {
                var message = text as String;
                string action = "";
                queryOutput.TryGetValue(gateway::Zalmevik.DirectAudit.GatewayDatabase.Tables.WashEvent.EventType, out obj);
                var item = (byte)obj;
                switch (item)
                {
                    case (byte)WashEventType.NewWindowCreated:
                        action = "is created";
                        break;
                    case (byte)WashEventType.ApplicationActivated:
                        action = "is activated";
                        break;
                    case (byte)WashEventType.ApplicationInactive:
                        action = "is deactivated";
                        break;
                    case (byte)WashEventType.WindowActivated:
                        action = "window is activated";
                        break;
                    // An unrecognized event type leaves action empty, so the message is the
                    // application name followed by a single space.
                    default:
                        Log.Verbose("unknown wash event type {0}", item);
                        break;
                }
                string app = GetApplication(message, eventLog);
                eventMsg = string.Format("{0} {1}", app, action);
            }
            
            // If either write throws a FormatException, EventMsg is reset to an empty string;
            // other exceptions reach the caller that is enumerating Run.
            try
            {
                queryOutput.SetValue(UserActivityReportTargetType.UserActivityReportTargetEnum.StartTime, dateTime);
                queryOutput.SetValue(UserActivityReportTargetType.UserActivityReportTargetEnum.EventMsg, eventMsg);
            }
            catch (FormatException exc)
            {
                Log.Error(exc.Message);
                queryOutput.SetValue(UserActivityReportTargetType.UserActivityReportTargetEnum.EventMsg, string.Empty);
            }
        }
    }
}
