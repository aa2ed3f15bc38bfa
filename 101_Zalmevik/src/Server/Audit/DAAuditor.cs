/*
 * Acts as the auditor for proxied SSH and RDP sessions and as the binder that supplies collector
 * endpoints to the audit Broker it owns. Audit settings come from a delegate: read once at
 * construction, then re-read on every GetServers call, the only place the cached AuditInfo is
 * replaced, so IsAuditing and InstallationName reflect the latest lookup. The constructor starts
 * the broker and wraps it in an AuditTrail; the session factories hand the same broker to
 * per-session objects, and the audit-trail methods forward to AuditTrail only while auditing is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.Server.Interface;
using Zalmevik.Server.Common;
using IBinder = Zalmevik.Garratia.Vegas.Client.IBinder;

namespace Zalmevik.Server.Audit
{
    public class DAAuditor : IAuditor, IBinder
    {
        /// <summary>
        /// Module Guid passed to ServiceLocator when looking up collector servers.
        /// </summary>
        public static readonly Guid DadModuleGuid = new Guid("{B839418A-75A5-4a2c-AEC9-6039E6043A59}");

        private static readonly ILog m_logger = LogManager.GetLogger("DAAuditor");

        /// <summary>
        /// Passed to ServiceLocator.GetServers as the collector protocol version to require.
        /// </summary>
        private static readonly Version RequiredCollectorProtocolVersion = new Version(3, 1);

        internal const string CPS_DA_DATA_ENV_VAR_NAME = "zalmevik_cip_da_data";

        private readonly Func<AuditInfo> m_getAuditInfo;
        private Broker m_broker;
        private AuditTrail m_auditTrail;
        private AuditInfo m_auditInfo;

        public string InstallationName => m_auditInfo.InstallationName;

        /// <summary>
        /// getAuditInfo is invoked immediately, so it must already return a usable AuditInfo. The
        /// broker spools under CommonApplicationData\Zalmevik\Cloud\AuditSpool with a 4-hour
        /// minimum retention, a 120-second write timeout and a 10-second stuck-channel timeout.
        /// </summary>
        public DAAuditor(Func<AuditInfo> getAuditInfo)
        {
            m_logger.Debug("DAAuditor constructor");
            m_getAuditInfo = getAuditInfo;
            m_auditInfo = m_getAuditInfo();

            m_logger.DebugFormat("Auditing enabled: {0}", m_auditInfo.Enabled);
            m_logger.DebugFormat("Installation name is '{0}'", Utilities.NoneIfNullOrEmpty(m_auditInfo.InstallationName));

            const string clientRootName = "Zalmevik\\Cloud\\AuditSpool";
            string clientRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), clientRootName);
            TimeSpan minRetentionPeriod = TimeSpan.FromHours(4.0);

            TimeSpan writeTimeout = TimeSpan.FromSeconds(120);
            TimeSpan stuckChannelTimeout = TimeSpan.FromSeconds(10);

            m_broker = new Broker(this, clientRoot, minRetentionPeriod, writeTimeout, stuckChannelTimeout);
            m_broker.Start();
            // The broker is already started at this point, so it is stopped again if AuditTrail
            // construction throws and no running broker is left behind a failed constructor.
            try
            {
                m_auditTrail = new AuditTrail(m_broker);
            }
            catch (Exception)
            {
                m_broker.Stop();
                throw;
            }
        }

        public bool IsAuditing
        {
            get
            {
                return m_auditInfo.Enabled;
            }
        }

        public void Stop()
        {
            m_logger.Debug("Stopping");
            m_broker.Stop();
            m_logger.Debug("Stopped");
        }

        /// <summary>
        /// Replaces the cached settings with a fresh lookup and logs any change in enabled state or
        /// installation name. Disabled auditing or an empty installation name yields an empty list;
        /// otherwise the installation's instance supplies its Guid and trusted servers for the
        /// lookup.
        /// </summary>
        public IList<ServiceEndpoint> GetServers()
        {
            AuditInfo auditInfo = m_getAuditInfo();

            if (auditInfo.Enabled != m_auditInfo.Enabled)
            {
                m_logger.DebugFormat("Audit enabled has changed from {0} to {1}", m_auditInfo.Enabled, auditInfo.Enabled);
            }
            if (auditInfo.InstallationName != m_auditInfo.InstallationName)
            {
                m_logger.DebugFormat("Audit installation name has changed from {0} to {1}", Utilities.NoneIfNullOrEmpty(m_auditInfo.InstallationName), Utilities.NoneIfNullOrEmpty(auditInfo.InstallationName));
            }

            m_auditInfo = auditInfo;
            if (!m_auditInfo.Enabled || string.IsNullOrEmpty(m_auditInfo.InstallationName))
            {
                return new List<ServiceEndpoint>();
            }

            InstallationInfo installation = new InstallationInfo(m_auditInfo.InstallationName, true);
            Instance instance = installation.GetInstance();
            return ServiceLocator.GetServers(DadModuleGuid, instance.Guid, instance.TrustedServers,
                RequiredCollectorProtocolVersion);
        }

        public ISshAuditSession CreateSshSession(AuditSessionInfo auditSessionInfo)
        {
            // Reads m_auditInfo once so the check and the name handed to the session come from the
            // same object even if GetServers replaces it meanwhile. This factory requires an
            // installation name, while CreateRdpSession checks the enabled flag instead.
            AuditInfo auditInfo = m_auditInfo;
            if (string.IsNullOrEmpty(auditInfo.InstallationName)) throw new Exception("Auditing isn't enabled");

            m_logger.DebugFormat("Creating ssh session {0}", auditSessionInfo.SessionGuid);
            return new DASshAuditSession(m_broker, auditInfo.InstallationName, auditSessionInfo);
        }

        public IRdpAuditSession CreateRdpSession(AuditSessionInfo auditSessionInfo)
        {
            if (!IsAuditing) throw new Exception("Auditing isn't enabled");

            m_logger.DebugFormat("Creating rdp session {0}", auditSessionInfo.SessionGuid);
            return new DARdpAuditSession(m_broker, auditSessionInfo);
        }

        /// <summary>
        /// These wrappers do nothing while auditing is disabled; when it is enabled, AuditTrail
        /// catches and logs its own send failures.
        /// </summary>
        public void AuditTrailLogonSuccess(AuditSessionInfo auditSessionInfo)
        {
            if (IsAuditing)
            {
                m_auditTrail.SendLogonSuccess(auditSessionInfo);
            } 
        }

        public void AuditTrailLogonFailure(AuditSessionInfo auditSessionInfo, string failureReason)
        {
            if (IsAuditing)
            {
                m_auditTrail.SendLogonFailure(auditSessionInfo, failureReason);
            } 
        }
        
        public void AuditTrailAddRoleAssignmentToComputerSuccess(RoleAssignmentInfo roleAssignmentInfo)
        {
            if (IsAuditing)
            {
                m_auditTrail.SendAddRoleAssignmentToComputerSucceeded(roleAssignmentInfo);
            }
        }

        public void AuditTrailAddRoleAssignmentToComputerFailure(RoleAssignmentInfo roleAssignmentInfo, string error)
        {
            if (IsAuditing)
            {
                m_auditTrail.SendAddRoleAssignmentToComputerFailed(roleAssignmentInfo, error);
            }
        }

        public void AuditTrailDeleteRoleAssignmentFromComputerSuccess(RoleAssignmentInfo roleAssignmentInfo)
        {
            if (IsAuditing)
            {
                m_auditTrail.SendDeleteRoleAssignmentFromComputerSucceeded(roleAssignmentInfo);
            }
        }

        public void AuditTrailDeleteRoleAssignmentFromComputerFailure(RoleAssignmentInfo roleAssignmentInfo, string error)
        {
            if (IsAuditing)
            {
                m_auditTrail.SendDeleteRoleAssignmentFromComputerFailed(roleAssignmentInfo, error);
            }
        }
    }
}
