/*
 * Answers whether any audit store already has a given name, returning the result as a single bit
 * through an out parameter. After CheckVersion, an IF EXISTS batch sets the output variable to 1
 * or 0. The name is passed as a bound parameter, and the value is read back from the command after
 * execution.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;

    public class AuditStoreNameExists : GatewayStoredProcedure<AuditStoreNameExists, AuditStoreNameExists.Input, AuditStoreNameExists.Output, AuditStoreNameExists.Variables>
    {
        // Input
        public struct Input
        {
            [InputMapping(0)]
            public string Name;

            public Input(
                string name)
            {
                this.Name = name;
            }
        }

        // Variables
        public enum Variables
        {
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Name,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Exists,
        }

        // Output
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }

        // StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static new void StoredProcedure(
            string clientVersion,
            string name,
            out bool exists)
        {
            GatewayStoredProcedure<AuditStoreNameExists, Input, Output, Variables>.CheckVersion(clientVersion);

            // Both branches assign Exists, so after the batch runs it is always 1 or 0. The
            // comparison follows the name column's collation in SQL Server.
            var commandText = AuditStoreNameExists.Build(
                // If Exists
                "IF EXISTS(SELECT",
                AuditStore.Name,
                "FROM",
                typeof(AuditStore),
                "WHERE",
                AuditStore.Name,
                "=",
                Variables.Name,
                ")",
                "SET",
                Variables.Exists,
                "=",
                "1",
                // Else
                "ELSE",
                "SET",
                Variables.Exists,
                "=",
                "0");

            using (var cmd = CreateCommand(commandText))
            {
                cmd.Parameters.AddRange(Parameters(new Input(name)));

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // A ref argument must be definitely assigned in C#, and an out parameter is not
                // until this line, so false has to be set before GetValue.
                exists = false;
                SqlHelper.GetValue(cmd, Variables.Exists, ref exists);
            }
        }
    }
}
