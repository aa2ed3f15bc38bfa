/*
 * Adds or updates one AuditStore row keyed by its Guid, as a SQL CLR stored procedure that returns
 * the row's identity and the number of rows written. After the client version check, the method
 * builds a T-SQL batch from literal fragments, table columns and Variables members. It binds the
 * caller's values through an Input struct, runs the batch on the context pipe and reads the Id and
 * Count output variables back. Input and Output fields are tied to Variables members by their
 * integer value.
 */
namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using ReportingDatabase.Tables;

    public class AuditStoreAddOrUpdate :
        ReportingStoredProcedure
        <
            AuditStoreAddOrUpdate,
            AuditStoreAddOrUpdate.Input,
            AuditStoreAddOrUpdate.Output,
            AuditStoreAddOrUpdate.Variables
        >
    {
        /// <summary>
        /// The new modifier hides the inherited StoredProcedure member. id receives the row's
        /// identity, and count receives the number of rows the INSERT or UPDATE wrote.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]

        public new static void StoredProcedure(string clientVersion, Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, int auditServerDatabaseId, out int id, out int count)
        {
            AuditStoreAddOrUpdate.CheckVersion(clientVersion);

            // Defaults come first because out parameters must be assigned on every path, and ref
            // arguments to GetValue must already hold a value. id stays -1 whenever count is read
            // back as 0.
            id = -1;
            count = 0;
            // The batch is an upsert on Guid. With no matching row it inserts all five columns;
            // otherwise it updates the name, both flags and the database id, and leaves Guid
            // unchanged. @@ROWCOUNT, read straight after END, counts the rows of whichever INSERT
            // or UPDATE ran. SCOPE_IDENTITY() is non-null only after the INSERT in this scope, so
            // on the update path ISNULL falls back to the identity of the row with that Guid.
            // Example: a new Guid yields Count 1 and a fresh identity; repeating the call updates
            // that row, giving Count 1 and the same identity through the lookup.
            string sql = StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables>.Build
            (
                "IF NOT EXISTS(SELECT",
                AuditStore.Guid,
                "FROM",
                typeof(AuditStore),
                "WHERE",
                AuditStore.Guid,
                "=",
                Variables.Guid,
                ")",
                    "BEGIN",
                    "INSERT INTO",
                    typeof(AuditStore),
                    "(",
                        StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables>.List(
                            AuditStore.Guid,
                            AuditStore.Name,
                            AuditStore.TrustedAgentEnabled,
                            AuditStore.TrustedCollectorEnabled,
                            AuditStore.AuditServerDatabaseId
                        ),
                    ") VALUES(",
                        StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables>.List(
                            Variables.Guid,
                            Variables.Name,
                            Variables.TrustedAgentEnabled,
                            Variables.TrustedCollectorEnabled,
                            Variables.AuditServerDatabaseId
                        ),
                    ")",
                "END ELSE",
                    "BEGIN",
                    "UPDATE",
                    typeof(AuditStore),
                    "SET",
                        StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables>.List(
                            StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables >.ToSql(AuditStore.Name, "=", Variables.Name),
                            StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables >.ToSql(AuditStore.TrustedAgentEnabled, "=", Variables.TrustedAgentEnabled),
                            StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables >.ToSql(AuditStore.TrustedCollectorEnabled, "=", Variables.TrustedCollectorEnabled),
                            StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables >.ToSql(AuditStore.AuditServerDatabaseId, "=", Variables.AuditServerDatabaseId)
                        ),
                    "WHERE",
                    AuditStore.Guid,
                    "=",
                    Variables.Guid,
                "END",
                "SET",
                Variables.Count,
                "=@@ROWCOUNT",
                "SET",
                Variables.Id,
                "=ISNULL(SCOPE_IDENTITY(),(SELECT $IDENTITY FROM",
                typeof(AuditStore),
                "WHERE",
                AuditStore.Guid,
                "=",
                Variables.Guid,
                "))"
            );

            // Parameters turns the Input value into the parameter array. Five nested
            // DefineReferenceTableColumn calls follow, with Guid innermost. Each takes the array
            // so far plus one input variable and the AuditStore column it is written to, and the
            // outermost result goes to AddRange. Id and Count get no such pairing. A new input
            // column needs a nesting level here, an Input field and a Variables member.
            using (SqlCommand command = StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables>.CreateCommand(sql))
            {
                // add parameters
                command.Parameters.AddRange
                (
                    SqlHelper.DefineReferenceTableColumn
                    (
                        SqlHelper.DefineReferenceTableColumn
                        (
                            SqlHelper.DefineReferenceTableColumn
                            (
                                SqlHelper.DefineReferenceTableColumn
                                (
                                    SqlHelper.DefineReferenceTableColumn
                                    (
                                        StoredProcedure<AuditStoreAddOrUpdate, Input, Output, Variables>.Parameters(new Input
                                        (
                                            guid,
                                            name,
                                            trustedAgentEnabled,
                                            trustedCollectorEnabled,
                                            auditServerDatabaseId
                                        )),
                                        AuditStoreAddOrUpdate.Variables.Guid, AuditStore.Guid
                                    ),
                                    AuditStoreAddOrUpdate.Variables.Name, AuditStore.Name
                                ),
                                AuditStoreAddOrUpdate.Variables.TrustedAgentEnabled, AuditStore.TrustedAgentEnabled
                            ),
                            AuditStoreAddOrUpdate.Variables.TrustedCollectorEnabled, AuditStore.TrustedCollectorEnabled
                        ),
                        AuditStoreAddOrUpdate.Variables.AuditServerDatabaseId, AuditStore.AuditServerDatabaseId
                    )
                );

                // The batch runs on the context connection and any results go to the client.
                // Output parameter values exist only after this returns, so both reads below must
                // follow it.
                SqlContext.Pipe.ExecuteAndSend(command);

                // get values
                SqlHelper.GetValue(command, AuditStoreAddOrUpdate.Variables.Count, ref count);
                // Id is read only when the INSERT or UPDATE wrote a row; with count 0 the caller
                // receives id -1.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, AuditStoreAddOrUpdate.Variables.Id, ref id);
                }
            }
        }

        /// <summary>
        /// Lists each batch variable with its direction. Id and Count are set by the batch's last
        /// two statements and read back after execution.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Guid,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            TrustedAgentEnabled,
            [Variable(Direction.Input)]
            TrustedCollectorEnabled,
            [Variable(Direction.Input)]
            AuditServerDatabaseId,
            [Variable(Direction.Output)]
            Id,
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Carries the caller's five values. Each InputMapping names the Variables member its field
        /// feeds, and the constructor sets every field before Parameters reads the struct.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Guid)]
            public Guid Guid;
            [InputMapping((int)Variables.Name)]
            public string Name;
            [InputMapping((int)Variables.TrustedAgentEnabled)]
            public bool TrustedAgentEnabled;
            [InputMapping((int)Variables.TrustedCollectorEnabled)]
            public bool TrustedCollectorEnabled;
            [InputMapping((int)Variables.AuditServerDatabaseId)]
            public int AuditServerDatabaseId;

            public Input(Guid guid, string name, bool trustedAgentEnabled, bool trustedCollectorEnabled, int auditServerDatabaseId)
            {
                Guid = guid;
                Name = name;
                TrustedAgentEnabled = trustedAgentEnabled;
                TrustedCollectorEnabled = trustedCollectorEnabled;
                AuditServerDatabaseId = auditServerDatabaseId;
            }
        }

        /// <summary>
        /// Declares Id and Count as Int outputs; the method itself reads them through GetValue.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Id, SqlDbType.Int)]
            public int Id;
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }
    }
}
