using System.Data;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    /// <summary>
    /// Sql table "AuditTrailEventSpool".
    /// </summary>
    [Zalmevik.DirectAudit.Common.SqlClr.Table("AuditTrailEventSpool")]
    public enum AuditTrailEventSpool
    {
        /// <summary>
        /// Sql column "Id" [bigint].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.BigInt, false, true)]
		Id,
        /// <summary>
        /// Sql column "Product" [nvarchar](511).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.NVarChar, 511)]
		Product,
        /// <summary>
        /// Sql column "Category" [nvarchar](511).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.NVarChar, 511)]
		Category,
        /// <summary>
        /// Sql column "EventID" [int].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.Int)]
		EventID,
        /// <summary>
        /// Sql column "EventTime" [datetime].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.DateTime)]
		EventTime,
        /// <summary>
        /// Sql column "MachineName" [nvarchar](255).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.NVarChar, 255)]
		MachineName,
        /// <summary>
        /// Sql column "UserName" [nvarchar](255).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.NVarChar, 255, true)]
		UserName,
        /// <summary>
        /// Sql column "UserSid" [varbinary](85).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.VarBinary, 85, true)]
		UserSid,
        /// <summary>
        /// Sql column "SessionID" [uniqueidentifier].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.UniqueIdentifier, true)]
		SessionID,
        /// <summary>
        /// Sql column "Parameters" [nvarchar](MAX).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.NVarChar, -1, true)]
		Parameters,
        /// <summary>
        /// Sql column "ProcessSessionID" [bigint].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.BigInt, true)]
		ProcessSessionID,
    }
}
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    /// <summary>
    /// Sql table "DuplicatedSession".
    /// </summary>
    [Zalmevik.DirectAudit.Common.SqlClr.Table("DuplicatedSession")]
    [Zalmevik.DirectAudit.Common.SqlClr.PrimaryConstraint(new int[] { (int)DuplicatedSession.AgentSessionId })]
	[Zalmevik.DirectAudit.Common.SqlClr.Index(new int[] { (int)DuplicatedSession.CpsSessionId })]
    public enum DuplicatedSession
    {
        /// <summary>
        /// Sql column "AgentSessionId" [uniqueidentifier].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.UniqueIdentifier)]
		AgentSessionId,
        /// <summary>
        /// Sql column "CpsSessionId" [uniqueidentifier].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.UniqueIdentifier)]
		CpsSessionId,
    }
}
namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    /// <summary>
    /// Sql table "SessionReviewer".
    /// </summary>
    [Zalmevik.DirectAudit.Common.SqlClr.Table("SessionReviewer")]
    [Zalmevik.DirectAudit.Common.SqlClr.PrimaryConstraint(new int[] { (int)SessionReviewer.Id })]
	[Zalmevik.DirectAudit.Common.SqlClr.Index(new int[] { (int)SessionReviewer.ReviewerSid, (int)SessionReviewer.SessionId })]
    public enum SessionReviewer
    {
        /// <summary>
        /// Sql column "Id" [bigint].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.BigInt, false, true)]
		Id,
        /// <summary>
        /// Sql column "SessionId" [uniqueidentifier].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.UniqueIdentifier, false, false, typeof(Session), ((int)Session.SessionId))]
		SessionId,
        /// <summary>
        /// Sql column "ReviewerSid" [varbinary](85).
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.VarBinary, 85)]
		ReviewerSid,
        /// <summary>
        /// Sql column "TrusteeType" [int].
        /// </summary>
        [Zalmevik.DirectAudit.Common.SqlClr.Column(SqlDbType.Int)]
		TrusteeType,
    }
}
