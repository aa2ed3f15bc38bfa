/*
 * Maps the AuditEventStrings view, linking each row by Id to BaseAuditTrailEvent.ID and holding a
 * locale ID, a format string and a short description.
 */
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

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditEventStrings table.
    /// </summary>
    [View("AuditEventStrings")]
    public enum AuditEventStrings
    {
        /// <summary>
        /// The typeof and cast arguments name the referenced table and column, so renumbering
        /// BaseAuditTrailEvent changes which column this resolves to.
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int) BaseAuditTrailEvent.ID)]
        Id,
        [Column(SqlDbType.Int)]
        LocaleID,
        [Column(SqlDbType.NVarChar, 2048)]
        FormatString,
        [Column(SqlDbType.NVarChar, 511, true)]
        ShortDescription
    }
}
