/*
 * Reports how many pages of the current database are not yet reserved, returned as an int output.
 * Once CheckVersion accepts the client version, the method builds one SELECT that assigns the
 * result to the Size output variable. It runs that SELECT through the SQL CLR pipe and then reads
 * the output parameter back into size.
 */
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class DiskUsageGetUnallocated : AuditDatabaseStoredProcedure<DiskUsageGetUnallocated, DiskUsageGetUnallocated.Input,
        DiskUsageGetUnallocated.Output, DiskUsageGetUnallocated.Variables> {
        public struct Output {
            // 2200 Client size estimation relies on this being an 'int', not a 'long'.
            // It uses an 'int' to hold the result without checking for overflow
            [OutputMapping(0, System.Data.SqlDbType.Int)] public int Size;
        }

        /// <summary>
        ///     StoredProcedure Call
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int size) {
            CheckVersion(clientVersion);

            // (from http://stackoverflow.com/questions/2693514/amount-of-free-space-in-a-mssql-database)
            var sqlCommand = Build("SELECT", Variables.Size, "=", @"CASE WHEN dbsize >= reservedpages
                                                      THEN  (dbsize - reservedpages)
                                                      ELSE 0 END
                                 FROM ( SELECT dbsize = sum(convert(BIGINT, CASE WHEN STATUS & 64 = 0
                                                                            THEN size ELSE 0 END))
                                        FROM dbo.sysfiles ) as files
                                     ,( SELECT reservedpages = sum(a.total_pages) 
                                        FROM sys.partitions p
                                        INNER JOIN sys.allocation_units a
                                        ON p.partition_id = a.container_id
                                        LEFT JOIN sys.internal_tables it
                                        ON p.object_id = it.object_id ) as partitions");
            using (var sqlCmd = CreateCommand(sqlCommand)) {
                sqlCmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
                // Assigned before the call because a ref argument must be definitely assigned. It
                // is also the value the caller sees if GetValue leaves it unchanged.
                size = 0;
                SqlHelper.GetValue(sqlCmd, Variables.Size, ref size);
            }
        }

        /// <summary>
        /// Size is the only variable and is an output; it matches OutputMapping index 0 in Output.
        /// </summary>
        public enum Variables {
            [Variable(Direction.Output)]
            Size
        }
    }
}
