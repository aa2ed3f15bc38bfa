using System.Data;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.Localization;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the AuditParameter table. There will be n number of AuditParameter
    /// rows for each audit trail event (parameters are an array).
    /// </summary>
    [View(nameof(AuditParameter))]
    public enum AuditParameter
    {
        /// <summary>
        /// Join to BaseAuditTrailEvent.ID
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), (int) BaseAuditTrailEvent.ID)]
        AuditEventID,
        /// <summary>
        /// Parameter is the array index, ParameterType its kind; this view has no key, so
        /// uniqueness is not declared here.
        /// </summary>
        [Column(SqlDbType.SmallInt)]
        Parameter,
        [Column(SqlDbType.SmallInt)]
        ParameterType,
        /// <summary>
        /// Both text columns are nullable, so a parameter can have neither a description nor a
        /// name.
        /// </summary>
        [Column(SqlDbType.NVarChar, 1024, true)]
        Description,
        [Column(SqlDbType.NVarChar, 511, true)]
        Name
    }
}
