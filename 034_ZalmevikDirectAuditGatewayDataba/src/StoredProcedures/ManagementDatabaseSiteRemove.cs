using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure that deletes one registered management database site by name and reports
    /// how many rows went.
    /// </summary>
    public class ManagementDatabaseSiteRemove : GatewayStoredProcedure<ManagementDatabaseSiteRemove, ManagementDatabaseSiteRemove.Input, ManagementDatabaseSiteRemove.Output, ManagementDatabaseSiteRemove.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Remove a site entry from ManagementDatabaseSite table.
        /// </summary>
        /// <param name="clientVersion">The version of the client program.</param>
        /// <param name="name">A unique name to identify the item.</param>
        /// <param name="count">Receives the number of rows affected by the operation.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, String name, out int count)
        {
            // The version check comes first so an incompatible client is refused before any
            // permission lookup or data change.
            CheckVersion(clientVersion);

            // Only callers allowed to manage sites may delete; the others are stopped before the
            // batch is built.
            if (!CanManageSite())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseSiteRemove stored procedure.");
            }

            // Count starts at zero so it has a defined value if reading the output variable leaves
            // it unchanged.
            count = 0;
            // The name is bound as a parameter rather than put into the text, and @@ROWCOUNT is
            // read straight after the DELETE, before another statement can reset it.
            string batch = Build(
                                 "DELETE FROM", typeof(Tables.ManagementDatabaseSite),
                                 "WHERE", Tables.ManagementDatabaseSite.Name, "=", Variables.Name,
                                 "SET", Variables.Count, "=@@ROWCOUNT");
            using ( SqlCommand command = CreateCommand(batch) )
            {
                command.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // A name with no match gives a count of zero rather than an error.
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }

            // The installation's last-update mark is touched only when a row was really removed,
            // so a delete that matched nothing leaves it as it was.
            if (count > 0)
            {
                SetInstallationLastUpdate();
            }
        }
        #endregion

        #region Declarations

        /// <summary>
        /// Defines the input arguments of the remove operation.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The input name of site registration
            /// </summary>
            [InputMapping(0)]
            public string Name;

            public Input(string name)
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// Defines the output parameters of the remove operation.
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
        /// Defines the local variables used in the remove operation.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Count
        }
        #endregion
    }
}
