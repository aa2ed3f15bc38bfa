using System;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// enumeration of audited machine type
    /// </summary>
    public enum AuditedMachineType
    {
        Workstation = 1,

        /// <summary>
        /// A Domain Controller
        /// </summary>
        DomainController = 2,

        SQLServer = 3,
        AdministrationService = 4,

        /// <summary>
        /// The agent kind a licence counts: a Windows agent, a Unix agent
        /// </summary>
        Windows = 5,
        Unix = 6,
    }

    /// <summary>
    /// enumeration of audited machine status
    /// </summary>
    public enum AuditedMachineStatus
    {
        Connecting = 1,
        Connected = 2,
        Disconnected = 3,

        /// <summary>
        /// Shutdown gracefully 
        /// </summary>
        Stopped = 4,

        /// <summary>
        /// The agent's spool partition is full
        /// </summary>
        SpoolPartitionFull = 5,
    }

    public enum AuditedMachineState
    {
        Unknown = 1,

        /// <summary>
        /// Approved using Trusted Agent Access
        /// </summary>
        Approved = 2,

        /// <summary>
        /// Rejected by Trusted Agent Access
        /// </summary>
        Disapproved = 3,

        /// <summary>
        /// Inherit Approval from Trusted Agent ACL
        /// </summary>
        InheritApproved = 4,

        /// <summary>
        /// Default state when Trusted Agent Access is disabled
        /// </summary>
        Normal = 5
    }

    /// <summary>
    /// Represents a computer on which Audit Trail System or Audit Collector has started
    /// </summary>
    public class AuditedMachine
    {
        private AuditStoreDatabase m_database;
        private byte[] m_sidBytes;
        private SecurityIdentifier m_sid;
        private byte[] m_collectorSidBytes;
        private SecurityIdentifier m_collectorSid;
        private string m_name;
        private string m_ipAddress;
        private DateTime m_startupTime;
        private DateTime m_lastUpdateTime;
        private TimeSpan m_upTime;
        private AuditedMachineStatus m_status;
        private AuditedMachineState? m_state;
        private AuditedMachineType m_type;
        private string m_id;
        private string m_version;

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="database"></param>
        /// <param name="sid"></param>
        /// <param name="collectorSid"></param>
        /// <param name="name"></param>
        /// <param name="ipAddress"></param>
        /// <param name="startupTime"></param>
        /// <param name="lastUpdateTime"></param>
        /// <param name="updateInterval"></param>
        /// <param name="currentTime"></param>
        /// <param name="type"></param>
        /// <param name="status"></param>
        /// <param name="version"></param>
        public AuditedMachine(AuditStoreDatabase database,
            byte[] sid, 
            byte[] collectorSid, 
            string name, 
            string ipAddress,
            DateTime startupTime,
            DateTime lastUpdateTime, 
            int updateInterval,
            DateTime currentTime, 
            AuditedMachineType type,
            AuditedMachineStatus status, 
            String version)
        {
            m_database = database;
            m_sidBytes = sid;
            // Both SIDs are parsed from offset 0, so null or malformed byte arrays make
            // construction throw; every machine must carry a collector SID.
            m_sid = new SecurityIdentifier(sid, 0);
            m_collectorSidBytes = collectorSid;
            m_collectorSid = new SecurityIdentifier(collectorSid, 0);
            m_name = name;
            m_ipAddress = ipAddress;
            m_startupTime = startupTime;
            m_lastUpdateTime = lastUpdateTime;
            // Uptime covers startup to last heartbeat, not to now, so it stops growing once the
            // machine stops reporting.
            m_upTime = m_lastUpdateTime - m_startupTime;
            // A machine whose last heartbeat is older than one update interval is shown as
            // Disconnected whatever status was stored. For example, with a 60-second interval and
            // a heartbeat 90 seconds before currentTime, the status becomes Disconnected. If it is
            // exactly 60 seconds old, the stored status is kept.
            m_status = (currentTime - lastUpdateTime) > TimeSpan.FromSeconds(updateInterval) ? AuditedMachineStatus.Disconnected : status;
            m_type = type;
            m_version = version;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the GUID of the machine.
        /// </summary>
        
        public string Id
        {
            get
            {
                // The directory lookup runs again on every read while no ID is found, because a
                // null or empty result is not cached.
                if (String.IsNullOrEmpty(m_id))
                {
                    try
                    {
                        using (DirectoryObject obj = m_database.Connection.ADForest.GetDirectoryObject(this.Sid))
                        {
                            if (obj != null)
                            {
                                m_id = TrustedComputer.GetId(obj);
                            }
                        }
                    }
                    catch (ZalmevikException ex)
                    {
                        Log.Error("Failed to get Audited System by sid {0}, error={1}", Sid.ToString(), ex.Message);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        Log.Error("Failed to get Audited System by sid {0}, error={1}", Sid.ToString(), ex.Message);

                    }
                }
                return m_id;
            }
        }
        /// <summary>
        /// Gets the raw SID bytes of the machine.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] SidBytes
        {
            get
            {
                return m_sidBytes;
            }
        }

        /// <summary>
        /// Gets the SID of the machine.
        /// </summary>
        public SecurityIdentifier Sid
        {
            get
            {
                return m_sid;
            }
        }

        /// <summary>
        /// Gets the raw SID bytes of Audit Collector if it has been installed on the machine; i.e. it is a collector.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] CollectorSidBytes
        {
            get
            {
                return m_collectorSidBytes;
            }
        }

        /// <summary>
        /// Gets the SID of Audit Collector if it has been installed on the machine; i.e. it is a collector.
        /// </summary>
        public SecurityIdentifier CollectorSid
        {
            get
            {
                return m_collectorSid;
            }
        }

        /// <summary>
        /// Gets the name of the machine.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets IPAddress for Audit Collector.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return m_ipAddress;
            }
        }
       

        /// <summary>
        /// Gets start time.
        /// </summary>
        public DateTime StartupTime
        {
            get
            {
                return m_startupTime;
            }
        }

        /// <summary>
        /// Gets last update time.
        /// </summary>
        public DateTime LastUpdateTime
        {
            get
            {
                return m_lastUpdateTime;
            }
        }

        /// <summary>
        /// Gets UP time.
        /// </summary>
        public TimeSpan UpTime
        {
            get
            {
                return m_upTime;
            }
        }

        /// <summary>
        /// Gets the status of the machine.
        /// This is computed from the last update time
        /// </summary>
        public AuditedMachineStatus Status
        {
            get
            {
                return m_status;
            }
        }

        /// <summary>
        /// Gets the trust state of the machine.
        /// </summary>
        public AuditedMachineState State
        {
            get
            {
                // The trust state is computed once per object, so changes to the approved agent
                // list after the first read are not reflected.
                if (m_state == null)
                {
                    // Normal is the result whenever approved-agent checking is off on the audit
                    // store.
                    m_state = AuditedMachineState.Normal;

                    if (m_database.AuditStore.TrustedAgentEnabled)
                    {
                        List<TrustedComputer> ancestors = new List<TrustedComputer>();
                        if (String.IsNullOrEmpty(this.Id))
                        {
                            // A machine that cannot be found in the directory cannot be matched
                            // against the approved agents, so its state is Unknown.
                            m_state = AuditedMachineState.Unknown;
                        }
                        else
                        {
                            // Each entry visited is recorded as a possible container; a direct ID
                            // match stops the loop as Approved.
                            foreach (TrustedComputer system in m_database.AuditStore.TrustedAgents)
                            {
                                // With an empty agent list this line never runs, so the state
                                // stays Normal even though checking is enabled.
                                m_state = AuditedMachineState.Disapproved;
                                ancestors.Add(system);
                                if (system.Id.Equals(this.Id))
                                {
                                    m_state = AuditedMachineState.Approved;
                                    break;
                                }
                            }

                            // With no direct match, the machine can still be approved through
                            // membership in one of the listed agents.
                            if (m_state == AuditedMachineState.Disapproved)
                            {
                                // This is a second directory lookup by SID; a failure here is not
                                // caught, unlike in Id.
                                using (DirectoryObject adObject = m_database.Connection.ADForest.GetDirectoryObject(this.Sid))
                                {
                                    foreach (TrustedComputer system in ancestors)
                                    {
                                        // The first listed agent that contains the machine makes
                                        // it InheritApproved; otherwise it stays Disapproved.
                                        if (system.HasMember(adObject))
                                        {
                                            m_state = AuditedMachineState.InheritApproved;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return (AuditedMachineState)m_state;
            }
        }

        /// <summary>
        /// Gets the type of the audited machine.
        /// </summary>
        public AuditedMachineType Type
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Gets the version of the audited machine.
        /// </summary>
        public string Version
        {
            get
            {
                return m_version;
            }
        }

        /// <summary>
        /// Gets whether the current user is allowed to remove the audited system.
        /// </summary>
        public bool AllowRemove
        {
            get
            {
                // This is the audit store's permission, so every machine in the same store gives
                // the same answer.
                return m_database.AuditStore.AllowManageAuditedMachine;
            }
        }

        #endregion
    }
}
