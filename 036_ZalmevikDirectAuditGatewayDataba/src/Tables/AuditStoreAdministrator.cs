/*
 * Maps the AuditStoreAdministrator table, which pairs an audit store with a trustee SID. Its
 * primary key is AuditStoreId alone, so each store has at most one row and hence one administrator
 * SID here.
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
    /// Columns in the AuditStoreAdministrator table
    /// </summary>
    [Table(nameof(AuditStoreAdministrator))]
    [PrimaryConstraint((int) AuditStoreAdministrator.AuditStoreId)]
    public enum AuditStoreAdministrator
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), (int) AuditStore.Id)]
        AuditStoreId,
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,
    }
}
