/*
 * Re-raises the error that is current in the calling scope. At run time the T-SQL batch returns at
 * once when ERROR_NUMBER() is NULL. Otherwise it copies the error's number, severity, state, line
 * and procedure into variables and calls RAISERROR with them, sending the result to the caller
 * through SqlContext.Pipe.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Database-version raising errors.
	/// </summary>
	public class RethrowError : AuditDatabaseStoredProcedure<RethrowError, RethrowError.Input, RethrowError.Output, RethrowError.Variables>
	{
	    /// <summary>
	    /// These empty types only fill the base class's generic slots; the procedure has no mapped
	    /// inputs or outputs.
	    /// </summary>
	    public struct Input { }
	    public struct Output { }
	    public enum Variables { }
		/// <summary>
		/// Re-raises the error in the calling scope.
		/// </summary>
		/// <param name="clientVersion">The client's version, which will be checked against the strong-named assembly version.</param>
		[NotNull, StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public new static void StoredProcedure(String clientVersion)
		{
			CheckVersion(clientVersion);

			// After the message, the severity and state 1, the RAISERROR arguments fill the
			// message's placeholders in order: %d number, %d level, %d state, %s procedure, %d
			// line. ISNULL supplies '-' so that %s never receives NULL.
			var storedProcedure = Build
			(
				"IF ERROR_NUMBER() IS NULL \r\n    RETURN;", 
				"\r\n\r\nDECLARE", List
				(
					"@ErrorMessage    NVARCHAR(4000)",
					"@ErrorNumber     INT",
					"@ErrorSeverity   INT",
					"@ErrorState      INT",
					"@ErrorLine       INT",
					"@ErrorProcedure  NVARCHAR(200)"
				),
				"\r\n\r\nSELECT", List
				(
					"@ErrorNumber = ERROR_NUMBER()",
					"@ErrorSeverity = ERROR_SEVERITY()",
					"@ErrorState = ERROR_STATE()",
					"@ErrorLine = ERROR_LINE()",
					"@ErrorProcedure = ISNULL(ERROR_PROCEDURE(), '-')"
				),
				"\r\n\r\nSELECT @ErrorMessage = N'Error %d, Level %d, State %d, Procedure %s, Line %d, ' + 'Message: '+ ERROR_MESSAGE();",
				"\r\n\r\nRAISERROR \r\n        (", List
				(
					"@ErrorMessage", 
					"@ErrorSeverity", 
					1.ToString(), 
					"@ErrorNumber",
					"@ErrorSeverity", 
					"@ErrorState",
					"@ErrorProcedure",
					"@ErrorLine"
				),
				")"
			);

			using (var command = CreateCommand(storedProcedure))
			{
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}
	}
}
