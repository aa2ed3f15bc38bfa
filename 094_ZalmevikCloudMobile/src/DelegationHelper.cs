/*
 * Reads and rewrites the security descriptor of the Active Directory deleted-objects container
 * over LDAP. The constructor fixes the SID and the optional credential once. A single
 * LdapConnection is created on first use and reused for every request. The default naming context
 * is fetched once and cached. Each public operation first resolves the container DN, which
 * triggers the first LDAP round trip. Dispose releases the connection, and a later call creates a
 * new one.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ProxyClient;
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using SearchScope = System.DirectoryServices.Protocols.SearchScope;
using SecurityMasks = System.DirectoryServices.Protocols.SecurityMasks;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Zalmevik.Cloud.Mobile
{
    public class DelegationHelper : IDisposable
    {
        private readonly string m_domain;
        private readonly NetworkCredential m_credential;
        private readonly SecurityIdentifier m_sid;

        /// <summary>
        /// With a username, the SID is the User of the identity seen inside the
        /// Impersonator.PerformNetworkAction callback, and the same username and password become
        /// the LDAP credential. Without a username, the current process identity is used and
        /// m_credential stays null.
        /// </summary>
        public DelegationHelper(string domain, string username, string password)
        {
            m_domain = domain;

            if (!string.IsNullOrEmpty(username))
            {
                // Determines the sid of the user
                m_sid = Impersonator.PerformNetworkAction(username, null, password,
                                            false, () => WindowsIdentity.GetCurrent().User);

                // Network credential for ldap
                m_credential = new NetworkCredential(username, password, null);
            }
            else
            {
                // m_credential is not set here, so the connection later receives a null
                // Credential.
                m_sid = WindowsIdentity.GetCurrent().User;
            }
        }

        #region Security Descriptor

        /// <summary>
        /// Check if we have administrative rights to control over the deleted-object folder
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CanReadPermissionsOfDeletedObjects()
        {
            // Find out the dn of the deleted objects container
            var ldap_deleted_objects_dn = await GetDeletedObjectsContainerDN();

            // Try to get the security descriptor, no matter its owner or access control
            return await GetActiveDirectorySecurity(ldap_deleted_objects_dn, SecurityMasks.Dacl) != null;
        }

        /// <summary>
        /// Take ownership of the Deleted-Object folder object
        /// </summary>
        /// <returns></returns>
        public async Task TakeOwnershipOfDeletedObjects()
        {
            // Ownership is written from a new, empty descriptor that holds only the owner SID.
            var ldap_deleted_objects_dn = await GetDeletedObjectsContainerDN();

            var security = new ActiveDirectorySecurity();
            security.SetOwner(m_sid);

            var modifyRequest = new ModifyRequest
                (
                ldap_deleted_objects_dn,
                DirectoryAttributeOperation.Replace,
                ATTR_nTSecurityDescriptor,
                security.GetSecurityDescriptorBinaryForm()
                );
            // The deleted-objects container is only reachable with the show-deleted control
            // attached.
            modifyRequest.Controls.Add(new ShowDeletedControl());
            // The Owner flag limits the write to the owner part, so the empty DACL of the new
            // descriptor is not written over the container's DACL.
            modifyRequest.Controls.Add(new SecurityDescriptorFlagControl(SecurityMasks.Owner));

            await SendRequestAsync(modifyRequest, PartialResultProcessing.NoPartialResultSupport);
        }

        /// <summary>
        /// Grant current user/computer access to the Deleted-Object folder container so that our simple search can work
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/ms677916(v=vs.85).aspx"/>
        /// <returns></returns>
        public async Task GrantRightsToSearchDeletedObjects()
        {
            // This is a read-modify-write of the existing DACL: a null read aborts with an
            // exception instead of writing a DACL that holds only the new rule.
            var ldap_deleted_objects_dn = await GetDeletedObjectsContainerDN();

            // Get the Dacl
            var security = await GetActiveDirectorySecurity(ldap_deleted_objects_dn, SecurityMasks.Dacl);
            if (security == null)
                throw new ActiveDirectoryOperationException("Cannot load DACL from " + ldap_deleted_objects_dn);

            // Create the SID for this computer
            var sid = new SecurityIdentifier(Account.GetComputerSid());

            // ListChildren | ReadProperty 
            security.AddAccessRule(new ActiveDirectoryAccessRule(
                sid,
                ActiveDirectoryRights.ListChildren | ActiveDirectoryRights.ReadProperty,
                AccessControlType.Allow));

            // Set the Dacl
            await SetActiveDirectorySecurity(ldap_deleted_objects_dn, SecurityMasks.Dacl, security);
        }

        #endregion

        #region Ldap Operations

        /// <summary>
        /// Clearing the field lets GetLdapConnection build a fresh connection if the helper is used
        /// again after disposal.
        /// </summary>
        public void Dispose()
        {
            if (m_connection != null)
            {
                m_connection.Dispose();
                m_connection = null;
            }
        }

        /// <summary>
        /// The LDAP connection targets the server that ADHelper reports for the domainDNS object of
        /// m_domain, and the choice is logged.
        /// </summary>
        private string GetServerName()
        {
            using (var entry = ADHelper.FindWriteableObject("(objectClass=domainDNS)", m_domain))
            {
                string serverName = entry.Options.GetCurrentServerName();
                Log.Information("Using server: {0} for domain {1}", serverName, m_domain);
                return serverName;
            }
        }

        private LdapConnection m_connection; // Async client must call dispose
        /// <summary>
        /// The connection is created lazily and then cached. It uses Negotiate authentication with
        /// signing and sealing, which protects the descriptor bytes on the wire.
        /// </summary>
        private LdapConnection GetLdapConnection()
        {
            if (m_connection == null)
            {
                m_connection = new LdapConnection(GetServerName());
                m_connection.AuthType = AuthType.Negotiate;
                m_connection.Credential = m_credential;
                m_connection.SessionOptions.Sealing = true;
                m_connection.SessionOptions.Signing = true;
            }
            return m_connection;
        }

        private Task<DirectoryResponse> SendRequestAsync(DirectoryRequest request, PartialResultProcessing partialMode)
        {
            var connection = GetLdapConnection();
            // Wraps the Begin/EndSendRequest pair in a Task. Errors raised by EndSendRequest
            // surface when the task is awaited.
            return Task.Factory.FromAsync(
                (req, mode, callback, state) => connection.BeginSendRequest(req, mode, callback, state),
                (ar) => connection.EndSendRequest(ar),
                request, partialMode, null);
        }

        private const string ATTR_nTSecurityDescriptor = "nTSecurityDescriptor";
        private const string ATTR_defaultNamingContext = "defaultNamingContext";
        private string m_defaultNamingContext;

        /// <summary>
        /// The first call queries the rootDSE: a null base DN with Base scope returns only the
        /// server root entry. The first value of defaultNamingContext is cached, so later calls
        /// send no request.
        /// </summary>
        private async Task<string> GetDefaultNamingContext()
        {
            if (m_defaultNamingContext == null)
            {
                var request = new SearchRequest(null /*rootDN*/, "(objectClass=*)", SearchScope.Base, ATTR_defaultNamingContext);
                var response = (SearchResponse)await SendRequestAsync(request, PartialResultProcessing.NoPartialResultSupport);
                m_defaultNamingContext = (string)response.Entries[0].Attributes[ATTR_defaultNamingContext][0];
            }
            return m_defaultNamingContext;
        }

        private async Task<string> GetDeletedObjectsContainerDN()
        {
            var ldap_default_naming_context = await GetDefaultNamingContext();

            // Produces a WKGUID-form DN that the server resolves relative to the default naming
            // context, for example "<WKGUID=...,DC=x,DC=y>".
            return string.Format("<WKGUID=18E2EA80684F11D2B9AA00C04F79F805,{0}>", ldap_default_naming_context);
        }

        /// <summary>
        /// Outcomes: a missing entry throws; a missing attribute or empty bytes return null.
        /// CanReadPermissionsOfDeletedObjects treats that null as lacking access.
        /// </summary>
        private async Task<ActiveDirectorySecurity> GetActiveDirectorySecurity(string dn, SecurityMasks securityDescriptorFlag)
        {
            var request = new SearchRequest(dn, "(objectCategory=*)", SearchScope.Base, ATTR_nTSecurityDescriptor);
            request.Controls.Add(new ShowDeletedControl());
            request.Controls.Add(new SecurityDescriptorFlagControl(securityDescriptorFlag));

            var response = (SearchResponse)await SendRequestAsync(request, PartialResultProcessing.NoPartialResultSupport);
            // An empty result set means the object at dn was not returned, which is reported as an
            // exception rather than null.
            var entry = response.Entries.Count > 0 ? response.Entries[0] : null;
            if (entry == null)
                throw new ActiveDirectoryObjectNotFoundException("Cannot find object at " + dn);

            var attr = entry.Attributes[ATTR_nTSecurityDescriptor];
            if (attr == null)
                return null; // Access rule is not available

            var bytes = attr.Count > 0 ? (byte[])attr[0] : null;
            if ((bytes == null) || (bytes.Length == 0))
                return null; // Owner is not available

            // The raw bytes become an ActiveDirectorySecurity so callers can add rules before
            // writing it back.
            var security = new ActiveDirectorySecurity();
            security.SetSecurityDescriptorBinaryForm(bytes);
            return security;
        }

        private async Task SetActiveDirectorySecurity(string dn, SecurityMasks securityDescriptorFlag, ActiveDirectorySecurity security)
        {
            // Replaces the whole nTSecurityDescriptor value with the binary form of the given
            // object.
            var modifyRequest = new ModifyRequest
                (
                dn,
                DirectoryAttributeOperation.Replace,
                ATTR_nTSecurityDescriptor,
                security.GetSecurityDescriptorBinaryForm()
                );
            modifyRequest.Controls.Add(new ShowDeletedControl());
            modifyRequest.Controls.Add(new SecurityDescriptorFlagControl(SecurityMasks.Dacl));
            await SendRequestAsync(modifyRequest, PartialResultProcessing.NoPartialResultSupport);
        }

        #endregion
    }
}
