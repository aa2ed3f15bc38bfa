/*
 * Declares a permission table whose primary constraint pairs TrusteeSid with QueryId; QueryId
 * points at Query.Id with the same Int type.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(QueryPermission))]
    [PrimaryConstraint(nameof(TrusteeSid), nameof(QueryId))]
    public enum QueryPermission
    {
        [Column(SqlDbType.VarBinary, 85)]
        TrusteeSid,

        [Column(SqlDbType.Int)]
        TrusteeType,

        [Column(SqlDbType.Int, false, false, typeof(Query), Query.Id)]
        QueryId,

        [Column(SqlDbType.Int)]
        AccessRight
    }
}
