/*
 * Builds a report of MFA failure events from one audit database. Run turns the optional TimeFilter
 * into a where clause and passes it to AuditEventGetEventV2 with the event class "MFA Failures".
 * Each returned row is first passed through ReconstructOutput, which fills the Author column.
 * MFAFailureReportTargetType then parses the row into an Output and yields it. Unlike the command
 * and file reports, this query reports itself as editable and modifiable.
 */
extern alias audit;
extern alias gateway;
using Cfw = Zalmevik.Garratia;
using System.Collections.Generic;
using audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class MFAFailureReportQuery : QueryBase
    {
        /// <summary>
        /// Logs every argument, using "N/A" for nulls, then stores them. The filter becomes
        /// TimeFilter and aqlString becomes Aql. ExactSearch stays false until a caller sets it.
        /// </summary>
        public MFAFailureReportQuery(Connection connection, string name, string description, Filter filter, string aqlString)
            : base(connection)
        {
            Cfw.Log.Verbose("Name: {0} Description: {1} Filter: {2} AQL: {3}",
                name ?? "N/A", description ?? "N/A", filter != null ? filter.ToString() : "N/A", aqlString ?? "N/A");
            this.Name = name;
            this.Description = description;
            this.TimeFilter = filter;
            this.Aql = aqlString;
        }

        public Filter TimeFilter { get; set; }

        /// <summary>
        /// Read on each call to Run and passed as the last stored procedure argument, so a change
        /// between runs affects the next run.
        /// </summary>
        public bool ExactSearch { get; set; }

        public override AqlCommand AqlCommand
        {
            get { return AqlCommand.Parse("\x31 type=wingui, shellui, x11gui"); }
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

        /// <summary>
        /// Counts each property of a fresh MFAFailureReportTargetType, then adds each distinct key
        /// once to commonProperties. uncommonProperties stays empty and iPhase is not read. For
        /// example, properties A, B, A give counts A=2 and B=1, and commonProperties holds A and B.
        /// </summary>
        public override void GetOutputPhaseProperties(int iPhase, out ICollection<Property> commonProperties, out ICollection<Property> uncommonProperties)
        {
            commonProperties = new List<Property>();
            uncommonProperties = new List<Property>();

            // First grab all the properties used by the line. 
            Dictionary<Property, int> counterDictionary = new Dictionary<Property, int>();
            foreach (Property prop in (new MFAFailureReportTargetType()).Properties)
            {
                int count;
                if (counterDictionary.TryGetValue(prop, out count))
                {
                    counterDictionary[prop] = count + 1;
                }
                else
                {
                    counterDictionary.Add(prop, 1);
                }
            }

            // Add all common properties
            foreach (KeyValuePair<Property, int> counter in counterDictionary)
            {
                commonProperties.Add(counter.Key);
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs, including the stored procedure call, until the
        /// caller enumerates the result. expandedGroups, isAuditRoleQuery and displayTotalLogonTime
        /// are not read.
        /// </summary>
        public override IEnumerable<Output> Run(int auditDatabaseId, IList<Group> expandedGroups, bool isAuditRoleQuery, bool displayTotalLogonTime = false)
        {
            // A null TimeFilter sends an empty where clause to the stored procedure.
            string timerangeWhereClause = (this.TimeFilter != null) ? this.TimeFilter.GetWhereClause() : string.Empty;
            OutputFactory factory = new MFAFailureReportTargetType();

            // Old archived data does not support modern database schema, so we query new database schema and new archived data.
            IEnumerable<QueryRun.Output> results = AuditEventGetEventV2.Execute(this.Connection.ConnectionString,
                new AuditEventGetEventV2.Input(
                string.Empty, // not used.
                string.Empty, // the machine name is an empty string.
                timerangeWhereClause, // the selected time range.
                "MFA Failures", // the event class is "MFA Failures".
                (short)1, // the event type is success.
                string.Empty, // the event name is an empty string.
                string.Empty, // not used.
                auditDatabaseId, // audit database ID.
                ExactSearch));

            foreach (QueryRun.Output queryOutput in results)
            {
                // Must run before Parse, so that the row the factory reads already carries the
                // Author value set here.
                this.ReconstructOutput(queryOutput);

                Output output = factory.Parse(queryOutput);

                yield return output;
            }
        }

        /// <summary>
        /// Reconstruct the output values.
        /// </summary>
        /// <param name="queryOutput">Query output.</param>
        private void ReconstructOutput(QueryRun.Output queryOutput)
        {
            object eventDetailValue;
            // TryGetValue may leave the value null if the column is missing. The as casts below
            // also turn any non-string value into null.
            queryOutput.TryGetValue(Tables.AuditTrailEvent.event_detail, out eventDetailValue);
            object stringValue;
            queryOutput.TryGetValue(Tables.AuditEventStrings.parameter, out stringValue);

            var invalidOTP = eventDetailValue as string;

            // Note: same logic used in the UI code to display.
            string author = AuditTrailFormat.StoredProcedure(stringValue as string, invalidOTP);

            // A null or empty result is written as string.Empty, so every row leaves here with an
            // Author value set.
            if (!string.IsNullOrEmpty(author))
            {
                queryOutput.SetValue(MFAFailureReportTargetType.MFAFailureReportEnum.Author, author);
            }
            else
            {
                queryOutput.SetValue(MFAFailureReportTargetType.MFAFailureReportEnum.Author, string.Empty);
            }
        }
    }
}
