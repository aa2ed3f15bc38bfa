/*
 * Records a desktop's GUID, name and role as one row in the desktop-info table, running as a SQL
 * CLR stored procedure inside the server. Input maps the procedure's three arguments after
 * clientVersion onto positions 0 to 2, the same order as the Variables members. StoredProcedure
 * checks the client version first. It then inserts the row over the in-process context connection.
 * A duplicate-key failure is absorbed, so registering the same desktop again still succeeds.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsDesktopInfoAdd : AuditDatabaseStoredProcedure<WindowsDesktopInfoAdd, WindowsDesktopInfoAdd.Input, WindowsDesktopInfoAdd.Output, WindowsDesktopInfoAdd.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] DesktopGuid,
            [Variable(Direction.Input)] DesktopName,
            [Variable(Direction.Input)] RoleUsed
        }
        public struct Input
        {
            [InputMapping(0)] public Guid DesktopGuid;
            [InputMapping(1)] public string DesktopName;
            [InputMapping(2)] public string RoleUsed;
            public Input(Guid desktopGuid, string desktopName, string roleUsed)
            {
                DesktopGuid = desktopGuid;
                DesktopName = desktopName;
                RoleUsed = roleUsed;
            }
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid desktopGuid, string desktopName, string roleUsed)
        {
            CheckVersion(clientVersion);
            // Only table and column names are joined into the text; the three values travel as
            // parameters.
            string query = @" INSERT INTO " + T(DesktopInfo.Table) 
                + @" ( "
                + F(DesktopInfo.DesktopGuid) + ", "
                + F(DesktopInfo.DesktopName) + ", "
                + F(DesktopInfo.RoleUsed)
                + @" ) VALUES ( "
                + " @DesktopGuid, @DesktopName, @RoleUsed"
                + @" );";
            try
            {
                // "context connection=true" is the SQL CLR connection that runs on the caller's
                // own session, so the insert takes part in the caller's transaction.
                using (SqlConnection spc = new SqlConnection("context connection=true"))
                {
                    spc.Open();
                    using (SqlCommand command = CreateCommand(spc, query))
                    {
                        command.Parameters.Add(new SqlParameter("@DesktopGuid", desktopGuid));
                        command.Parameters.Add(new SqlParameter("@DesktopName", desktopName));
                        // A parameter whose Value is null is not sent at all, so a null role
                        // becomes DBNull.Value and is stored as SQL NULL.
                        command.Parameters.Add(new SqlParameter("@RoleUsed", roleUsed??((object)DBNull.Value)));
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException e)
            {
                // If DesktopGuid already exists, no insert is needed.
                if (e.Number != 2627)
                {
                    // Only error 2627, SQL Server's unique or primary key violation, is absorbed.
                    // For example, a second call with the same GUID and a new name keeps the first
                    // row as stored and returns normally. Every other SQL error is rethrown here
                    // with its original stack.
                    throw;
                }
            }
        }
    }
}
