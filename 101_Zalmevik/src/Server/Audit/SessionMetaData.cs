namespace Zalmevik.Server.Audit
{
    extern alias gateway;
    using System;
    using Zalmevik.DirectAudit.Common.Logic.Api.DB;
    using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

    /// <summary>
    /// What one audit store database holds of a session: its sequence and time stamp ranges,
    /// whether it has the session's head record, its end, and whether the agent is still connected.
    /// </summary>
    public abstract class SessionMetaData
    {
        protected SessionMetaData(AuditStoreDatabase database, Guid databaseGuid, bool isHeadRecord, DateTime? endTime, int? minSequence, int? maxSequence, long? minTimeStamp, long? maxTimeStamp, bool agentConnected)
        {
            Database = database;
            DatabaseGuid = databaseGuid;
            IsHeadRecord = isHeadRecord;
            EndTime = endTime;
            MinSequence = minSequence;
            MaxSequence = maxSequence;
            MinTimeStamp = minTimeStamp;
            MaxTimeStamp = maxTimeStamp;
            AgentConnected = agentConnected;
        }

        public AuditStoreDatabase Database { get; private set; }

        public Guid DatabaseGuid { get; private set; }

        public bool IsHeadRecord { get; private set; }

        public DateTime? EndTime { get; private set; }

        public int? MinSequence { get; private set; }

        public int? MaxSequence { get; private set; }

        public long? MinTimeStamp { get; private set; }

        public long? MaxTimeStamp { get; private set; }

        public bool AgentConnected { get; private set; }
    }

    public class WindowsSessionMetaData : SessionMetaData
    {
        public WindowsSessionMetaData(AuditStoreDatabase database, WindowsSessionGetMetadata.Output metadata)
            : base(database, metadata.DatabaseGuid, metadata.IsHeadRecord, metadata.EndTime, metadata.MinSequence, metadata.MaxSequence, metadata.MinTimeStamp, metadata.MaxTimeStamp, metadata.AgentConnected)
        {
        }

        public WindowsSessionMetaData(AuditStoreDatabase database, WindowsSessionGetMetadata2.Output metadata)
            : base(database, metadata.DatabaseGuid, metadata.IsHeadRecord, metadata.EndTime, metadata.MinSequence, metadata.MaxSequence, metadata.MinTimeStamp, metadata.MaxTimeStamp, metadata.AgentConnected)
        {
        }
    }

    public class UnixSessionMetaData : SessionMetaData
    {
        public UnixSessionMetaData(AuditStoreDatabase database, UnixSessionGetMetadata.Output metadata)
            : base(database, metadata.DatabaseGuid, metadata.IsHeadRecord, metadata.EndTime, metadata.MinSequence, metadata.MaxSequence, metadata.MinTimeStamp, metadata.MaxTimeStamp, metadata.AgentConnected)
        {
        }

        public UnixSessionMetaData(AuditStoreDatabase database, UnixSessionGetMetadata2.Output metadata)
            : base(database, metadata.DatabaseGuid, metadata.IsHeadRecord, metadata.EndTime, metadata.MinSequence, metadata.MaxSequence, metadata.MinTimeStamp, metadata.MaxTimeStamp, metadata.AgentConnected)
        {
        }
    }
}
