/*
 * Maps the DesktopInfo view's four columns; the trailing comma after RoleUsed is legal C# and adds
 * no member.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [View(nameof(DesktopInfo))]
    public enum DesktopInfo
    {
        [Column(SqlDbType.BigInt)]
        DesktopId,

        [Column(SqlDbType.UniqueIdentifier)]
        DesktopGuid,

        [Column(SqlDbType.NVarChar, 255)]
        DesktopName,

        [Column(SqlDbType.NVarChar, 255)]
        RoleUsed,
    }
}
