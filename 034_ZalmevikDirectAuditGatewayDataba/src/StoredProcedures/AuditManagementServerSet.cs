/*
 * Stores the name of the audit management server as a system property, allowing only management
 * database administrators. It returns in count the number of rows the property statement affected.
 * The SQL is built, the name is bound as its single input parameter, the batch runs through the
 * SQL pipe, and the Count variable is read back.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditManagementServerSet :
        GatewayStoredProcedure<AuditManagementServerSet, AuditManagementServerSet.Input, AuditManagementServerSet.Output, AuditManagementServerSet.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, string name, out int count)
        {
            if (!IsManagementDatabaseAdministrator)
                RaiseUnauthorizedException("You have no permission to execute AuditManagementServerSet stored procedure.");

            var procSetupSql = Build(
                BuildSetSystemProperty(SystemPropertyItem.AuditManagementServer, Variables.Name, null),
                "SET", Variables.Count, "= @@ROWCOUNT");

            using (var command = CreateCommand(procSetupSql))
            {
                command.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // count must be assigned before it can be passed by ref to GetValue.
                count = 0;
                command.GetValue(Variables.Count, ref count);
            }
        }

        public struct Input
        {
            [InputMapping(0)] public string Name;

            public Input(string name)
            {
                Name = name;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Position 1 follows name in the procedure's parameter list, not counting
            /// clientVersion.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)] public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] Name,
            [Variable(Direction.Output)] Count,
        }
    }
}
