/*
 * Overwrites the editable fields of one audit role and reports how many rows changed. The caller
 * must hold definition rights for that specific role. The batch is an UPDATE of five AuditRole
 * columns keyed on Id, with @@ROWCOUNT captured into an output variable that is read back after
 * the SQL CLR pipe runs it. IsPredefined and IsHidden are not among the updated columns.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleUpdate : GatewayStoredProcedure<AuditRoleUpdate, AuditRoleUpdate.Input, AuditRoleUpdate.Output, AuditRoleUpdate.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            int id,
            string name,
            string description,
            string definition,
            int accessRight,
            int parentAuditRoleId,
            out int count
        )
        {
            CheckVersion(clientVersion);

            // Permission is checked per role id, so a caller may be allowed to edit some roles and
            // not others.
            if (!CanChangeAuditRoleDefinition(id))
                RaiseUnauthorizedException("You have no permission to execute AuditRoleUpdate stored procedure.");

            // Each ToSql pairs a column with its variable as an assignment, and List joins them
            // into the SET clause. Each call replaces all five values, so a caller who wants to
            // change only the name must still pass the current description, definition, access
            // right and parent id.
            string command = Build(
                "UPDATE",
                typeof(AuditRole),
                "SET",
                List(
                    ToSql(AuditRole.Name, "=", Variables.Name),
                    ToSql(AuditRole.Description, "=", Variables.Description),
                    ToSql(AuditRole.Definition, "=", Variables.Definition),
                    ToSql(AuditRole.AccessRight, "=", Variables.AccessRight),
                    ToSql(AuditRole.ParentAuditRoleId, "=", Variables.ParentAuditRoleId)
                ),
                "WHERE", AuditRole.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                // The three string parameters are tied to their AuditRole columns through
                // DefineReferenceTableColumn. Id, AccessRight and ParentAuditRoleId are bound from
                // Input without it.
                sqlCommand.Parameters.AddRange(
                    Parameters(
                        new Input(
                            id,
                            name,
                            description,
                            definition,
                            accessRight,
                            parentAuditRoleId
                        )
                    ).DefineReferenceTableColumn(Variables.Name, AuditRole.Name)
                    .DefineReferenceTableColumn(Variables.Description, AuditRole.Description)
                    .DefineReferenceTableColumn(Variables.Definition, AuditRole.Definition));

                // Runs the batch; the output variable can be read only after this returns.
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                // Assigned before the by-ref call to satisfy definite assignment. After GetValue,
                // a count of 0 means no role had the given id.
                count = 0;
                sqlCommand.GetValue(Variables.Count, ref count);
            }
        }

        /// <summary>
        /// InputMapping indices 0 to 5 follow StoredProcedure's parameters after clientVersion,
        /// starting with the key id, and the single output continues at index 6.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int Id;

            [InputMapping(1)]
            public string Name;

            [InputMapping(2)]
            public string Description;

            [InputMapping(3)]
            public string Definition;

            [InputMapping(4)]
            public int AccessRight;

            [InputMapping(5)]
            public int ParentAuditRoleId;

            public Input(
                int id,
                string name,
                string description,
                string definition,
                int accessRight,
                int parentAuditRoleId
            )
            {
                this.Id = id;
                this.Name = name;
                this.Description = description;
                this.Definition = definition;
                this.AccessRight = accessRight;
                this.ParentAuditRoleId = parentAuditRoleId;
            }
        }

        public struct Output
        {
            [OutputMapping(6, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Id is an input here, used in the WHERE clause, while Count is the only output the batch
        /// assigns.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            Id,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Input)]
            Description,

            [Variable(Direction.Input)]
            Definition,

            [Variable(Direction.Input)]
            AccessRight,

            [Variable(Direction.Input)]
            ParentAuditRoleId,

            [Variable(Direction.Output)]
            Count,
        }
    }
}
