using System;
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
    /// Columns in the AuditParameterCopy table. There will be n number of
    /// AuditParameter rows for each audit trail event (parameters are an array).
    /// This table is a replica of the AuditParameter which is implemented as a table-view.
    /// </summary> 
    [Table(nameof(AuditParameterCopy))]
    [Index((int) AuditParameterCopy.AuditEventID, (int) AuditParameterCopy.Parameter)]
    [PrimaryConstraint((int) AuditParameterCopy.AuditEventID, (int) AuditParameterCopy.Parameter, (int) AuditParameterCopy.ParameterType)]
    public enum AuditParameterCopy
    {
        /// <summary>
        /// Join to BaseAuditTrailEventCopy.ID
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEventCopy), (int) BaseAuditTrailEventCopy.ID)]
        AuditEventID,
        /// <summary>
        /// Primary key spans event id, index and type, so one index may appear with several types;
        /// the separate Index covers lookups by event and index alone.
        /// </summary>
        [Column(SqlDbType.SmallInt)]
        Parameter,
        [Column(SqlDbType.SmallInt)]
        ParameterType,
        /// <summary>
        /// Description is capped at 1024 characters and Name at 511; both are nullable.
        /// </summary>
        [Column(SqlDbType.NVarChar, 1024, true)]
        Description,
        [Column(SqlDbType.NVarChar, 511, true)]
        Name
    }
}
