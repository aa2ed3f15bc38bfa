/*
 * Inserts one InstallationPermission row for a trustee SID, a trustee type and an access right,
 * and returns how many rows the insert created. After the client version check, callers without
 * the installation-permission right are rejected. The INSERT text is built from table column
 * members and Variables members. The Input struct's fields are then bound as parameters, the
 * command runs through the SqlContext pipe, and @@ROWCOUNT comes back through the Count output
 * variable. Each Variables member's integer is what the InputMapping and OutputMapping attributes
 * use to pair struct fields with command parameters.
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
    /// The InstallationPermissionAdd procedure adds a trustee to the installation permissions.
    /// </summary>
    public class InstallationPermissionAdd : GatewayStoredProcedure<InstallationPermissionAdd, InstallationPermissionAdd.Input, InstallationPermissionAdd.Output
        , InstallationPermissionAdd.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The InstallationPermissionAdd procedure adds a trustee to the installation permissions.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] trusteeSid, int trusteeType, int accessRight
            , out int count)
        {
            CheckVersion(clientVersion);
            // Check permissions
            if (!CanChangeInstallationPermission)
            {
                RaiseUnauthorizedException("You have no permission to execute InstallationPermissionAdd stored procedure.");
            }
            // The SET must follow the INSERT directly because each statement resets @@ROWCOUNT. A
            // successful single-row insert leaves Count at 1.
            string cmdText = Build(
                "INSERT INTO", typeof(InstallationPermission), "(",
                List(InstallationPermission.TrusteeSid, InstallationPermission.TrusteeType, InstallationPermission.AccessRight),
                ") VALUES (",
                List(Variables.TrusteeSid, Variables.TrusteeType, Variables.AccessRight), ")",
                "SET", Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                // Input carries the three arguments unchanged so that Parameters(input) can create
                // one parameter for each input variable named in the text.
                Input input = new Input(trusteeSid, trusteeType, accessRight);
                cmd.Parameters.AddRange(Parameters(input));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // count must be assigned before it is passed by ref, and it stays 0 unless the
                // output value is written into it.
                count = 0;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// The Direction attributes split the members into values sent to the command (TrusteeSid,
        /// TrusteeType, AccessRight) and the value read back afterwards (Count).
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Input)]
            TrusteeType,
            [Variable(Direction.Input)]
            AccessRight,
            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            public Input(byte[] trusteeSid, int trusteeType, int accessRight)
            {
                TrusteeSid = trusteeSid;
                TrusteeType = trusteeType;
                AccessRight = accessRight;
            }
            [InputMapping((int)Variables.TrusteeSid)]
            public byte[] TrusteeSid;
            [InputMapping((int)Variables.TrusteeType)]
            public int TrusteeType;
            [InputMapping((int)Variables.AccessRight)]
            public int AccessRight;
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }
    }
}
