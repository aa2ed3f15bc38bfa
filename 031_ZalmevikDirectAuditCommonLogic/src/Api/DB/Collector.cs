extern alias gateway;
using System;
using System.Collections.Generic;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

using AgentType = gateway::Zalmevik.DirectAudit.GatewayDatabase.AgentType;
using AgentListV3 = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.AuditStoreDatabaseAgentListV3;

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

        public byte[] SidBytes
        {
            get { return m_sid; }
        }

        /// <summary>
        /// The collector's SID as text: what tells collectors apart.
        /// </summary>
        public string Id
        {
            get { return new SecurityIdentifier(m_sid, 0).Value; }
        }

        /// <summary>
        /// The agents this collector serves in its audit store database (read anew on each
        /// access).
        /// </summary>
        public IEnumerable<AuditedMachine> AuditedMachines
        {
            get
            {
                List<AuditedMachine> machines = new List<AuditedMachine>();
                foreach (AgentListV3.Output agent in StoredProcedure<AgentListV3, AgentListV3.Input, AgentListV3.Output, AgentListV3.Variables>
                    .Execute(m_database.Connection.ConnectionString, new AgentListV3.Input(m_database.Id, m_sid)))
                {
                    machines.Add(new AuditedMachine(m_database, agent.AgentSid, m_sid, agent.AuditMachineName, agent.IPAddress,
                        agent.StartupTime, agent.LastUpdateTime, agent.UpdateInterval, agent.CurrentTime,
                        agent.AgentType == AgentType.Unix ? AuditedMachineType.Unix : AuditedMachineType.Windows,
                        AuditedMachineStatus.Connected, agent.AgentVersion));
                }
                return machines;
            }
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
