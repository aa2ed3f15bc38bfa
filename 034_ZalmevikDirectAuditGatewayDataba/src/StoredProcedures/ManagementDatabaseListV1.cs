using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Provides management database list stored procedure
    /// </summary>
    public partial class ManagementDatabaseListV1 : GatewayStoredProcedure<ManagementDatabaseListV1, ManagementDatabaseListV1.Input, ManagementDatabaseListV1.Output, ManagementDatabaseListV1.Variables>
    {
        /// <summary>
        /// The ManagementDatabaseListV1 result set description
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The matching management database Id
            /// </summary>
            [ColumnMapping(typeof (ManagementDatabase), (int) ManagementDatabase.Columns.Id)]
            public Int32 Id;

            /// <summary>
            /// The matching management database Guid
            /// </summary>
            [ColumnMapping(typeof (ManagementDatabase), (int)ManagementDatabase.Columns.Guid)]
            public Guid Guid;

            /// <summary>
            /// The matching management database server
            /// </summary>
            [ColumnMapping(typeof (ManagementDatabase), (int) ManagementDatabase.Columns.Server)]
            public String Server;

            /// <summary>
            /// The matching management database
            /// </summary>
            [ColumnMapping(typeof (ManagementDatabase), (int) ManagementDatabase.Columns.Database)]
            public String Database;

            /// <summary>
            /// REST API Additional Connection Parameters
            /// </summary>
            [ColumnMapping(typeof(ManagementDatabase), (int)ManagementDatabase.Columns.AdditionalConnectionParameters)]
            public String AdditionalConnectionParameters;
        }

        /// <summary>
        /// The ManagementDatabaseListV1 main stored procedure entry
        /// </summary>
        /// <param name="clientVersion">The client version</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Reject an unsupported client version before touching the table; listing is
            // read-only, so no permission check follows.
            CheckVersion(clientVersion);

            // AllColumns must stay in step with the Output struct, whose fields map Id, Guid,
            // Server, Database and AdditionalConnectionParameters of ManagementDatabase; a column
            // added to one but not the other changes what the caller receives.
            var commandText = Build("SELECT", AllColumns, "FROM", typeof (ManagementDatabase));

            // The command lives only for this block and is disposed once the result set has been
            // sent.
            using (var command = CreateCommand(commandText))
            {
                // All registered management databases go back as one result set with no filtering
                // or paging; with no rows, the caller gets an empty set rather than an error.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
