/*
 * Looks up the SID of the current database's owner in sys.databases and returns it with the number
 * of matching rows, so a caller can tell a found owner from none.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class DatabaseOwnerGet : AuditDatabaseStoredProcedure<DatabaseOwnerGet, DatabaseOwnerGet.Input, DatabaseOwnerGet.Output, DatabaseOwnerGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion,out byte[] ownerSid, out int count)
        {
            CheckVersion(clientVersion);
            // The SET must come straight after the SELECT, because @@ROWCOUNT reports only the
            // statement just before it.
            string sql = Build
            (
                "SELECT",Variables.OwnerSid,"=",
                "SYS.DATABASES.OWNER_SID FROM SYS.DATABASES WHERE SYS.DATABASES.NAME= DB_NAME()",
                "SET",Variables.Count,"=@@ROWCOUNT"
            );

            using(SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(Parameters(default(Input)));

                SqlContext.Pipe.ExecuteAndSend(command);

                count = 0;
                ownerSid = null;
                SqlHelper.GetValue(command,Variables.Count,ref count);
                // ownerSid stays null unless a row was found, since the SID is read only when
                // count is positive.
                if( count > 0 )
                {
                    SqlHelper.GetValue(command,Variables.OwnerSid,ref ownerSid);
                }
            }
        }

        public struct Output
        {
            /// <summary>
            /// The size of 85 bytes matches the varbinary(85) type of sys.databases.owner_sid.
            /// </summary>
            [OutputMapping(0, SqlDbType.VarBinary, 85)]
            public byte[] OwnerSid;

            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

		public enum Variables
		{
            [Variable(Direction.O)]
            OwnerSid,

            [Variable(Direction.O)]
            Count
		}
	}
}
