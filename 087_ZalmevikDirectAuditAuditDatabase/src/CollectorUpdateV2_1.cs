/*
 * Inserts a row into the Collector table, keyed by collector SID, or updates it if one exists, and
 * returns the number of rows affected. The startup time is either taken as given or derived from
 * an uptime in ticks measured back from the current UTC time. Both times are formatted directly
 * into the SQL text, while the other values are bound as parameters. The @Count output is read
 * back into the out parameter after the batch runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using Zalmevik.DirectAudit.AuditDatabase.Schema;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Inserts or updates the Collector record.
    /// </summary>
    public partial class CollectorUpdateV2_1 : AuditDatabaseStoredProcedure<CollectorUpdateV2_1, CollectorUpdateV2_1.Input, CollectorUpdateV2_1.Output, CollectorUpdateV2_1.Variables>
    {
        #region Input Output
        public partial struct Input
        {
            /// <summary>
            /// Mapping indexes 0 to 10 follow the order of the data parameters of StoredProcedure
            /// after clientVersion; Output continues at 11.
            /// </summary>
            [InputMapping(0)]
            public byte[] CollectorSid;

            [InputMapping(1)]
            public string CollectorName;

            [InputMapping(2)]
            public string IPAddress;

            [InputMapping(3)]
            public int PortNumber;

            [InputMapping(4)]
            public int UpdateInterval;

            [InputMapping(5)]
            public DateTime StartupTime;

            [InputMapping(6)]
            public long? UpTimeTicks;

            [InputMapping(7)]
            public CollectorState State;

            [InputMapping(8)]
            public string StateDescription;

            [InputMapping(9)]
            public string CollectorVersion;

            [InputMapping(10)]
            public string AuditStoreDBVersion;

            public Input(byte[] collectorSid, string collectorName, string ipAddress, int portNumber, int updateInterval, DateTime startupTime, long? upTimeTicks, CollectorState state, string stateDescription, string collectorVersion, string auditStoreDBVersion)
            {
                this.CollectorSid = collectorSid;
                this.CollectorName = collectorName;
                this.IPAddress = ipAddress;
                this.PortNumber = portNumber;
                this.UpdateInterval = updateInterval;
                this.StartupTime = startupTime;
                this.UpTimeTicks = upTimeTicks;
                this.State = state;
                this.StateDescription = stateDescription;
                this.CollectorVersion = collectorVersion;
                this.AuditStoreDBVersion = auditStoreDBVersion;
            }
        }

        public partial struct Output
        {
            [OutputMapping(11, SqlDbType.Int)]
            public int Count;

        }
        /// <summary>
        /// Members follow the same order as the Input and Output fields, with Count as the only
        /// output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            CollectorSid,
            [Variable(Direction.Input)]
            CollectorName,
            [Variable(Direction.Input)]
            IPAddress,
            [Variable(Direction.Input)]
            PortNumber,
            [Variable(Direction.Input)]
            UpdateInterval,
            [Variable(Direction.Input)]
            StartupTime,
            [Variable(Direction.Input)]
            UpTimeTicks,
            [Variable(Direction.Input)]
            State,
            [Variable(Direction.Input)]
            StateDescription,
            [Variable(Direction.Input)]
            CollectorVersion,
            [Variable(Direction.Input)]
            AuditStoreDBVersion,
            [Variable(Direction.Output)]
            Count,
        };
        #endregion Input Output

        #region SP
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            byte[] collectorSid,
            string collectorName, 
            string ipAddress, 
            int portNumber,
            int updateInterval, 
            DateTime startupTime,
            [StoredProcedureParameter(HasDefaultValue = true, DefaultValue = null)]
            SqlInt64 upTimeTicks,
            byte state,
            string stateDescription, 
            string collectorVersion, 
            string auditStoreDBVersion,
            out int count)
        {
            // The version check comes before any time is computed or any SQL is run.
            CheckVersion(clientVersion);

            // The current UTC time is read once, so LastUpdateTime and a derived StartupTime are
            // measured from the same instant.
            DateTime now = DateTime.UtcNow;

            // With an uptime given, the startupTime argument is replaced; for example,
            // 36,000,000,000 ticks is one hour, so with now at 12:00:00 the startup time becomes
            // 11:00:00. With a null uptime, the caller's value is kept and formatted without any
            // conversion to UTC.
            if (!upTimeTicks.IsNull)
            {
                startupTime = now - TimeSpan.FromTicks(upTimeTicks.Value);
            }

            // AppendFormat fills {0} with the startup time and {1} with now, formatted as
            // yyyy-MM-ddTHH:mm:ss in the invariant culture, so fractions of a second are dropped.
            // Any literal brace added to this SQL would have to be doubled. @Count receives
            // @@ROWCOUNT from whichever INSERT or UPDATE ran.
            StringBuilder sb = new StringBuilder(3000);
            sb.AppendFormat(@"IF NOT EXISTS(SELECT  [Collector].[CollectorSid] 
 FROM  [Collector] 
 WHERE  [Collector].[CollectorSid]  =  @CollectorSid 
 ) 
 BEGIN 
 INSERT INTO  [Collector] 
 (  
 [Collector].[CollectorSid] , 
 [Collector].[CollectorName] , 
 [Collector].[IPAddress] , 
 [Collector].[PortNumber] , 
 [Collector].[UpdateInterval] , 
 [Collector].[StartupTime] , 
 [Collector].[LastUpdateTime] , 
 [Collector].[State] , 
 [Collector].[StateDescription] , 
 [Collector].[CollectorVersion] , 
 [Collector].[AuditStoreDBVersion] 
 ) 
 VALUES( 
 @CollectorSid , 
 @CollectorName , 
 @IPAddress , 
 @PortNumber , 
 @UpdateInterval , 
 '{0}' , 
 '{1}' , 
 @State , 
 @StateDescription , 
 @CollectorVersion , 
 @AuditStoreDBVersion 
 ) 
 END ELSE 
 BEGIN 
 UPDATE  [Collector] 
 SET  
 [Collector].[CollectorName]  =  @CollectorName , 
 [Collector].[IPAddress]  =  @IPAddress , 
 [Collector].[PortNumber]  =  @PortNumber , 
 [Collector].[UpdateInterval]  =  @UpdateInterval , 
 [Collector].[LastUpdateTime]  =  '{1}' , 
 [Collector].[StartupTime]  =  '{0}' , 
 [Collector].[State]  =  @State , 
 [Collector].[StateDescription]  =  @StateDescription , 
 [Collector].[CollectorVersion]  =  @CollectorVersion , 
 [Collector].[AuditStoreDBVersion]  =  @AuditStoreDBVersion  
 WHERE  [Collector].[CollectorSid]  =  @CollectorSid 
 END 
 SET  @Count  =@@ROWCOUNT 
",
 startupTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)); 

            using (SqlCommand command = CreateCommand(sb.ToString()))
            {
                // The byte state is cast to CollectorState before binding, and @Count is the only
                // output parameter in the batch.
                command.Parameters.AddRange(new SqlParameter[]
                {
                    InputParameter("@CollectorSid", typeof(byte[]), collectorSid),
                    InputParameter("@CollectorName", typeof(string), collectorName),
                    InputParameter("@IPAddress", typeof(string), ipAddress),
                    InputParameter("@PortNumber", typeof(int), portNumber),
                    InputParameter("@UpdateInterval", typeof(int), updateInterval),
                    InputParameter("@State", typeof(CollectorState), (CollectorState)state),
                    InputParameter("@StateDescription", typeof(string), stateDescription),
                    InputParameter("@CollectorVersion", typeof(string), collectorVersion),
                    InputParameter("@AuditStoreDBVersion", typeof(string), auditStoreDBVersion),
                    OutputParameter("@Count", SqlDbType.Int),
                }
                .DefineReferenceTableColumn(Variables.CollectorName, 255)
                .DefineReferenceTableColumn(Variables.StateDescription, 255)
                .DefineReferenceTableColumn(Variables.CollectorVersion, 255)
                .DefineReferenceTableColumn(Variables.AuditStoreDBVersion, 255)
                );

                // The command runs on the caller's context, and any result it produces is sent to
                // the client through the pipe.
                SqlContext.Pipe.ExecuteAndSend(command);
                // count must be assigned before it is passed by ref, and it stays 0 unless
                // GetValue sets it from the command.
                count = 0;
                SqlHelper.GetValue ( command, Variables.Count, ref count );
            }
        }
        #endregion SP
    }
}
