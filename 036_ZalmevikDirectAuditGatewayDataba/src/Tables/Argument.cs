using System.CodeDom.Compiler;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;

using Microsoft.Data.Schema.Sql;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.Exceptions;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// Generated keyword arguments list for a session
    /// </summary>
    [View("Argument")]
    public enum Argument
    {
        /// <summary>
        /// Identity key of the view; SessionId links each argument to its Session row.
        /// </summary>
        [Column(SqlDbType.BigInt, false, true)]
        Id,
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), (int) Session.SessionId)]
        SessionId,
        [Column(SqlDbType.NVarChar, 128, false)]
        Arg,
        /// <summary>
        /// Orders the arguments within one session, so the same Arg can appear more than once at
        /// different positions.
        /// </summary>
        [Column(SqlDbType.Int, false)]
        Sequence /* Sequence number of this search term in the session. */
    }
}
