/*
 * Deletes rows from the AuditEventStrings table whose Id equals the given eventStringID, and runs
 * inside SQL Server as a CLR stored procedure. The client version is checked first. A DELETE
 * statement is then built from the table type and column tokens, bound to the ID and executed
 * through the context pipe, so its result goes back to the caller. A SqlException sets status to
 * -3 and is rethrown; otherwise status stays 0.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditEventStringsDelete : AuditDatabaseStoredProcedure<AuditEventStringsDelete, AuditEventStringsDelete.Input, AuditEventStringsDelete.Output, AuditEventStringsDelete.Variables>
    {
        #region Stored procedure return values

        /// <summary>
        /// 0 means success, and negative values are failure codes written to the status out
        /// parameter.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -5;
        #endregion Stored procedure return values

        #region Stored procedure parameters

        public struct Input
        {            
            /// <summary>
            /// The input index 0 equals the position of ID in Variables, just as the output index 1
            /// of Status equals its position there.
            /// </summary>
            [InputMapping(0)]
            public int ID;

            public Input(int id)
            {
                ID = id;
            }
        }

        public enum Variables
        {           
            [Variable(Direction.Input)]
            ID,
            [Variable(Direction.Output)]
            Status
        }

        public struct Output
        {    
            [OutputMapping(1, SqlDbType.SmallInt)]
            public short Status;
        }

        #endregion Stored procedure parameters
        
        [SqlProcedure(Name = "AuditEventStringsDelete")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int eventStringID, out int status)
        {
            // Give a default status.
            status = status_Success;

            //Check client version
            CheckVersion(clientVersion);

            try
            {
                string statement = Build
                (
                    "DELETE FROM", typeof(AuditEventStrings),
                    "WHERE", Tables.AuditEventStrings.Id, "=", Variables.ID
                );

                using (SqlCommand command = CreateCommand(statement))
                {
                    // The name @ID is what Variables.ID must resolve to in the built statement. An
                    // ID that matches no rows deletes nothing and still leaves status at 0.
                    command.Parameters.Add(new SqlParameter("@ID", eventStringID));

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
