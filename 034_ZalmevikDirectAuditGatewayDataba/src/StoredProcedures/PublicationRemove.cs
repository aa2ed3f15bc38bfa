/*
 * Deletes the Publication rows whose Location equals the given location and reports how many were
 * deleted. It checks the client version and CanManagePublication, then builds a DELETE followed by
 * a SET that stores @@ROWCOUNT in Count. It runs the batch through the SQL context pipe and reads
 * Count back from the output parameter.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class PublicationRemove
        : GatewayStoredProcedure<PublicationRemove, PublicationRemove.Input, PublicationRemove.Output,
            PublicationRemove.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] Location,
            [Variable(Direction.Output)] Count
        }

        public struct Input
        {
            [InputMapping(0)] public string Location;

            public Input(string location)
            {
                Location = location;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)] public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string location,
            out int count)
        {
            CheckVersion(clientVersion);
            if (!CanManagePublication)
            {
                RaiseUnauthorizedException("You have no permission to execute PublicationRemove stored procedure.");
            }
            // @@ROWCOUNT is copied right after the DELETE, so Count is the number of deleted rows.
            // A location with no matching row gives 0 instead of an error.
            string commandText = Build(
                DELETE_FROM, typeof(Publication),
                WHERE, Publication.Location, EQUAL, Variables.Location,
                SET, Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(commandText))
            {
                // The Location parameter is added as built here, without the
                // DefineReferenceTableColumn step that the add and update procedures apply.
                command.Parameters.AddRange(Parameters(new Input(location)));
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
