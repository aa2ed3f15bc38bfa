/*
 * Wraps one QueryRun output row as a Windows session, built through the internal CreateInstance
 * factory with a WindowsAudit output factory. It hands the base class two column lists, one for
 * head records and one for latest records. It builds a string key from the audit store id and the
 * session id. Typed readers pull the head-record, agent-connected, state and video flags from a
 * session's row indexer.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Outputs;
using Zalmevik.DirectAudit.GatewayDatabase.QueryBase;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.QueryBase.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    public class WindowsSession : SessionBase
    {
        /// <summary>
        /// Column list returned by HeadRecordMergedColumns, covering audit store, comment, display
        /// format and status columns.
        /// </summary>
        private static readonly IList<Enum> WindowsSessionHeadRecordMergedColumns = new Enum[]
        {
            GatewayDatabase.Tables.AuditStoreDatabase.Id,
            GatewayDatabase.Tables.Session.AuditDatabaseId,
            GatewayDatabase.Tables.SessionDetail.Comment,
            GatewayDatabase.Tables.Session.IsHeadRecord,
            GatewayDatabase.Tables.WashSession.ColorMap,
            GatewayDatabase.Tables.WashSession.PixelFormat,
            GatewayDatabase.Tables.Status.Auditor,
            GatewayDatabase.Tables.Status.State,
            GatewayDatabase.Tables.Status.Time
        };

        /// <summary>
        /// Column list returned by LatestRecordMergedColumns, covering the session's connection,
        /// end time, state and video flags.
        /// </summary>
        private static readonly IList<Enum> WindowsSessionLatestRecordMergedColumns = new Enum[]
        {
            GatewayDatabase.Tables.Session.AgentConnected,
            GatewayDatabase.Tables.Session.EndTime,
            GatewayDatabase.Tables.Session.State,
            GatewayDatabase.Tables.Session.VideoAvailable
        };

        static WindowsSession()
        {
        }

        /// <summary>
        /// The constructor is protected, so code outside the class hierarchy gets instances only
        /// through this factory.
        /// </summary>
        internal static WindowsSession CreateInstance(
            WindowsAudit wingui,
            StoredProcedures.QueryRun.Output queryOutput)
        {
            return new WindowsSession(wingui, queryOutput);
        }

        protected WindowsSession(WindowsAudit wingui, StoredProcedures.QueryRun.Output queryOutput)
            : base(wingui, queryOutput)
        {
        }

        /// <summary>
        /// The cast holds because every constructor path takes a WindowsAudit and passes it to the
        /// base.
        /// </summary>
        public WindowsAudit OutputFactory => (WindowsAudit)base.OutputFactory;

        protected override string InternalKey
        {
            get
            {
                // The key is the store id in decimal followed by the session Guid as 32 hex digits
                // with no hyphens. For example, store 12 gives "12" plus 32 hex characters. The
                // fixed-length suffix keeps keys unambiguous without a separator. A DBNull in
                // either column throws instead of producing a partial key.
                object o = this[Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AuditStoreId];
                if (o is DBNull)
                {
                    throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
                }
                int auditStoreId = (int)o;

                o = this[Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.SessionId];
                if (o is DBNull)
                {
                    throw new ApplicationException("Missing SessionId in QueryRun.Output");
                }
                string sessionId = ((Guid)o).ToString("N");

                return auditStoreId.ToString() + sessionId;
            }
        }

        protected override IList<Enum> HeadRecordMergedColumns => WindowsSessionHeadRecordMergedColumns;

        protected override IList<Enum> LatestRecordMergedColumns => WindowsSessionLatestRecordMergedColumns;

        protected override bool GetIsHeadRecord(SessionBase session)
        {
            return (bool)session[Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.IsHeadRecord];
        }

        protected override bool GetAgentConnected(SessionBase session)
        {
            return (bool)session[Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AgentConnected];
        }

        protected override State GetState(SessionBase session)
        {
            return (State)session[Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.State];
        }

        protected override bool GetVideoAvailable(SessionBase session)
        {
            // Unlike the other readers, which cast directly, this one treats a DBNull video flag
            // as false.
            object o = session[Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.VideoAvailable];
            if (o is DBNull)
            {
                return false;
            }
            return (bool)o;
        }
    }
}
