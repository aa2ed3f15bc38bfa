using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Defines the stored procedure for UserAccountAdd.
    /// </summary>
    public class UserAccountAdd : GatewayStoredProcedure<UserAccountAdd, UserAccountAdd.Input, UserAccountAdd.Output, UserAccountAdd.Variables>
    {
        /// <summary>
        /// Executes the UserAccountAdd stored procedure.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="username">The user name.</param>
        /// <param name="count">The number of added role members.</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string username, out int count)
        {
            // The version check comes before the permission check, so an outdated client fails on
            // its version first.
            CheckVersion(clientVersion);

            if (!CanManageSQLLogin)
            {
                RaiseUnauthorizedException("You have no permission to execute UserAccountAdd stored procedure.");
            }

            // This is a one-element case of the batch add; count is the number of role memberships
            // added.
            count = UserAccountsAdd.Process(new string[] { username });
        }

        #region Input, Output, Variables.

        /// <summary>
        /// Only the UserName field gets a mapping here; the Count output is bound through
        /// Variables.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents the input param "Username".
            /// </summary>
            [InputMapping(0)]
            public string UserName;

            public Input(string username)
            {
                this.UserName = username;
            }
        }

        /// <summary>
        /// The output column list.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Ordinal 1 because ordinal 0 is the user name input.
            /// </summary>
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The input parameter keys.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            UserName,
            [Variable(Direction.Output)]
            Count
        }
        #endregion
    }
}
