/*
 * Reports the free bytes on the volume holding a given database file path, or -1 when the server
 * version is below the level checked for sys.dm_os_volume_stats. Over one context connection it
 * runs three queries in order. The first reads the server product version, the second finds the
 * database and file ids whose physical_name equals the path, and the third reads the volume stats
 * for that pair. size stays 0 when the returned mount point does not occur in the path.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class GetDiskFreeSpace : AuditDatabaseStoredProcedure<GetDiskFreeSpace, GetDiskFreeSpace.Input, GetDiskFreeSpace.Output,
                                         GetDiskFreeSpace.Variables>
    {
        [SqlFunction(Name = "GetDiskFreeSpace")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, NoExecuteAsOnRds = true, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static void StoredProcedure(string clientVersion, string path, out long size)
        {
            // 0 is also the result for a path whose mount point does not match. It is set before
            // the version check, so every return leaves size assigned.
            size = 0;
            CheckVersion(clientVersion);

            using (var conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                string mssqlVersion;
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = "SELECT SERVERPROPERTY('productversion')";
                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read();
                        mssqlVersion = reader.GetString(0);

                        // dm_os_volume_stats added from Microsoft SQL Server 2008 R2 Service Pack 1
                        if (new System.Version("10.50.2500.0").CompareTo(new System.Version(mssqlVersion)) > 0)
                        {
                            // Reached when CompareTo is positive, meaning the server version is
                            // lower than 10.50.2500.0. For example, 10.50.1600.1 has build 1600,
                            // which is below 2500, so size is -1. For 11.0.2100.60 the major
                            // version 11 exceeds 10 and the lookups continue.
                            size = -1;  // not support dm_os_volume_stats
                            return;
                        }
                    }
                }

                int databaseId, fileId;
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The path is bound as a parameter and is compared by equality with
                    // physical_name. Only the first returned row supplies the ids.
                    command.CommandText = "SELECT database_id, file_id FROM sys.master_files AS f where physical_name = @path";

                    command.Parameters.Add(new SqlParameter("@path", path));

                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read();
                        databaseId = reader.GetInt32(0);
                        fileId = reader.GetInt32(1);
                    }
                }
            
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    // The two ids are integers from the previous query, written as the arguments
                    // of the function call. DISTINCT collapses repeated rows, and only the first
                    // row is read.
                    command.CommandText = "SELECT DISTINCT volume_mount_point, available_bytes FROM sys.dm_os_volume_stats(" +
                        databaseId.ToString() + "," + fileId.ToString() + ")";

                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read();
                            
                        string volumeMountPoint = reader.GetString(0);
                        long availableSize = reader.GetInt64(1);

                        // This is a case-insensitive substring test. With path D:\Data\audit.mdf
                        // and mount point D:\ the index is 0, so size takes available_bytes. A
                        // mount point absent from the path leaves size at 0.
                        if (path.IndexOf(volumeMountPoint, System.StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            size = availableSize;
                        }
                    }
                }
            }
        }

        public struct Input
        {
            /// <summary>
            /// Index 0 is the path parameter after clientVersion; Size at index 1 is BigInt to
            /// match the long out parameter.
            /// </summary>
            [InputMapping(Index = 0)]
            public string Path;

            public Input(string path)
            {
                Path = path;
            }
        }

        public struct Output
        {
            [OutputMapping(Index = 1, Type = SqlDbType.BigInt)]
            public long Size;
        }

        public enum Variables
        {
            [Variable(Direction = Direction.Input)]
            Path,
            [Variable(Direction = Direction.Output)]
            Size,
        }
    }
}
