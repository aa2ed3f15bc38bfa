/*
 * Deletes the AuditParameter rows of one audit event, matched on AuditEventID, as a SQL Server CLR
 * stored procedure. After the client version check, the DELETE is built from table and column
 * tokens. The event ID is bound as @AuditEventID, and the command runs through the context pipe.
 * Status stays 0 unless a SqlException occurs; in that case it is set to -3 and the exception is
 * rethrown.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditParameterDelete : AuditDatabaseStoredProcedure<AuditParameterDelete, AuditParameterDelete.Input, AuditParameterDelete.Output, AuditParameterDelete.Variables>
    {
        #region Stored procedure return values

        /// <summary>
        /// Of these codes, this procedure assigns only 0 and -3.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        #endregion Stored procedure return values

        #region Stored procedure parameters

        public struct Input
        {          
            /// <summary>
            /// Index 0 equals the position of AuditEventID in Variables, and the output index 1 of
            /// Status equals its position there.
            /// </summary>
            [InputMapping(0)]
            public int AuditEventID;

            public Input(int auditEventID)
            {
                AuditEventID = auditEventID;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditEventID,
            [Variable(Direction.Output)]
            Status
        }

        public struct Output
        {   
            [OutputMapping(1, SqlDbType.SmallInt)]
            public short Status;
        }

        #endregion Stored procedure parameters
        
        [SqlProcedure(Name = "AuditParameterDelete")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int auditEventID, out int status)
        {
            // Give a default status.
            status = status_Success;

            // This call runs before the try block, so whatever it throws is never turned into
            // status -3.
            CheckVersion(clientVersion);

            try
            {
                string statement = Build
                (
                    "DELETE FROM", typeof(AuditParameter),
                    "WHERE", Tables.AuditParameter.AuditEventID, "=", Variables.AuditEventID
                );

                using (SqlCommand command = CreateCommand(statement))
                {
                    // Deleting for an event with no parameters removes nothing and still reports
                    // 0. AuditParametersXMLInsert fills the same AuditEventID column when it adds
                    // rows.
                    command.Parameters.Add(new SqlParameter("@AuditEventID", auditEventID));

                    // Get result
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            catch (SqlException)
            {
                status = status_SqlExceptionStatus;
                throw;
            }
        }
    }
}
