/*
 * Reads the audit management server entry from the gateway's system properties and returns its
 * name plus a match count through output parameters. BuildGetSystemProperty produces SQL that
 * assigns the stored value to the Name and Count variables. The command runs through the SQL CLR
 * pipe, and the two outputs are then copied back out of the command. Name is copied only when
 * Count is positive, so a missing entry yields an empty name and a count of 0.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public partial class AuditManagementServerGetViaSystemProperty : GatewayStoredProcedure<AuditManagementServerGetViaSystemProperty, AuditManagementServerGetViaSystemProperty.Input, AuditManagementServerGetViaSystemProperty.Output, AuditManagementServerGetViaSystemProperty.Variables>
    {
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, out string name, out int count)
        {
            // Check the clientVersion
            CheckVersion(clientVersion);

            // The Variables members tell the generated SQL which output variables receive the
            // property's value and its row count.
            string sql = BuildGetSystemProperty(SystemPropertyItem.AuditManagementServer, Variables.Name, Variables.Count);

            using (SqlCommand command = CreateCommand(sql))
            {
                // Input has no fields because this procedure takes no argument besides the client
                // version.
                Input input = new Input();
                command.Parameters.AddRange(Parameters(input));

                SqlContext.Pipe.ExecuteAndSend(command);

                // Both outputs are preset so that they hold defined values even when GetValue does
                // not overwrite them.
                count = 0;
                name = string.Empty;
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                // The Name output is skipped when nothing matched, so the caller sees string.Empty
                // rather than whatever the variable holds.
                if (count > 0)
                {
                    SqlHelper.GetValue<string>(command, Variables.Name, ref name);
                }
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Name, SqlDbType.NVarChar, 255)]
            public string Name;
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Name,
            [Variable(Direction.Output)]
            Count
        }
        public struct Input { }
    }
}
