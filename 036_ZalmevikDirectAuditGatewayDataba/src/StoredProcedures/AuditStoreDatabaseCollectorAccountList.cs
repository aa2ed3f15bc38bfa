/*
 * Lists the collector accounts held in one audit store database, chosen by its id. It does this by
 * running that database's CollectorAccountList procedure and passing the command to Execute. The
 * Input struct and the Variables enum tie DatabaseId to input slot zero. The Output struct
 * describes each returned row as the UserName, Sid and Type columns rather than as output
 * parameters.
 */
using System;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorAccountList : GatewayStoredProcedure<AuditStoreDatabaseCollectorAccountList, AuditStoreDatabaseCollectorAccountList.Input, AuditStoreDatabaseCollectorAccountList.Output, AuditStoreDatabaseCollectorAccountList.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;

            public Input(int databaseId)
            {
                this.DatabaseId = databaseId;
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public string UserName;
            [ColumnMapping]
            public byte[] Sid;
            [ColumnMapping]
            public string Type;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId
        }

        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )]
        public static void StoredProcedure(
            string clientVersion,
            int databaseId)
        {
            // The client version is checked before any connection is opened, so a rejected version
            // never reaches the audit store.
            CheckVersion(clientVersion);

            try
            {
                // databaseId only selects the connection string; it is not sent to
                // CollectorAccountList as a parameter.
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "CollectorAccountList", true))
                    {
                        Execute(cmd);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException reaches RaiseError. The using block has already disposed the
                // connection by the time this runs, and other exception types propagate unchanged.
                RaiseError(ex);
            }
        }
    }
}
