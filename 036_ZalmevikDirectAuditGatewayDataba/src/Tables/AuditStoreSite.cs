/*
 * Maps the AuditStoreSite table, listing named sites per audit store; the primary key AuditStoreId
 * plus Name lets one site name appear under several stores but only once within each. Type is a
 * plain Int outside that key.
 */
using System;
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
    /// Columns in the AuditStoreSite table
    /// </summary>
    [Table(nameof(AuditStoreSite))]
    [PrimaryConstraint((int) AuditStoreSite.AuditStoreId, (int) AuditStoreSite.Name)]
    public enum AuditStoreSite
    {
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), (int) AuditStore.Id)]
        AuditStoreId,
        [Column(SqlDbType.NVarChar, 255)]
        Name,
        [Column(SqlDbType.Int)]
        Type
    }
}
