/*
 * Declares a table that repeats every column of the BaseAuditEventGroup view with identical Column
 * arguments and adds only a primary constraint on Id. Keeping the two enums in step means editing
 * both together.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(BaseAuditEventGroupCopy))]
    [PrimaryConstraint(nameof(Id))]
    public enum BaseAuditEventGroupCopy
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        [Column(SqlDbType.NVarChar, 256, false)]
        EventGroup,

        /// <summary>
        /// A length of -1 marks a MAX-sized NVarChar under SqlClient's convention.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1, false)]
        EventGroupDescription,

        [Column(SqlDbType.NVarChar, 511, false, false)]
        Category,

        [Column(SqlDbType.Int, false)]
        EventID,

        [Column(SqlDbType.SmallInt, true)]
        Level,

        [Column(SqlDbType.Bit, false)]
        HasRole,

        [Column(SqlDbType.Int)]
        LocaleID,

        [Column(SqlDbType.Bit, false)]
        Visible,

        [Column(SqlDbType.SmallInt, false)]
        AuditEventType
    }
}
