/*
 * Adds a Publication row for a location and returns how many rows were inserted. After the client
 * version check and the CanManagePublication check, it builds one batch that inserts the row and
 * then copies @@ROWCOUNT into the Count output variable. The batch runs through the SQL context
 * pipe, and Count is read back from the command's parameters afterward.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class PublicationAdd
        : GatewayStoredProcedure<PublicationAdd, PublicationAdd.Input, PublicationAdd.Output,
            PublicationAdd.Variables>
    {
        /// <summary>
        /// The ordinals match the mapping indexes below, with Location at 0 and Count at 1.
        /// </summary>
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
                RaiseUnauthorizedException("You have no permission to execute PublicationAdd stored procedure.");
            }
            // LastPublishedTime gets the server's GETDATE() and LastPublishedBy gets the empty
            // binary literal 0x. The trailing SET copies the INSERT's @@ROWCOUNT into Count.
            string commandText = Build(
                INSERT_INTO, typeof(Publication),
                LPAR,
                List(Publication.Location, Publication.LastPublishedTime, Publication.LastPublishedBy),
                RPAR,
                VALUES,
                LPAR,
                List(Variables.Location, "GETDATE()", "0x"),
                RPAR,
                SET, Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(commandText))
            {
                SqlParameter[] parameters = Parameters(new Input(location));
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(parameters, Variables.Location,
                    Publication.Location));
                SqlContext.Pipe.ExecuteAndSend(command);
                // count is an out parameter, so it needs a value before it can be passed by ref.
                // GetValue has to run after execution, which is when the output parameter gets
                // filled.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
