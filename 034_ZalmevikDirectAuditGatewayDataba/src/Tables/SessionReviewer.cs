using System;
using System.Data.SqlTypes;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// SessionReviewer
    /// </summary>
    [View("SessionReviewer")]
    public enum SessionReviewer
    {
        #region Identity
        /// <summary>
        /// The unique id of the reviewer.
        /// </summary>
        [Column(SqlDbType.BigInt)]
        Id,
        #endregion

        #region Indexing
        /// <summary>
        /// The id of the session this reviewer belongs to.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), obsoleteId:5)]
        SessionId,

        /// <summary>
        /// Sid of the reviewer, it may be the Sid of a user or group.
        /// </summary>
        [Column(SqlDbType.VarBinary, 85)]
        ReviewerSid,
        #endregion

        #region Metadata
        /// <summary>
        /// Type of the reviewer, it may be User or Group.
        /// </summary>
        [Column(SqlDbType.Int)]
        TrusteeType,
        #endregion
    }
}
