/*
 * Reads the creation date of the gateway database's CLR assembly from sys.assemblies and returns
 * it in UTC. The procedure checks the client version and runs a query that assigns create_date
 * into an output parameter. It sends the command through the SqlContext pipe, then reads the
 * parameter back into the out argument. The Variables enum and the Output struct pair that
 * parameter with the CreationTime field through the enum's integer value.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// DirectAudit SQLCLR stored procedure.
    /// The CreationTimeGet procedure gets data from a sys.assemblies system table.
    /// </summary>
    public partial class CreationTimeGet : GatewayStoredProcedure<CreationTimeGet, CreationTimeGet.Input, CreationTimeGet.Output, CreationTimeGet.Variables>
    {
        /// <summary>
        /// DirectAudit SQLCLR stored procedure.
        /// The CreationTimeGet procedure gets data from a sys.assemblies system table.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out DateTime creationTime)
        {
            CheckVersion(clientVersion);
            // The LIKE pattern matches every assembly whose name begins with the prefix. When
            // several rows match, the assignment leaves one of their dates in @CreationTime. When
            // none match, the assignment does not run.
            string cmdText = " SELECT  @CreationTime  =  sys.assemblies.create_date FROM sys.assemblies WHERE sys.assemblies.name LIKE 'Zalmevik.DirectAudit.GatewayDatabase%' ";
            using (SqlCommand cmd = CreateCommand(cmdText))
            {
                cmd.Parameters.AddRange(new SqlParameter[]{
                        OutputParameter("@CreationTime", System.Data.SqlDbType.DateTime, 0),
                        });
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // The out argument must hold a value before it is passed by ref.
                // SqlDateTime.MinValue is the smallest date that SQL Server's datetime type can
                // hold.
                creationTime = SqlDateTime.MinValue.Value;
                SqlHelper.GetValue(cmd, Variables.CreationTime, ref creationTime);
                // ToUniversalTime shifts a value whose Kind is Local or Unspecified by the
                // server's local offset. A value whose Kind is Utc comes back unchanged.
                creationTime = creationTime.ToUniversalTime();
            }
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            CreationTime
        }

        public struct Output
        {
            [OutputMapping((int)Variables.CreationTime, System.Data.SqlDbType.DateTime)]
            public DateTime CreationTime;
        }
        public struct Input { }
    }
}
