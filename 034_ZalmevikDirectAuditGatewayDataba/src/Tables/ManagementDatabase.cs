/*
 * Declares the ManagementDatabase table keyed on Id, with a unique constraint spanning Server and
 * Database together, unlike AuditStoreDatabase, whose unique constraint is on Name.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(ManagementDatabase))]
    [PrimaryConstraint(nameof(Id))]
    [UniqueConstraint(nameof(Server), nameof(Database))]
    public enum ManagementDatabase
    {
        [Column(SqlDbType.Int, false, true)]
        Id,

        [Column(SqlDbType.UniqueIdentifier)]
        Guid,

        [Column(SqlDbType.NVarChar, 255)]
        Server,

        [Column(SqlDbType.NVarChar, 255)]
        Database
    }
}
