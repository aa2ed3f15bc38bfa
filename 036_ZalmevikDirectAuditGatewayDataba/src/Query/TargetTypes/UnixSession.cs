/*
 * Wraps one query result row for a Unix session and answers SessionBase's questions about it. Each
 * accessor reads the Unix-specific USession column first and falls back to the shared
 * Tables.Session column when the USession value is DBNull, so a row filled from either source
 * gives the same answer. The two static column lists reach SessionBase through the
 * HeadRecordMergedColumns and LatestRecordMergedColumns overrides. InternalKey builds an identity
 * string from the audit store id and the session id, and new instances come from CreateInstance
 * because the constructor is protected.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    public class UnixSession:SessionBase
    {
        /// <summary>
        /// Starts as an empty string rather than null, so a string.IsNullOrEmpty check on
        /// UserNameCache is true until a caller stores a non-empty name.
        /// </summary>
        private string m_userNameCache = string.Empty;

        /// <summary>
        /// Returned by HeadRecordMergedColumns; it names the Session and Status columns together
        /// with their USession and UStatus counterparts, so a Unix row is covered whichever table
        /// it came from.
        /// </summary>
        private static readonly IList<Enum> UnixSessionHeadRecordMergedColumns =
            new Enum[]
            {
                AuditStoreDatabase.Id,
                Tables.Session.AuditDatabaseId,
                SessionDetail.Comment,
                Tables.Session.IsHeadRecord,
                Status.Auditor,
                Status.State,
                Status.Time,
                USession.AuditDatabaseId,
                USession.Comment,
                USession.IsHeadRecord,
                UStatus.Auditor,
                UStatus.State,
                UStatus.Time,
            };

        /// <summary>
        /// Returned by LatestRecordMergedColumns; Tables.Session.Size is listed here with no
        /// USession counterpart.
        /// </summary>
        private static readonly IList<Enum> UnixSessionLatestRecordMergedColumns = new Enum[]
                                                                                {
                                                                                    Tables.Session.AgentConnected,
                                                                                    Tables.Session.EndTime,
                                                                                    Tables.Session.State,
                                                                                    Tables.Session.VideoAvailable,
                                                                                    Tables.Session.Size,
                                                                                    USession.AgentConnected,
                                                                                    USession.EndTime,
                                                                                    USession.State,
                                                                                    USession.VideoAvailable
                                                                                };

        /// <summary>
        /// Use CreateInstance to create
        /// </summary>
        /// <param name="unix"></param>
        /// <param name="queryOutput"></param>
        protected UnixSession(UnixAudit unix, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput) : base(unix, queryOutput) { }

        internal static UnixSession CreateInstance(UnixAudit unix, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            return new UnixSession(unix, queryOutput);
        }

        internal string UserNameCache { get { return m_userNameCache; } set { m_userNameCache = value; } }

        public new UnixAudit OutputFactory { get { return (UnixAudit) base.OutputFactory; } }

        protected override string InternalKey
        {
            get
            {
                // Prefers the USession value and falls back to Tables.Session; the getter throws
                // only when both are DBNull.
                object obj = this[USession.AuditStoreId] is DBNull ? this[Tables.Session.AuditStoreId] : this[USession.AuditStoreId];
                if(obj is DBNull)
                {
                    throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
                }
                int auditStoreId = (int)obj;

                obj = this[USession.Id] is DBNull ? this[Tables.Session.SessionId] : this[USession.Id];
                if(obj is DBNull)
                {
                    throw new ApplicationException("Missing SessionId in QueryRun.Output");
                }
                Guid sessionId = (Guid)obj;

                // The key is the store id, a colon, then the GUID as 32 hex digits with no
                // hyphens; store 7 gives "7:" followed by those 32 digits.
                string sessionIdStr = sessionId.ToString("N");
                return string.Join(":", new string[] { auditStoreId.ToString(), sessionIdStr});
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
            // Same USession-then-Session fallback as InternalKey; if both values are DBNull the
            // cast to bool throws InvalidCastException.
            return (bool)(session[USession.IsHeadRecord] is DBNull ? session[Tables.Session.IsHeadRecord] : session[USession.IsHeadRecord]);
        }

        protected override bool GetAgentConnected(SessionBase session)
        {
            return (bool)(session[USession.AgentConnected] is DBNull ? session[Tables.Session.AgentConnected] : session[USession.AgentConnected]);
        }

        protected override State GetState(SessionBase session)
        {
            return (State)(session[USession.State] is DBNull ? session[Tables.Session.State] : session[USession.State]);
        }

        protected override bool GetVideoAvailable(SessionBase session)
        {
            // Unlike the other accessors, DBNull in both columns yields false here instead of a
            // cast failure.
            object obj = session[USession.VideoAvailable] is DBNull ? session[Tables.Session.VideoAvailable] : session[USession.VideoAvailable];
            if (obj is DBNull)
            {
                return false;
            }
            return (bool)obj;
        }
    }
}
