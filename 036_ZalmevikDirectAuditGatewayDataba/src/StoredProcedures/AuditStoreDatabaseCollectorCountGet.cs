/*
 * Reads how many collectors are connected and disconnected in one audit store database, identified
 * by databaseId. Two near-identical classes do this: the obsolete
 * AuditStoreDatabaseCollectorCountGet calls CollectorCountGet, and
 * AuditStoreDatabaseCollectorCountGetV2 calls CollectorCountGetV2. Each checks the client version,
 * opens a connection from the id's connection string and declares two Int output parameters. It
 * then executes the command and copies both values back through SqlHelper.GetValue. The mapping
 * attributes cast Variables members to int, so the enum order, the Input and Output fields and the
 * parameters read back must stay in step.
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
    /// <summary>
    /// The false argument makes use of this class a compiler warning rather than an error, so
    /// existing callers still build.
    /// </summary>
    [Obsolete("19.92.0.0", false)]
    public class AuditStoreDatabaseCollectorCountGet : GatewayStoredProcedure<AuditStoreDatabaseCollectorCountGet, AuditStoreDatabaseCollectorCountGet.Input, AuditStoreDatabaseCollectorCountGet.Output, AuditStoreDatabaseCollectorCountGet.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.ConnectedCount, SqlDbType.Int)]
            public int ConnectedCount;
            [OutputMapping((int)Variables.DisconnectedCount, SqlDbType.Int)]
            public int DisconnectedCount;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,            
            [Variable(Direction.Output)]
            ConnectedCount,
            [Variable(Direction.Output)]
            DisconnectedCount
        }

        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )]
        public static void StoredProcedure(
            string clientVersion,
            int databaseId,
            out int connectedCount,
            out int disconnectedCount
            )
        {
            CheckVersion(clientVersion);

            // Both outputs are set before the try because C# requires out parameters to be
            // assigned on every normal return, including the path through the catch. A caller
            // therefore sees 0 and 0 if a SqlException is passed to RaiseError and it returns.
            connectedCount = 0;
            disconnectedCount = 0;

            try
            {
	            string collectionStoreDatabaseDetailsConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
	            using ( SqlConnection connection = new SqlConnection( collectionStoreDatabaseDetailsConnectionString ) )
	            {
		            connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "CollectorCountGet", true))
		            {
			            // The names must match the procedure's own output parameter names. Only
			            // direction and type are given, because Int needs no size.
			            SqlParameter connectedCountParameter = new SqlParameter( "@ConnectedCount", SqlDbType.Int );
			            connectedCountParameter.Direction = ParameterDirection.Output;
			            cmd.Parameters.Add( connectedCountParameter );

			            SqlParameter disconnectedCountParameter = new SqlParameter( "@DisconnectedCount", SqlDbType.Int );
			            disconnectedCountParameter.Direction = ParameterDirection.Output;
			            cmd.Parameters.Add( disconnectedCountParameter );

			            // ExecuteNonQuery is used because only output parameters are wanted. Their
			            // values are filled in once it returns, so they can't be read before this
			            // call.
			            cmd.ExecuteNonQuery();

                        // GetValue receives the Variables member naming each count and the out
                        // argument by ref, so the result goes straight into the caller's output.
                        SqlHelper.GetValue<int>(cmd, Variables.ConnectedCount, ref connectedCount);
                        SqlHelper.GetValue<int>(cmd, Variables.DisconnectedCount, ref disconnectedCount);
		            }
	            }
            }
            catch (SqlException ex)
            {
	            RaiseError( ex );
            }
        }
    }
    
    /// <summary>
    /// Same inputs, outputs and variable order as the obsolete class above; the only difference in
    /// the shown code is the procedure name CollectorCountGetV2.
    /// </summary>
    public class AuditStoreDatabaseCollectorCountGetV2 : GatewayStoredProcedure<AuditStoreDatabaseCollectorCountGetV2, AuditStoreDatabaseCollectorCountGetV2.Input, AuditStoreDatabaseCollectorCountGetV2.Output, AuditStoreDatabaseCollectorCountGetV2.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }
        
        public struct Output
        {
            [OutputMapping((int)Variables.ConnectedCount, SqlDbType.Int)]
            public int ConnectedCount;
            [OutputMapping((int)Variables.DisconnectedCount, SqlDbType.Int)]
            public int DisconnectedCount;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,            
            [Variable(Direction.Output)]
            ConnectedCount,
            [Variable(Direction.Output)]
            DisconnectedCount
        }

        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )]
        public static void StoredProcedure(
            string clientVersion,
            int databaseId,
            out int connectedCount,
            out int disconnectedCount
            )
        {
            CheckVersion(clientVersion);

            connectedCount = 0;
            disconnectedCount = 0;

            try
            {
	            // As in the older class, databaseId only chooses the connection string and is
	            // never sent as a parameter of the procedure.
	            string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
	            using ( SqlConnection connection = new SqlConnection(connectionString))
	            {
		            connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "CollectorCountGetV2", true))
		            {
			            SqlParameter connectedCountParameter = new SqlParameter( "@ConnectedCount", SqlDbType.Int );
			            connectedCountParameter.Direction = ParameterDirection.Output;
			            cmd.Parameters.Add( connectedCountParameter );

			            SqlParameter disconnectedCountParameter = new SqlParameter( "@DisconnectedCount", SqlDbType.Int );
			            disconnectedCountParameter.Direction = ParameterDirection.Output;
			            cmd.Parameters.Add( disconnectedCountParameter );

			            cmd.ExecuteNonQuery();

                        // These reads must follow ExecuteNonQuery, since that is when the two
                        // output parameters receive their values.
                        SqlHelper.GetValue<int>(cmd, Variables.ConnectedCount, ref connectedCount);
                        SqlHelper.GetValue<int>(cmd, Variables.DisconnectedCount, ref disconnectedCount);
		            }
	            }
            }
            catch (SqlException ex)
            {
	            // The connection has already been disposed by the using block before this runs,
	            // and exceptions other than SqlException are not caught here.
	            RaiseError( ex );
            }
        }
    }
}
