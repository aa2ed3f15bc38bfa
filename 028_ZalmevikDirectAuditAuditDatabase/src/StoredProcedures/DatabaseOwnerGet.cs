/*
 * Returns the owner SID of the current database and how many sys.databases rows matched, after
 * checking the client version. The statement fills two output parameters. The C# side reads the
 * count first and reads the SID only when a row was found, so ownerSid is null when nothing
 * matched.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{

    public class DatabaseOwnerGet : AuditDatabaseStoredProcedure<DatabaseOwnerGet, DatabaseOwnerGet.Input, DatabaseOwnerGet.Output, DatabaseOwnerGet.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out byte[] ownerSid, out int count)
        {
            CheckVersion(clientVersion);

            String stmt =
                " SELECT  @OwnerSid  =  SYS.DATABASES.OWNER_SID FROM SYS.DATABASES WHERE SYS.DATABASES.NAME= DB_NAME() "+
                " SET  @Count  =@@ROWCOUNT ";

            using (var command = CreateCommand(stmt))
            {
                // A length of 85 is the varbinary width SQL Server uses for SIDs. The order here,
                // and the indices in Output, follow Variables: OwnerSid is 0 and Count is 1.
                command.Parameters.AddRange(new[]
                {
                    OutputParameter("@OwnerSid", SqlDbType.VarBinary, 85),
                    OutputParameter("@Count", SqlDbType.Int, 0)
                    
                });
                
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                ownerSid = null;
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // With count 0 the SELECT assigned nothing, so @OwnerSid is not read.
                if(count>0)      
                    SqlHelper.GetValue(command, Variables.OwnerSid, ref ownerSid);
               
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.VarBinary, 85)]
            public byte[] OwnerSid;
            [OutputMapping(1, SqlDbType.Int)]
            public Int32 Count;
            
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            OwnerSid = 0,
            [Variable(Direction.Output)]
            Count = 1,
        }
    }
}
