/*
 * Returns the owner SID of the current database. It reads sys.databases for the row whose name
 * equals DB_NAME() and sets a row count that tells whether such a row was found. The query
 * declares its named output parameters directly instead of using the Variables-driven builder.
 */
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class DatabaseOwnerGet : GatewayStoredProcedure<DatabaseOwnerGet, DatabaseOwnerGet.Input, DatabaseOwnerGet.Output, DatabaseOwnerGet.Variables>
    {
        public struct Output
        {
            /// <summary>
            /// The size of 85 matches the varbinary(85) type of the owner_sid column in
            /// sys.databases.
            /// </summary>
            [OutputMapping((int)Variables.OwnerSid, SqlDbType.VarBinary, 85)]
            public byte[] OwnerSid;
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }
        public enum Variables
        {
            [Variable(Direction.Output)] OwnerSid,
            [Variable(Direction.Output)] Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out byte[] ownerSid,  out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            ownerSid = null;

            string sql = " SELECT  @OwnerSid  =  SYS.DATABASES.OWNER_SID"
               + " FROM SYS.DATABASES WHERE SYS.DATABASES.NAME= DB_NAME() "
               + " SET  @Count  =@@ROWCOUNT ";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(new SqlParameter[] {
                OutputParameter("@OwnerSid", SqlDbType.VarBinary, 85),
                OutputParameter("@Count", SqlDbType.Int, 0)});

                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // With no matching row @@ROWCOUNT is 0, so ownerSid stays null and is not read.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, Variables.OwnerSid, ref ownerSid);
                }
            }
        }
        /// <summary>
        /// Input is empty since only the client version is passed in.
        /// </summary>
        public struct Input { }
    }
}
