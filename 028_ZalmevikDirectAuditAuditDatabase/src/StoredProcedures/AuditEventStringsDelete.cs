/*
 * Deletes rows from the AuditEventStrings table whose Id equals the given eventStringID, through
 * the query builder and command factory of the AuditDatabaseStoredProcedure base class. The method
 * checks the client version, builds one parameterized DELETE, runs it on the SQL CLR pipe and
 * reports the outcome through the status out parameter. Deleting zero rows is not treated as an
 * error, so status stays 0 in that case.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditEventStringsDelete
        : AuditDatabaseStoredProcedure<
              AuditEventStringsDelete, AuditEventStringsDelete.Input, AuditEventStringsDelete.Output, AuditEventStringsDelete.Variables>
    {
        #region Constants

        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -5;

        #endregion

        #region Input / Output

        /// <summary>
        /// The Variable attributes mark ID as input and Status as output, and the Input and Output
        /// structs bind to these members by their integer value.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ID,
            [Variable(Direction.Output)]
            Status
        }

        public struct Input
        {
            [InputMapping((int)Variables.ID)]
            public int ID;

            public Input(int id)
            {
                ID = id;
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
           Name = "AuditEventStringsDelete"
           )]
        [StoredProcedure(
           ExecuteAs = WellKnownSidType.LocalSystemSid,
           ExecuteBy = "managementdb"
           )]
        public static void StoredProcedure(
           string clientVersion,
           int eventStringID,
           out int status)
        {
            status = status_Success;

            // CheckVersion runs outside the try, so an exception from it never sets the -3 status.
            CheckVersion(clientVersion);

            try
            {
                // The value is added below under the name "@ID", so the placeholder that Build
                // writes for Variables.ID has to resolve to that name.
                string query = Build(
                   "DELETE FROM", typeof(AuditEventStrings), //tableName,
                   "WHERE", AuditEventStrings.Id, "=", Variables.ID //fieldName, operator, value
                   );

                using (SqlCommand command = CreateCommand(query))
                {
                    command.Parameters.Add(new SqlParameter("@ID", eventStringID));

                    // ExecuteAndSend runs the command in the calling session and sends any results
                    // or messages straight back to the caller.
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
            catch (SqlException)
            {
                // The -3 status is recorded and the exception is rethrown, so the SQL error still
                // reaches the caller.
                status = status_SqlExceptionStatus;
                throw;
            }
        }
    }
}
