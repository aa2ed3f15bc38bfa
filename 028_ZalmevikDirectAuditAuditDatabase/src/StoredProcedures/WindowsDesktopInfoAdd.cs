namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Common.SqlClr;

    /// <summary>
    /// This class adds information for the specified desktop.
    /// </summary>
    public class WindowsDesktopInfoAdd : AuditDatabaseStoredProcedure<WindowsDesktopInfoAdd, WindowsDesktopInfoAdd.Input, WindowsDesktopInfoAdd.Output, WindowsDesktopInfoAdd.Variables>
    {
        public struct Output { }
        /// <summary>
        /// This procedure records information from Desktop.
        /// </summary>
        /// <param name="clientVersion">Client API version</param>
        /// <param name="desktopGuid">Desktop identifier</param>
        /// <param name="desktopName">Desktop name</param>
        /// <param name="roleUsed">Desktop acting role</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = Common.DatabaseSchema.AuthorizedUserCollector)]
        public static void StoredProcedure(string clientVersion, Guid desktopGuid, string desktopName, string roleUsed)
        {
            CheckVersion(clientVersion);

            const string commandText =
@" INSERT INTO  [DesktopInfo] " + " " +
"( " +
"  [DesktopInfo].[DesktopGuid] " + " ," +
"  [DesktopInfo].[DesktopName] " + " ," +
"  [DesktopInfo].[RoleUsed] " + " " +
" ) VALUES ( " +
"  @DesktopGuid " + " ," +
"  @DesktopName " + " ," +
"  @RoleUsed " + " " +
" ); ";

            // Unlike the other procedures, this one opens its own context connection and uses
            // ExecuteNonQuery, so no result is sent to the client pipe.
            try
            {
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    using (var command = CreateCommand(connection, commandText))
                    {
                        command.Parameters.Add(new SqlParameter("@DesktopGuid", desktopGuid));
                        command.Parameters.Add(new SqlParameter("@DesktopName", desktopName));
                        // A null role is sent as DBNull, so the column stores SQL NULL; the
                        // desktop name has no such mapping.
                        command.Parameters.Add(new SqlParameter("@RoleUsed", roleUsed ?? (object)DBNull.Value));

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                if (ex.Number != 2627)
                {
                    // Any other SQL error, and any non-SQL exception, still reaches the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Input parameters for the stored procedure 'WindowsDesktopInfoAdd'
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Desktop identifier
            /// </summary>
            [InputMapping((int)Variables.DesktopGuid)]
            public Guid DesktopGuid;

            /// <summary>
            /// Desktop name
            /// </summary>
            [InputMapping((int)Variables.DesktopName)]
            public string DesktopName;

            /// <summary>
            /// Desktop acting role
            /// </summary>
            [InputMapping((int)Variables.RoleUsed)]
            public string RoleUsed;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="desktopGuid">Desktop identifier</param>
            /// <param name="desktopName">Desktop name</param>
            /// <param name="roleUsed">Desktop acting role</param>
            public Input(Guid desktopGuid, string desktopName, string roleUsed)
            {
                this.DesktopGuid = desktopGuid;
                this.DesktopName = desktopName;
                this.RoleUsed = roleUsed;
            }
        }

        /// <summary>
        /// Local variables for the stored procedure 'WindowsDesktopInfoAdd'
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
            [Variable(Direction.Input)]
            DesktopName,

            /// <summary>
            /// Desktop acting role
            /// </summary>
            [Variable(Direction.Input)]
            RoleUsed,
            #endregion
        }
    } // End of class WindowsDesktopInfoAdd
} // End of namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
