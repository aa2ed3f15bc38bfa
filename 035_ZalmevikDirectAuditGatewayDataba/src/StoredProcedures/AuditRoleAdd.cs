/*
 * Creates an AuditRole row after checking the caller's rights, and returns the new row's identity
 * and the insert's row count. A caller passes the check with CanManageAuditRole alone, or with
 * CanManageAuditStoreList when the role being added is predefined. The INSERT is assembled from
 * paired lists of table columns and Variables members. It is followed by assignments that capture
 * @@ROWCOUNT and SCOPE_IDENTITY() into output variables. Parameters come from an Input built from
 * the arguments, and the three string variables are tied to their table columns. After execution,
 * both outputs are read back from the command.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;

    public class AuditRoleAdd : GatewayStoredProcedure<AuditRoleAdd, AuditRoleAdd.Input, AuditRoleAdd.Output, AuditRoleAdd.Variables>
    {
        [StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, string name, string description, string definition, int accessRight, bool isPredefined, int parentAuditRoleId,
            out int id, out int count)
        {
            // Check the clientVersion
            CheckVersion(clientVersion);

            // We need either CanManageAuditRole or (CanManageAuditStoreList && isPredefined) permission
            if (!CanManageAuditRole)
            {
                // Without CanManageAuditRole, the call is allowed only if it adds a predefined
                // role and the caller has CanManageAuditStoreList. Example: isPredefined false
                // with CanManageAuditStoreList true still reaches RaiseUnauthorizedException.
                if (!isPredefined || !CanManageAuditStoreList)
                {
                    RaiseUnauthorizedException("You have no permission to execute AuditRoleAdd stored procedure.");
                }
            }

            // INSERT pairs columns with values by position, so the two lists must stay in the same
            // order. Count must be assigned directly after the INSERT, because the SET that
            // follows resets @@ROWCOUNT. SCOPE_IDENTITY() returns the identity created in this
            // scope.
            string sql = Build
            (
                "INSERT INTO", typeof(AuditRole),
                "(",
                List
                (
                    AuditRole.Name,
                    AuditRole.Description,
                    AuditRole.Definition,
                    AuditRole.AccessRight,
                    AuditRole.IsPredefined,
                    AuditRole.ParentAuditRoleId
                ),
                ") VALUES (",
                List
                (
                    Variables.Name,
                    Variables.Description,
                    Variables.Definition,
                    Variables.AccessRight,
                    Variables.IsPredefined,
                    Variables.ParentAuditRoleId
                ),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
            );

            using (SqlCommand command = CreateCommand(sql))
            {
                // Only Name, Description and Definition are linked to their AuditRole columns; the
                // int and bool variables get no such link.
                command.Parameters.AddRange
                (
                    Parameters(new Input(name, description, definition, accessRight, isPredefined, parentAuditRoleId))
                        .DefineReferenceTableColumn(Variables.Name, AuditRole.Name)
                        .DefineReferenceTableColumn(Variables.Description, AuditRole.Description)
                        .DefineReferenceTableColumn(Variables.Definition, AuditRole.Definition)
                );

                SqlContext.Pipe.ExecuteAndSend(command);

                // Both outputs start at 0, so a caller sees 0 for any value that GetValue leaves
                // untouched.
                count = 0;
                id = 0;
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                SqlHelper.GetValue<int>(command, Variables.Id, ref id);
            }
        }

        /// <summary>
        /// Field values reach their Variables member through the integer in each InputMapping
        /// attribute.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Name)]
            public string Name;
            [InputMapping((int)Variables.Description)]
            public string Description;
            [InputMapping((int)Variables.Definition)]
            public string Definition;
            [InputMapping((int)Variables.AccessRight)]
            public int AccessRight;
            [InputMapping((int)Variables.IsPredefined)]
            public bool IsPredefined;
            [InputMapping((int)Variables.ParentAuditRoleId)]
            public int ParentAuditRoleId;

            /// <summary>
            /// The argument order matches the procedure's parameters after clientVersion.
            /// </summary>
            public Input(string name, string description, string definition, int accessRight, bool isPredefined, int parentAuditRoleId)
            {
                this.Name = name;
                this.Description = description;
                this.Definition = definition;
                this.AccessRight = accessRight;
                this.IsPredefined = isPredefined;
                this.ParentAuditRoleId = parentAuditRoleId;
            }
        }

        /// <summary>
        /// Id and Count are both Int outputs filled by the SQL's SET statements.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.Id, SqlDbType.Int)]
            public int Id;
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Input members come before the two outputs, and the (int) casts in the mapping attributes
        /// depend on this order.
        /// </summary>
        public enum Variables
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
            [Variable(Direction.Output)]
            Id,
            [Variable(Direction.Output)]
            Count
        }
    }
}
