using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Provides column list for the VideoAvailableStatus table.
    /// </summary>
    [Table("VideoAvailableStatus", true)]
    internal enum VideoAvailableStatus
    {
        /// <summary>
        /// Session Id.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier)]
        SessionId,

        /// <summary>
        /// Whether video is available for the session.
        /// </summary>
        [Column(SqlDbType.Bit)]
        VideoAvailable,
    }
}
