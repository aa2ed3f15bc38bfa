/*
 * Writes a new display name into the system property item that ManagementDatabaseNameGet reads,
 * and returns how many rows the write affected. After the version check, CanModifyDatabaseName
 * gates the update. BuildSetSystemProperty produces the SQL, the Input value supplies the name,
 * and Count is read back after ExecuteAndSend. A positive count triggers
 * SetInstallationLastUpdate, which here runs inside the using block, before the command is
 * disposed.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{    
    public class ManagementDatabaseNameUpdate : GatewayStoredProcedure<ManagementDatabaseNameUpdate, ManagementDatabaseNameUpdate.Input, ManagementDatabaseNameUpdate.Output, ManagementDatabaseNameUpdate.Variables>
    {
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string name, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanModifyDatabaseName())
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseNameUpdate stored procedure.");
            
            // count stays 0 when the write reports no affected rows, and in that case the
            // last-update marker is not set.
            count = 0;

            var sql = BuildSetSystemProperty(Tables.SystemPropertyItem.DisplayName, Variables.Name, Variables.Count);
            using (var command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(command);

                SqlHelper.GetValue(command, Variables.Count, ref count);
                if (count > 0)
                    SetInstallationLastUpdate();
            }
        }

        public struct Input
        {
            // ReSharper disable once NotAccessedField.Global
            [InputMapping(0)]                                       public string Name;

            public Input(string name)
            {
                Name = name;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 1 follows the single input index 0 used for Name.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]                       public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]                                Name,
            [Variable(Direction.Output)]                               Count,
        }
    }
}
