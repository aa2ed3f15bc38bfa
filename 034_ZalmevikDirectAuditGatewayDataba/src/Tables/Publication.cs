/*
 * Declares the Publication table keyed on Location, recording a DateTime and a VarBinary(85) value
 * of the same type as the SID columns elsewhere.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(Publication))]
    [PrimaryConstraint(nameof(Location))]
    public enum Publication
    {
        [Column(SqlDbType.NVarChar, 255)]
        Location,

        [Column(SqlDbType.DateTime)]
        LastPublishedTime,

        [Column(SqlDbType.VarBinary, 85)]
        LastPublishedBy
    }
}
