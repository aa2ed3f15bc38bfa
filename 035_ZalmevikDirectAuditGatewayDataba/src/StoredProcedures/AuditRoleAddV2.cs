/*
 * Adds one audit role row and returns its new identity and the insert's row count. StoredProcedure
 * checks the client version and the caller's permissions, then assembles an INSERT into the
 * AuditRole table through Build. It binds the caller's values as parameters built from an Input,
 * runs the batch through the SQL CLR pipe, and reads the two output variables back into the out
 * parameters. Input, Output and Variables are passed to the generic base class and stay aligned
 * with each other and with the procedure's parameter list.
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

    public class AuditRoleAddV2 : GatewayStoredProcedure<AuditRoleAddV2, AuditRoleAddV2.Input, AuditRoleAddV2.Output, AuditRoleAddV2.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string name,
            string description,
            string definition,
            int accessRight,
            bool isPredefined,
            int parentAuditRoleId,
            bool isHidden,
            out int id,
            out int count
        )
        {
            // Called before the permission check and before any SQL is built or run.
            CheckVersion(clientVersion);

            // A caller passes with CanManageAuditRole alone, or with CanManageAuditStoreList only
            // when isPredefined is true. For example, a caller holding just the store-list right
            // can add a predefined role but hits the unauthorized call for a role with
            // isPredefined false.
            if (!CanManageAuditRole
                && !(isPredefined && CanManageAuditStoreList))
                RaiseUnauthorizedException("You have no permission to execute AuditRoleAdd stored procedure.");

            // The column list and the value list are paired by position, so a column added to one
            // List needs its variable at the same place in the other. Count is set from @@ROWCOUNT
            // before Id is set, because a SET assignment itself sets @@ROWCOUNT to 1; swapping the
            // two would always report 1. SCOPE_IDENTITY() returns the identity created by this
            // INSERT in the same scope.
            string command = Build(
                "INSERT INTO",
                typeof(AuditRole),
                "(",
                    List(
                        AuditRole.Name,
                        AuditRole.Description,
                        AuditRole.Definition,
                        AuditRole.AccessRight,
                        AuditRole.IsPredefined,
                        AuditRole.ParentAuditRoleId,
                        AuditRole.IsHidden
                    ),
                ") VALUES (",
                    List(
                        Variables.Name,
                        Variables.Description,
                        Variables.Definition,
                        Variables.AccessRight,
                        Variables.IsPredefined,
                        Variables.ParentAuditRoleId,
                        Variables.IsHidden
                    ),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
            );

            using (SqlCommand sqlCommand = CreateCommand(command))
            {
                // Parameters turns the Input fields into SqlParameters. Only the three string
                // variables are also tied to their AuditRole columns through
                // DefineReferenceTableColumn; the int and bool variables are bound without it.
                sqlCommand.Parameters.AddRange(
                    Parameters(
                        new Input(
                            name,
                            description,
                            definition,
                            accessRight,
                            isPredefined,
                            parentAuditRoleId,
                            isHidden
                        )
                    ).DefineReferenceTableColumn(Variables.Name, AuditRole.Name)
                    .DefineReferenceTableColumn(Variables.Description, AuditRole.Description)
                    .DefineReferenceTableColumn(Variables.Definition, AuditRole.Definition));

                // ExecuteAndSend runs the batch in the caller's connection context and sends any
                // results to the client; the output variables are read only after it returns.
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);

                // Both out parameters must be definitely assigned before they can be passed by ref
                // to GetValue.
                count = 0;
                id = 0;
                sqlCommand.GetValue(Variables.Count, ref count);
                sqlCommand.GetValue(Variables.Id, ref id);
            }
        }

        /// <summary>
        /// Carries the caller's values. The InputMapping indices 0 to 6 match the order of
        /// StoredProcedure's parameters after clientVersion, from name through isHidden.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string Name;

            [InputMapping(1)]
            public string Description;

            [InputMapping(2)]
            public string Definition;

            [InputMapping(3)]
            public int AccessRight;

            [InputMapping(4)]
            public bool IsPredefined;

            [InputMapping(5)]
            public int ParentAuditRoleId;

            [InputMapping(6)]
            public bool IsHidden;

            public Input(
                string name,
                string description,
                string definition,
                int accessRight,
                bool isPredefined,
                int parentAuditRoleId,
                bool isHidden
            )
            {
                this.Name = name;
                this.Description = description;
                this.Definition = definition;
                this.AccessRight = accessRight;
                this.IsPredefined = isPredefined;
                this.ParentAuditRoleId = parentAuditRoleId;
                this.IsHidden = isHidden;
            }
        }

        /// <summary>
        /// OutputMapping indices 7 and 8 continue after the inputs, matching id and count in the
        /// parameter list, and both are declared as SQL int.
        /// </summary>
        public struct Output
        {
            [OutputMapping(7, SqlDbType.Int)]
            public int Id;

            [OutputMapping(8, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Names the SQL variables used in the batch text. The seven Input-direction members mirror
        /// Input's fields, and the two Output-direction members are the ones the batch assigns and
        /// GetValue reads.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Input)]
            Description,

            [Variable(Direction.Input)]
            Definition,

            [Variable(Direction.Input)]
            AccessRight,

            [Variable(Direction.Input)]
            IsPredefined,

            [Variable(Direction.Input)]
            ParentAuditRoleId,

            [Variable(Direction.Input)]
            IsHidden,

            [Variable(Direction.Output)]
            Id,

            [Variable(Direction.Output)]
            Count,
        }
    }
}
