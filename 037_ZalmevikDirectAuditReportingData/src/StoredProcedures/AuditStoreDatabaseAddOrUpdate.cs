/*
 * Adds or updates one AuditStoreDatabase row keyed by its Guid, as a SQL CLR stored procedure that
 * returns the row's identity and the number of rows written. The row records an audit store id, a
 * name, a server, a database and a byte type. After the client version check, the method builds a
 * T-SQL batch from literal fragments, table columns and Variables members. It binds the caller's
 * values through an Input struct, runs the batch on the context pipe and reads the Id and Count
 * outputs back. Input and Output fields refer to Variables members by integer value.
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

    public class AuditStoreDatabaseAddOrUpdate :
        ReportingStoredProcedure
        <
            AuditStoreDatabaseAddOrUpdate,
            AuditStoreDatabaseAddOrUpdate.Input,
            AuditStoreDatabaseAddOrUpdate.Output,
            AuditStoreDatabaseAddOrUpdate.Variables
        >
    {
        /// <summary>
        /// The new modifier hides the inherited StoredProcedure member. id receives the row's
        /// identity, and count receives the number of rows the INSERT or UPDATE wrote.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]

        public new static void StoredProcedure(string clientVersion, Guid guid, int auditStoreId, string name, string server, string database, byte type, out int id, out int count)
        {
            AuditStoreDatabaseAddOrUpdate.CheckVersion(clientVersion);

            // Defaults come first because out parameters must be assigned on every path, and ref
            // arguments to GetValue must already hold a value. id stays -1 whenever count is read
            // back as 0.
            id = -1;
            count = 0;
            // With no row for the Guid the batch inserts all six columns; otherwise it rewrites
            // the other five, including AuditStoreId, so a call can move an existing row to
            // another store while Guid stays fixed. @@ROWCOUNT straight after END counts the rows
            // of the INSERT or UPDATE. SCOPE_IDENTITY() is set only by the INSERT here, so on the
            // update path ISNULL looks up the identity of the row with that Guid. Example: a first
            // call with a new Guid gives Count 1 and a fresh identity; a second call with a new
            // server name gives Count 1 and the same identity.
            string sql = StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables>.Build
            (
                "IF NOT EXISTS(SELECT",
                AuditStoreDatabase.Guid,
                "FROM",
                typeof(AuditStoreDatabase),
                "WHERE",
                AuditStoreDatabase.Guid,
                "=",
                Variables.Guid,
                ")",
                    "BEGIN",
                    "INSERT INTO",
                    typeof(AuditStoreDatabase),
                    "(",
                        StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables>.List(
                            AuditStoreDatabase.Guid,
                            AuditStoreDatabase.AuditStoreId,
                            AuditStoreDatabase.Name,
                            AuditStoreDatabase.Server,
                            AuditStoreDatabase.Database,
                            AuditStoreDatabase.Type
                        ),
                    ") VALUES(",
                        StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables>.List(
                            Variables.Guid,
                            Variables.AuditStoreId,
                            Variables.Name,
                            Variables.Server,
                            Variables.Database,
                            Variables.Type
                        ),
                    ")",
                "END ELSE",
                    "BEGIN",
                    "UPDATE",
                    typeof(AuditStoreDatabase),
                    "SET",
                        StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables>.List(
                            StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables >.ToSql(AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId),
                            StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables >.ToSql(AuditStoreDatabase.Name, "=", Variables.Name),
                            StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables >.ToSql(AuditStoreDatabase.Server, "=", Variables.Server),
                            StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables >.ToSql(AuditStoreDatabase.Database, "=", Variables.Database),
                            StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables >.ToSql(AuditStoreDatabase.Type, "=", Variables.Type)
                        ),
                    "WHERE",
                    AuditStoreDatabase.Guid,
                    "=",
                    Variables.Guid,
                "END",
                "SET",
                Variables.Count,
                "=@@ROWCOUNT",
                "SET",
                Variables.Id,
                "=ISNULL(SCOPE_IDENTITY(),(SELECT $IDENTITY FROM",
                typeof(AuditStoreDatabase),
                "WHERE",
                AuditStoreDatabase.Guid,
                "=",
                Variables.Guid,
                "))"
            );

            // Parameters turns the Input value into the parameter array. Six nested
            // DefineReferenceTableColumn calls follow, with Guid innermost and Type outermost.
            // Each takes the array so far with one input variable and the AuditStoreDatabase
            // column it is written to, and the result goes to AddRange. Id and Count get no
            // pairing. Adding a column means another nesting level, an Input field and a Variables
            // member.
            using (SqlCommand command = StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables>.CreateCommand(sql))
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
                                        SqlHelper.DefineReferenceTableColumn
                                        (
                                            StoredProcedure<AuditStoreDatabaseAddOrUpdate, Input, Output, Variables>.Parameters(new Input
                                            (
                                                guid,
                                                auditStoreId,
                                                name,
                                                server,
                                                database,
                                                type
                                            )),
                                            AuditStoreDatabaseAddOrUpdate.Variables.Guid, AuditStoreDatabase.Guid
                                        ),
                                        AuditStoreDatabaseAddOrUpdate.Variables.AuditStoreId, AuditStoreDatabase.AuditStoreId
                                    ),
                                    AuditStoreDatabaseAddOrUpdate.Variables.Name, AuditStoreDatabase.Name
                                ),
                                AuditStoreDatabaseAddOrUpdate.Variables.Server, AuditStoreDatabase.Server
                            ),
                            AuditStoreDatabaseAddOrUpdate.Variables.Database, AuditStoreDatabase.Database
                        ),
                        AuditStoreDatabaseAddOrUpdate.Variables.Type, AuditStoreDatabase.Type
                    )
                );

                // Output parameter values are available only after the batch has run, so both
                // reads below must follow this call.
                SqlContext.Pipe.ExecuteAndSend(command);

                // get values
                SqlHelper.GetValue(command, AuditStoreDatabaseAddOrUpdate.Variables.Count, ref count);
                // Id is read only when a row was written; with count 0 the caller receives id -1.
                if (count > 0)
                {
                    SqlHelper.GetValue(command, AuditStoreDatabaseAddOrUpdate.Variables.Id, ref id);
                }
            }
        }

        /// <summary>
        /// Lists each batch variable with its direction. Id and Count are set by the batch's last
        /// two statements.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Guid,
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            Server,
            [Variable(Direction.Input)]
            Database,
            [Variable(Direction.Input)]
            Type,
            [Variable(Direction.Output)]
            Id,
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// Carries the caller's six values. Each InputMapping names the Variables member its field
        /// feeds, and the constructor sets all of them before Parameters reads the struct.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Guid)]
            public Guid Guid;
            [InputMapping((int)Variables.AuditStoreId)]
            public int AuditStoreId;
            [InputMapping((int)Variables.Name)]
            public string Name;
            [InputMapping((int)Variables.Server)]
            public string Server;
            [InputMapping((int)Variables.Database)]
            public string Database;
            [InputMapping((int)Variables.Type)]
            public byte Type;

            public Input(Guid guid, int auditStoreId, string name, string server, string database, byte type)
            {
                Guid = guid;
                AuditStoreId = auditStoreId;
                Name = name;
                Server = server;
                Database = database;
                Type = type;
            }
        }

        /// <summary>
        /// Declares Id and Count as Int outputs; the method reads them through GetValue.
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
