/*
 * Maps the Alert table's columns; the primary key is (int)Alert.Id, taken from implicit enum
 * numbering, so Id is 0 and moving it would change which column the key names.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Columns in the Alert table.
    /// </summary>
    [Table(nameof(Alert))]
    [PrimaryConstraint((int)Alert.Id)]
    public enum Alert
    {
        [Column(SqlDbType.Int, false, true)]
        Id,
        [Column(SqlDbType.NVarChar, 128)]
        Name,
        /// <summary>
        /// Query and Template pass -1 as length, the value SqlMetaData.Max uses for unbounded
        /// nvarchar(max) text.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1)]
        Query,
        [Column(SqlDbType.NVarChar, -1)]
        Template,
        [Column(SqlDbType.TinyInt)]
        Type,
        [Column(SqlDbType.NVarChar, 255)]
        CreatedBy,
        [Column(SqlDbType.DateTime)]
        CreatedOn,
        [Column(SqlDbType.Bit, false)]
        Enabled,
        [Column(SqlDbType.Int, false)]
        EventID
    }
}
