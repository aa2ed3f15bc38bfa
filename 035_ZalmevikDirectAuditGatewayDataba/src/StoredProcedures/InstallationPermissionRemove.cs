/*
 * Deletes the InstallationPermission rows whose TrusteeSid equals the given SID and returns how
 * many rows were deleted. The order is a client version check, then a permission check, then
 * building the DELETE text from table and Variables members. The SID is then bound through the
 * Input struct, the command runs on the SqlContext pipe, and @@ROWCOUNT is read back into count.
 * The Variables enum, together with the InputMapping and OutputMapping attributes, ties the struct
 * fields to the command's parameters.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// DirectAudit SQLCLR stored procedure.
    /// The InstallationPermissionRemove procedure removes a trustee from the installation permissions.
    /// </summary>
    public class InstallationPermissionRemove : GatewayStoredProcedure<InstallationPermissionRemove, InstallationPermissionRemove.Input, InstallationPermissionRemove.Output
        , InstallationPermissionRemove.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The InstallationPermissionRemove procedure removes a trustee from the installation permissions.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);
            // Check permissions
            if (!CanChangeInstallationPermission)
            {
                RaiseUnauthorizedException("You have no permission to execute InstallationPermissionRemove stored procedure.");
            }
            // count is set before the command so that it already has a value when it is passed by
            // ref below.
            count = 0;
            // The equality match may hit zero, one or several rows. A SID with no entry gives
            // count 0, and duplicate entries for one SID give a count above 1.
            string cmdText = Build(
                "DELETE FROM", typeof(InstallationPermission), "WHERE", InstallationPermission.TrusteeSid, "=", Variables.TrusteeSid,
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                // Only the SID is sent as input, because Count is an output variable read after
                // execution.
                Input input = new Input(trusteeSid);
                cmd.Parameters.AddRange(Parameters(input));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            public Input(byte[] trusteeSid)
            {
                TrusteeSid = trusteeSid;
            }
            [InputMapping((int)Variables.TrusteeSid)]
            public byte[] TrusteeSid;
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }
    }
}
