/*
 * Reports the data integrity status of one session by asking the selected audit store database.
 * After the version check, the entry point connects to that store and calls its procedure of the
 * same name with the session id. It returns the two values that procedure writes to its @Status
 * and @Source output parameters. Output and Variables describe those same two values, so the
 * numbering and the NVarChar size of 64 appear both in the mappings and in the SqlParameter
 * objects built here.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;

    public class SessionDataIntegrityStatusGet : GatewayStoredProcedure<
        SessionDataIntegrityStatusGet, SessionDataIntegrityStatusGet.Input, SessionDataIntegrityStatusGet.Output, SessionDataIntegrityStatusGet.Variables>
	{
        public struct Input
        {
            [InputMapping((int)Variables.AuditStoreDatabaseId)]
            public Int32 AuditStoreDatabaseId;

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            public Input(
                Int32 auditStoreDatabaseId, 
                Guid sessionId)
            {
                this.AuditStoreDatabaseId = auditStoreDatabaseId;
                this.SessionId = sessionId;
            }     
        }

        public struct Output
        {
            /// <summary>
            /// Status and Source take indexes 2 and 3, after the two inputs, matching the out
            /// parameters' position in StoredProcedure.
            /// </summary>
            [OutputMapping((int)Variables.Status, SqlDbType.Int)]
            public Int32 Status;

            [OutputMapping((int)Variables.Source, SqlDbType.NVarChar, 64)]
            public String Source;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreDatabaseId = 0,

            [Variable(Direction.Input)]
            SessionId = 1,

            [Variable(Direction.Output)]
            Status = 2,

            [Variable(Direction.Output)]
            Source = 3,
        }        

		[StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
		public static void StoredProcedure(
            String clientVersion, 
            Int32 auditStoreDatabaseId, 
            [SqlFacet(IsNullable = true)] Guid sessionId, 
            out Int32 status, 
            out String source)
		{
            CheckVersion(clientVersion);

            // Out parameters must be assigned on every path, including the one through the catch
            // block. So -1 and the store name are set before the try, and they are what the caller
            // gets if nothing is read back.
            status = -1;
            source = "AuditStoreDatabase";

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);

                using(var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using(var command = CreateCommand(connection, "SessionDataIntegrityStatusGet", true))
                    {
                        command.Parameters.Add(new SqlParameter("@SessionId", sessionId));

                        // Output parameters are created without a value; ADO.NET fills them only
                        // once the command has run.
                        var statusParameter = new SqlParameter("@Status", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };

                        SqlParameter sourceParameter = new SqlParameter("@Source", SqlDbType.NVarChar, 64)
                        {
                            Direction = ParameterDirection.Output
                        };

                        command.Parameters.Add(statusParameter);
                        command.Parameters.Add(sourceParameter);
                        command.ExecuteNonQuery();

                        // Read after ExecuteNonQuery because output parameter values are only
                        // available once the command has completed.
                        SqlHelper.GetValue(command, Variables.Status, ref status);
                        SqlHelper.GetValue(command, Variables.Source, ref source);
                    }
                }
            }
            catch (SqlException sl)
            {
                RaiseError(sl);
            }
		}
	}
}
