/*
 * Maps the AuditStoreTrustedAgent table, listing trusted agent identifiers per audit store. The
 * key is AuditStoreId plus Id, so an identifier can be listed under several stores but only once
 * per store.
 */
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditStoreTrustedAgent table
    /// </summary>
    [Table(nameof(AuditStoreTrustedAgent))]
    [PrimaryConstraint((int) AuditStoreTrustedAgent.AuditStoreId, (int) AuditStoreTrustedAgent.Id)]
    public enum AuditStoreTrustedAgent
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), (int) AuditStore.Id)]
        AuditStoreId,
        /// <summary>
        /// Id is NVarChar text, not a VarBinary SID like the trustee columns in the other tables
        /// here.
        /// </summary>
        [Column(SqlDbType.NVarChar, 1024)]
        Id
    }
}
