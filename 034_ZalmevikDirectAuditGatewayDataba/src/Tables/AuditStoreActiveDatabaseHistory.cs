using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Table structure for Audit Store Active Database History table within the management database.
    /// </summary>
    [Table("AuditStoreActiveDatabaseHistory")]
    [PrimaryConstraint(new int[] {
        (int)AuditStoreActiveDatabaseHistory.Id
    })]
    [UniqueConstraint(new int[] {
        (int)AuditStoreActiveDatabaseHistory.AuditStoreId,
        (int)AuditStoreActiveDatabaseHistory.Guid
    })]
    public enum AuditStoreActiveDatabaseHistory
    {
        /// <summary>
        /// The Primary Key for Audit Store Active Database History table.
        /// </summary>
        [Column(SqlDbType.Int, isIdentity: true)]
        Id,

        /// <summary>
        /// 1:n Foreign key relationship to Audit Store.
        /// Id that matches to Audit Store either for the secondary databse or active db that matches the
        /// Guid field of the Audit Store.
        /// </summary>
        [Column(SqlDbType.Int, references: typeof(AuditStore))]
        AuditStoreId,

        /// <summary>
        /// The GUID of the database which was actived.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier, allowNull: false)]
        Guid,

        /// <summary>
        /// The timestamp time of the database was activated.
        /// </summary>
        [Column(SqlDbType.DateTime, allowNull: false)]
        ActiveTime,
    }
}
