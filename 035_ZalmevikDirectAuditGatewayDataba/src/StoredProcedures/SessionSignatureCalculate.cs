/*
 * Triggers signature calculation in one audit store database and returns the count that the
 * store's procedure reports. The entry point checks the client version and connects to the store
 * chosen by auditDatabaseId. It then forwards the batch limit and the running-session flag to the
 * procedure of the same name there. The count arrives through the @Count output parameter and is
 * copied into the out argument.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    public class SessionSignatureCalculate : GatewayStoredProcedure<
		SessionSignatureCalculate, SessionSignatureCalculate.Input, SessionSignatureCalculate.Output, SessionSignatureCalculate.Variables>
	{
        // ReSharper disable BuiltInTypeReferenceStyle
        // ReSharper disable InconsistentNaming

        public struct Input
        {
            [InputMapping((int)Variables.AuditDatabaseId)]
            public Int32 AuditDatabaseId;

            /// <summary>
            /// Int16 caps the batch limit a caller can pass at 32767.
            /// </summary>
            [InputMapping((int)Variables.MaximumSessionsToProcess)]
            public Int16 MaximumSessionsToProcess;

            [InputMapping((int)Variables.SkipRunningSessions)]
            public Boolean SkipRunningSessions;

            public Input(
                Int32 auditDatabaseId, 
                Int16 maximumSessionsToProcess, 
                Boolean skipRunningSessions)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.MaximumSessionsToProcess = maximumSessionsToProcess;
                this.SkipRunningSessions = skipRunningSessions;
            }     
        }

        public struct Output
        {
            [OutputMapping((int) Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The three inputs take 0 to 2, in the order of StoredProcedure's parameters after
        /// clientVersion, and the single output follows at 3.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId = 0,

            [Variable(Direction.Input)]
            MaximumSessionsToProcess = 1,

            [Variable(Direction.Input)]
            SkipRunningSessions = 2,

            [Variable(Direction.Output)]
            Count = 3,
        }        

		[StoredProcedure(
			ExecuteAs = WellKnownSidType.LocalSystemSid,
			ExecuteBy = "user")]
		public static void StoredProcedure(
            String clientVersion,
            Int32 auditDatabaseId, 
            Int16 maximumSessionsToProcess, 
            Boolean skipRunningSessions,
            out Int32 count)
		{
		    CheckVersion(clientVersion);

		    // Assigned before the try so the out parameter has a value on the path through catch;
		    // a caller sees 0 when nothing is read back.
		    count = 0;

		    try
            {
                // Only the connection choice uses the database id; the inner procedure receives
                // just the other two inputs.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using(var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using(var command = CreateCommand(connection, "SessionSignatureCalculate", true))
                    {
                        command.Parameters.Add(new SqlParameter("@MaximumSessionsToProcess", maximumSessionsToProcess));
                        command.Parameters.Add(new SqlParameter("@SkipRunningSessions", skipRunningSessions));

                        var parameter = new SqlParameter("@Count", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };

                        command.Parameters.Add(parameter);
                        command.ExecuteNonQuery();

                        // Copied after ExecuteNonQuery, since @Count holds nothing until the
                        // command has run; the enum member shares the Count name with the SQL
                        // parameter.
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                }
		    }
            catch (SqlException sl)
            {
                RaiseError(sl);
            }
		}

        // ReSharper restore BuiltInTypeReferenceStyle
        // ReSharper restore InconsistentNaming
	}
}
