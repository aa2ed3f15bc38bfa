/*
 * Resolves an account name on a given host to a DiscoveredAccount and classifies it as a system,
 * local or domain account. FindAccount runs the whole search inside the delegate passed to
 * Windows.ImpersonateHelper.RunAsNewCredentials with the stored credentials. It first maps the
 * name to a domain name and SID through the Win32 LookupAccountName call. It then tries the host's
 * local account store and only then the domain that the lookup reported. Both stores share
 * FindAccountFromContext, which reads the user principal and its underlying directory entry into
 * the result.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Principal;
using System.Text;
using log4net;

namespace Zalmevik.Server.Discovery
{
    /// <summary>
    /// Holds one username/password pair, fixed at construction, and uses it for every lookup made
    /// through this instance.
    /// </summary>
    public class AccountSearcher
    {
        private const string ATTR_sAMAccountName = "sAMAccountName";
        /// <summary>
        /// Read from the directory entry behind a found user to derive
        /// DiscoveredAccount.DomainName.
        /// </summary>
        private const string ATTR_distinguishedName = "distinguishedName";
        private const string ATTR_userAccountControl = "userAccountControl";
        private const string ATTR_userPrincipalName = "userPrincipalName";

        private static readonly ILog s_logger = LogManager.GetLogger(nameof(AccountSearcher));
        /// <summary>
        /// InvokeGetDateTime treats a returned date equal to this value as "no date".
        /// </summary>
        private static readonly DateTime UnixEpochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string m_username;
        private readonly string m_password;

        public AccountSearcher(string username, string password)
        {
            m_username = username;
            m_password = password;
        }

        /// <summary>
        /// Returns null when the name cannot be resolved or no matching user is found in either
        /// store.
        /// </summary>
        public Interface.DiscoveredAccount FindAccount(string host, string accountName)
        {
            Interface.DiscoveredAccount foundAccount = null;

            // The lambda cannot return a value, so each branch stores its result in foundAccount
            // and the method returns it once the call completes.
            Windows.ImpersonateHelper.RunAsNewCredentials(m_username, m_password, () =>
            {
                Tuple<string, SecurityIdentifier> accountDomainSid = FindAccountDomainAndSid(host, accountName);
                if (accountDomainSid == null)
                {
                    s_logger.DebugFormat("Cannot find account from {0} with name {1}", host, accountName);
                    return;
                }

                // AccountDomainSid is null for SIDs that are not Windows account SIDs, such as
                // built-in well-known ones, so no account store is searched for them.
                if (accountDomainSid.Item2.AccountDomainSid == null)
                {
                    // This is a well-known SID already, such as system
                    s_logger.DebugFormat("Found account from {0} with name {1} as system account {2}\\{3}", host,
                        accountName, accountDomainSid.Item1, accountDomainSid.Item2);

                    foundAccount = new Interface.DiscoveredAccount
                    {
                        Name = accountName,
                        Type = Interface.DiscoveredAccountType.System
                    };

                    return;
                }

                // The local store is tried first. Only when it has no user with this SID is the
                // domain named by LookupAccountName searched.
                Interface.DiscoveredAccount localAccount = FindLocalAccount(host, accountDomainSid.Item2, accountName);
                if (localAccount != null)
                {
                    foundAccount = localAccount;
                    return;
                }

                // Item1 is the referenced domain name filled in by LookupAccountName, and
                // FindDomainAccount binds to that domain.
                string domainName = accountDomainSid.Item1;
                Interface.DiscoveredAccount domainAccount = FindDomainAccount(host, accountDomainSid.Item2, accountName, domainName);
                if (domainAccount == null)
                {
                    s_logger.DebugFormat("Cannot find account from {0} with name {1} and sid {2}\\{3}", host, accountName,
                        accountDomainSid.Item1, accountDomainSid.Item2);
                }
                foundAccount = domainAccount;
            });

            return foundAccount;
        }


        /// <summary>
        /// Returns the referenced domain name paired with the account SID, or null when no SID
        /// could be obtained.
        /// </summary>
        private Tuple<string, SecurityIdentifier> FindAccountDomainAndSid(string host, string accountName)
        {
            byte[] sid = null;
            // Both sizes start at zero so the first LookupAccountName call only reports the buffer
            // sizes it needs.
            uint cbSid = 0;
            StringBuilder referencedDomainName = new StringBuilder();
            uint cchReferencedDomainName = 0;

            // A name such as .\admin is looked up as admin on the given host.
            if (accountName.StartsWith(@".\", StringComparison.Ordinal))
            {
                accountName = accountName.Substring(@".\".Length);
            }

            // With a null SID buffer and zero sizes, this call fails but writes the required SID
            // byte count and domain name length into cbSid and cchReferencedDomainName.
            bool success = NativeMethod.LookupAccountName(host, accountName, sid, ref cbSid, referencedDomainName, ref cchReferencedDomainName, out _);

            // When the account is unknown, cbSid stays zero, no buffer is allocated, and null is
            // returned below.
            if (cbSid > 0)
            {
                // The StringBuilder must hold the reported character count before the second call
                // can write the domain name into it.
                referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
                sid = new byte[cbSid];
                success = NativeMethod.LookupAccountName(host, accountName, sid, ref cbSid, referencedDomainName, ref cchReferencedDomainName, out _);
            }
            
            // A failed call is only logged at debug level here. The returned value is decided by
            // the sid check that follows.
            if (!success)
            {
                var ex = new Win32Exception(Marshal.GetLastWin32Error());
                s_logger.DebugFormat("Failed to resolve {0} from {1}: {2}", accountName, host, ex.Message);
            }

            if (sid == null)
            {
                s_logger.WarnFormat("Failed to resolve {0} from {1}", accountName, host);
                return null;
            }

            // Offset 0 tells SecurityIdentifier that the binary SID starts at the first byte of
            // the buffer.
            return Tuple.Create(referencedDomainName.ToString(), new SecurityIdentifier(sid, 0));
        }

        /// <summary>
        /// Searches the machine account store on host. It returns null, after logging, when the
        /// host cannot be bound or any exception occurs.
        /// </summary>
        private Interface.DiscoveredAccount FindLocalAccount(string host, SecurityIdentifier sid, string accountName)
        {
            try
            {
                // The null container means the default container of the machine store. Negotiate
                // selects Kerberos or NTLM authentication.
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine, host, null, ContextOptions.Negotiate))
                {
                    Interface.DiscoveredAccount localAccount = FindAccountFromContext(context, sid, accountName);
                    if (localAccount != null)
                    {
                        localAccount.Type = Interface.DiscoveredAccountType.Local;
                    }
                    return localAccount;
                }
            }
            catch (PrincipalServerDownException ex)
            {
                // Logged at debug level only, because an unreachable host is an expected outcome
                // during discovery.
                s_logger.DebugFormat("Failed to bind to host {0} for {1}: {2}", host, accountName, ex.Message);
                return null;
            }
            catch (FileNotFoundException ex)
            {
                s_logger.DebugFormat("Failed to find local account {1} from {0}: {2}", host, accountName, ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                // The message goes to the warn log and the full exception with its stack trace
                // goes to the debug log.
                s_logger.WarnFormat("Failed to resolve local account {1} from {0}: {2}", host, accountName, ex.Message);
                s_logger.DebugFormat("Failed to resolve local account {1} from {0}: {2}", host, accountName, ex);
                return null;
            }
        }

        /// <summary>
        /// Searches the domain named by LookupAccountName rather than the host. It returns null on
        /// any failure.
        /// </summary>
        private Interface.DiscoveredAccount FindDomainAccount(string host, SecurityIdentifier sid, string accountName,
            string domainName)
        {
            try
            {
                // Signing and Sealing ask for integrity protection and encryption on the directory
                // connection, on top of Negotiate authentication.
                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domainName, null,
                    ContextOptions.Negotiate | ContextOptions.Signing | ContextOptions.Sealing))
                {
                    Interface.DiscoveredAccount domainAccount = FindAccountFromContext(context, sid, accountName);
                    if (domainAccount != null)
                    {
                        domainAccount.Type = Interface.DiscoveredAccountType.Domain;
                    }
                    return domainAccount;
                }
            }
            catch (PrincipalServerDownException ex)
            {
                s_logger.DebugFormat("Failed to bind to domain {1} by {0} for {2}: {3}", host, domainName, accountName, ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Failed to resolve domain account {1}\\{2} from {0}: {3}", host, domainName, accountName, ex.Message);
                s_logger.DebugFormat("Failed to resolve domain account {1}\\{2} from {0}: {3}", host, domainName, accountName, ex);
                return null;
            }
        }

        /// <summary>
        /// Looks up a user by SID in the given context and fills a DiscoveredAccount, leaving its
        /// Type for the caller to set. Directory and authentication errors are logged and yield
        /// null, while other exceptions propagate to the caller's catch blocks.
        /// </summary>
        Interface.DiscoveredAccount FindAccountFromContext(PrincipalContext context, SecurityIdentifier sid, string accountName)
        {
            Interface.DiscoveredAccount instance = null;
            try
            {
                // UserPrincipal is IDisposable 
                using (UserPrincipal up = UserPrincipal.FindByIdentity(context, IdentityType.Sid, sid.ToString()))
                {
                    // FindByIdentity returns null when no user has this SID, and the method then
                    // returns null.
                    if (up != null)
                    {
                        DirectoryEntry de = (DirectoryEntry) up.GetUnderlyingObject();
                        string uniqueId;
                        if (de.Path.StartsWith("LDAP://"))
                        {
                            // For AD accounts, userPrincipal doesn't have GUID, so use the directory entry to query
                            uniqueId = de.Guid.ToString();
                        }
                        else
                        {
                            uniqueId = up.Sid.ToString();
                        }

                        // When the entry has no distinguishedName property, dn is null and
                        // DomainName ends up null.
                        string dn = de.Properties.Contains(ATTR_distinguishedName) ? de.Properties[ATTR_distinguishedName].Value as string : null;
                        // For example, "CN=web01,OU=Servers,DC=corp,DC=example,DC=com" yields
                        // "corp.example.com".
                        string domainName = ParseDomainNameFromDN(dn);

                        // The domain part of the SID serves as DomainUniqueId. It is null only for
                        // SIDs without an account domain.
                        string domainUniqueId = sid.AccountDomainSid != null ? sid.AccountDomainSid.ToString() : null;

                        // Enabled is nullable, so an unknown state counts as not disabled. The
                        // ADSI expiration date is only queried when the password can expire.
                        instance = new Interface.DiscoveredAccount
                        {
                            UniqueId = uniqueId,
                            Name = accountName,
                            DomainName = domainName,
                            DomainUniqueId = domainUniqueId,
                            UserPrincipalName = up.UserPrincipalName,
                            SamAccountName = up.SamAccountName,
                            IsDisabled = up.Enabled != null && !up.Enabled.Value,
                            IsLocked = up.IsAccountLockedOut(),
                            PasswordCannotChange = up.UserCannotChangePassword,
                            PasswordLastSet = up.LastPasswordSet,
                            PasswordExpiryDate = up.PasswordNeverExpires ? null : InvokeGetDateTime(de, "PasswordExpirationDate")
                        };
                    }
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                s_logger.DebugFormat("Directory service error finding account {0}: {1}", accountName, ex.Message);
            }
            catch (AuthenticationException ex)
            {
                s_logger.DebugFormat("Authentication failed finding account {0}: {1}", accountName, ex.Message);
            }
            return instance;
        }

        /// <summary>
        /// Returns the text after the first "DC=" with each ",DC=" turned into a dot, or null when
        /// dn is null or has no DC component.
        /// </summary>
        private string ParseDomainNameFromDN(string dn)
        {
            if (dn == null)
            {
                return null;
            }

            int dcIndex = dn.IndexOf("DC=", StringComparison.Ordinal);
            if (dcIndex < 0)
            {
                return null;
            }

            // The +3 skips the "DC=" itself.
            return dn.Substring(dcIndex + 3).Replace(",DC=", ".");
        }

        /// <summary>
        /// Reads a date through ADSI InvokeGet and returns it in UTC. It returns null when the
        /// value equals UnixEpochTime or the property does not exist on the object.
        /// </summary>
        private DateTime? InvokeGetDateTime(DirectoryEntry de, string propertyName)
        {
            try
            {
                // InvokeGet wraps the COM error of a failed property read in a
                // TargetInvocationException, which the catch below inspects.
                DateTime date = (DateTime)de.InvokeGet(propertyName);
                // DateTime equality compares ticks only, so a returned Unix epoch value matches
                // whatever its DateTimeKind is.
                return date == UnixEpochTime ? null : date.ToUniversalTime();
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Only the property-not-found HRESULT is treated as "no date". Any other failure
                // is rethrown with its stack trace kept.
                if (ex.InnerException.HResult == unchecked((int)E_ADS_PROPERTY_NOT_FOUND))
                    return null;
                throw;
            }
        }


        private const uint E_ADS_PROPERTY_NOT_FOUND = 0x8000500D;
        private const uint ADS_UF_PASSWD_CANT_CHANGE = 0x00000040;
        private const uint ADS_UF_DONT_EXPIRE_PASSWD = 0x00010000;

        private class NativeMethod
        {
            /// <summary>
            /// SetLastError lets Marshal.GetLastWin32Error report this call's error code.
            /// CharSet.Auto selects the Unicode entry point on current Windows, and the
            /// account-type output peUse is discarded by callers.
            /// </summary>
            [DllImport("advapi32.dll", EntryPoint = "LookupAccountName", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool LookupAccountName(string lpSystemName, string lpAccountName,
                [MarshalAs(UnmanagedType.LPArray)]byte[] Sid, ref uint cbSid, StringBuilder ReferencedDomainName,
                ref uint cchReferencedDomainName, out int peUse);
        }

    }
}
