/*
 * Looks up one AuditStore row by its Id inside a SQL CLR stored procedure and returns its columns
 * as output parameters instead of a result set. The Input and Output structs tie their fields to
 * members of the Variables enum by integer value, and the same names reappear as @-parameters of
 * the command. StoredProcedure checks the client version, gives every out parameter a default, and
 * runs one batch that assigns the row's columns to output variables and then captures @@ROWCOUNT.
 * It copies the column values back only when that count is above zero.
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
    /// </summary>
    public class AuditStoreGetByIdV3 : GatewayStoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, 
        AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
    {
        #region Input

        /// <summary>
        /// Carries the single lookup key, bound to Variables.Id, the only input member of the enum.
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
        /// Mirrors the out parameters of StoredProcedure; each mapping names the SQL type of the
        /// matching output parameter, so a type change must be made here and in the OutputParameter
        /// list alike.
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

            [OutputMapping((int) Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        #endregion

        /// <summary>
        /// Members take implicit ordinals in declaration order (Id 0, Guid 1, up to
        /// IsReportingEnabled 6 and Count 7), and the mapping attributes store those integers, so
        /// inserting or reordering a member changes what every mapping points to.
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
            out int activeDatabaseId, out bool isReportingEnabled, out int count)
        {
            CheckVersion(clientVersion);

            // A variable-assigning SELECT sends no rows to the caller and only sets the variables.
            // SET @Count must follow it directly, because each statement resets @@ROWCOUNT. With
            // no match it yields 0 and the variables are left unassigned; if several rows matched,
            // the variables hold the last row processed while @Count reports the total.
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
                  "  @IsReportingEnabled " + " = " + " [AuditStore].[IsReportingEnabled]" +
                  "   " +
                  " FROM " +
                  " [AuditStore] " + " WHERE " + " [AuditStore].[Id] " + " = " + " @Id " +
                  " SET " + " @Count " + " =@@ROWCOUNT ";

            // GetValue takes these by ref, which requires them to be definitely assigned, and out
            // parameters must be set before returning, so each one gets a default first.
            guid = System.Guid.Empty;
            name = string.Empty;
            trustedAgentEnabled = trustedCollectorEnabled = isReportingEnabled = false;
            
            activeDatabaseId = 0;
            // These defaults are what the caller sees for an unknown id: count 0, Guid.Empty, an
            // empty name, all flags false and ActiveDatabaseId 0.
            count = 0;

            using (SqlCommand cmd = CreateCommand(sql))
            {
                // Each @-name in the batch needs a parameter here, with @Name sized 64 to agree
                // with the Output struct and the fixed-size types given size 0.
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

                                                OutputParameter("@Count", SqlDbType.Int, 0),
                                            });

                // Because the SELECT only assigns variables, the data of interest returns through
                // the output parameters, not through the pipe.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Count is read first because it decides whether the other output parameters hold
                // row data at all.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // With count 0 the SELECT assigned nothing, so the column parameters are skipped
                // and the defaults above remain.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Guid, ref guid);
                    SqlHelper.GetValue(cmd, Variables.Name, ref name);

                    SqlHelper.GetValue(cmd, Variables.TrustedAgentEnabled, ref trustedAgentEnabled);
                    SqlHelper.GetValue(cmd, Variables.TrustedCollectorEnabled, ref trustedCollectorEnabled);
                    SqlHelper.GetValue(cmd, Variables.ActiveDatabaseId, ref activeDatabaseId);
                    SqlHelper.GetValue(cmd, Variables.IsReportingEnabled, ref isReportingEnabled);
                }
            }
        }
    }
}
