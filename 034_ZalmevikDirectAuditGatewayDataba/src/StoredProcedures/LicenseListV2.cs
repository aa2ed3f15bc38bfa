using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Provides license list stored procedure
    /// </summary>
    public partial class LicenseListV2 : GatewayStoredProcedure<LicenseListV2, LicenseListV2.Input, LicenseListV2.Output, LicenseListV2.Variables>
    {
        /// <summary>
        /// The LicenseListV2 result set description
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The matching license key file content
            /// </summary>
            [ColumnMapping(typeof (License), (int) License.LicenseKey)]
            public String LicenseKey;

            /// <summary>
            /// The matching license import time
            /// </summary>
            [ColumnMapping(typeof(License), (int)License.ImportTime)]
            public DateTime ImportTime;
        }

        /// <summary>
        /// The LicenseListV2 main stored procedure entry
        /// </summary>
        /// <param name="clientVersion">The client version</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // The version check runs before any SQL is built, so a client with a rejected version
            // never reaches the License table.
            CheckVersion(clientVersion);

            // No WHERE clause and no ORDER BY, so every imported key is returned in whatever order
            // the server yields; an empty table sends an empty result set.
            var commandText = " SELECT "
                // fields
                + " [License].[LicenseKey], [License].[ImportTime] "
                // tables
                + " FROM "
                + " [License] ";

            // The command is disposed when the block ends, after ExecuteAndSend has streamed the
            // rows to the caller.
            using (var command = CreateCommand(commandText))
            {
                // ExecuteAndSend sends the rows straight to the client through the pipe, so
                // nothing is read or filtered here in managed code.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        public struct Input { }
        public enum Variables { }
    }
}
