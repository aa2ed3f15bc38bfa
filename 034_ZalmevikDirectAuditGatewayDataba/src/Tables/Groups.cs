/*
 * Declares the Groups table keyed on Id, with an Index attribute on GroupName;
 * GroupMembers.GroupId points at its Id.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(Groups))]
    [PrimaryConstraint(nameof(Id))]
    [Index(nameof(GroupName))]
    public enum Groups
    {
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        [Column(SqlDbType.NVarChar, 511)]
        GroupName,

        [Column(SqlDbType.VarBinary, 85)]
        GroupSid,

        [Column(SqlDbType.NVarChar, 511)]
        DomainController,

        /// <summary>
        /// The trailing comma is legal and adds no member, so USNChanged stays enum value 4.
        /// </summary>
        [Column(SqlDbType.BigInt, false)]
        USNChanged,
    }
}
