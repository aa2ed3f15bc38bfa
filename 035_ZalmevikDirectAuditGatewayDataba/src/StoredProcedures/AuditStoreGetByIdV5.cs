/*
 * Fetches one AuditStore row by Id inside a SQL CLR stored procedure and returns its columns,
 * among them AgentSiteAffinity and SystemTypeAffinity, as output parameters rather than as a
 * result set. The Input and Output structs link each field to a Variables member by integer value,
 * and the command uses those same names as @-parameters. StoredProcedure checks the client
 * version, assigns a default to every out parameter, and runs a batch that loads the row into
 * output variables and records @@ROWCOUNT. The column values are copied out only when that count
 * is greater than zero.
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
    /// The response includes AgentSiteAffinity and SystemTypeAffinity field.
    /// </summary>
    public class AuditStoreGetByIdV5 : GatewayStoredProcedure<AuditStoreGetByIdV5, AuditStoreGetByIdV5.Input, 
        AuditStoreGetByIdV5.Output, AuditStoreGetByIdV5.Variables>
    {
        #region Input

        /// <summary>
        /// Wraps the one lookup key, mapped to Variables.Id, which is the only input member of the
        /// enum.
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
        /// Each mapping pairs a field with a Variables member and the SQL type used for its output
        /// parameter; keep these types aligned with the OutputParameter list in StoredProcedure.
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

            [OutputMapping((int) Variables.AgentSiteAffinity, SqlDbType.Bit)]
            public bool AgentSiteAffinity;

            /// <summary>
            /// The column is TinyInt; StoredProcedure hands it out as a plain byte, while this
            /// struct declares it as AffinityType.
            /// </summary>
            [OutputMapping((int) Variables.SystemTypeAffinity, SqlDbType.TinyInt)]
            public AffinityType SystemTypeAffinity;

            [OutputMapping((int) Variables.Count, SqlDbType.Int)]
            public int Count; 
        }

        #endregion

        /// <summary>
        /// Ordinals are assigned in declaration order: Id 0 up to IsReportingEnabled 6, then
        /// AgentSiteAffinity 7, SystemTypeAffinity 8 and Count 9. The mappings store these
        /// integers, so a member inserted before Count renumbers everything after it.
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
            /// <Column>SystemTypeAffinity</Column>
            /// <Mapping>AuditStore.SystemTypeAffinity</Mapping>
            [Variable(Direction.Output)] SystemTypeAffinity,
            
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
            out int activeDatabaseId, out bool isReportingEnabled, out bool agentSiteAffinity,
            out byte systemTypeAffinity, out int count)
        {
            // Happens before any SQL is built or run.
            CheckVersion(clientVersion);

            // The SELECT assigns variables and sends no rows to the caller. SET @Count must be the
            // very next statement, since each statement resets @@ROWCOUNT. An unknown id yields 0
            // and leaves every variable unassigned; if several rows matched, the variables hold
            // the last row processed and @Count the total number.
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
                  "  @AgentSiteAffinity " + " = " + " [AuditStore].[AgentSiteAffinity] " +
                  " , " +
                  "  @SystemTypeAffinity " + " = " + " [AuditStore].[SystemTypeAffinity]" +
                  "   " +
                  " FROM " +
                  " [AuditStore] " + " WHERE " + " [AuditStore].[Id] " + " = " + " @Id " +
                  " SET " + " @Count " + " =@@ROWCOUNT ";

            // GetValue receives these by ref, which requires a definite assignment, and out
            // parameters must be set before returning, so each gets a default first.
            guid = System.Guid.Empty;
            name = string.Empty;
            trustedAgentEnabled = trustedCollectorEnabled = isReportingEnabled = false;

            activeDatabaseId = 0;
            count = 0;
            // The byte default 0 is returned for SystemTypeAffinity whenever no row is found,
            // alongside count 0, Guid.Empty, an empty name, ActiveDatabaseId 0 and false flags.
            systemTypeAffinity = 0;

            agentSiteAffinity = false;

            // The using block disposes the command once the output values have been read.
            using (SqlCommand cmd = CreateCommand(sql))
            {
                // Every @-name in the batch needs an entry here: @Id as input and the rest as
                // outputs, @Name with size 64, @SystemTypeAffinity as TinyInt, and the fixed-size
                // types with size 0.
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

                                                OutputParameter("@SystemTypeAffinity", SqlDbType.TinyInt, 0),

                                                OutputParameter("@Count", SqlDbType.Int, 0),
                                            });

                // Since the batch only assigns variables, the data comes back through the output
                // parameters, not through the pipe.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Read first, because its value determines whether the remaining output parameters
                // were filled by the SELECT.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // For count 0 the column parameters were never assigned, so the reads are skipped
                // and the defaults above are returned.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);

                    SqlHelper.GetValue(cmd, Variables.TrustedAgentEnabled, ref trustedAgentEnabled);
                    SqlHelper.GetValue(cmd, Variables.TrustedCollectorEnabled, ref trustedCollectorEnabled);
                    SqlHelper.GetValue(cmd, Variables.ActiveDatabaseId, ref activeDatabaseId);
                    SqlHelper.GetValue(cmd, Variables.IsReportingEnabled, ref isReportingEnabled);
                    SqlHelper.GetValue(cmd, Variables.AgentSiteAffinity, ref agentSiteAffinity);
                    // Read into the byte out parameter, matching the TinyInt type given to
                    // @SystemTypeAffinity.
                    SqlHelper.GetValue(cmd, Variables.SystemTypeAffinity, ref systemTypeAffinity);

                }
            }
        }
    }
}
