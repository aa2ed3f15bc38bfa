using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure that replaces the whole ManagementDatabaseSite table with the sites
    /// serialized in the buffer.
    /// </summary>
    public class ManagementDatabaseSiteSet : GatewayStoredProcedure<ManagementDatabaseSiteSet, ManagementDatabaseSiteSet.Input, ManagementDatabaseSiteSet.Output, ManagementDatabaseSiteSet.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Replaces the entries of the ManagementDatabaseSite table.
        /// </summary>
        /// <param name="clientVersion">The version of the client program.</param>
        /// <param name="siteBuffer">The site entries serialized.</param>
        /// <param name="count">Receives the number of rows affected by the operation.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] siteBuffer, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageSite())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseSiteSet stored procedure.");
            }

            // Count is zero unless the batch commits, because the CATCH block also sets it back to
            // zero.
            count = 0;
            // The buffer has to deserialize to a SiteEntry array; any other type makes the cast
            // throw before SQL runs.
            SiteEntry[] sites = (SiteEntry[])DeserializeBuffer(siteBuffer, typeof(SiteEntry).FullName);
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            builder.AppendLine("BEGIN TRANSACTION");
            builder.AppendLine("BEGIN TRY");
            // All rows are deleted first, so an empty array leaves the table empty and the count
            // at zero.
            builder.AppendLine(ToSql(
                                     "DELETE FROM", typeof(Tables.ManagementDatabaseSite)
                                     ));
            foreach ( var site in sites )
            {
                // Each site becomes its own INSERT, and its row count is added to the running
                // total. Two sites give a count of 2.
                builder.AppendLine(ToSql(
                    "INSERT INTO", typeof(Tables.ManagementDatabaseSite),
                    "(", List(Tables.ManagementDatabaseSite.Name,
                        Tables.ManagementDatabaseSite.Type),
                    ") VALUES (", List(String.Format("'{0}'", (site.Name ?? String.Empty).Replace("'", "''")),
                        site.Type.ToString()), ")",
                    "SET", Variables.Count, "=", Variables.Count, "+@@ROWCOUNT"));
            }
            // COMMIT is the last statement inside TRY, so a failed insert skips it and the delete
            // is undone along with the inserts.
            builder.AppendLine("COMMIT TRANSACTION");
            builder.AppendLine("END TRY");
            builder.AppendLine("BEGIN CATCH");
            // On failure everything is rolled back, the count is reset and the original error is
            // raised again with its full detail.
            builder.AppendLine("ROLLBACK TRANSACTION");
            builder.AppendLine(ToSql("SET", Variables.Count, "= 0"));
            builder.AppendLine("EXEC RethrowError");
            builder.AppendLine("END CATCH");
            string batch = builder.ToString();
            using ( SqlCommand command = CreateCommand(batch) )
            {
                command.Parameters.AddRange(Parameters(new Input(siteBuffer)));
                SqlContext.Pipe.ExecuteAndSend(command);
                SqlHelper.GetValue(command, Variables.Count, ref count);
                // The last-update mark moves only when at least one site was inserted; emptying
                // the table does not move it.
                if ( count > 0 )
                {
                    SetInstallationLastUpdate();
                }
            }

        }
        #endregion

        #region Declarations

        /// <summary>
        /// Defines the input arguments of the set operation.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The input siteBuffer of site registration
            /// </summary>
            [InputMapping(0)]
            public byte[] SiteBuffer;

            public Input(byte[] siteBuffer)
            {
                this.SiteBuffer = siteBuffer;
            }
        }

        /// <summary>
        /// Defines the output parameters of the set operation.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Receives the number of rows affected by the operation.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Defines the local variables used in the set operation.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SiteBuffer,

            [Variable(Direction.Output)]
            Count
        }
        #endregion
    }
}
