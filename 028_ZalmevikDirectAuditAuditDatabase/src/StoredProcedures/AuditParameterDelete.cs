/*
 * Deletes every AuditParameter row whose AuditEventID matches the given value, so one call can
 * remove several rows. The client version is checked first, then a parameterized DELETE built by
 * the base class runs on the SQL CLR pipe. The status out parameter stays 0 when no rows match and
 * becomes -3 if a SqlException is thrown, after which the exception is rethrown.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditParameterDelete
        : AuditDatabaseStoredProcedure<
              AuditParameterDelete, AuditParameterDelete.Input, AuditParameterDelete.Output, AuditParameterDelete.Variables>
    {
        #region Constants

        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;

        #endregion

        #region Input / Output

        /// <summary>
        /// AuditEventID is the only input. Status is declared as the output and is mapped to a
        /// SmallInt by the Output struct.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditEventID,
            [Variable(Direction.Output)]
            Status
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditEventID)]
            public int AuditEventID;

            public Input(int auditEventID)
            {
                AuditEventID = auditEventID;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Status, SqlDbType.SmallInt)]
            public short Status;
        }

        #endregion

        // * The method defined here is the code of the stored
        // * procedure that is declared in code in other layers
        // * of the database library.
        [SqlProcedure(
           Name = "AuditParameterDelete"
           )]
        [StoredProcedure(
           ExecuteAs = WellKnownSidType.LocalSystemSid,
           ExecuteBy = "managementdb"
           )]
        public static void StoredProcedure(
           string clientVersion,
           int auditEventID,
           out int status)
        {
            status = status_Success;

            // This check runs before the try, so a failure here does not produce the -3 status.
            CheckVersion(clientVersion);

            try
            {
                // The "@AuditEventID" parameter added below must match the placeholder that Build
                // writes for Variables.AuditEventID.
                string query = Build(
                   "DELETE FROM", typeof(AuditParameter), //tableName,
                   "WHERE", AuditParameter.AuditEventID, "=", Variables.AuditEventID //fieldName, operator, value
                   );

                using (SqlCommand command = CreateCommand(query))
                {
                    command.Parameters.Add(new SqlParameter("@AuditEventID", auditEventID));
                    // Results and messages from the DELETE are sent straight back to the calling
                    // session.
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            catch (SqlException)
            {
                // The status records the SQL failure, and the rethrow keeps the original exception
                // visible to the caller.
                status = status_SqlExceptionStatus;
                throw;
            }
        }
    }
}
