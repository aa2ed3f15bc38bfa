/*
 * Reads back a desktop's name and role by its GUID, as a SQL CLR stored procedure that returns
 * them through output parameters. Variables marks DesktopGuid as input and the two text values as
 * outputs, and positions 0 to 2 match the InputMapping and OutputMapping numbers. StoredProcedure
 * checks the client version and runs a SELECT that assigns the columns to SQL output variables. It
 * sends the command through the pipe, then copies the output parameters into the C# out arguments.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsDesktopInfoGet : AuditDatabaseStoredProcedure<WindowsDesktopInfoGet, WindowsDesktopInfoGet.Input, WindowsDesktopInfoGet.Output, WindowsDesktopInfoGet.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            DesktopGuid,
            [Variable(Direction.Output)]
            DesktopName,
            [Variable(Direction.Output)]
            RoleUsed,
        }
        public struct Input
        {
            [InputMapping(0)] public Guid DesktopGuid;
            public Input(Guid desktopGuid)
            {
                DesktopGuid = desktopGuid;
            }
        }
        public struct Output
        {
            [OutputMapping(1, SqlDbType.NVarChar, 255)]
            public string DesktopName;
            [OutputMapping(2, SqlDbType.NVarChar, 255)]
            public string RoleUsed;
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid desktopGuid, out string desktopName, out string roleUsed)
        {
            CheckVersion(clientVersion);
            // Out arguments must be assigned before return; empty strings give both of them a
            // value before GetValue runs.
            desktopName = "";
            roleUsed = "";
            // If no row has the GUID, the SELECT assigns nothing and both output parameters stay
            // NULL. The GUID is passed as a parameter and is not spliced into the text.
            string query = @" SELECT @DesktopName = " + F(DesktopInfo.DesktopName)
                + @" , @RoleUsed = " + F(DesktopInfo.RoleUsed)
                + @" FROM " + T(DesktopInfo.Table) 
                + @" WHERE " + F(DesktopInfo.DesktopGuid) + " = @DesktopGuid ";
            using(SqlCommand command = CreateCommand(query))
            {
                command.Parameters.Add(new SqlParameter("@DesktopGuid", desktopGuid));
                command.Parameters.Add(new SqlParameter("@DesktopName", SqlDbType.NVarChar, 255)
                                        { Direction = ParameterDirection.Output} );
                command.Parameters.Add(new SqlParameter("@RoleUsed", SqlDbType.NVarChar, 255)
                                        { Direction = ParameterDirection.Output} );
                // Output parameter values can be read only after this call has run the batch.
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.DesktopName, ref desktopName);
                SqlHelper.GetValue(command, Variables.RoleUsed, ref roleUsed);
            }
        }
    }
}
