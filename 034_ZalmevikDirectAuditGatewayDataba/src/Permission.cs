using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// The trustee bookkeeping of the *PermissionSet procedures: which trustees a new access list
    /// drops, and the removal of the database accounts (made by UserAccountsAdd) of trustees that
    /// hold no permission any more.
    /// </summary>
    internal static class Permission
    {
        /// <summary>
        /// Hands each row of the current permission list to the collector.
        /// </summary>
        internal static void GetExistingTrusteeSids<T>(IEnumerable<T> rows, Action<T> collect)
        {
            foreach (T row in rows)
            {
                collect(row);
            }
        }

        /// <summary>
        /// The existing trustees that the new access list no longer names.
        /// </summary>
        internal static IList<byte[]> GetRemovedTrusteeSids(AceEntry[] source, IList<byte[]> existingTrusteeSids)
        {
            List<byte[]> removed = new List<byte[]>();
            foreach (byte[] sid in existingTrusteeSids)
            {
                if (!Array.Exists(source, ace => SameSid(ace.TrusteeSid, sid)))
                {
                    removed.Add(sid);
                }
            }
            return removed;
        }

        /// <summary>
        /// Takes the database user of each trustee that holds no permission any more out of the
        /// [user] role and drops it.
        /// </summary>
        internal static void RemoveUserAccounts(IList<byte[]> trusteeSids)
        {
            AccessRight accessRight = new AccessRight();
            foreach (byte[] sid in trusteeSids)
            {
                if (sid == null || accessRight.AnyAssignedPermission(sid))
                {
                    continue;
                }

                string sql = string.Join(Environment.NewLine, new string[]
                {
                    "DECLARE @name sysname",
                    "SELECT @name = name FROM sys.database_principals WHERE sid = @sid",
                    "IF @name IS NOT NULL",
                    "BEGIN",
                    "BEGIN TRY EXEC sp_droprolemember 'user', @name END TRY BEGIN CATCH END CATCH",
                    "BEGIN TRY EXEC('DROP USER ' + QUOTENAME(@name)) END TRY BEGIN CATCH END CATCH",
                    "END"
                });
                using (SqlCommand command = SqlHelper.CreateCommand(sql))
                {
                    command.Parameters.Add(new SqlParameter("@sid", SqlDbType.VarBinary, 85) { Value = sid });
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
        }

        private static bool SameSid(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
