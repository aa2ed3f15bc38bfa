using System;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// A collector that serves an audit store database, as the database's collector list
    /// reports it.
    /// </summary>
    public class Collector
    {
        private readonly AuditStoreDatabase m_database;
        private readonly byte[] m_sid;

        internal Collector(AuditStoreDatabase database, byte[] sid)
        {
            m_database = database;
            m_sid = sid;
        }

        internal Collector(AuditStoreDatabase database, byte[] sid, string name, string ipAddress, int portNumber,
            DateTime startupTime, DateTime lastUpdateTime, int updateInterval, DateTime currentTime, CollectorStatus status, string version)
            : this(database, sid)
        {
            Name = name;
            IPAddress = ipAddress;
            PortNumber = portNumber;
            StartupTime = startupTime;
            LastUpdateTime = lastUpdateTime;
            UpdateInterval = updateInterval;
            CurrentTime = currentTime;
            Status = status;
            Version = version;
        }

        public AuditStoreDatabase Database
        {
            get { return m_database; }
        }

        public byte[] Sid
        {
            get { return m_sid; }
        }

        public string Name { get; private set; }

        public string IPAddress { get; private set; }

        public int PortNumber { get; private set; }

        public DateTime StartupTime { get; private set; }

        public DateTime LastUpdateTime { get; private set; }

        public int UpdateInterval { get; private set; }

        public DateTime CurrentTime { get; private set; }

        public CollectorStatus Status { get; private set; }

        public string Version { get; private set; }
    }
}
