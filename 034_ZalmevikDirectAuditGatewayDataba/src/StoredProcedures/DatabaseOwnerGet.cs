/*
 * Returns the owner SID of the current database, read from the sys.databases row whose name is
 * DB_NAME(), together with a Count of the rows found. The SID is read only when Count is above
 * zero.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure DatabaseOwnerGet
    /// 
    /// Description: This stored procedure get the owner of the database
    /// </summary>
    public partial class DatabaseOwnerGet : GatewayStoredProcedure<DatabaseOwnerGet, DatabaseOwnerGet.Input, DatabaseOwnerGet.Output, DatabaseOwnerGet.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// 85 bytes is the size SQL Server uses for SIDs in columns such as
            /// sys.databases.owner_sid.
            /// </summary>
            [OutputMapping(0, SqlDbType.VarBinary, 85)]
            public Byte[] OwnerSid;
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            OwnerSid,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out Byte[] ownerSid, out Int32 count)
        {
            CheckVersion(clientVersion);

            count = 0;
            ownerSid = null;

            // The SELECT assigns owner_sid to the OwnerSid variable, and the SET then captures
            // @@ROWCOUNT. That value is 1 when the database row exists and 0 otherwise.
            string sql = Build(
                "SELECT", Variables.OwnerSid, "=", "SYS.DATABASES.OWNER_SID " +
                "FROM SYS.DATABASES " +
                "WHERE SYS.DATABASES.NAME= DB_NAME()", "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(default(Input)));

                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // With a Count of 0, the SID variable was never assigned, so ownerSid stays null
                // as set above.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.OwnerSid, ref ownerSid);
                }
            }
        }
    }
}
