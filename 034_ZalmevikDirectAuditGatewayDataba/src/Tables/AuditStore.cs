using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
	/// Adapter for the AuditStore table.
	/// </summary>
	[Table("AuditStore")]
    [PrimaryConstraint(new int[] {
        (int)AuditStore.Id
    })]
    [UniqueConstraint(new int[] {
        (int)AuditStore.Name
    })]
    public enum AuditStore
    {
        /// <summary>
        /// Unique identifier for Audit Store.
        /// It is created by Management Service.
        /// </summary>
        [Column(SqlDbType.Int, isIdentity: true)]
        Id,

        /// <summary>
        /// GUID of the DAStore SQL database.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier)]
        Guid,

        /// <summary>
        /// Set by user to identify Audit Stores.
        /// </summary>
        [Column(SqlDbType.NVarChar, 64)]
        Name,

        /// <summary>
        /// The flag which indicates whether the trusted Agent is enabled.
        /// </summary>
        [Column(SqlDbType.Bit)]
        TrustedAgentEnabled,

        /// <summary>
        /// The flag which indicates whether the trusted Collector is enabled.
        /// </summary>
        [Column(SqlDbType.Bit)]
        TrustedCollectorEnabled,

        /// <summary>
        /// The Id of Audit Store active database.
        /// </summary>
        [Column(SqlDbType.Int)]
        ActiveDatabaseId,

        /// <summary>
        /// The flag which indicates whether Reporting Engine (RE) is enabled.
        /// </summary>
        [Column(SqlDbType.Bit)]
        IsReportingEnabled
    }
}
