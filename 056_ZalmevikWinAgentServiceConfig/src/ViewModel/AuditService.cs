using System;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// The connected DirectAudit (auditing and monitoring) service in the main page's list.
    /// </summary>
    class AuditService : ServiceControlBase
    {
        public override string ImagePath { get { return "Images/audit.jpg"; } }
        public override string Name { get { return AuditServiceName; } }
        public override string Description { get { return AuditServiceDescConnected; } }
        public override ServiceType Type { get { return ServiceType.Audit; } }
        public override bool IsGPControlled { get { return false; } }

        /// <summary>
        /// Connected means the audit agent has an installation id recorded.
        /// </summary>
        public static bool IsConnected()
        {
            return Zalmevik.DirectAudit.Common.Logic.AgentSettings.InstallationId != Guid.Empty;
        }
    }
}
