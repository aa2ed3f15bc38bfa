/*
 * Returns every row of the publication table to the caller as one result set, sent through the SQL
 * pipe. Only the client version is checked, and unlike the add, remove and update procedures it
 * makes no permission test.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class PublicationList : GatewayStoredProcedure<PublicationList, PublicationList.Input, PublicationList.Output, PublicationList.Variables>
    {
        /// <summary>
        /// Each field is bound to a Publication column through ColumnMapping and describes one row
        /// of the result set.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Publication), (Int32)Publication.Location)]
            public String Location;

            [ColumnMapping(typeof(Publication), (Int32)Publication.LastPublishedTime)]
            public DateTime LastPublishedTime;

            [ColumnMapping(typeof(Publication), (Int32)Publication.LastPublishedBy)]
            public Byte[] LastPublishedBy;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion)
        {
            CheckVersion(clientVersion);

            String sqlQueryText = Build("SELECT", AllColumns, "FROM", typeof(Publication));
            using (SqlCommand command = CreateCommand(sqlQueryText))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        /// <summary>
        /// Input and Variables are empty because the query takes no parameters.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }
}
