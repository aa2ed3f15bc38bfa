/*
 * Maps the AuditTrailEventSpool view, whose rows carry an event with product and category names as
 * text, an EventID, time, machine, user name and SID, session, parameters and process session ID,
 * plus their own Id.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Transactions;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.Localization;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.Common.Logging;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(AuditTrailEventSpool))]
    public enum AuditTrailEventSpool
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        /// <summary>
        /// Product and Category are names rather than the numeric IDs used by AuditTrailProduct and
        /// AuditTrailCategory, so no column here references another table.
        /// </summary>
        [Column(SqlDbType.NVarChar, 511)]
        Product,
        [Column(SqlDbType.NVarChar, 511)]
        Category,
        [Column(SqlDbType.Int)]
        EventID,
        [Column(SqlDbType.DateTime)]
        EventTime,
        [Column(SqlDbType.NVarChar, 255)]
        MachineName,
        [Column(SqlDbType.NVarChar, 255, true)]
        UserName,
        [Column(SqlDbType.VarBinary, 85, true)]
        UserSid,
        [Column(SqlDbType.UniqueIdentifier, true)]
        SessionID,
        [Column(SqlDbType.NVarChar, -1, true)]
        Parameters,
        [Column(SqlDbType.BigInt, true)]
        ProcessSessionID
    }
}
