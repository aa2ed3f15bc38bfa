/*
 * Declares the GroupMembers table, whose BigInt GroupId points at Groups.Id, also BigInt, beside
 * an NVarChar(511) UserName.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(GroupMembers))]
    [PrimaryConstraint(nameof(Id))]
    public enum GroupMembers
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        [Column(SqlDbType.BigInt, false, false, typeof(Groups), Groups.Id)]
        GroupId,

        [Column(SqlDbType.NVarChar, 511, false)]
        UserName
    }
}
