using System;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// A desktop is a session instance for a given user.
    /// </summary>
    public class Desktop
    {
        /// <summary>
        /// The desktop GUID.
        /// </summary>
        public Guid DesktopGuid { get; private set; }

        /// <summary>
        /// The desktop name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The logon information.
        /// </summary>
        public LogonInfo LogonInfo { get; set; }

        /// <summary>
        /// Always audit this desktop.
        /// </summary>
        public bool AlwaysAudit { get; private set; }

        /// <summary>
        /// Audit processes created in this desktop.
        /// </summary>
        public bool AuditProcesses { get; set; }

        /// <summary>
        /// Is this desktop being audited.  Read the UnloadProfile documentation before changing any value from true to false.
        /// </summary>
        public bool AuditNow
        {
            get
            {
                return m_auditNow;
            }
            set 
            {
                // AlwaysAudit cannot change after construction, so such a desktop can never leave
                // the audited state.
                if (!value && (AlwaysAudit == true))
                    throw new Exception("AuditNow may not be set to false on desktops that have AlwaysAudit set");

                // AuditProcesses must be reset to false before AuditNow can be turned off, so set
                // the flags in that order.
                if (!value && (AuditProcesses == true))
                    throw new Exception("AuditNow may not be set to false on desktops that have AuditProcesses set");
                
                m_auditNow = value;
            }
        }

        /// <summary>
        /// The required authentication type for this user.
        /// </summary>
        public AuthenticationType AuthRequired { get; private set; }

        /// <summary>
        /// Whether the restricted token is used for this user.
        /// </summary>
        public bool UseRestrictedToken { get; private set; }

        /// <summary>
        /// Automatically map DZ roles to Windows network drives
        /// </summary>
        public bool MapNetworkDrive { get; private set; }

        /// <summary>
        /// Indicate if this user is a local admin
        /// </summary>
        public bool IsLocalAdmin { get; set; }

        /// <summary>
        /// The wait handle for notifying the logoff thread that the profile can be unloaded (Profile Mapping)
        /// </summary>
        public EventWaitHandle UnloadProfileWaitHandle { get; private set; }

        private bool m_auditNow;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="alwaysAudit"></param>
        /// <param name="auditNow"></param>
        public Desktop(string name, bool alwaysAudit, bool auditNow, AuthenticationType authRequired = AuthenticationType.NONE, bool useRestrictedToken = false, bool mapNetworkDrive = false)
        {
            // An empty name is rejected with the same ArgumentNullException as a null name.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            // Each desktop gets a new GUID, so two desktops with the same name still get different
            // ids.
            DesktopGuid = Guid.NewGuid();

            AlwaysAudit = alwaysAudit;
            // AuditNow is set before AuditProcesses, which is still false here, so only the
            // AlwaysAudit check applies; passing alwaysAudit true with auditNow false throws from
            // this constructor.
            AuditNow = auditNow;
            AuditProcesses = false;
            AuthRequired = authRequired;
            UseRestrictedToken = useRestrictedToken;
            MapNetworkDrive = mapNetworkDrive;

            // The handle starts unsignaled and is manual reset, so once it is set every waiter is
            // released until it is reset again.
            UnloadProfileWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        /// <summary>
        /// Used for tracing
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(Name={0}, DesktopGuid={1}, LogonInfo={2}, AlwaysAudit={3}, AuditNow={4}, AuditProcesses={5}, AuthRequired={6}, UseRestrictedToken={7}, MapNetworkDrive={8}, IsLocalAdmin={9})",
                Name, DesktopGuid, LogonInfo == null ? "<none>" : LogonInfo.ToString(), AlwaysAudit, AuditNow, AuditProcesses, AuthRequired, UseRestrictedToken, MapNetworkDrive, IsLocalAdmin);
        }
    }
}
