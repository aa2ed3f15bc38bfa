using System;
using System.Data.SqlClient;
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Count of Rows in Session table.
    /// </summary>
    public partial class RecordCountGet : AuditDatabaseStoredProcedure<RecordCountGet, RecordCountGet.Input, RecordCountGet.Output, RecordCountGet.Variables>
    {
        public struct Input { }
        /// <summary>
        /// Gets the count of rows in the Session table.
        /// </summary>
        /// <param name="clientVersion">Client version</param>
        /// <param name="count">Count of Rows in Session table</param>
        [Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb")]
        public static void StoredProcedure(string clientVersion, out int count)
        {
            CheckVersion(clientVersion);

            // NOLOCK reads without taking shared locks, so the count may include uncommitted rows
            // or miss rows being moved.
            string sqlCommand = "SELECT  @Count  =  COUNT(  [Session].[SessionId]  )  FROM  [Session] WITH(NOLOCK) ";
            using (SqlCommand command = CreateCommand(sqlCommand))
            {
                command.Parameters.AddRange(new SqlParameter[] { 
                                               OutputParameter("@Count", SqlDbType.Int,0) 
                                              });
                SqlContext.Pipe.ExecuteAndSend(command);
                // Count starts at zero so the caller gets zero if GetValue sets nothing.
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// Output struct.
        /// </summary>
        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Variables enum.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Output)]
            Count = 0
        }
    }
}
