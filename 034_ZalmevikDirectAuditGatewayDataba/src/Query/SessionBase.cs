using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// A session row of a query result (Windows, Unix or X11 session target type). A session can
    /// be stored as several records: the head record and later ones. Each session type names the
    /// columns taken from the head record and from the latest record, and reads the head record
    /// flag, agent connection, state and video availability from its own columns.
    /// </summary>
    public abstract class SessionBase : Output
    {
        protected SessionBase(OutputFactory outputFactory, Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.QueryRun.Output queryOutput)
            : base(outputFactory, queryOutput)
        {
        }

        protected abstract IList<Enum> HeadRecordMergedColumns { get; }

        protected abstract IList<Enum> LatestRecordMergedColumns { get; }

        protected abstract bool GetIsHeadRecord(SessionBase session);

        protected abstract bool GetAgentConnected(SessionBase session);

        protected abstract State GetState(SessionBase session);

        protected abstract bool GetVideoAvailable(SessionBase session);
    }
}
