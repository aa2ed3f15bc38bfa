/*
 * Returns the stored details of one collector, selected by SID, through out arguments: name, IP
 * address, port, update interval, startup and last-update times, state, state description,
 * collector version and audit store database version. It also returns the server's current UTC
 * time and a row count. Unlike CollectorGet, the SQL is a fixed literal and the parameters are
 * listed by hand instead of coming from Build and Parameters. The sequence is still version check,
 * pipe execution, reading Count, and reading the remaining outputs only when Count is positive.
 * The enum, Input and Output keep the same index scheme for the generic base class.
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
    /// <summary>
    /// Adds the CollectorVersion and AuditStoreDBVersion columns to the CollectorGet result.
    /// </summary>
    public class CollectorGetV2_1 : AuditDatabaseStoredProcedure<CollectorGetV2_1, CollectorGetV2_1.Input, CollectorGetV2_1.Output, CollectorGetV2_1.Variables>
    {
        /// <summary>
        /// Member names must match the @-prefixed parameter names written in the SQL literal and
        /// the parameter list below. Values 0 to 12 equal the mapping indices in Input and Output.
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

            [Variable(Direction.Output)] CollectorVersion,

            [Variable(Direction.Output)] AuditStoreDBVersion,

            [Variable(Direction.Output)] Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, byte[] collectorSid, out string collectorName, out string ipAddress, out int portNumber, out int updateInterval, out DateTime StartupTime, out DateTime lastUpdateTime, out DateTime currentTime, out byte state, out string stateDescription, out string collectorVersion, out string auditStoreDBVersion, out int count)
        {
            CheckVersion(clientVersion);
            // @Count is set right after the SELECT because any later statement would reset
            // @@ROWCOUNT. Example: an unknown SID yields @Count = 0, and every other variable
            // stays NULL.
            string sql = 
                " SELECT    @CollectorName  =  [Collector].[CollectorName]  ,   @IPAddress  =  [Collector].[IPAddress]  ,   @PortNumber  =  [Collector].[PortNumber]  ,   @UpdateInterval  =  [Collector].[UpdateInterval]  ,   @StartupTime  =  [Collector].[StartupTime]  ,   @LastUpdateTime  =  [Collector].[LastUpdateTime]  ,   @CurrentTime  =  GETUTCDATE()  ,   @State  =  [Collector].[State]  ,   @StateDescription  =  [Collector].[StateDescription]  ,   @CollectorVersion  =  [Collector].[CollectorVersion]  ,   @AuditStoreDBVersion  =  [Collector].[AuditStoreDBVersion]    FROM  [Collector]  WHERE  [Collector].[CollectorSid]  =  @CollectorSid  SET  @Count  =@@ROWCOUNT ";
            using (SqlCommand command = CreateCommand(sql))
            {
                // Sizes mirror the OutputMapping declarations: 255 for most NVarChar values, 30
                // for the IP address, and 0 for fixed-size types. Every variable the literal
                // assigns needs a parameter here, or the batch fails on an undeclared variable.
                command.Parameters.AddRange(
                    new SqlParameter[] 
                    { 
                        InputParameter("@CollectorSid", typeof(byte[]), collectorSid),
                        OutputParameter("@CollectorName", SqlDbType.NVarChar, 255),
                        OutputParameter("@IPAddress", SqlDbType.NVarChar, 30),
                        OutputParameter("@PortNumber", SqlDbType.Int, 0), 
                        OutputParameter("@UpdateInterval", SqlDbType.Int, 0), 
                        OutputParameter("@StartupTime", SqlDbType.DateTime, 0), 
                        OutputParameter("@LastUpdateTime", SqlDbType.DateTime, 0), 
                        OutputParameter("@CurrentTime", SqlDbType.DateTime, 0), 
                        OutputParameter("@State", SqlDbType.TinyInt, 0), 
                        OutputParameter("@StateDescription", SqlDbType.NVarChar, 255), 
                        OutputParameter("@CollectorVersion", SqlDbType.NVarChar, 255),
                        OutputParameter("@AuditStoreDBVersion", SqlDbType.NVarChar, 255),                         
                        OutputParameter("@Count", SqlDbType.Int, 0)
                    });

                // Output values exist only after execution, so all reads below come after this
                // call.
                SqlContext.Pipe.ExecuteAndSend(command);
                // The defaults satisfy definite assignment of the out arguments and are what
                // callers see when the SID matched no row.
                count = 0;
                collectorName = string.Empty;
                ipAddress = string.Empty;
                portNumber = 0;
                updateInterval = 0;
                StartupTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                lastUpdateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                currentTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                state = 0;
                stateDescription = "";
                collectorVersion = "";
                auditStoreDBVersion = "";
                command.GetValue(Variables.Count,  ref count);
                // When Count is 0 the SELECT assigned nothing and the variables are NULL, so the
                // reads are skipped and the defaults remain.
                if (count > 0)
                {
                    command.GetValue(Variables.CollectorName, ref collectorName);
                    command.GetValue(Variables.IPAddress, ref ipAddress);
                    command.GetValue(Variables.PortNumber, ref portNumber);
                    command.GetValue(Variables.UpdateInterval, ref updateInterval);
                    command.GetValue(Variables.StartupTime, ref StartupTime);
                    command.GetValue(Variables.LastUpdateTime, ref lastUpdateTime);
                    command.GetValue(Variables.CurrentTime, ref currentTime);
                    command.GetValue(Variables.State, ref state);
                    command.GetValue(Variables.StateDescription, ref stateDescription);
                    // The two version strings come back as NVarChar(255) and are returned as plain
                    // text, with no parsing.
                    command.GetValue(Variables.CollectorVersion, ref collectorVersion);
                    command.GetValue(Variables.AuditStoreDBVersion, ref auditStoreDBVersion);
                    command.GetValue(Variables.CurrentTime, ref currentTime);
                }
            }
        }
        
        /// <summary>
        /// The only input; InputMapping(0) pairs it with Variables.CollectorSid.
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
        /// The index sequence continues from 1 because 0 is the input SID; Count moves to 12 here,
        /// where CollectorGet has it at 10.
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
            /// The two new version fields take indices 10 and 11, matching their enum values.
            /// </summary>
            [OutputMapping(10, SqlDbType.NVarChar, 255)]
            public string CollectorVersion;
            
            [OutputMapping(11, SqlDbType.NVarChar, 255)]
            public string AuditStoreDBVersion;
            
            /// <summary>
            /// A positive value is the only signal that the other fields hold a collector's data.
            /// </summary>
            [OutputMapping(12, SqlDbType.Int)]
            public int Count;
        }
    }
}
