/*
 * Counts Collector rows as connected or disconnected by comparing the seconds since each row's
 * LastUpdateTime with that row's own UpdateInterval, and returns both totals through out
 * arguments. StoredProcedure checks the client version, assembles a two-statement batch with Build
 * from column, table and variable tokens, and runs it through the SQL pipe. It then reads the two
 * output variables back from the command. Variables, Input and Output describe the parameters for
 * the generic base class; Input is empty because the batch takes no input values.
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
        PROCEDURE [dbo].[SP_COLLECTOR_COUNT_GET]
        (
            @ClientVersion      NVARCHAR(32)
        )
        AS BEGIN 
        
            IF @ClientVersion <> '1.0' 
                BEGIN
                    RAISERROR('CLIENTVERSION is invalid.', 16, 1) WITH SETERROR
                    RETURN
                END    
            
            SELECT @ConnectedCount = COUNT(CollectorName)
                FROM [Collector]
                WHERE DATEDIFF(second, LastUpdateTime, GETUTCDATE()) <= UpdateInterval
                
            SELECT @DisconnectedCount = COUNT(CollectorName)
                FROM [Collector]
                WHERE DATEDIFF(second, LastUpdateTime, GETUTCDATE()) > UpdateInterval

        END        
    */
    [Obsolete("19.92.0.0")]
    public partial class CollectorCountGet : AuditDatabaseStoredProcedure<CollectorCountGet, CollectorCountGet.Input, CollectorCountGet.Output, CollectorCountGet.Variables>
    {
        /// <summary>
        /// Empty because both counts read only the Collector table and need no input values.
        /// </summary>
        public struct Input { }
        public enum Variables
        {
            /// <summary>
            /// Enum values double as parameter indices: ConnectedCount is 0 and DisconnectedCount
            /// is 1, matching the OutputMapping indices in Output, so the two must change together.
            /// </summary>
            [Variable(Direction.Output)] ConnectedCount = 0,

            [Variable(Direction.Output)] DisconnectedCount,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int connectedCount, out int disconnectedCount)
        {
            CheckVersion(clientVersion);
            // Example: with UpdateInterval 60, a row updated 60 seconds ago satisfies <= and is
            // connected, while one updated 61 seconds ago is disconnected. Rows whose
            // LastUpdateTime or UpdateInterval is NULL compare as unknown and land in neither
            // count, so the two totals can add up to less than the row count.
            string sql = Build(
                "SELECT", 
                Variables.ConnectedCount, 
                "=", 
                "COUNT(", 
                Tables.Collector.CollectorName, 
                ")", 
                "FROM", 
                typeof(Tables.Collector), 
                "WHERE", 
                "DATEDIFF(second,", 
                Tables.Collector.LastUpdateTime, 
                ", GETUTCDATE())", 
                "<=", 
                Tables.Collector.UpdateInterval, 
                "SELECT", 
                Variables.DisconnectedCount, 
                "=", 
                "COUNT(", 
                Tables.Collector.CollectorName, 
                ")", 
                "FROM", 
                typeof(Tables.Collector), 
                "WHERE", 
                "DATEDIFF(second,", 
                Tables.Collector.LastUpdateTime, 
                ", GETUTCDATE())", 
                ">", 
                Tables.Collector.UpdateInterval);
            using (SqlCommand command = CreateCommand(sql))
            {
                // The batch assigns @ConnectedCount and @DisconnectedCount, so both must exist as
                // output parameters on the command before it runs.
                command.Parameters.AddRange(Parameters(new Input()));

                // Output parameters are filled only once the batch has executed, so every GetValue
                // read has to come after this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Out arguments must be assigned before the method returns; zero stays as the
                // result unless GetValue replaces it.
                connectedCount = 0;
                disconnectedCount = 0;
                command.GetValue(Variables.ConnectedCount,  ref connectedCount);
                command.GetValue(Variables.DisconnectedCount,  ref disconnectedCount);
            }
        }
        
        /// <summary>
        /// Field order and mapping indices 0 and 1 line up with the Variables enum values.
        /// </summary>
        public struct Output
        {
            [OutputMapping(0, SqlDbType.Int)]
            public int ConnectedCount;
            
            [OutputMapping(1, SqlDbType.Int)]
            public int DisconnectedCount;
        }
    }
}
