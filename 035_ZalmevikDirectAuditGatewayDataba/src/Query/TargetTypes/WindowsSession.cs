/*
 * Wraps one query output row for a Windows session. Unlike UnixSession, it reads only Session
 * columns, with no USession fallback. It builds the same "auditStoreId:sessionGuid" key and hands
 * the base class two fixed column lists. The head-record list includes WashSession.ColorMap and
 * PixelFormat. WindowsAudit.GetPropertyValue fills UserNameCache when User is read and uses it for
 * Account.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
{
    /// <summary>
    /// Wingui audit parse class.
    /// </summary>
    public class WindowsSession:SessionBase
    {
        #region ctor
        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly IList<Enum> WindowsSessionHeadRecordMergedColumns;
        private static readonly IList<Enum> WindowsSessionLatestRecordMergedColumns;

        static WindowsSession()
		{
            WindowsSessionHeadRecordMergedColumns = new Enum[]
			{
				AuditStoreDatabase.Id,
				Session.AuditDatabaseId,
				SessionDetail.Comment,
				Session.IsHeadRecord,
                WashSession.ColorMap,
				WashSession.PixelFormat,
				Status.Auditor,
				Status.State,
				Status.Time
			};

            // Unlike the Unix list, this one has no Size column.
            WindowsSessionLatestRecordMergedColumns = new Enum[]
			{
				Session.AgentConnected,
				Session.EndTime,
				Session.State,
				Session.VideoAvailable
			};
		}

        /// <summary>
        /// The constructor is protected, so other code creates instances through this method.
        /// </summary>
        internal static WindowsSession CreateInstance(WindowsAudit wingui, QueryRun.Output queryOutput)
        {
            return new WindowsSession(wingui, queryOutput);
        }
        #endregion

        /// <summary>
        /// Starts empty, so the Account lookup falls back to GetDisplayValue(User) until User has
        /// been read.
        /// </summary>
        private string m_userNameCache = string.Empty;
        
        protected WindowsSession(WindowsAudit wingui, QueryRun.Output queryOutput)
            : base(wingui, queryOutput)
		{
		}
		
		internal string UserNameCache
        {
            get { return m_userNameCache; }
            set { m_userNameCache = value; }
        }
		
        public new WindowsAudit OutputFactory
        {
            get { return (WindowsAudit)base.OutputFactory; }
        }

		protected override string InternalKey
		{
			get
			{
				// Example: store id 3 and a session Guid give "3:" followed by 32 hex digits. A
				// value that is not an int or a Guid throws InvalidCastException.
				object auditStoreId = this[Session.AuditStoreId];
				if (auditStoreId is DBNull)
				{
					throw new ApplicationException("Missing AuditStoreName in QueryRun.Output");
				}

				object id = this[Session.SessionId];
				if (id is DBNull)
				{
					throw new ApplicationException("Missing SessionId in QueryRun.Output");
				}

				string auditStoreIdStr = ((int)auditStoreId).ToString();
				string sessionIdStr = ((Guid)id).ToString("N");
				return string.Join(":", new []{auditStoreIdStr,sessionIdStr});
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
			// These casts throw when the column is DBNull; only GetVideoAvailable maps DBNull to
			// false.
			return (bool)session[Session.IsHeadRecord];
		}

		protected override bool GetAgentConnected(SessionBase session)
		{
			return (bool)session[Session.AgentConnected];
		}

		protected override State GetState(SessionBase session)
		{
			return (State)session[Session.State];
		}

		protected override bool GetVideoAvailable(SessionBase session)
		{
			object objVideoAvailable = session[Session.VideoAvailable];
			if (objVideoAvailable is DBNull)
			{
				return false;
			}
			return (bool)objVideoAvailable;
		}
    }
} //namespace Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes
