using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// information about logon
    /// </summary>
    public class LogonInfo
    {
        /// <summary>
        /// Get/set DirectAuthorize LogonId. Not necessarily a Windows LUID, may not be the same as user's logon
        /// session. In non-map mode, this is the LUID of the client OS. Do not use this to connect a client
        /// to a DirectAudit session.
        /// </summary>
        public Luid DzLogonId { get; set; }

        /// <summary>
        /// Get/set local LogonGuid
        /// </summary>
        public System.Guid LogonGuid { get; private set; }

        /// <summary>
        /// Get/set the logon ID of actual user
        /// </summary>
        public Luid BaseLogonId { get; set; }

        /// <summary>
        /// Get/set the account user SID
        /// </summary>
        public SecurityIdentifier BaseUserSid { get; set; }

        /// <summary>
        /// Get/set SamName of the user
        /// </summary>
        public SamName BaseSamName { get; set; }

        /// <summary>
        /// Get/set elevated account information
        /// </summary>
        public ElevatedAccount ElevatedAccount { get; set; }

        /// <summary>
        /// Get/set role reference of current logon session
        /// </summary>
        public RoleReference RoleReference { get; set; }

        /// <summary>
        /// Get/set optional network role references for the current logon session
        /// </summary>
        public List<RoleReference> NetworkRoleReferences { get; set; }

        /// <summary>
        /// Set to indicate if the role has been configured to be audit
        /// </summary>
        public bool ShouldAudit { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogonInfo()
        {
            // A new LogonGuid is made for every instance and its setter is private, so it stays
            // fixed even when the LUIDs below are set again.
            LogonGuid = System.Guid.NewGuid();
        }

        /// <summary>
        /// For tracing
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(DzLogonId={0}, LogonGuid={1}, BaseLogonId={2}, BaseUserSid={3}, BaseSamName={4}, ElevatedAccount={5}, RoleReference='{6}', NetworkRoleReferences={7}, ShouldAudit={8})",
                DzLogonId, LogonGuid, BaseLogonId, BaseUserSid == null ? "<none>" : BaseUserSid.ToString(), BaseSamName == null ? "<none>" : BaseSamName.ToString(), ElevatedAccount == null ? "<none>" : ElevatedAccount.ToString(),
                RoleReference == null ? "<none>" : RoleReference.ToString(), NetworkRoleReferences == null ? "<none>" : NetworkRoleReferences.ListToString<RoleReference>(), ShouldAudit);
        }
    }
}
