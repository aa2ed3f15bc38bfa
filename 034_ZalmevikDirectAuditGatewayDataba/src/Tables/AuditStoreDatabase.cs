/*
 * Describes the AuditStoreDatabase table as an enum: each member stands for a column and gets its
 * SQL type from a Column attribute, and the attributes above the enum name its constraints.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(AuditStoreDatabase))]
    [PrimaryConstraint(nameof(Id))]
    [UniqueConstraint(nameof(Name))]
    public enum AuditStoreDatabase
    {
        [Column(SqlDbType.Int, false, true)]
        Id,
        
        /// <summary>
        /// Takes the AuditStore type and its Id member, which ties this column to that entry.
        /// </summary>
        [Column(SqlDbType.Int, false, false, typeof(AuditStore), AuditStore.Id)]
        AuditStoreId,
        
        [Column(SqlDbType.UniqueIdentifier)]
        Guid,
        
        [Column(SqlDbType.NVarChar, 128)]
        Name,
        
        [Column(SqlDbType.NVarChar, 255)]
        Server,
        
        [Column(SqlDbType.NVarChar, 255)]
        Database,

        [Column(SqlDbType.Int)]
        Type
    }
}
