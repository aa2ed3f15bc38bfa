/*
 * Deletes every Collector row whose SID equals the argument and reports how many rows went through
 * count. After the version check, a literal DELETE followed by SET @Count = @@ROWCOUNT runs with
 * one input parameter and one output parameter, and the count is read back once execution
 * finishes. Input, Output and Variables describe the same two parameters with matching indices.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase;
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /*
    CREATE 
       PROCEDURE [dbo].[SP_COLLECTOR_REMOVE]
        (
            @ClientVersion      NVARCHAR(32),
            @CollectorSid       VARBINARY(64)
        )
        AS BEGIN 
        
            IF @ClientVersion <> '1.0' 
                BEGIN
                    RAISERROR('CLIENTVERSION is invalid.', 16, 1) WITH SETERROR
                    RETURN
                END    
            
            DELETE 
                FROM  [Collector]  
                WHERE CollectorSid = @CollectorSid 
                
            SET @Count = @@ROWCOUNT
        END        
    */
    public class CollectorRemove : AuditDatabaseStoredProcedure<CollectorRemove, CollectorRemove.Input, CollectorRemove.Output, CollectorRemove.Variables>
    {
        /// <summary>
        /// CollectorSid at 0 and Count at 1 match InputMapping(0) and OutputMapping(1) below.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] CollectorSid = 0,

            [Variable(Direction.Output)] Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid, out int count)
        {
            CheckVersion(clientVersion);
            // @@ROWCOUNT is captured immediately after the DELETE; an unknown SID deletes nothing
            // and yields 0, and duplicate SIDs yield the number of rows removed.
            string sql = 
                " DELETE  FROM  [Collector]  WHERE  [Collector].[CollectorSid]  =  @CollectorSid  SET  @Count  =@@ROWCOUNT ";
            using (SqlCommand command = CreateCommand(sql))
            {
                // Parameter names must match the @CollectorSid and @Count written in the SQL
                // literal.
                command.Parameters.AddRange(
                    new SqlParameter[] 
                    { 
                        InputParameter("@CollectorSid", typeof(byte[]), collectorSid),
                        OutputParameter("@Count", SqlDbType.Int, 0)
                    });

                // @Count is readable only after execution, so the read comes after this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Assigned first so the out argument is set even if GetValue leaves it unchanged.
                count = 0;
                command.GetValue(Variables.Count,  ref count);
            }
        }
        
        public struct Input
        {
            [InputMapping(0)]
            public byte[] CollectorSid;

            public Input(byte[] collectorSid)
            {
                CollectorSid = collectorSid;
            }
        }
        
        /// <summary>
        /// Count is the number of deleted rows, so 0 tells the caller that no collector had that
        /// SID.
        /// </summary>
        public struct Output
        {
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }
    }
}
