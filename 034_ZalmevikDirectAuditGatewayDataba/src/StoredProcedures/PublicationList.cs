/*
 * Sends every column of every Publication row to the caller after the client version check. There
 * is no permission check and no filter.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class PublicationList
        : GatewayStoredProcedure<PublicationList, PublicationList.Input, PublicationList.Output,
            PublicationList.Variables>
    {
        /// <summary>
        /// Indexes 0 to 2 bind the Publication result columns to Location, LastPublishedTime and
        /// LastPublishedBy, in that order.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Publication), 0)]
            public string Location;

            [ColumnMapping(typeof(Publication), 1)]
            public DateTime LastPublishedTime;

            [ColumnMapping(typeof(Publication), 2)]
            public byte[] LastPublishedBy;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            string commandText = Build(SELECT, AllColumns, FROM, typeof(Publication));
            using (SqlCommand command = CreateCommand(commandText))
            {
                // The rows go straight to the client through the pipe, and nothing is read back
                // here.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
