/*
 * Reads one AuditStore row selected by Id from within a SQL CLR stored procedure and returns its
 * columns, including AgentSiteAffinity, through output parameters. The Input and Output structs
 * bind their fields to Variables members by integer value, and those same names are used as the
 * @-parameters of the command. StoredProcedure validates the client version, defaults every out
 * parameter, and executes a single batch that assigns column values to output variables and stores
 * @@ROWCOUNT. It copies the values back only when that row count is positive. The class carries
 * the Obsolete attribute, so any compiled reference to it produces a warning.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Retrieved an audit store entry from the AuditStore table.
    /// The response includes AgentSiteAffinity field.
    /// </summary>
    [Obsolete("19.190.0.0")] 
    public class AuditStoreGetByIdV4 : GatewayStoredProcedure<AuditStoreGetByIdV4, AuditStoreGetByIdV4.Input, 
        AuditStoreGetByIdV4.Output, AuditStoreGetByIdV4.Variables>
    {
        #region Input

        /// <summary>
        /// Holds the lookup key, mapped to Variables.Id, the sole input member of the enum.
        /// </summary>
        public struct Input
        {
            [InputMapping((int) Variables.Id)] public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        #endregion

        #region Output

        /// <summary>
        /// Field order and types follow the out parameters of StoredProcedure; the SQL type in each
        /// mapping must match the one passed to the corresponding OutputParameter call.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int) Variables.Guid, SqlDbType.UniqueIdentifier)]
            public Guid Guid;

            [OutputMapping((int) Variables.Name, SqlDbType.NVarChar, 64)]
            public string Name;

            [OutputMapping((int) Variables.TrustedAgentEnabled, SqlDbType.Bit)]
            public bool TrustedAgentEnabled;

            [OutputMapping((int) Variables.TrustedCollectorEnabled, SqlDbType.Bit)]
            public bool TrustedCollectorEnabled;

            [OutputMapping((int) Variables.ActiveDatabaseId, SqlDbType.Int)]
            public int ActiveDatabaseId;

            [OutputMapping((int) Variables.IsReportingEnabled, SqlDbType.Bit)]
            public bool IsReportingEnabled;

            /// <summary>
            /// Stored as a bit column and surfaced as a bool.
            /// </summary>
            [OutputMapping((int) Variables.AgentSiteAffinity, SqlDbType.Bit)]
            public bool AgentSiteAffinity;

            [OutputMapping((int) Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        #endregion

        /// <summary>
        /// Ordinals follow declaration order: Id 0 through IsReportingEnabled 6, AgentSiteAffinity
        /// 7, Count 8. The mapping attributes record these numbers, so adding a member anywhere but
        /// the end shifts every later value.
        /// </summary>
        public enum Variables
        {
            /// <Class>AuditStore</Class>
            /// <Column>Id</Column>
            /// <Mapping>AuditStore.Id</Mapping>
            [Variable(Direction.Input)] Id,

            /// <Class>AuditStore</Class>
            /// <Column>Guid</Column>
            /// <Mapping>AuditStore.Guid</Mapping>
            [Variable(Direction.Output)] Guid,

            /// <Class>AuditStore</Class>
            /// <Column>Name</Column>
            /// <Mapping>AuditStore.Name</Mapping>
            [Variable(Direction.Output)] Name,

            /// <Class>AuditStore</Class>
            /// <Column>TrustedAgentEnabled</Column>
            /// <Mapping>AuditStore.TrustedAgentEnabled</Mapping>
            [Variable(Direction.Output)] TrustedAgentEnabled,

            /// <Class>AuditStore</Class>
            /// <Column>TrustedCollectorEnabled</Column>
            /// <Mapping>AuditStore.TrustedCollectorEnabled</Mapping>
            [Variable(Direction.Output)] TrustedCollectorEnabled,

            /// <Class>AuditStore</Class>
            /// <Column>ActiveDatabaseId</Column>
            /// <Mapping>AuditStore.ActiveDatabaseId</Mapping>
            [Variable(Direction.Output)] ActiveDatabaseId,

            /// <Class>AuditStore</Class>
            /// <Column>IsReportingEnabled</Column>
            /// <Mapping>AuditStore.IsReportingEnabled</Mapping>
            [Variable(Direction.Output)] IsReportingEnabled,


            /// <Class>AuditStore</Class>
            /// <Column>AgentSiteAffinity</Column>
            /// <Mapping>AuditStore.AgentSiteAffinity</Mapping>
            [Variable(Direction.Output)] AgentSiteAffinity,

            /// <Class>AuditStore</Class>
            /// <Column>Id</Column>
            /// <Mapping>COUNT(AuditStore.Id)</Mapping>
            [Variable(Direction.Output)] Count,
        }

        /// <summary>
        /// Retrieved an AuditStore entry from the AuditStore table by id
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, out Guid guid, 
            out string name, out bool trustedAgentEnabled, out bool trustedCollectorEnabled,
            out int activeDatabaseId, out bool isReportingEnabled, out bool agentSiteAffinity, out int count)
        {
            // Runs before the command is built, so a failing version check leaves no SQL executed.
            CheckVersion(clientVersion);

            // An assigning SELECT returns nothing to the caller, only fills variables. SET @Count
            // has to come directly after it since any further statement resets @@ROWCOUNT. For an
            // id with no row it gives 0 and leaves the variables unassigned; if several rows
            // matched, the variables keep the last row processed and @Count holds the total.
            string sql = "" +
                  " SELECT " +
                  "   @Guid " + " = " + " [AuditStore].[Guid] " +
                  " , " +
                  "  @Name " + " = " + " [AuditStore].[Name] " +
                  " , " +
                  "  @TrustedAgentEnabled " + " = " + " [AuditStore].[TrustedAgentEnabled] " +
                  " , " +
                  "  @TrustedCollectorEnabled " + " = " + " [AuditStore].[TrustedCollectorEnabled] " +
                  " , " +
                  "  @ActiveDatabaseId " + " = " + " [AuditStore].[ActiveDatabaseId] " +
                  " , " +
                  "  @IsReportingEnabled " + " = " + " [AuditStore].[IsReportingEnabled] " +
                  " , " +
                  "  @AgentSiteAffinity " + " = " + " [AuditStore].[AgentSiteAffinity]" +
                  "   " +
                  " FROM " +
                  " [AuditStore] " + " WHERE " + " [AuditStore].[Id] " + " = " + " @Id " +
                  " SET " + " @Count " + " =@@ROWCOUNT ";

            // Passing an out parameter by ref to GetValue requires it to be definitely assigned,
            // so every out parameter receives a default before any database call.
            guid = System.Guid.Empty;
            name = string.Empty;
            trustedAgentEnabled = trustedCollectorEnabled = isReportingEnabled = false;
            
            activeDatabaseId = 0;
            count = 0;

            // When nothing matches, the caller gets these values: count 0, Guid.Empty, an empty
            // name, ActiveDatabaseId 0 and every flag, this one included, false.
            agentSiteAffinity = false;

            using (SqlCommand cmd = CreateCommand(sql))
            {
                // One parameter per @-name in the batch; the output entries carry the assigned
                // columns back, @Name with size 64 and the fixed-size types with size 0.
                cmd.Parameters.AddRange(new[]
                                            {
                                                InputParameter("@Id", typeof (int), id),

                                                OutputParameter("@Guid", SqlDbType.UniqueIdentifier,
                                                                0),

                                                OutputParameter("@Name", SqlDbType.NVarChar,
                                                    64),

                                                OutputParameter("@TrustedAgentEnabled", SqlDbType.Bit, 0),

                                                OutputParameter("@TrustedCollectorEnabled", SqlDbType.Bit,
                                                                0),

                                                OutputParameter("@ActiveDatabaseId", SqlDbType.Int, 0),

                                                OutputParameter("@IsReportingEnabled", SqlDbType.Bit, 0),

                                                OutputParameter("@AgentSiteAffinity", SqlDbType.Bit, 0),

                                                OutputParameter("@Count", SqlDbType.Int, 0),
                                            });

                // The assigning SELECT produces no result set, so the values arrive in the output
                // parameters rather than through the pipe.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Read before the others because it tells whether the column parameters were
                // assigned at all.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // A zero count means the SELECT set nothing, so the reads are skipped and the
                // defaults stay.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);

                    SqlHelper.GetValue(cmd, Variables.TrustedAgentEnabled, ref trustedAgentEnabled);
                    SqlHelper.GetValue(cmd, Variables.TrustedCollectorEnabled, ref trustedCollectorEnabled);
                    SqlHelper.GetValue(cmd, Variables.ActiveDatabaseId, ref activeDatabaseId);
                    SqlHelper.GetValue(cmd, Variables.IsReportingEnabled, ref isReportingEnabled);
                    SqlHelper.GetValue(cmd, Variables.AgentSiteAffinity, ref agentSiteAffinity);

                }
            }
        }
    }
}
