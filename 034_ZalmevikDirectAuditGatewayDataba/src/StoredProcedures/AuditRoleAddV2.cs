/*
 * Adds one audit role row and returns the role's new identity and the affected row count. A
 * permission check comes first. Build then assembles the INSERT text from AuditRole column names
 * and the matching Variables, and Parameters binds the values from a typed Input struct. After the
 * batch runs through the SQL CLR pipe, Count and Id are read back from their output parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Permissions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    //*******************************************************************
    //
    // Stored procedure for adding an audit role.
    //
    //*******************************************************************

    public class AuditRoleAddV2 : GatewayStoredProcedure<AuditRoleAddV2, AuditRoleAddV2.Input, AuditRoleAddV2.Output, AuditRoleAddV2.Variables>
    {
        /// <summary>
        /// Carries the seven role values; each field's InputMapping links it to the Variables
        /// member of the same name.
        /// </summary>
        public struct Input
        {
            public Input(
                String name,
                String description,
                String definition,
                Int32 accessRight,
                Boolean isPredefined,
                Int32 parentAuditRoleId,
                Boolean isHidden)
            {
                Name = name;
                Description = description;
                Definition = definition;
                AccessRight = accessRight;
                IsPredefined = isPredefined;
                ParentAuditRoleId = parentAuditRoleId;
                IsHidden = isHidden;
            }

            [InputMapping(Variables.Name)]
            public String Name;
            [InputMapping(Variables.Description)]
            public String Description;
            [InputMapping(Variables.Definition)]
            public String Definition;
            [InputMapping(Variables.AccessRight)]
            public Int32 AccessRight;
            [InputMapping(Variables.IsPredefined)]
            public Boolean IsPredefined;
            [InputMapping(Variables.ParentAuditRoleId)]
            public Int32 ParentAuditRoleId;
            [InputMapping(Variables.IsHidden)]
            public Boolean IsHidden;
        }

        public struct Output
        {
            [OutputMapping(Variables.Id, SqlDbType.Int)]
            public Int32 Id;
            [OutputMapping(Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Lists the seven inputs in the column order used by the INSERT, followed by the two
        /// outputs, Id and Count.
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

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            System.String clientVersion,
            System.String name,
            System.String description,
            System.String definition,
            System.Int32 accessRight,
            System.Boolean isPredefined,
            System.Int32 parentAuditRoleId,
            System.Boolean isHidden,
            out System.Int32 id,
            out System.Int32 count)
        {
            CheckVersion(clientVersion);

            // Access is granted when the caller can manage audit roles, or when the role is
            // predefined and the caller can manage the audit store list. For example, a caller who
            // lacks role management but can manage the store list may add a role with isPredefined
            // true, but not one with isPredefined false.
            if (!CanManageAuditRole
                && !(isPredefined && CanManageAuditStoreList))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditRoleAdd stored procedure.");
            }

            // The two List calls must keep the same order, because the nth column receives the nth
            // variable; reordering only one list would write values into the wrong columns. Count
            // is set before Id because assigning a variable with SET itself changes @@ROWCOUNT, so
            // reading it after the Id assignment would no longer reflect the INSERT.
            // SCOPE_IDENTITY gives the identity generated by this INSERT in the current scope, not
            // one produced by a trigger.
            string commandText = Build(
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
                    AuditRole.IsHidden),
                ") VALUES (",
                List(
                    Variables.Name,
                    Variables.Description,
                    Variables.Definition,
                    Variables.AccessRight,
                    Variables.IsPredefined,
                    Variables.ParentAuditRoleId,
                    Variables.IsHidden),
                ")",
                "SET",
                Variables.Count,
                "=@@ROWCOUNT",
                "SET",
                Variables.Id,
                "=SCOPE_IDENTITY()");

            using (SqlCommand command = CreateCommand(commandText))
            {
                // The three string parameters are tied to their AuditRole columns through
                // DefineReferenceTableColumn before being added to the command.
                command.Parameters.AddRange(Parameters(new Input(
                    name,
                    description,
                    definition,
                    accessRight,
                    isPredefined,
                    parentAuditRoleId,
                    isHidden))
                        .DefineReferenceTableColumn(Variables.Name, AuditRole.Name)
                        .DefineReferenceTableColumn(Variables.Description, AuditRole.Description)
                        .DefineReferenceTableColumn(Variables.Definition, AuditRole.Definition));
                SqlContext.Pipe.ExecuteAndSend(command);

                // get output aruments
                count = 0;
                id = 0;
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
                // Id is read after Count; both come from the output parameters filled in by the
                // executed batch.
                SqlHelper.GetValue<Int32>(command, Variables.Id, ref id);
            }
        }
    }
}
