/*
 * Re-raises the error caught by an enclosing CATCH block as a new RAISERROR whose message includes
 * the original error number, severity, state, procedure and line. After the version check, it
 * builds one T-SQL batch that returns at once when ERROR_NUMBER() is null, meaning no error is in
 * scope, and runs that batch through the SQL pipe. ManagementDatabaseSiteSet calls it by EXEC
 * RethrowError from its CATCH block, after ROLLBACK.
 */
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class RethrowError : GatewayStoredProcedure<RethrowError, RethrowError.Input, RethrowError.Output, RethrowError.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Rethrow error.
        /// </summary>
        /// <param name="clientVersion">The version of the client program.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            string batch = Build("IF ERROR_NUMBER() IS NULL \r\n    RETURN;",
                                 "\r\n\r\nDECLARE", List(
                                                         "@ErrorMessage    NVARCHAR(4000)",
                                                         "@ErrorNumber     INT",
                                                         "@ErrorSeverity   INT",
                                                         "@ErrorState      INT",
                                                         "@ErrorLine       INT",
                                                         "@ErrorProcedure  NVARCHAR(200)"
                                 ),
                                 "\r\n\r\nSELECT", List(
                                                        "@ErrorNumber = ERROR_NUMBER()",
                                                        "@ErrorSeverity = ERROR_SEVERITY()",
                                                        "@ErrorState = ERROR_STATE()",
                                                        "@ErrorLine = ERROR_LINE()",
                                                        "@ErrorProcedure = ISNULL(ERROR_PROCEDURE(), '-')"
                                 ),
                                 "\r\n\r\nSELECT @ErrorMessage = N'Error %d, Level %d, State %d, Procedure %s, Line %d, ' + 'Message: '+ ERROR_MESSAGE();",
                                 "\r\n\r\nRAISERROR \r\n        (", List(
                                                                          "@ErrorMessage",
                                                                          "@ErrorSeverity",
                                                                          "1",
                                                                          "@ErrorNumber",
                                                                          "@ErrorSeverity",
                                                                          "@ErrorState",
                                                                          "@ErrorProcedure",
                                                                          "@ErrorLine"), ")"
                                 );
            using ( SqlCommand command = CreateCommand(batch) )
            {
                // Runs the batch and sends its output, including the raised error, back to the
                // caller through the pipe.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        #endregion

        #region Declarations

        #endregion

        /// <summary>
        /// Input, Output and Variables are empty because the only parameter is clientVersion and
        /// the batch declares its own variables. They exist to fill the base class's type
        /// arguments.
        /// </summary>
        public struct Input
        {
        }

        public struct Output
        {
        }

        public enum Variables
        {
        }
    }
}
