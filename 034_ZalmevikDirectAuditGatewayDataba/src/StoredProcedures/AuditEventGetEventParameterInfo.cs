namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Globalization;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

    /// <summary>
    /// Store procedure to run Get Event Parameter Info.
    /// </summary>
    public class AuditEventGetEventParameterInfo : GatewayStoredProcedure<AuditEventGetEventParameterInfo, AuditEventGetEventParameterInfo.Input, AuditEventGetEventParameterInfo.Output, AuditEventGetEventParameterInfo.Variables>
    {
        #region Run stored procedure

        /// <summary>
        /// Run a Get Event Parameter Info.
        /// </summary>
        /// <param name="clientVersion">The version (in %.%.% style) of the calling client. This is automatically populated per SqlClr conventions.</param>
        /// <param name="category">The audit trail category.</param>
        /// <param name="eventIds">The event ids.</param>
        /// <param name="auditDatabaseId">The ID of the audit database.</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetEventParameterInfo")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string category, string eventIds, int auditDatabaseId)
        {
            // The version check runs before the permission lookup and before any query on the
            // audit store.
            CheckVersion(clientVersion);
            AccessRight accRight = new AccessRight("context connection=true");
            if (!accRight.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                byte eMsg = 127; //Error_Kind
                // Severity 16 reaches the caller as a user error, with state 127.
                string strSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", eMsg);
                using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // A null category becomes an empty string, so it matches only categories whose text is
            // empty. Single quotes are doubled so the name stays inside the N'...' literal.
            // Parameters named "Role" and "role" are both excluded because the comparison follows
            // the database collation, which may be case-sensitive.
            string sql = Build(
                "SELECT",
                "DISTINCT",
                AuditParameter.Name,
                ",",
                AuditParameter.ParameterType,
                "FROM",
                typeof(AuditParameter),
                "INNER",
                "JOIN",
                typeof(BaseAuditTrailEvent),
                "ON",
                AuditParameter.AuditEventID,
                "=",
                BaseAuditTrailEvent.Id,
                "INNER JOIN",
                typeof(AuditTrailCategory),
                "ON",
                AuditTrailCategory.UniqueID,
                "=",
                BaseAuditTrailEvent.CategoryID,
                "WHERE",
                AuditTrailCategory.Category,
                "=",
                "N'" + (category ?? string.Empty).Replace("'", "''") + "'",
                string.IsNullOrEmpty(eventIds) ? string.Empty : SqlHelper.Build("AND ", BaseAuditTrailEvent.EventID, " IN ", BuildEventIdList(eventIds)),
                "AND",
                AuditParameter.Name,
                " <> ",
                "N'Role'",
                "AND",
                AuditParameter.Name,
                " <> ",
                "N'role'");

            //Get connection string of Audit Event Database from Audit Server
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            // The audit store connection is separate from the context connection used for the
            // permission check.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlTrace.Trace(conn, "sql = {0}", sql);
                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    Execute(cmd);
                }
            }
        }

        /// <summary>
        /// Builds the parenthesized list of event ids used in the IN clause.
        /// </summary>
        /// <param name="eventIds">The event ids, separated by commas.</param>
        /// <returns>The list of event ids as integers in parentheses.</returns>
        private static string BuildEventIdList(string eventIds)
        {
            // Both "(3,-1)" and "3,-1" are accepted, with surrounding spaces allowed. Each gives
            // "(3,-1)".
            string list = eventIds.Trim();
            if (list.StartsWith("(", StringComparison.Ordinal) && list.EndsWith(")", StringComparison.Ordinal))
            {
                // Only one outer pair of parentheses is removed.
                list = list.Substring(1, list.Length - 2);
            }

            List<string> ids = new List<string>();
            // An empty entry, as in "1,,2", makes int.Parse throw FormatException. A value outside
            // the Int32 range throws OverflowException.
            foreach (string id in list.Split(','))
            {
                // Each entry is trimmed first because AllowLeadingSign does not accept surrounding
                // whitespace.
                int value = int.Parse(id.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                // Each ID is written back from the parsed integer, so only digits and an optional
                // minus sign reach the IN clause.
                ids.Add(value.ToString(CultureInfo.InvariantCulture));
            }

            return "(" + string.Join(",", ids) + ")";
        }
        #endregion

        #region Parameter metadata
        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The Category.
            /// </summary>
            [InputMapping((int)Variables.Category)]
            public string Category;

            /// <summary>
            /// Event Id.
            /// </summary>
            [InputMapping((int)Variables.EventIds)]
            public string EventIds;

            /// <summary>
            /// Primary key to get Audit Database from Audit Server
            /// </summary>
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="category">Audit event category</param>
            /// <param name="eventIds">Audit Event Ids.</param>
            /// <param name="auditDatabaseId">Primary key to get Audit Database from Audit Server</param>
            public Input(string category, string eventIds,int auditDatabaseId)
            {
                this.Category = category;
                this.EventIds = eventIds;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Output struct.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Parameter Name.
            /// </summary>
            [ColumnMapping(typeof(AuditParameter), AuditParameter.Name)]
            public string Name;

            /// <summary>
            /// Parameter Value Type.
            /// </summary>
            [ColumnMapping(typeof(AuditParameter), AuditParameter.ParameterType)]
            public int Type;
        }

        /// <summary>
        /// Variables enumeration.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The Category.
            /// </summary>
            [Variable(Direction.Input)]
            Category,
            /// <summary>
            /// Audit Event Ids.
            /// </summary>
            [Variable(Direction.Input)]
            EventIds,

            /// <summary>
            /// Audit Database Id
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId,
                
        }
        #endregion
    }
}
