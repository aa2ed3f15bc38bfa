using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    /// <summary>
    /// AuditTrailEventSpool for database maintenance.
    /// </summary>
    [View("AuditTrailEventSpool")]
    public enum AuditTrailEventSpool
    {
        #region Identity
        /// <summary>
        /// The unique ID number of the event record. ID numbers are allocated 
        /// sequentially and uniquely for every event record in the audited zone.
        /// </summary>
        [Column(SqlDbType.BigInt, false, true)]
        Id,

        #endregion

        #region Indexing
        /// <summary>
        /// The name of the Product that produced the event.
        /// </summary>
        [Column(SqlDbType.NVarChar, 511)]
        Product,

        /// <summary>
        /// A product-specific Category under which the event falls. Events are 
        /// grouped by category.
        /// </summary>
        [Column(SqlDbType.NVarChar, 511)]
        Category,

        /// <summary>
        /// The product-specific Event Id that describes the type of event
        /// that occurred. 
        /// </summary>
        [Column(SqlDbType.Int)]
        EventID,

        /// <summary>
        /// The time the event occurred on the user's machine.  
        /// </summary>
        [Column(SqlDbType.DateTime)]
        EventTime,

        #endregion

        #region Metadata
        /// <summary>
        /// The DNS name of the user's machine where the event occured.
        /// </summary>
        [Column(SqlDbType.NVarChar, 255)]
        MachineName,

        /// <summary>Account name of the user to whom the event
        /// applies.
        /// </summary>
        [Column(SqlDbType.NVarChar, 255, 
                true)] 
        UserName,

        /// <summary>Computer SID of the user to whom the event
        /// applies.
        /// </summary>
        [Column(SqlDbType.VarBinary, 85, true)]
        UserSid,

        /// <summary>Session ID to whom the event applies.
        /// </summary>
        [Column(SqlDbType.UniqueIdentifier, true)]
        SessionID,

        /// <summary>
        /// The event specific parameters.
        /// </summary>
        [Column(SqlDbType.NVarChar, -1, true)]
        Parameters,
       
        /// <summary>The unique ID number of the process
        /// session.  ID numbers are allocated sequentially and uniquely for
        /// every process session in the audited zone.
        /// </summary>

        [Column(SqlDbType.BigInt, true)]
        ProcessSessionID,

        #endregion
    }
}
