/*
 * Reports the free bytes on the volume that holds a given database file. It runs three queries in
 * order over the in-process context connection. The first reads the server version and stops early
 * on older servers. The second maps the file's physical path to a database and file id. The third
 * asks sys.dm_os_volume_stats for that file's volume. The result is -1 for an unsupported server,
 * the available bytes when the path contains the reported mount point, and 0 otherwise.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using System.Diagnostics.CodeAnalysis;
using System;
using Zalmevik.DirectAudit.AuditDatabase.Resources;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Select left disk space for index file
    /// </summary>
    /// <param name="size">returns the left volume, or -1 if not supported</param>
    public class GetDiskFreeSpace : AuditDatabaseStoredProcedure<GetDiskFreeSpace, GetDiskFreeSpace.Input, GetDiskFreeSpace.Output, GetDiskFreeSpace.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string Path;

            public Input(string path)
            {
                this.Path = path;
            }
        }
        public struct Output
        {
            [OutputMapping(1, SqlDbType.BigInt)]
            public long Size;
        }
        /// <summary>
        /// Path and Size take values 0 and 1, matching InputMapping(0) and OutputMapping(1).
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Path,
            [Variable(Direction.Output)]
            Size
        };

        /// <summary>
        /// Unlike the account procedures, the attribute names collector rather than managementdb in
        /// ExecuteBy.
        /// </summary>
        [SqlFunction(Name = "GetDiskFreeSpace")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static void StoredProcedure(string clientVersion, string path, out long size)
        {
            // size is assigned first so the out parameter has a value on every return path.
            size = 0;

            CheckVersion(clientVersion);

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                // The context connection runs inside the calling session, so all three commands
                // share it.
                connection.Open();

                // check DB version
                string dbVersion;
                using (SqlCommand command = connection.CreateCommand())
                {
                    // check db version
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText =
                        "SELECT SERVERPROPERTY('productversion')";
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        reader.Read();
                        dbVersion = reader.GetString(0);
                    }

                    // This is a numeric version comparison: '9.00.5000.00' and '10.0.1600.22'
                    // both sort before '10.50.2500.0' and return -1.
                    if (new Version(@"10.50.2500.0").CompareTo(new Version(dbVersion)) > 0)
                    {
                        // sql version not supported
                        size = -1;
                        // -1 reaches the caller through size as the unsupported marker, and the
                        // later queries are skipped.
                        return;
                    }
                }

                // get database_id & file_id
                int database_id, file_id;
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText =
                        "SELECT database_id, file_id FROM sys.master_files AS f where physical_name = @physicalName";
                    // A null path becomes DBNull. An equality test against NULL matches no row.
                    command.Parameters.AddWithValue("@physicalName", (object)path ?? DBNull.Value);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // When no file has this physical name, Read returns false and GetInt32
                        // throws instead of producing a size.
                        reader.Read();
                        database_id = reader.GetInt32(0);
                        file_id = reader.GetInt32(1);
                    }
                }

                // call dynamic management function
                // sys.dm_os_volume_stats (Transact-SQL)
                // we need VIEW SERVER STATE permission
                using (SqlCommand command = connection.CreateCommand())
                {
                    // Both ids are Int32 values read from the server, so only the two numbers are
                    // formatted into the function call.
                    string commandText = String.Format("SELECT DISTINCT volume_mount_point, available_bytes FROM sys.dm_os_volume_stats({0},{1})", database_id, file_id);
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText = commandText;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        reader.Read();
                        var volume_mount_point = reader.GetString(0);
                        var available_bytes = reader.GetInt64(1);

                        // Only the first row is read. The mount point is matched
                        // case-insensitively anywhere in the path: for D:\Data\audit.mdf and a
                        // mount point of d:\ the test passes and size becomes available_bytes.
                        // With no match, size stays 0.
                        if (path.IndexOf(volume_mount_point, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            size = available_bytes;
                        }

                        // Returning inside the using blocks still disposes the reader, command and
                        // connection.
                        return;
                    }
                }
            }
        }
    }
}
