/*
 * Looks up one collector by SID and returns its name, address, port, update interval, startup and
 * last-update times, state, state description and the server's current UTC time through out
 * arguments, plus a row count. StoredProcedure checks the client version, builds a SELECT that
 * assigns each column into an output variable, and follows it with SET @Count = @@ROWCOUNT. It
 * runs the batch through the SQL pipe and reads Count first. The remaining outputs are read only
 * when Count is positive; otherwise callers get empty strings, zeros and SqlDateTime.MinValue.
 * Variables values match the InputMapping and OutputMapping indices in Input and Output.
 */
using System;
using System.Collections.Generic;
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
        PROCEDURE [dbo].[SP_COLLECTOR_GET]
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
            
            SELECT      @CollectorName = [Collector].[CollectorName], 
                        @IPAddress = [Collector].[IPAddress], 
                        @PortNumber = [Collector].[PortNumber], 
                        @UpdateInterval = [Collector].[UpdateInterval], 
                        @StartupTime = [Collector].[StartupTime],
                        @LastUpdateTime = [Collector].[LastUpdateTime],                          
                        @CurrentTime = GETUTCDATE(),
                        @State = [Collector].[State],
                        @StateDescription = [Collector].[StateDescription]
                FROM    [Collector]   
                WHERE   CollectorSID = @CollectorSid
            
            SET @Count = @@ROWCOUNT
        END        

    */
    public class CollectorGet : AuditDatabaseStoredProcedure<CollectorGet, CollectorGet.Input, CollectorGet.Output, CollectorGet.Variables>
    {
        /// <summary>
        /// CollectorSid is the single input at value 0; the outputs run from 1 to 10, and those
        /// values equal the OutputMapping indices in Output, so inserting a member shifts every
        /// later index.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] CollectorSid = 0,

            [Variable(Direction.Output)] CollectorName,

            [Variable(Direction.Output)] IPAddress,

            [Variable(Direction.Output)] PortNumber,

            [Variable(Direction.Output)] UpdateInterval,

            [Variable(Direction.Output)] StartupTime,

            [Variable(Direction.Output)] LastUpdateTime,

            [Variable(Direction.Output)] CurrentTime,

            [Variable(Direction.Output)] State,

            [Variable(Direction.Output)] StateDescription,

            [Variable(Direction.Output)] Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid, out string collectorName, out string ipAddress, out int portNumber, out int updateInterval, out DateTime StartupTime, out DateTime lastUpdateTime, out DateTime currentTime, out byte state, out string stateDescription, out int count)
        {
            CheckVersion(clientVersion);
            // SET @Count = @@ROWCOUNT must come straight after the SELECT, because any statement
            // between them would reset @@ROWCOUNT. Example: an unknown SID gives Count 0 and
            // leaves every assigned variable NULL. Two rows sharing a SID give Count 2, and the
            // variables keep the values of the last row processed.
            string sql = Build
                (
                    "SELECT", List(ToSql(Variables.CollectorName, "=", Tables.Collector.CollectorName), ToSql(Variables.IPAddress, "=", Tables.Collector.IPAddress), ToSql(Variables.PortNumber, "=", Tables.Collector.PortNumber), ToSql(Variables.UpdateInterval, "=", Tables.Collector.UpdateInterval), ToSql(Variables.StartupTime, "=", Tables.Collector.StartupTime), ToSql(Variables.LastUpdateTime, "=", Tables.Collector.LastUpdateTime), ToSql(Variables.CurrentTime, "=", "GETUTCDATE()"), ToSql(Variables.State, "=", Tables.Collector.State), ToSql(Variables.StateDescription, "=", Tables.Collector.StateDescription)), 
                    "FROM", typeof(Tables.Collector), 
                    "WHERE", 
                    Tables.Collector.CollectorSid, 
                    "=", 
                    Variables.CollectorSid, 
                    "SET", 
                    Variables.Count, 
                    "=@@ROWCOUNT"
                );
            using (SqlCommand command = CreateCommand(sql))
            {
                // The SID goes into @CollectorSid through InputMapping(0) on Input.
                command.Parameters.AddRange(Parameters(new Input(collectorSid)));

                // Output parameters only hold values after execution, which is why the defaults
                // and reads follow this call.
                SqlContext.Pipe.ExecuteAndSend(command);
                // Each out argument gets a default first, because the compiler requires all of
                // them to be assigned even when no row matched.
                count = 0;
                collectorName = string.Empty;
                ipAddress = string.Empty;
                portNumber = 0;
                updateInterval = 0;
                // SqlDateTime.MinValue is the earliest value SQL datetime can hold, so the default
                // stays representable if it is passed back to the database.
                StartupTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                lastUpdateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                currentTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                state = 0;
                stateDescription = "";
                command.GetValue(Variables.Count,  ref count);
                // With no matching row the batch never assigned the other variables and they are
                // NULL, so skipping the reads leaves the defaults set above in place.
                if (count > 0)
                {
                    command.GetValue(Variables.CollectorName, ref collectorName);
                    command.GetValue(Variables.IPAddress, ref ipAddress);
                    command.GetValue(Variables.PortNumber, ref portNumber);
                    command.GetValue(Variables.UpdateInterval, ref updateInterval);
                    command.GetValue(Variables.StartupTime, ref StartupTime);
                    command.GetValue(Variables.LastUpdateTime, ref lastUpdateTime);
                    command.GetValue(Variables.CurrentTime, ref currentTime);
                    // State arrives as TinyInt and is returned as a raw byte, although Output
                    // types the same column as CollectorState.
                    command.GetValue(Variables.State, ref state);
                    command.GetValue(Variables.StateDescription, ref stateDescription);
                    command.GetValue(Variables.CurrentTime, ref currentTime);
                }
            }
        }
        
        /// <summary>
        /// InputMapping(0) ties this field to Variables.CollectorSid, whose enum value is 0.
        /// </summary>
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
        /// Index 0 is absent because it belongs to the input CollectorSid; NVarChar sizes set the
        /// declared length of each output parameter.
        /// </summary>
        public struct Output
        {
            [OutputMapping(1, SqlDbType.NVarChar, 255)]
            public string CollectorName;
            
            [OutputMapping(2, SqlDbType.NVarChar, 30)]
            public string IPAddress;
            
            [OutputMapping(3, SqlDbType.Int)]
            public int PortNumber;
            
            [OutputMapping(4, SqlDbType.Int)]
            public int UpdateInterval;
                        
            [OutputMapping(5, SqlDbType.DateTime)]
            public DateTime StartupTime;
            
            [OutputMapping(6, SqlDbType.DateTime)]
            public DateTime LastUpdateTime;
            
            [OutputMapping(7, SqlDbType.DateTime)]
            public DateTime CurrentTime;
            
            [OutputMapping(8, SqlDbType.TinyInt)]
            public CollectorState State;
            
            [OutputMapping(9, SqlDbType.NVarChar, 255)]
            public string StateDescription;
            
            /// <summary>
            /// Zero means no collector row carried the requested SID; the other fields are
            /// meaningful only when this is positive.
            /// </summary>
            [OutputMapping(10, SqlDbType.Int)]
            public int Count;
        }
    }
}
