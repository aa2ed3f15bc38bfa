/*
 * Maps the AuditManagementServer table, keyed by Sid, recording a server's name, address, update
 * interval, startup and last-update times and version. The key is (int)Sid, which is 0 only
 * because Sid is declared first. Its columns match the Agent view's shapes except that IPAddress
 * is given 15 rather than 30.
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
    /// Columns in the AuditManagementServer table.
    /// </summary>
    [Table(nameof(AuditManagementServer))]
    [PrimaryConstraint((int) AuditManagementServer.Sid)]
    public enum AuditManagementServer
    {
        [Column(SqlDbType.VarBinary, 85)]
        Sid,
        [Column(SqlDbType.NVarChar, 255)]
        Name,
        [Column(SqlDbType.NVarChar, 15)]
        IPAddress,
        [Column(SqlDbType.Int)]
        UpdateInterval,
        [Column(SqlDbType.DateTime)]
        StartupTime,
        [Column(SqlDbType.DateTime)]
        LastUpdateTime,
        [Column(SqlDbType.NVarChar, 15)]
        Version
    }
}
