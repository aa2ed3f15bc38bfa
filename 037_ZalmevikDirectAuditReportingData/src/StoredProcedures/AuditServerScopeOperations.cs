/*
 * Runs SQL CLR stored procedures over the AuditServerScope table: one lists every row, one inserts
 * a row, and one deletes rows matching a database id and name. Each procedure checks the client
 * version first, then assembles its SQL text with Build from keywords, table types, column members
 * and Variables members. It then creates a command, binds parameters from its Input struct and
 * runs the command through SqlContext.Pipe so results go straight back to the caller. The insert
 * and delete procedures then read @@ROWCOUNT back through their Count output variable.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;
using Microsoft.SqlServer.Server;
using static Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerScopeList, Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerScopeList.Input, Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerScopeList.Output, Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures.AuditServerScopeList.Variables>;
using static Zalmevik.DirectAudit.Common.SqlClr.SqlHelper;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    /// <summary>
    /// Takes no parameters, so Input and Variables are empty and the rows are streamed to the
    /// caller rather than returned through output values.
    /// </summary>
    public class AuditServerScopeList : ReportingStoredProcedure<AuditServerScopeList, AuditServerScopeList.Input, AuditServerScopeList.Output, AuditServerScopeList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        public struct Output
        {
            /// <summary>
            /// The attribute index ties this field to AuditServerScope column 0, and Name to column
            /// 1; keep these indexes in step with the table's columns.
            /// </summary>
            [ColumnMapping(typeof(AuditServerScope), 0)]
            public Int32 AuditServerDatabaseId;

            [ColumnMapping(typeof(AuditServerScope), 1)]
            public String Name;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(String clientVersion)
        {
            // Runs before the SQL is built, so the version check comes before any query reaches
            // the table.
            CheckVersion(clientVersion);

            // Build the SQL
            String sql = Build
            (
                "SELECT", AllColumns, "FROM", typeof(AuditServerScope)
            );

            // Create command
            using (SqlCommand command = CreateCommand(sql))
            {
                // Execute the command
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }

    public class AuditServerScopeAdd : ReportingStoredProcedure<AuditServerScopeAdd, AuditServerScopeAdd.Input, AuditServerScopeAdd.Output, AuditServerScopeAdd.Variables>
    {
        /// <summary>
        /// Member order matters: Server-side positions 0 and 1 match the InputMapping indexes on
        /// Input, and Count at position 2 matches the OutputMapping index on Output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditServerDatabaseId,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditServerDatabaseId;

            [InputMapping(1)]
            public String Name;

            public Input(Int32 auditServerDatabaseId, String name)
            {
                AuditServerDatabaseId = auditServerDatabaseId;

                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The two nested DefineReferenceTableColumn calls are applied inside out, first pairing
        /// the AuditServerDatabaseId variable with its AuditServerScope column and then Name with
        /// its column, before the result is added to the command.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(String clientVersion, Int32 auditServerDatabaseId, String name, out Int32 count)
        {
            CheckVersion(clientVersion);

            // Build the SQL
            String sql = Build
            (
                "INSERT INTO", typeof(AuditServerScope), "(", List(
                    AuditServerScope.AuditServerDatabaseId,
                    AuditServerScope.Name), ")",
                "VALUES", "(", List(Variables.AuditServerDatabaseId,
                    Variables.Name), ")",
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            // Create command
            using (SqlCommand command = CreateCommand(sql))
            {
                // Defaine parameters
                command.Parameters.AddRange
                (
                    SqlHelper.DefineReferenceTableColumn
                    (
                        SqlHelper.DefineReferenceTableColumn
                        (
                            Parameters
                            (
                            new Input(auditServerDatabaseId,
                                  name)), Variables.AuditServerDatabaseId, AuditServerScope.AuditServerDatabaseId), Variables.Name, AuditServerScope.Name)
                );

                // Execute the command
                SqlContext.Pipe.ExecuteAndSend(command);

                // Assigned here so it is definitely assigned when passed by ref to GetValue and
                // when the method returns through the out parameter.
                count = 0;

                // Get output
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }

    public class AuditServerScopeRemove : ReportingStoredProcedure<AuditServerScopeRemove, AuditServerScopeRemove.Input, AuditServerScopeRemove.Output, AuditServerScopeRemove.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditServerDatabaseId,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Count
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditServerDatabaseId;

            [InputMapping(1)]
            public String Name;

            public Input(Int32 auditServerDatabaseId, String name)
            {
                AuditServerDatabaseId = auditServerDatabaseId;

                Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(2, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Unlike the insert, parameters here come straight from Parameters, with no
        /// DefineReferenceTableColumn step.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(String clientVersion, Int32 auditServerDatabaseId, String name, out Int32 count)
        {
            CheckVersion(clientVersion);

            // Set before the SQL is built, so count already holds 0 when it reaches GetValue by
            // ref and is a valid out value on every path that returns.
            count = 0;

            // Build the SQL
            String sql = Build
            (
                "DELETE FROM", typeof(AuditServerScope),
                "WHERE", AuditServerScope.Name, "=", Variables.Name, "AND", AuditServerScope.AuditServerDatabaseId, "=", Variables.AuditServerDatabaseId,
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            // Create command
            using (SqlCommand command = CreateCommand(sql))
            {
                // Defaine parameters
                command.Parameters.AddRange
                (
                    Parameters
                    (
                        new Input(auditServerDatabaseId, name)
                    )
                );

                // Execute the command
                SqlContext.Pipe.ExecuteAndSend(command);

                // Get output
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }
    }
}
