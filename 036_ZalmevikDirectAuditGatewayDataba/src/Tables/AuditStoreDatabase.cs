/*
 * Maps the AuditStoreDatabase table, each row naming a database that belongs to an audit store
 * through AuditStoreId and locating it by Server, Database and any additional connection
 * parameters. Id is the primary key and Name must be unique across all stores, not just within
 * one.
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
    /// Columns in the AuditStoreDatabase table
    /// </summary>
    [Table(nameof(AuditStoreDatabase))]
    [PrimaryConstraint((int) AuditStoreDatabase.Id)]
    [UniqueConstraint((int) AuditStoreDatabase.Name)]
    public enum AuditStoreDatabase
    {
        [Column(SqlDbType.Int, false, true)]
        Id,
        /// <summary>
        /// Linking through (int)AuditStore.Id ties this column to that enum's first member.
        /// </summary>
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), (int) AuditStore.Id)]
        AuditStoreId,
        [Column(SqlDbType.UniqueIdentifier)]
        Guid,
        [Column(SqlDbType.NVarChar, 128)]
        Name,
        [Column(SqlDbType.NVarChar, 255)]
        Server,
        [Column(SqlDbType.NVarChar, 255)]
        Database,
        [Column(SqlDbType.NVarChar, 1024, true)]
        AdditionalConnectionParameters,
        [Column(SqlDbType.Int)]
        Type
    }
}
