/*
 * Wraps one row of query output as a Unix session. Every getter reads the USession column first
 * and falls back to the matching Session column when that value is DBNull, so a row filled from
 * either table can be read the same way. CreateInstance builds the object from a UnixAudit and a
 * QueryRun output row and passes both to SessionBase. InternalKey joins the store id and session
 * id into one string. The two static column lists reach the base class through the overridden
 * properties.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    public class UnixSession : SessionBase
    {
        /// <summary>
        /// Names both the Session/Status and the USession/UStatus form of each column, so whichever
        /// table filled the row is covered.
        /// </summary>
        private static readonly IList<Enum> UnixSessionHeadRecordMergedColumns = new Enum[]
        {
            AuditStoreDatabase.Id,
            Session.AuditDatabaseId,
            SessionDetail.Comment,
            Session.IsHeadRecord,
            Tables.Status.Auditor,
            Tables.Status.State,
            Tables.Status.Time,
            USession.AuditDatabaseId,
            USession.Comment,
            USession.IsHeadRecord,
            UStatus.Auditor,
            UStatus.State,
            UStatus.Time
        };

        private static readonly IList<Enum> UnixSessionLatestRecordMergedColumns = new Enum[]
        {
            Session.AgentConnected,
            Session.EndTime,
            Session.State,
            Session.VideoAvailable,
            USession.AgentConnected,
            USession.EndTime,
            USession.State,
            USession.VideoAvailable
        };

        /// <summary>
        /// Only factory here; the constructor is protected.
        /// </summary>
        internal static UnixSession CreateInstance(UnixAudit unix, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput) 
        {
            return new UnixSession(unix, queryOutput);
        }

        protected UnixSession(UnixAudit unix, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(unix, queryOutput) { } 

        /// <summary>
        /// The cast holds for instances built here, because the constructor always receives a
        /// UnixAudit.
        /// </summary>
        public new UnixAudit OutputFactory { get { return (UnixAudit)base.OutputFactory; } }

        protected override string InternalKey
        {
            get
            {
                // USession wins when it is present; Session is used only when USession is DBNull,
                // and an exception follows only if both are.
                var auditStoreId = this[Tables.USession.AuditStoreId] is DBNull ? this[Tables.Session.AuditStoreId] :
                                          this[Tables.USession.AuditStoreId];
                if (auditStoreId is DBNull)
                {
                    throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
                }
                // The stored value must unbox as int, or the cast throws.
                var auditStoreName = (int)auditStoreId;
                var sessionId = this[Tables.USession.Id] is DBNull ? this[Tables.Session.SessionId] : 
                                        this[Tables.USession.Id];
                if (sessionId is DBNull)
                {
                    throw new ApplicationException("Missing SessionId in QueryRun.Output");
                }
                // The "N" format gives 32 hex digits with no hyphens. For store 7 the key is "7"
                // followed by those digits, with no separator.
                var session = ((Guid)sessionId).ToString("N");
                return auditStoreName + session;
            }
          
        }

        protected override IList<Enum> HeadRecordMergedColumns
        {
            get
            {
                return UnixSessionHeadRecordMergedColumns;
            }
        }

        protected override IList<Enum> LatestRecordMergedColumns
        {
            get
            {
                return UnixSessionLatestRecordMergedColumns;
            }
        }

        /// <summary>
        /// No DBNull guard, unlike GetVideoAvailable: at least one of the two columns must hold a
        /// bool, or the cast throws.
        /// </summary>
        protected override bool GetIsHeadRecord(SessionBase session)
        {
            return (bool)(session[USession.IsHeadRecord] is DBNull ? session[Session.IsHeadRecord] :
                            session[USession.IsHeadRecord]);
        }

        protected override bool GetAgentConnected(SessionBase session)
        {
            return (bool)(session[USession.AgentConnected] is DBNull ? session[Session.AgentConnected] :
                            session[USession.AgentConnected]);
        }

        protected override State GetState(SessionBase session)
        {
            // Unboxing to State needs the stored value's type to match State's underlying type.
            return (State)(session[USession.State] is DBNull ? session[Session.State] :
                            session[USession.State]);
        }

        protected override bool GetVideoAvailable(SessionBase session)
        {
            var x = session[USession.VideoAvailable] is DBNull ? session[Session.VideoAvailable] :
                                                     session[USession.VideoAvailable];
            // When both columns are DBNull the session counts as having no video.
            if (x is DBNull) return false;
            return (bool)x;
        }
    }
}
