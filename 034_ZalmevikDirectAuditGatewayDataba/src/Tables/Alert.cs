using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Adapter for the Alert table.
    /// </summary>
    [Table("Alert")]
    [PrimaryConstraint(new int[] {
        (int)Alert.Id
    })]
    public enum Alert
    {
        /// <summary>
        /// Unique identifier for alert items.
        /// </summary>
        [Column(SqlDbType.Int, isIdentity: true)]
        Id,

        /// <summary>
        /// Set by user to identify alerts.
        /// </summary>
        [Column(SqlDbType.NVarChar, 128)]
        Name,

        /// <summary>
        /// Query text for the alert.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1)]
        Query,

        /// <summary>
        /// Text for the alert email message template.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1)]
        Template,

        /// <summary>
        /// The alert type.
        /// </summary>
        [Column(SqlDbType.TinyInt)]
        Type,

        /// <summary>
        /// Creator's DOMAIN\username.
        /// </summary>
        [Column(SqlDbType.NVarChar, 255)]
        CreatedBy,

        /// <summary>
        /// Time at which the alert was created.
        /// </summary>
        [Column(SqlDbType.DateTime)]
        CreatedOn,

        /// <summary>
        /// A flag to indicate whether the alert is enabled.
        /// </summary>
        [Column(SqlDbType.Bit, allowNull: false)]
        Enabled,

        /// <summary>
        /// The event ID of the alert.
        /// </summary>
        [Column(SqlDbType.Int, allowNull: false)]
        EventID,
    }
}
