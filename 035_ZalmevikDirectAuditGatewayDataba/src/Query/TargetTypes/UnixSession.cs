/*
 * Wraps one query output row for a Unix session and reads each session field by preferring the
 * USession column and falling back to the matching Session column when the USession value is
 * DBNull. The static constructor fills two fixed column lists, which the base class gets through
 * HeadRecordMergedColumns and LatestRecordMergedColumns. InternalKey joins the audit store id and
 * the session id into one text key for the row. Instances are created only through CreateInstance,
 * which passes the UnixAudit factory that OutputFactory later casts back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    /// <summary>
    /// Unix/Linux audit parse class.
    /// </summary>
    public class UnixSession : SessionBase
    {
        #region ctor

        /// <summary>
        /// Shared by every instance and built once in the static constructor, so changing an entry
        /// affects all Unix sessions.
        /// </summary>
        private static readonly IList<Enum> UnixSessionHeadRecordMergedColumns;
        private static readonly IList<Enum> UnixSessionLatestRecordMergedColumns;

        static UnixSession()
        {
            // Lists both the Session and the USession form of the same head-record fields, so
            // either source column can supply the value.
            UnixSessionHeadRecordMergedColumns = new Enum[]
            {
                AuditStoreDatabase.Id,
                Session.AuditDatabaseId,
                SessionDetail.Comment,
                Session.IsHeadRecord,
                Status.Auditor,
                Status.State,
                Status.Time,
                USession.AuditDatabaseId,
                USession.Comment,
                USession.IsHeadRecord,
                UStatus.Auditor,
                UStatus.State,
                UStatus.Time
            };

            // Session.Size has no USession counterpart in this list, unlike the other four fields.
            UnixSessionLatestRecordMergedColumns = new Enum[]
            {
                Session.AgentConnected,
                Session.EndTime,
                Session.State,
                Session.VideoAvailable,
                Session.Size,
                USession.AgentConnected,
                USession.EndTime,
                USession.State,
                USession.VideoAvailable
            };
        }

        /// <summary>
        /// The constructor is protected, so code outside the class hierarchy must create instances
        /// through this method.
        /// </summary>
        internal static UnixSession CreateInstance(UnixAudit unix, QueryRun.Output queryOutput)
        {
            return new UnixSession(unix, queryOutput);
        }

        #endregion

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string m_userNameCache = string.Empty;

        protected UnixSession(UnixAudit unix, QueryRun.Output queryOutput)
            : base(unix, queryOutput)
        {
        }

        internal string UserNameCache
        {
            get { return m_userNameCache; }
            set { m_userNameCache = value; }
        }

        public new UnixAudit OutputFactory
        {
            // The cast relies on the factory having been passed in through the constructor, which
            // only accepts a UnixAudit.
            get { return (UnixAudit)base.OutputFactory; }
        }

        protected override String InternalKey
        {
            get
            {
                // Example: audit store id 3 and a session Guid give "3:" followed by the Guid as
                // 32 hex digits with no hyphens, because of format "N".
                object auditStoreId = this[USession.AuditStoreId] is DBNull ? this[Session.AuditStoreId] : this[USession.AuditStoreId];
                if (auditStoreId is DBNull)
                {
                    throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
                }

                object id = this[USession.Id] is DBNull ? this[Session.SessionId] : this[USession.Id];
                if (id is DBNull)
                {
                    throw new ApplicationException("Missing SessionId in QueryRun.Output");
                }

                // The casts expect an int and a Guid; a value of any other type throws
                // InvalidCastException.
                string auditStoreIdStr = ((int) auditStoreId).ToString();
                string sessionIdStr = ((Guid) id).ToString("N");
                return string.Join(":", new []{auditStoreIdStr,sessionIdStr});
            }
        }

        protected override IList<Enum> HeadRecordMergedColumns
        {
            get { return UnixSessionHeadRecordMergedColumns; }
        }

        protected override IList<Enum> LatestRecordMergedColumns
        {
            get { return UnixSessionLatestRecordMergedColumns; }
        }

        protected override bool GetIsHeadRecord(SessionBase session)
        {
            // If both the USession and the Session value are DBNull, the cast throws; only
            // GetVideoAvailable turns that case into false.
            return (bool)(session[USession.IsHeadRecord] is DBNull ? session[Session.IsHeadRecord] : session[USession.IsHeadRecord]);
        }

        protected override bool GetAgentConnected(SessionBase session)
        {
            return (bool)(session[USession.AgentConnected] is DBNull ? session[Session.AgentConnected] : session[USession.AgentConnected]);
        }

        protected override State GetState(SessionBase session)
        {
            return (State)(session[USession.State] is DBNull ? session[Session.State] : session[USession.State]);
        }

        protected override bool GetVideoAvailable(SessionBase session)
        {
            object objVideoAvailable = session[USession.VideoAvailable] is DBNull ? session[Session.VideoAvailable] : session[USession.VideoAvailable];
            if (objVideoAvailable is DBNull)
            {
                return false;
            }
            return (bool)objVideoAvailable;
        }
    }
}
