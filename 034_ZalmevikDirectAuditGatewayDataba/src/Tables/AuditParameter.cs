using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Provides column list for the AuditParameter view.
    /// </summary>
    [View("AuditParameter")]
    public enum AuditParameter
    {
        /// <summary>
        /// AuditTrailEvent Foreign Key field
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEvent), 0)]
        AuditEventID,

        /// <summary>
        /// Parameter Id field
        /// </summary>
        [Column(SqlDbType.SmallInt)]
        Parameter,

        /// <summary>
        /// Parameter Type field
        /// </summary>
        [Column(SqlDbType.SmallInt)]
        ParameterType,

        /// <summary>
        /// Parameter Description
        /// </summary>
        [Column(SqlDbType.NVarChar, 1024, allowNull: true)]
        Description,

        /// <summary>
        /// Parameter Name
        /// </summary>
        [Column(SqlDbType.NVarChar, 511, allowNull: true)]
        Name,
    }
}
