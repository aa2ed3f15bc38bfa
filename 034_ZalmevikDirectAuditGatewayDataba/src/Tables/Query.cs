/*
 * Declares the Query table keyed on Id, which QueryPermission.QueryId points at.
 */
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    [Table(nameof(Query))]
    [PrimaryConstraint(nameof(Id))]
    public enum Query
    {
        [Column(SqlDbType.Int, false, true)]
        Id,

        [Column(SqlDbType.VarBinary, 85)]
        OwnerSid,

        [Column(SqlDbType.NVarChar, 128)]
        Name,

        [Column(SqlDbType.NVarChar, 1024)]
        Description,

        /// <summary>
        /// A length of -1 marks Definition as MAX-sized under SqlClient's convention, unlike the
        /// fixed 1024 of Description.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1)]
        Definition,

        [Column(SqlDbType.Bit)]
        IsPredefined
    }
}
