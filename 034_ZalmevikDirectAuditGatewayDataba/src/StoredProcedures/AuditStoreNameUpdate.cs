/*
 * Renames an audit store. The predefined roles tied to it are renamed in the same batch, and the
 * installation's last-update mark is refreshed when the store has databases. The procedure checks
 * the client version and the caller's right to modify this store. It then reads the current name
 * through AuditStoreGetByIdV3 and builds role-definition literals from the old and new names. Both
 * UPDATE statements run as one batch inside a TransactionScope on the context connection. Only
 * after that scope ends does it look up the store's databases.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Security.Principal;
    using System.Globalization;
    using System.Transactions;
    using System.Data.SqlClient;

    public class AuditStoreNameUpdate : GatewayStoredProcedure<AuditStoreNameUpdate, AuditStoreNameUpdate.Input, AuditStoreNameUpdate.Output, AuditStoreNameUpdate.Variables>
    {
        // Input
        public struct Input
        {
            [InputMapping(0)]
            public Int32 Id;

            [InputMapping(1)]
            public string Name;

            public Input(
                Int32 id,
                string name)
            {
                this.Id = id;
                this.Name = name;
            }
        }

        // Variables
        public enum Variables
        {
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Id,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Name,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Output)]
            Count,
        }

        // Output
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public Int32 Count;
        }

        // StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static new void StoredProcedure(
            string clientVersion, 
            Int32 id,
            string name,
            out Int32 count)
        {
            GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.CheckVersion(clientVersion);

            // The caller's permission is checked against this specific store id before any data is
            // read or changed.
            if (!GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.CanModifyAuditStoreName(id))
            {
                GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.RaiseUnauthorizedException(
                    "You have no permission to execute AuditStoreNameUpdate stored procedure.");
            }

            count = 0;

            // The current name is read first because the role UPDATE below locates roles by text
            // built from the old name.
            var output = AuditStoreGetByIdV3.ExecuteNonQuery("context connection=true", new AuditStoreGetByIdV3.Input(id));

            var oldName = output.Name;
            // For old name Ops this yields the SQL literal 'auditstore="Ops"'. A name such as
            // O'Brien becomes 'auditstore="O''Brien"', so the quote does not end the literal.
            var oldProperty = string.Format(CultureInfo.InvariantCulture, "'{0}=\"{1}\"'", "auditstore", EscapeSqlLiteral(oldName));
            var newProperty = string.Format(CultureInfo.InvariantCulture, "'{0}=\"{1}\"'", "auditstore", EscapeSqlLiteral(name));

            // Wrap update statements into transaction scope
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var cn = new SqlConnection("context connection=true"))
                {
                    cn.Open();

                    // The role UPDATE runs first and the store UPDATE last, so @@ROWCOUNT in the
                    // closing SET counts only audit store rows, not renamed roles. Renaming Ops to
                    // Prod turns a predefined role named "Ops Auditors" into "Prod Auditors".
                    // REPLACE also rewrites each occurrence of the old name in the description.
                    // The role definition becomes 'auditstore="Prod"', but only for roles whose
                    // definition equals the old literal exactly.
                    var commandText = GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.Build(
                        // Update built-in roles rename the audit store
                        "UPDATE",
                        typeof(AuditRole),
                        "SET",
                        AuditRole.Name,
                        "= REPLACE(",
                        AuditRole.Name,
                        ", ",
                        string.Format("'{0}', '{1}'),", EscapeSqlLiteral(oldName), EscapeSqlLiteral(name)),
                        
                        AuditRole.Description,
                        "= REPLACE(",
                        AuditRole.Description,
                        ", ",
                        string.Format("'{0}', '{1}'),", EscapeSqlLiteral(oldName), EscapeSqlLiteral(name)),

                        AuditRole.Definition,
                        "=",
                        newProperty,
                        "WHERE",
                        AuditRole.IsPredefined,
                        "= 1",
                        "AND",
                        AuditRole.Definition,
                        "=",
                        oldProperty,

                        // Update audit store name
                        "UPDATE",
                        typeof(AuditStore),
                        // Set
                        "SET",
                        AuditStore.Name,
                        "=",
                        Variables.Name,
                        // Where
                        "WHERE",
                        AuditStore.Id,
                        "=",
                        Variables.Id,
                        // Get Rows Affected
                        "SET",
                        Variables.Count,
                        "=@@ROWCOUNT");

                    using (var cmd = GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.CreateCommand(cn, commandText))
                    {
                        // Id and the new name are sent as parameters, with Name linked to the
                        // AuditStore.Name column through DefineReferenceTableColumn. The old and
                        // new names used in the role statement are instead inlined as escaped
                        // literals.
                        cmd.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(
                            GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.Parameters(new Input(id, name)),
                            Variables.Name, AuditStore.Name));

                        // Count is readable only after the batch has executed here.
                        SqlContext.Pipe.ExecuteAndSend(cmd);

                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }

                    // Complete the transaction
                    scope.Complete();
                }
            }

            // If we can update store name, then update installation 
            if (count > 0)
            {
                var databases = new List<AuditStoreDatabaseList.Output>(AuditStoreDatabaseList.Execute(
                    "context connection=true", new AuditStoreDatabaseList.Input(id)));

                // A store counts as a collector store when it has at least one database. Only then
                // is SetInstallationLastUpdate called.
                var isCollectorStore = databases.Count > 0;
                if (isCollectorStore)
                {
                    GatewayStoredProcedure<AuditStoreNameUpdate, Input, Output, Variables>.SetInstallationLastUpdate();
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can be placed inside a T-SQL string literal. Null
        /// comes back as null, and string.Format then renders it as an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
