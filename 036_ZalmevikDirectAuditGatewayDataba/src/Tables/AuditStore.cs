/*
 * Maps the AuditStore table: Id is the primary key and Name is unique, so two stores cannot share
 * a name. Each store records its Guid, trust switches for agents and collectors, reporting and
 * site-affinity flags, and ActiveDatabaseId.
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
    /// Columns in the AuditStore table
    /// </summary>
    [Table(nameof(AuditStore))]
    [PrimaryConstraint((int) AuditStore.Id)]
    [UniqueConstraint((int) AuditStore.Name)]
    public enum AuditStore
    {
        /// <summary>
        /// AuditStoreDatabase, AuditStoreSite and the other AuditStore-prefixed tables reference
        /// this column as (int)AuditStore.Id, so it must stay the first member with value 0.
        /// </summary>
        [Column(SqlDbType.Int, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier)]
        Guid,
        [Column(SqlDbType.NVarChar, 64)]
        Name,
        [Column(SqlDbType.Bit)]
        TrustedAgentEnabled,
        [Column(SqlDbType.Bit)]
        TrustedCollectorEnabled,
        [Column(SqlDbType.Int)]
        ActiveDatabaseId,
        [Column(SqlDbType.Bit)]
        IsReportingEnabled,
        [Column(SqlDbType.Bit)]
        AgentSiteAffinity,
        [Column(SqlDbType.TinyInt, false, "0", false)]
        SystemTypeAffinity
    }
}
