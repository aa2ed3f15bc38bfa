/*
 * Stored procedure that reads the management database administrator system property and returns it
 * as a trustee SID plus a row count. It takes no inputs beyond the client version: it builds one
 * get-property statement, binds a default Input, executes it through the SQL pipe and then reads
 * the two output parameters from the command.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabaseAdministratorGet :
        GatewayStoredProcedure
        <
            ManagementDatabaseAdministratorGet,
            ManagementDatabaseAdministratorGet.Input,
            ManagementDatabaseAdministratorGet.Output,
            ManagementDatabaseAdministratorGet.Variables
        >
    {
        #region Data - Output

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;

            [OutputMapping((int)Variables.TrusteeSid, System.Data.SqlDbType.VarBinary, 85)]
            public byte[] TrusteeSid;
        }

        #endregion

        #region Data - Variables

        public enum Variables
        {
            [Variable(Direction.Output)]
            Count,

            [Variable(Direction.Output)]
            TrusteeSid,
        }

        #endregion

        #region Procedures

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out int count, out byte[] trusteeSid)
        {
            CheckVersion(clientVersion);

            // Both outputs get defaults first, so they hold 0 and null unless the reads below
            // replace them.
            count = 0;
            trusteeSid = null;

            var command = BuildGetSystemProperty(SystemPropertyItem.Administrator, Variables.TrusteeSid, Variables.Count);

            using (var c = CreateCommand(command))
            {
                c.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(c);

                // result
                SqlHelper.GetValue<int>(c, Variables.Count, ref count);
                // TrusteeSid is read only when Count is positive; with Count 0 the SID stays null
                // rather than whatever the output parameter carries.
                if (count > 0)
                {
                    SqlHelper.GetValue<byte[]>(c, Variables.TrusteeSid, ref trusteeSid);
                }
            }
        }

        #endregion
    }
}
