/*
 * Maps the AuditTrailEvent view: Id references BaseAuditTrailEvent.ID and each row adds the
 * event's time, machine, user name and SID, session, parameter text and process session ID, while
 * UniqueId identifies the row itself.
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
using Zalmevik.DirectAudit.Common.Localization;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditTrailEvent table.
    /// </summary>
    [View("AuditTrailEvent")]
    public enum AuditTrailEvent
    {
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int) BaseAuditTrailEvent.ID)]
        Id,
        [Column(SqlDbType.DateTime)]
        EventTime,
        [Column(SqlDbType.NVarChar, 255)]
        Machine,
        [Column(SqlDbType.NVarChar, 255, true)]
        Username,
        [Column(SqlDbType.VarBinary, 85, true)]
        UserSid,
        [Column(SqlDbType.UniqueIdentifier, true)]
        SessionID,
        [Column(SqlDbType.NVarChar, -1, true)]
        Parameters,
        [Column(SqlDbType.Decimal, 20, true)]
        ProcessSessionId,
        /// <summary>
        /// UniqueId, not Id, is what AuditTrailEventParameterValues.EventInstanceId references, and
        /// its implicit value 8 is what that reference resolves to, so it must stay last.
        /// </summary>
        [Column(SqlDbType.BigInt, false, true)]
        UniqueId
    }

}
