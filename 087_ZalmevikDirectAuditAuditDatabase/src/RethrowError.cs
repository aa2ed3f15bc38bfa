/*
 * Re-raises the error being handled by a surrounding T-SQL CATCH block, with its number, severity,
 * state, procedure and line folded into the message text. Outside a CATCH scope ERROR_NUMBER() is
 * NULL, and the batch returns without raising anything. Version1DeleteSession calls it from its
 * CATCH block.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class RethrowError : AuditDatabaseStoredProcedure<RethrowError, RethrowError.Input, RethrowError.Output, RethrowError.Variables> {
        /// <summary>
        ///     StoredProcedure Call
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion) {
            // "Rethrow error" that is being caught in the surrounding catch-block.
            CheckVersion(clientVersion);
            // RAISERROR gets the format string, the original severity, a fixed state of 1, then
            // five arguments. These fill the four %d and one %s placeholders in order: number,
            // severity, state, procedure, line. ISNULL substitutes '-' for a NULL procedure name
            // so %s receives text.
            string sqlCommand = Build(
                "IF ERROR_NUMBER() IS NULL \r\n    RETURN;",
                "\r\n\r\nDECLARE",
                List("@ErrorMessage    NVARCHAR(4000)",
					"@ErrorNumber     INT",
					"@ErrorSeverity   INT",
					"@ErrorState      INT",
					"@ErrorLine       INT",
					"@ErrorProcedure  NVARCHAR(200)"),
                "\r\n\r\nSELECT",
                List("@ErrorNumber = ERROR_NUMBER()",
					"@ErrorSeverity = ERROR_SEVERITY()",
					"@ErrorState = ERROR_STATE()",
					"@ErrorLine = ERROR_LINE()",
					"@ErrorProcedure = ISNULL(ERROR_PROCEDURE(), '-')"),
                "\r\n\r\nSELECT @ErrorMessage = N'Error %d, Level %d, State %d, Procedure %s, Line %d, ' + 'Message: '+ ERROR_MESSAGE();",
                "\r\n\r\nRAISERROR \r\n        (",
                List("@ErrorMessage",
					"@ErrorSeverity",
					"1", 
					"@ErrorNumber",
					"@ErrorSeverity",
					"@ErrorState",
					"@ErrorProcedure",
					"@ErrorLine"),
                ")");

            // No parameters are added; the batch reads only the ERROR_* functions.
            using (var sqlCmd = CreateCommand(sqlCommand)) {
                
                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
            }

        }
    }
}
