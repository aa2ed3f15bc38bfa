/*
 * Describes the columns of the Agent view as an enum whose attributes give each column's SQL type
 * and, where passed, a size. Every member is numbered explicitly from 0 to 18, so a member's
 * integer value stays fixed even if declarations are moved, and any cast of a member to int yields
 * that fixed number.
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
    /// Columns in the Agent table
    /// </summary>
    [View("Agent")]
    public enum Agent
    {
        [Column(SqlDbType.VarBinary, 85)]
        AgentSid = 0,
        [Column(SqlDbType.VarBinary, 85)]
        CollectorSid = 1,
        [Column(SqlDbType.NVarChar, 255)]
        AuditMachineName = 2,
        [Column(SqlDbType.NVarChar, 30)]
        IPAddress = 3,
        [Column(SqlDbType.Int)]
        UpdateInterval = 4,
        [Column(SqlDbType.DateTime)]
        StartupTime = 5,
        [Column(SqlDbType.DateTime)]
        LastUpdateTime = 6,
        /// <summary>
        /// SqlDbType.Timestamp is SQL Server's rowversion type, whose value the server sets itself
        /// on every insert and update, so writers do not supply it.
        /// </summary>
        [Column(SqlDbType.Timestamp)]
        RowVersion = 7, // Not nullable, so we don't have to handle a 8-byte nullable timestamp, which is broken right now.
        [Column(SqlDbType.NVarChar, 255, true)]
        AgentVersion = 8,
        /// <summary>
        /// Passes the text "0" after the type, the same pattern AuditRole.IsHidden and
        /// AuditStore.SystemTypeAffinity use.
        /// </summary>
        [Column(SqlDbType.Bit, false, "0", false)]
        IsGatewayBased = 9,
        [Column(SqlDbType.NVarChar, 255, true)]
        Site = 10,
        [Column(SqlDbType.BigInt, true)]
        SessionOfflineStoreSize = 11,
        [Column(SqlDbType.BigInt, true)]
        AuditTrailOfflineStoreSize = 12,
        [Column(SqlDbType.BigInt, true)]
        FbSessionOfflineStoreSize = 13,
        [Column(SqlDbType.TinyInt, true)]
        FreeDiskSpace = 14,
        [Column(SqlDbType.TinyInt, true)]
        SessionAuditing = 15,
        [Column(SqlDbType.TinyInt, true)]
        DeploymentType = 16,
        [Column(SqlDbType.TinyInt, true)]
        AdvancedMonitoring = 17,
        [Column(SqlDbType.Int, true)]
        DespoolRate = 18
    }
}
