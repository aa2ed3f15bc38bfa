namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class does <see cref="WindowsDesktopInfo.GetDesktopInfo(Guid, out string, out string)"/>.
    /// </summary>
    public class WindowsDesktopInfoGet : AuditDatabaseStoredProcedure<WindowsDesktopInfoGet, WindowsDesktopInfoGet.Input, WindowsDesktopInfoGet.Output, WindowsDesktopInfoGet.Variables>
    {
        /// <summary>
        /// This procedure gets information for the desktop specified by identifier.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="desktopGuid">Desktop identifier</param>
        /// <param name="desktopName">Desktop name</param>
        /// <param name="roleUsed">Desktop acting role</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid desktopGuid, out string desktopName, out string roleUsed)
        {
            CheckVersion(clientVersion);

            // Empty strings are set first so the out parameters are always assigned, even when no
            // DesktopInfo row matches.
            desktopName = "";
            roleUsed = "";

            // If no row matches, the SELECT assigns nothing and both output parameters stay NULL;
            // if more than one row matched, the variables would take values from one of them.
            const string commandText =
@" SELECT " +
" @DesktopName  =  [DesktopInfo].[DesktopName] " + " , " +
" @RoleUsed  =  [DesktopInfo].[RoleUsed] " +
" FROM  [DesktopInfo] " +
" WHERE  [DesktopInfo].[DesktopGuid] " + " = " + " @DesktopGuid ";

            using (var command = CreateCommand(commandText))
            {
                // The input parameter's SQL type is inferred from the Guid value.
                command.Parameters.Add(new SqlParameter("@DesktopGuid", desktopGuid));
                // Both outputs are NVarChar(255), matching the 255 declared on the Output mapping;
                // a longer stored value would come back cut to this size.
                command.Parameters.Add(new SqlParameter("@DesktopName", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output });
                command.Parameters.Add(new SqlParameter("@RoleUsed", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output });

                SqlContext.Pipe.ExecuteAndSend(command);

                // The two reads happen after execution; a NULL output presumably leaves the
                // empty-string default in place.
                SqlHelper.GetValue(command, Variables.DesktopName, ref desktopName);
                SqlHelper.GetValue(command, Variables.RoleUsed, ref roleUsed);
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsDesktopInfoGet'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Desktop identifier
            /// </summary>
            [InputMapping((int)Variables.DesktopGuid)]
            public Guid DesktopGuid;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="desktopGuid">Desktop identifier</param>
            public Input(Guid desktopGuid)
            {
                this.DesktopGuid = desktopGuid;
            }
        }

        /// <summary>
        /// Output parameters for the stored procedure 'WindowsDesktopInfoGet'
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Desktop name
            /// </summary>
            [OutputMapping((int)Variables.DesktopName, SqlDbType.NVarChar, 255)]
            public string DesktopName;

            /// <summary>
            /// Desktop acting role
            /// </summary>
            [OutputMapping((int)Variables.RoleUsed, SqlDbType.NVarChar, 255)]
            public string RoleUsed;
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsDesktopInfoGet'
        /// </summary>
        public enum Variables
        {
            #region Variables
            /// <summary>
            /// Desktop identifier
            /// </summary>
            [Variable(Direction.Input)]
            DesktopGuid,

            /// <summary>
            /// Desktop name
            /// </summary>
            [Variable(Direction.Output)]
            DesktopName,

            /// <summary>
            /// Desktop acting role
            /// </summary>
            [Variable(Direction.Output)]
            RoleUsed,
            #endregion
        }
    } // End of class WindowsDesktopInfoGet
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
