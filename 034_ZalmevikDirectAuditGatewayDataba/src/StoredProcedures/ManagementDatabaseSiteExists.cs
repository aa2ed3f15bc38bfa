using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure that reports whether a site with the given name is registered. It makes no
    /// permission check beyond the version check.
    /// </summary>
    public class ManagementDatabaseSiteExists : GatewayStoredProcedure<ManagementDatabaseSiteExists, ManagementDatabaseSiteExists.Input, ManagementDatabaseSiteExists.Output, ManagementDatabaseSiteExists.Variables>
    {

        /// <summary>
        /// Looks up the management database site registration.
        /// </summary>
        /// <param name="clientVersion">The version of the client program.</param>
        /// <param name="name">A unique name to identify the item.</param>
        /// <param name="exists">Indicate whether exists registration entry.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, String name, out bool exists)
        {
            // Only the client version is checked, so any caller can run the lookup.
            CheckVersion(clientVersion);

            // Both branches set the output, so the variable holds 1 or 0 after the batch and is
            // never left unset.
            string batch = Build(
                                 "IF EXISTS(SELECT", Tables.ManagementDatabaseSite.Name,
                                    "FROM", typeof(Tables.ManagementDatabaseSite),
                                    "WHERE", Tables.ManagementDatabaseSite.Name, "=", Variables.Name, ")",
                                 "SET", Variables.Exists, "=", "1",
                                 "ELSE",
                                 "SET", Variables.Exists, "=", "0");
            using ( SqlCommand command = CreateCommand(batch) )
            {
                command.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(command);
                // The default is false in case reading the output variable leaves it unchanged.
                exists = false;
                SqlHelper.GetValue(command, Variables.Exists, ref exists);
            }
        }

        #region Declarations

        /// <summary>
        /// Defines the input arguments of the lookup operation.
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
        /// Defines the output parameters of the lookup operation.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Idicate whether exists mapping entry.
            /// </summary>
            [OutputMapping(1, SqlDbType.Bit)]
            public bool Exists;
        }

        /// <summary>
        /// Defines the local variables used in the lookup operation.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Exists
        }
        #endregion
    }
}
