/*
 * Removes one collector, identified by its SID, from an audit store database chosen by id. It
 * calls that database's CollectorRemove procedure and returns its Count output. Unlike the
 * read-only procedures beside it, a permission check runs after the version check and before any
 * connection is opened.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorRemove : GatewayStoredProcedure<AuditStoreDatabaseCollectorRemove, AuditStoreDatabaseCollectorRemove.Input, AuditStoreDatabaseCollectorRemove.Output, AuditStoreDatabaseCollectorRemove.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;

            public Input(int databaseId, byte[] collectorSid)
            {
                this.DatabaseId = databaseId;
                this.CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Input)]
            CollectorSid,
            [Variable(Direction.Output)]
            Count
        }

        [Common.SqlClr.StoredProcedure(
           ExecuteAs = WellKnownSidType.LocalSystemSid,
           ExecuteBy = "user"
            )]
        public static void StoredProcedure(
            string clientVersion,
            int databaseId,
            byte[] collectorSid,
            out int count
            )
        {
            CheckVersion(clientVersion);

            // Because && short-circuits, the database-specific check runs only when
            // CanManageCollector is false. Either permission alone lets the removal go ahead.
            if (!CanManageCollector && !CanManageAuditStoreDatabaseCollector(databaseId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreDatabaseCollectorRemove stored procedure.");
            }

            // count is assigned here so it has a value on every normal return, including through
            // the catch below.
            count = 0;

	        try
	        {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
		        using ( SqlConnection connection = new SqlConnection( connectionString ) )
		        {
			        connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "CollectorRemove", true))
			        {
                        // Only the SID goes to CollectorRemove; databaseId serves the permission
                        // check and the connection string.
                        cmd.Parameters.Add( new SqlParameter( "@CollectorSid", collectorSid ) );

				        SqlParameter countOutParameter = ( new SqlParameter( "@Count", SqlDbType.Int ) );
				        countOutParameter.Direction = ParameterDirection.Output;
				        cmd.Parameters.Add( countOutParameter );

				        // Count is read only after ExecuteNonQuery returns, when the output
				        // parameter holds its value.
				        cmd.ExecuteNonQuery();

                        SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
			        }
		        }
	        }
	        catch(SqlException ex)
	        {
		        // The connection is already disposed when this runs, and exceptions other than
		        // SqlException propagate.
		        RaiseError( ex );
	        }
        }
    }
}
