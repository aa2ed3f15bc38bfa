/*
 * Turns reporting on or off for one audit store and returns how many rows the update touched. The
 * stored procedure checks the client version and then requires the caller to be able to manage
 * reporting. It builds an UPDATE followed by a SET of the count variable from @@ROWCOUNT and binds
 * id and the flag through Input. It then sends the batch through the SQL context pipe and reads
 * the count back from the command.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;

    /// <summary>
    /// Enable or disable reporting on an audit store.
    /// </summary>
    public class AuditStoreReportingUpdate : GatewayStoredProcedure<AuditStoreReportingUpdate, AuditStoreReportingUpdate.Input, AuditStoreReportingUpdate.Output, AuditStoreReportingUpdate.Variables>
    {
        /// <summary>
        /// The permission check takes no id, so it is the same for every audit store. count ends at
        /// 0 when no audit store has the given id. Setting the flag to the value it already has
        /// still counts the matched row, so count is then 1, not 0.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, int id, bool isReportingEnabled, out int count)
        {
            // check version
            CheckVersion(clientVersion);

            // check permission
            if (!(CanManageReporting))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreReportingUpdate stored procedure.");
            }

            // initialize output parameters
            count = 0;

            // build query string
            string queryString = Build(
                    @"UPDATE", typeof(AuditStore),
                    @"SET", AuditStore.IsReportingEnabled, @"=", Variables.IsReportingEnabled,
                    @"WHERE", AuditStore.Id, @"=", Variables.Id,
                    @"SET", Variables.Count, @"=@@ROWCOUNT");

            // execute command
            using (SqlCommand command = CreateCommand(queryString))
            {
                // add parameters
                command.Parameters.AddRange(Parameters(new Input(id, isReportingEnabled)));

                // execute
                SqlContext.Pipe.ExecuteAndSend(command);

                // reterive output parameters
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit store id
            /// </summary>
            [InputMapping(0)]
            public int Id;

            /// <summary>
            /// IsReportingEnabled
            /// </summary>
            [InputMapping(1)]
            public bool IsReportingEnabled;

            public Input(int id, bool isReportingEnabled)
            {
                Id = id;
                IsReportingEnabled = isReportingEnabled;
            }
        }

        /// <summary>
        /// Output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Count of rows updated.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            IsReportingEnabled,
            [Variable(Direction.Output)]
            Count
        }
    }
}
