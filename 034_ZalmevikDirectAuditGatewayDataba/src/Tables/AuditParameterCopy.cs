using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Provides column list for the AuditParameterCopy table.
    /// </summary>
    [Table("AuditParameterCopy")]
    [Index(new int[] {
        (int)AuditParameterCopy.AuditEventID,
        (int)AuditParameterCopy.Parameter
    })]
    [PrimaryConstraint(new int[] {
        (int)AuditParameterCopy.AuditEventID,
        (int)AuditParameterCopy.Parameter,
        (int)AuditParameterCopy.ParameterType
    })]
    public enum AuditParameterCopy
    {
        /// <summary>
        /// AuditTrailEvent Foreign Key field
        /// </summary>
        [Column(SqlDbType.BigInt, false, false, typeof(BaseAuditTrailEventCopy), 0)]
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
