/*
 * Wraps one query result row for a Windows session and answers SessionBase's questions about it,
 * reading every value straight from Tables.Session columns. The two static column lists reach
 * SessionBase through overrides, and InternalKey builds an identity string from the audit store id
 * and session id. UserNameCache is written and read by WindowsAudit.GetPropertyValue so that an
 * empty Account can fall back to the user name.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    public class WindowsSession : SessionBase
    {
        /// <summary>
        /// Returned by HeadRecordMergedColumns; it includes the WashSession ColorMap and
        /// PixelFormat columns.
        /// </summary>
        private static readonly IList<Enum> WindowsSessionHeadRecordMergedColumns =
            new Enum[]
            {
                AuditStoreDatabase.Id,
                Tables.Session.AuditDatabaseId,
                SessionDetail.Comment,
                Tables.Session.IsHeadRecord,
                WashSession.ColorMap,
                WashSession.PixelFormat,
                Status.Auditor,
                Status.State,
                Tables.Status.Time,
            };

        /// <summary>
        /// Returned by LatestRecordMergedColumns.
        /// </summary>
        private static readonly IList<Enum> WindowsSessionLatestRecordMergedColumns = new Enum[]
                                                                                {
                                                                                    Tables.Session.AgentConnected,
                                                                                    Tables.Session.EndTime,
                                                                                    Tables.Session.State,
                                                                                    Tables.Session.VideoAvailable
                                                                                };

        /// <summary>
        /// Use CreateInstance to create
        /// </summary>
        /// <param name="wingui"></param>
        /// <param name="queryOutput"></param>
        protected WindowsSession(WindowsAudit wingui, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput) : base(wingui, queryOutput) { }

        internal static WindowsSession CreateInstance(WindowsAudit wingui, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
        {
            return new WindowsSession(wingui, queryOutput);
        }

        private string m_userNameCache = string.Empty;

        internal string UserNameCache { get { return m_userNameCache; } set { m_userNameCache = value; } }

        public new WindowsAudit OutputFactory { get { return (WindowsAudit) base.OutputFactory; } }

        protected override string InternalKey
        {
            get
            {
                // Only Tables.Session is consulted; a DBNull store id or session id makes the
                // getter throw.
                object obj = this[Tables.Session.AuditStoreId];
                if(obj is DBNull)
                {
                    throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
                }
                int auditStoreId = (int)obj;

                obj = this[Tables.Session.SessionId];
                if(obj is DBNull)
                {
                    throw new ApplicationException("Missing SessionId in QueryRun.Output");
                }
                Guid sessionId = (Guid)obj;

                // Same key format as UnixSession: store 7 gives "7:" followed by the GUID as 32
                // hex digits with no hyphens.
                string sessionIdStr = sessionId.ToString("N");
                return string.Join(":", new string[] { auditStoreId.ToString(), sessionIdStr});
            }
        }

        protected override IList<Enum> HeadRecordMergedColumns
        {
            get { return WindowsSessionHeadRecordMergedColumns; }
        }

        protected override IList<Enum> LatestRecordMergedColumns
        {
            get { return WindowsSessionLatestRecordMergedColumns; }
        }

        protected override bool GetIsHeadRecord(SessionBase session)
        {
            // Direct casts: a DBNull value here, and in the AgentConnected and State accessors,
            // fails the cast with InvalidCastException.
            return (bool)session[Tables.Session.IsHeadRecord];
        }

        protected override bool GetAgentConnected(SessionBase session)
        {
            return (bool)session[Tables.Session.AgentConnected];
        }

        protected override State GetState(SessionBase session)
        {
            return (State)session[Tables.Session.State];
        }

        protected override bool GetVideoAvailable(SessionBase session)
        {
            // Only this accessor maps DBNull to false.
            object obj = session[Tables.Session.VideoAvailable];
            if (obj is DBNull)
            {
                return false;
            }
            return (bool) obj;
        }
    }
}
