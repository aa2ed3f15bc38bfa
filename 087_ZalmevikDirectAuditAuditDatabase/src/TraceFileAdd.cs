#define REGISTER
#if REGISTER

using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    // Name:        TraceFileAdd
    // Purpose:     Add recently opened trace file to the database
    public class TraceFileAdd : AuditDatabaseStoredProcedure<TraceFileAdd, TraceFileAdd.Input, TraceFileAdd.Output, TraceFileAdd.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure
        (
            string clientVersion,
            string traceFile
        )
        {
            CheckVersion(clientVersion);

            string query = String.Format("INSERT INTO Trace (TraceFile) VALUES (@TraceFile)");
            using (var connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (var command = SqlHelper.CreateCommand(connection, query))
                {
                    // INPUT Params
                    command.Parameters.Add(new SqlParameter("@TraceFile", traceFile));

                    SqlContext.Pipe.ExecuteAndSend(command);                                       
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string TraceFile;

            public Input(string traceFile)
            {
                TraceFile = traceFile;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            TraceFile
        }
    }
}
#endif //REGISTER
