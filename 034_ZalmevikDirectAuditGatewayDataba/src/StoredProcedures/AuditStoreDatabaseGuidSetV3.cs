/*
 * Writes a caller-supplied GUID into an audit store database, guarded by a client version check
 * and a permission check on the audit store. StoredProcedure first calls CheckVersion, then
 * CanManageAuditStore for the given id. Only after both checks does it build the connection
 * string, open a connection and run DatabaseGuidSet with the GUID as an @Guid input parameter. No
 * value is returned, so Output is empty. Input and Variables list the five inputs, leaving out
 * clientVersion, for the GatewayStoredProcedure base.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class AuditStoreDatabaseGuidSetV3 : GatewayStoredProcedure<AuditStoreDatabaseGuidSetV3, AuditStoreDatabaseGuidSetV3.Input, AuditStoreDatabaseGuidSetV3.Output, AuditStoreDatabaseGuidSetV3.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string additionalConnectionParameters, Guid guid, int auditStoreId)
        {
            CheckVersion(clientVersion);
            // auditStoreId is used only for this check; it is not sent to the target database.
            if (!CanManageAuditStore(auditStoreId))
            {
                // Reached when the caller may not manage the given audit store. The check runs
                // before any connection is opened.
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseGuidSetV3 stored procedure.");
            }

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(server, database, additionalConnectionParameters);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand command = CreateCommand(sqlConnection, "DatabaseGuidSet", true))
                    {
                        // The GUID is sent as given, including Guid.Empty; nothing here validates
                        // it.
                        SqlParameter guidParam = new SqlParameter("@Guid", SqlDbType.UniqueIdentifier);
                        guidParam.Direction = ParameterDirection.Input;
                        guidParam.Value = guid;

                        command.Parameters.Add(guidParam);
                        // ExecuteNonQuery is used because DatabaseGuidSet is called only for its
                        // effect, and no rows or output values are read.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is handed to RaiseError; other exception types are not caught
                // here.
                RaiseError(ex);
            }
        }

        public struct Input
        {
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(0)]
            public string ServerName;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(1)]
            public string DatabaseName;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(2)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Indices 3 and 4 follow the connection inputs, matching the order of guid and
            /// auditStoreId after them in the StoredProcedure signature.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(3)]
            public Guid Guid;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping(4)]
            public int AuditStoreId;

            /// <summary>
            /// The assignment order differs from the field order, but every field is set, as a
            /// struct constructor requires.
            /// </summary>
            public Input(string server, string database, string additionalConnectionParameters, Guid guid, int auditStoreId)
            {
                ServerName = server;
                DatabaseName = database;
                Guid = guid;
                AuditStoreId = auditStoreId;
                AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        public enum Variables
        {
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            ServerName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            DatabaseName,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AdditionalConnectionParameters,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Guid,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            AuditStoreId
        }	
        /// <summary>
        /// Empty because the procedure returns neither output parameters nor a result set.
        /// </summary>
        public struct Output { }
    }
}
