using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Uses a string literal rather than nameof, so renaming the enum leaves this table name as
    /// written.
    /// </summary>
    [Table("ManagementDatabaseSite")]
    [PrimaryConstraint(nameof(Name))]
    public enum ManagementDatabaseSite
    {
        [Column(SqlDbType.NVarChar, 255)]
        Name,

        [Column(SqlDbType.Int)]
        Type
    }
}
