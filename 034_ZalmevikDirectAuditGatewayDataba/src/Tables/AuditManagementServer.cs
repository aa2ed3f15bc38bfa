using System;
using System.Data.SqlTypes;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Database columns for the <see cref="AuditManagementServer">AuditManagementServer</see> table.
    /// </summary>
    /// <remarks>
    /// The AuditManagementServer table contains information about the audit
    /// management servers.
    /// </remarks>
    [Table("AuditManagementServer")]
    [PrimaryConstraint(0)]
    public enum AuditManagementServer
    {
        /// <summary>Computer SID of the management server computer account 
        /// that is associated with the management server.
        /// </summary>
        [Column(SqlDbType.VarBinary, 85)]
        Sid = 0,

        /// <summary>Computer name of the management server computer account 
        /// that is associated with the management server.
        /// </summary>
        [Column(SqlDbType.NVarChar, 255)]
        Name = 1,

        /// <summary>IP address of the management server computer account 
        /// that is associated with the management server.
        /// </summary>
        [Column(SqlDbType.NVarChar, 15)]
        IPAddress = 2,

        /// <summary>Update interval of the management server computer account 
        /// that is associated with the management server.
        /// </summary>
        [Column(SqlDbType.Int)]
        UpdateInterval = 3,

        /// <summary>Start time of the management server computer account 
        /// that is associated with the management server.
        /// </summary>
        [Column(SqlDbType.DateTime)]
        StartupTime = 4,

        /// <summary>
        /// The time of the last heartbeat received from the management server. 
        /// </summary>
        [Column(SqlDbType.DateTime)]
        LastUpdateTime = 5,

        /// <summary>
        /// Version number of the management server. 
        /// </summary>
        [Column(SqlDbType.NVarChar, 15)]
        Version = 6,
    }
}
