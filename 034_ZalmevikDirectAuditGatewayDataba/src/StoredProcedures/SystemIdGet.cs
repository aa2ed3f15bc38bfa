/*
 * Returns the value of the SystemId system property along with how many rows matched.
 * BuildGetSystemProperty produces SQL that fills the SystemId and Count variables, and the command
 * runs through the SQL CLR pipe. The id is read only when Count is above zero, so a missing
 * property yields Guid.Empty and 0. There is no permission check beyond the client version check.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class SystemIdGet : GatewayStoredProcedure<
        SystemIdGet, SystemIdGet.Input,
        SystemIdGet.Output, SystemIdGet.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.SystemId, SqlDbType.UniqueIdentifier)]
            public Guid SystemId;

            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            SystemId,

            [Variable(Direction.Output)]
            Count
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out Guid systemId, out int count)
        {
            CheckVersion(clientVersion);

            var procedureSql = BuildGetSystemProperty(SystemPropertyItem.SystemId, Variables.SystemId, Variables.Count);

            using (var cmd = CreateCommand(procedureSql))
            {
                cmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // These defaults are what the caller gets when no property row exists.
                count = 0;
                systemId = Guid.Empty;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.SystemId, ref systemId);
                }
            }
        }
        public struct Input { }
    }
}
