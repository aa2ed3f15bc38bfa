/*
 * Stored procedure that writes three installation audit flags (video audit, reviewing own session,
 * deleting own session) as system properties in one T-SQL batch and reports how many rows those
 * writes touched. After the version and permission checks it builds the batch, binds the three
 * flags through the Input struct, runs the command through the SQL pipe and reads the Count output
 * back. It then calls SetInstallationLastUpdate only when that count is above zero.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class InstallationAuditOptionUpdateV1 :
        GatewayStoredProcedure
        <
            InstallationAuditOptionUpdateV1,
            InstallationAuditOptionUpdateV1.Input,
            InstallationAuditOptionUpdateV1.Output,
            InstallationAuditOptionUpdateV1.Variables
        >
    {
        #region Data - Input

        public struct Input
        {
            /// <summary>
            /// Each mapping index is the integer value of a Variables member, so a field stays
            /// bound to its variable even if the enum is reordered.
            /// </summary>
            [InputMapping((int)Variables.DisableVideoAudit)]
            public bool DisableVideoAudit;
            [InputMapping((int)Variables.DisableSelfReview)]
            public bool DisableSelfReview;
            [InputMapping((int)Variables.DisableSelfDelete)]
            public bool DisableSelfDelete;

            public Input(bool disableVideoAudit, bool disableSelfReview, bool disableSelfDelete)
            {
                DisableVideoAudit = disableVideoAudit;
                DisableSelfReview = disableSelfReview;
                DisableSelfDelete = disableSelfDelete;
            }
        }

        #endregion

        #region Data - Output

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        #endregion

        #region Data - Variables

        public enum Variables
        {
            /// <summary>
            /// The flags are InputOutput and are filled from Input; Count has no Input field and is
            /// Output only.
            /// </summary>
            [Variable(Direction.InputOutput)]
            DisableVideoAudit,
            [Variable(Direction.InputOutput)]
            DisableSelfReview,
            [Variable(Direction.InputOutput)]
            DisableSelfDelete,

            [Variable(Direction.Output)]
            Count,
        }

        #endregion

        #region Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, bool disableVideoAudit, bool disableSelfReview, bool disableSelfDelete, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanModifyInstallationAuditOption)
            {
                RaiseUnauthorizedException("You have no permission to execute InstallationAuditOptionUpdateV1 stored procedure.");
            }

            // Each SET directly follows its property statement so @@ROWCOUNT still refers to that
            // write, and Count adds up rows across all three; for example, if only the self-delete
            // write touches a row, that last step adds 1.
            var command = Build(
                BuildSetSystemProperty(SystemPropertyItem.DisableVideoAudit, Variables.DisableVideoAudit, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.DisableReviewingOwnSession, Variables.DisableSelfReview, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT",
                BuildSetSystemProperty(SystemPropertyItem.DisableDeletingOwnSession, Variables.DisableSelfDelete, Variables.Count),
                "SET", Variables.Count, "=", Variables.Count, "+ @@ROWCOUNT"
            );

            using (var c = CreateCommand(command))
            {
                c.Parameters.AddRange(Parameters(new Input(disableVideoAudit, disableSelfReview, disableSelfDelete)));
                SqlContext.Pipe.ExecuteAndSend(c);

                // result
                count = 0;
                // count is assigned first because it is passed by ref; it stays 0 if GetValue
                // leaves it unchanged, which also skips the last-update call below.
                SqlHelper.GetValue<int>(c, Variables.Count, ref count);
            }

            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }

        #endregion
    }
}
