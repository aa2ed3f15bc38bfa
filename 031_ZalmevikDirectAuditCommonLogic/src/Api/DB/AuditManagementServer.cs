/*
 * Holds a read-only snapshot of one audit management server: its connection, SID bytes, name,
 * address, version and timing. Uptime and status are worked out once in the constructor and never
 * recomputed, so a fresh status needs a new instance built with a new current time.
 */
using System;
using Zalmevik.Garratia;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    public class AuditManagementServer
    {
        private Connection m_connection;
        private byte[] m_sidBytes;
        private string m_name;
        private string m_ipAddress;
        private DateTime m_startupTime;
        private DateTime m_lastUpdateTime;
        private TimeSpan m_upTime;
        private AuditManagementServerStatus m_status;
        private string m_version;

        public AuditManagementServer(Connection connection, byte[] sidBytes, string name, string ipAddress, DateTime startupTime, DateTime lastUpdateTime, int updateInterval, DateTime currentTime, string version = null)
        {
            m_connection = connection;
            m_sidBytes = sidBytes;
            m_name = name;
            m_ipAddress = ipAddress;
            m_startupTime = startupTime;
            m_lastUpdateTime = lastUpdateTime;
            // Uptime runs from startup to the last update, not to currentTime; a startup of 10:00
            // and a last update of 10:30 give 30 minutes.
            m_upTime = m_lastUpdateTime - m_startupTime;
            // When both times are DateTime.MinValue, no timing was recorded, so the status is
            // Unknown rather than judged from the interval.
            if (m_startupTime == DateTime.MinValue && m_lastUpdateTime == DateTime.MinValue)
            {
                m_status = AuditManagementServerStatus.Unknown;
            }
            else
            {
                // updateInterval is in seconds, and a server may miss one update before it counts
                // as Down. With 60, a gap of 150 seconds exceeds 120 and gives Down, while exactly
                // 120 still gives Up because the test is strict.
                m_status = (currentTime - lastUpdateTime > TimeSpan.FromSeconds(updateInterval * 2)) ?
                AuditManagementServerStatus.Down : AuditManagementServerStatus.Up;
            }
            m_version = version;
        }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] SidBytes
        {
            get { return m_sidBytes; }
        }

        public string Version
        {
            get { return m_version; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string IPAddress
        {
            get { return m_ipAddress; }
        }

        public DateTime StartupTime
        {
            get { return m_startupTime; }
        }

        public DateTime LastUpdateTime
        {
            get { return m_lastUpdateTime; }
        }

        public TimeSpan UpTime
        {
            get { return m_upTime; }
        }

        public AuditManagementServerStatus Status
        {
            get { return m_status; }
        }
    }
}
