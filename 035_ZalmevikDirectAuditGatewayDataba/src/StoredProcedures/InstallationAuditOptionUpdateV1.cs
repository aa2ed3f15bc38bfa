/*
 * Updates three installation-wide audit switches in one SQL batch and marks the installation as
 * changed when any row was affected. The stored procedure checks the client version and then the
 * caller's permission. It builds one command text from three property-set statements, binds the
 * three booleans through Input and runs the batch. It then reads the Count output variable and
 * calls SetInstallationLastUpdate only when that value is above zero. Input, Output and Variables
 * link each value to a parameter through the ordinal of its Variables member.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Security issue is addressed.")]
    public class InstallationAuditOptionUpdateV1 : GatewayStoredProcedure<InstallationAuditOptionUpdateV1, InstallationAuditOptionUpdateV1.Input, InstallationAuditOptionUpdateV1.Output, InstallationAuditOptionUpdateV1.Variables>		
    {
		/// <summary>
		/// InstallationAuditOptionUpdate V1 Stored Procedure
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, bool disableVideoAudit, bool disableSelfReview, bool disableSelfDelete, out int count)
        {
            // This check runs first, ahead of the permission test and any SQL.
            CheckVersion(clientVersion);

            // CanModifyInstallationAuditOption is read as a property, not called as a method. When
            // it is false, the unauthorized error is raised before any command text is built.
            if (!CanModifyInstallationAuditOption)
            {
                RaiseUnauthorizedException("You have no permission to execute InstallationAuditOptionUpdateV1 stored procedure.");
            }

            // Build joins the pieces in order into one batch. After each set statement, Count is
            // increased by @@ROWCOUNT, which in T-SQL holds the number of rows affected by the
            // statement just before it. For example, if the three statements affect 1, 0 and 1
            // rows, the additions are 1, 0 and 1. If a SET were moved away from its statement, it
            // would add another statement's row count.
            string command = StoredProcedure<InstallationAuditOptionUpdateV1, Input, Output, Variables>.Build(
                // Build set statement for each option.
                BuildSetSystemProperty(Zalmevik.DirectAudit.GatewayDatabase.Tables.SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildSetSystemProperty(Zalmevik.DirectAudit.GatewayDatabase.Tables.SystemPropertyItem.DisableReviewingOwnSession, Variables.DisableSelfReview, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildSetSystemProperty(Zalmevik.DirectAudit.GatewayDatabase.Tables.SystemPropertyItem.DisableDeletingOwnSession, Variables.DisableSelfDelete, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
                );
            // The command is disposed at the end of the using block, after its output parameter
            // has been read.
            using (SqlCommand cmd = StoredProcedure<InstallationAuditOptionUpdateV1, Input, Output, Variables>.CreateCommand(command))
            {
                cmd.Parameters.AddRange(StoredProcedure<InstallationAuditOptionUpdateV1, Input, Output, Variables>.Parameters(new Input(disableVideoAudit, disableSelfReview, disableSelfDelete)));

				// issue the SQL statement and stream records back to the client
				SqlContext.Pipe.ExecuteAndSend(cmd);

                // Capture the output parameters
                count = 0;
                // Output parameter values exist only after execution, so this read must follow
                // ExecuteAndSend. Count is set to 0 first because C# requires a ref argument to be
                // definitely assigned.
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }

            // When no row was affected, SetInstallationLastUpdate is not called and the
            // last-update mark stays as it was.
            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }

		/// <summary>
		/// InstallationAuditOptionUpdate V1 Stored Procedure Input parameters
		/// </summary>
		public struct Input
		{
            /// <summary>
            /// Ctor
            /// </summary>
            public Input(bool disableVideoAudit, bool disableSelfReview, bool disableSelfDelete)
            {
                DisableVideoAudit = disableVideoAudit;
                DisableSelfReview = disableSelfReview;
                DisableSelfDelete = disableSelfDelete;
            }

			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.DisableVideoAudit)]
			public bool DisableVideoAudit;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.DisableSelfReview)]
            public bool DisableSelfReview;

            [Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.DisableSelfDelete)]
            public bool DisableSelfDelete;        
            
		}
		
		/// <summary>
		/// InstallationAuditOptionUpdate V1 Stored Procedure Output parameters
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// Count is sent back as an int output parameter, and it is the value the method tests
			/// before calling SetInstallationLastUpdate.
			/// </summary>
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}
		
		/// <summary>
		/// InstallationAuditOptionUpdate V1 Stored Procedure Variables
		/// </summary>
		public enum Variables : int
		{
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			DisableVideoAudit,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            DisableSelfReview,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
            DisableSelfDelete,

            /// <summary>
            /// Count follows the three boolean inputs at ordinals 0, 1 and 2, so it has ordinal 3.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			Count
		}
	}	
}
