using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.Properties;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zalmevik.DirectAuthorize.Common
{
    public class Validation
    {
        const string BULTIIN_ADMINSTRATOR_RID = "500";

        [DllImport("ntdsapi.dll", EntryPoint = "DsCrackNames", CharSet = CharSet.Auto)]
        internal static extern UInt32 DsCrackNames(IntPtr hDS, DS_NAME_FLAGS flags,
            DS_NAME_FORMAT formatOffered, DS_NAME_FORMAT formatDesired, UInt32 cNames,
            String[] rpNames, out IntPtr ppResult);

        [DllImport("ntdsapi.dll", EntryPoint = "DsFreeNameResult", CharSet = CharSet.Auto)]
        internal static extern void DsFreeNameResult(IntPtr pResult);

        internal enum DS_NAME_ERROR
        {
            DS_NAME_NO_ERROR = 0,
            DS_NAME_ERROR_RESOLVING = 1,
            DS_NAME_ERROR_NOT_FOUND = 2,
            DS_NAME_ERROR_NOT_UNIQUE = 3,
            DS_NAME_ERROR_NO_MAPPING = 4,
            DS_NAME_ERROR_DOMAIN_ONLY = 5,
            DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING = 6,
            DS_NAME_ERROR_TRUST_REFERRAL = 7
        }

        [Flags]
        internal enum DS_NAME_FLAGS
        {
            DS_NAME_NO_FLAGS = 0,
            DS_NAME_FLAG_SYNTACTICAL_ONLY = 1,
            DS_NAME_FLAG_EVAL_AT_DC = 2,
            DS_NAME_FLAG_GCVERIFY = 4,
            DS_NAME_FLAG_TRUST_REFERRAL = 8
        }

        internal enum DS_NAME_FORMAT
        {
            DS_UNKNOWN_NAME = 0,
            DS_FQDN_1779_NAME = 1,
            DS_NT4_ACCOUNT_NAME = 2,
            DS_DISPLAY_NAME = 3,
            DS_UNIQUE_ID_NAME = 6,
            DS_CANONICAL_NAME = 7,
            DS_USER_PRINCIPAL_NAME = 8,
            DS_CANONICAL_NAME_EX = 9,
            DS_SERVICE_PRINCIPAL_NAME = 10,
            DS_SID_OR_SID_HISTORY_NAME = 11,
            DS_DNS_DOMAIN_NAME = 12
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct DS_NAME_RESULT
        {
            public UInt32 cItems;
            public IntPtr rItems;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct DS_NAME_RESULT_ITEM
        {
            public DS_NAME_ERROR status;
            public String pDomain;
            public String pName;
        }

        /// <summary>
        /// A name needs a non-empty domain before the first '/', and each later segment may be at
        /// most 64 characters.
        /// </summary>
        public static bool IsValidCanonicalName(string canonicalName)
        {
            bool bFlag = true;

            if ((string.IsNullOrEmpty(canonicalName)) || (canonicalName.IndexOf('/') <= 0))
            {
                bFlag = false;
            }
            else
            {
                // A name whose only '/' is the last character, such as "corp.com/", is accepted
                // without checking segments.
                if (canonicalName.IndexOf('/') == canonicalName.Length - 1)
                {
                    return true;
                }
                string[] names = canonicalName.Split('/');

                //check the names after the domain name
                for (int i = 1; i < names.Length; i++)
                {
                    if (names[i].Length > 64)
                    {
                        bFlag = false;
                        break;
                    }
                }

                //check if domain is legal
                if (names[0].Length <= 0)
                {
                    bFlag = false;
                }
            }
            return bFlag;
        }

        /// <summary>
        /// Check whether the dn is syntactically valid by converting it to a canonical name
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        public static bool IsValidDn(string dn)
        {
            if (string.IsNullOrEmpty(dn))
            {
                return false;
            }

            IntPtr result = IntPtr.Zero;
            bool isValidDn = false;

            // A null handle with SYNTACTICAL_ONLY converts the DN locally, so no domain controller
            // is contacted.
            UInt32 res = DsCrackNames(IntPtr.Zero, DS_NAME_FLAGS.DS_NAME_FLAG_SYNTACTICAL_ONLY, DS_NAME_FORMAT.DS_FQDN_1779_NAME, DS_NAME_FORMAT.DS_CANONICAL_NAME, 1, new string[] { dn }, out result);
            if (res == 0)
            {
                // The result buffer is read here and then passed back to the API to be freed.
                var dsResult = (DS_NAME_RESULT)Marshal.PtrToStructure(result, typeof(DS_NAME_RESULT));
                if (dsResult.cItems > 0)
                {
                    DS_NAME_RESULT_ITEM item = (DS_NAME_RESULT_ITEM)Marshal.PtrToStructure(dsResult.rItems, typeof(DS_NAME_RESULT_ITEM));
                    if (item.status == DS_NAME_ERROR.DS_NAME_NO_ERROR)
                    {
                        isValidDn = true;
                    }
                }
                DsFreeNameResult(result);
            }
            else // we shouldn't go here if the function calling is safe
            {
                Log.Warning("DsCrackNames failed. DN: '{0}', result: {1}", dn, res);
            }

            return isValidDn;
        }

        /// <summary>
        /// Check whether current win logon user is the built-in administrator or in the builtin administrators group
        /// </summary>
        /// <returns>current user is the administrator</returns>
        public static bool IsAdministrator()
        {
            bool isAdmin = false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // IsInRole matches the elevated token only; under UAC a filtered admin token
                // returns false.
                isAdmin = (identity != null) && (new WindowsPrincipal(identity)).IsInRole(WindowsBuiltInRole.Administrator);
            }
            return isAdmin;
        }

        /// <summary>
        /// Check whether current win logon user is the built-in system
        /// </summary>
        /// <returns>current user is the system</returns>
        public static bool IsLocalSystem()
        {
            bool isSystem = false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                isSystem = (identity != null) && (identity.User == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null));
            }
            return isSystem;
        }

        public static bool IsCurrentUserUpn(string implicitUpn, bool fallback = true)
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                try
                {
                    // Resolving a UPN with WindowsIdentity may need the domain; any failure drops
                    // into the SAM-name comparison unless fallback is false.
                    using (var adIdentity = new WindowsIdentity(implicitUpn))
                    {
                        return identity.User == adIdentity.User;
                    }
                }
                catch (Exception)
                {
                    if (!fallback)
                    {
                        throw;
                    }
                    try
                    {
                        // Fallback to use legacy sam name.
                        // WindowsIdentity may fail to resolve UPN when offline.
                        SamName sam = new SamName(identity.Name);
                        // Comparison ignores case because UPNs are case-insensitive.
                        return implicitUpn.Equals(sam.ToImplicitUpn(identity.User), StringComparison.OrdinalIgnoreCase);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Cannot resolve the implicit upn for current user check : {0}", e);
                        // Either SamName parsing failed or we can't retrieve upn from user sid.
                        // This indicates that UPN is corrupt, throw out to inform caller 
                        // so that further verification won't be processed.
                        throw;
                    }
                }
            }
        }

        public static bool IsMachineUpn(string implicitUpn)
        {
            try
            {
                // It's fine to use computer domain and sam name for AD create too since password 
                // is stored by sam in the underlying AD implementation.

                // if we have a valid identity for this upn, machine password must be cached
                using (var identity = new WindowsIdentity(implicitUpn))
                {
                    // Compares SIDs instead of names because the principal name may differ from
                    // the host name.
                    var computerUser = new SecurityIdentifier(Account.GetComputerSid().ToString());
                    // Princicpal name may not be the same as host name. Check sid to make sure it's the same user.
                    return identity.User == computerUser;
                }
            }
            catch (Exception)
            {
                // implicit upn resolution fails, try match with computer upn
                try
                {
                    var machineUpn = GetMachineUpn();
                    return implicitUpn.Equals(machineUpn, StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception e)
                {
                    Log.Error("Cannot resolve the implicit upn from user : {0}", e);
                    // Either SamName parsing failed or we can't retrieve upn from user sid.
                    // This indicates that UPN is corrupt, throw out to inform caller 
                    // so that further verification won't be processed.
                    throw;
                }
            }
        }

        /// <summary>
        /// Get machine upn from AD
        /// </summary>
        /// <returns>The machine upn</returns>
        public static string GetMachineUpn()
        {
            // Configured values take precedence over an AD lookup.
            if (!string.IsNullOrEmpty(AgentSettings.Domain) && !string.IsNullOrEmpty(AgentSettings.ComputerSam))
            {
                return SafeFormat.Format("{0}@{1}", AgentSettings.ComputerSam, AgentSettings.Domain);
            }

            // retrieve from AD
            Log.Verbose("Retreive computer upn from AD");
            
            var systemInfo = (IADsADSystemInfo)Activator.CreateInstance(Type.GetTypeFromCLSID(ADSystemInfo.Clsid));
            string name = NameFormats.TranslateName(systemInfo.ComputerName, NameFormats.ExtendedNameFormat.NameFQDN, NameFormats.ExtendedNameFormat.NameSamCompatible);
            // Cannot use sAMAccountName directly, which might be different from dNSHostName.
            // Plus we don't know who has called us. 
            // Cannot check caller and directly returns computer name because we have special handling for winbind 
            // which will be different from computer name.
            // Since we use computer upn for joining to AD, we have to update computer sam name, too.
            return SafeFormat.Format("{0}@{1}", name, systemInfo.DomainDnsName);
        }

        /// <summary>
        /// Get current user upn or machine upn if user is NT-AUTHORITY\SYSTEM
        /// </summary>
        /// <returns>The user upn</returns>
        public static string GetCurrentUserUpn()
        {
            string upn;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                SecurityIdentifier user = identity.User;
                // LocalSystem cannot be mapped to an account UPN, so the machine UPN is used.
                if (user == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null))
                {
                    // use computer name instead
                    // Sid name resolution doesn't work for LocalSystem type of sid 
                    upn = GetMachineUpn();
                }
                else
                {
                    // Sid name resolution may fail when we are using a local user when we are not in any domain.
                    // Creating sam name and translate back to sid will not necessarily work since local user is not a valid sam name.
                    // Thus it is the best we can do to return sam name which will work for group policy which doesn't require AD access.
                    // For AD, only local users and LocalSystem may come to this routine and AD access will fail (sam doesn't contain domain name)
                    // Thus we fall back to use sam name for resolution. Sad.
                    SamName sam = new SamName(NameFormats.GetAccountName(user));
                    // It is the same routine to get upn string from SID 
                    upn = sam.ToImplicitUpn(user);
                }
            }

            Log.Verbose("Get current user upn: {0}", upn);
            return upn;
        }

        /// <summary>
        /// Determins if SID corresponds to the Builtin\Administrator user
        /// </summary>
        /// <param name="sid">SecurityIdentifier to check</param>
        /// <returns>true if sid corresponds to the Builtin\Administrator user</returns>
        private static bool IsBuiltInAdministrator(SecurityIdentifier sid)
        {
            if (Account.IsSidLocalAccount(sid))
            {
                // If is well-known SidType.AccountAdministratorSid (which is for "Builtin\User"), it can't be got from WindowsIdentity.GetCurrentSid
                // S-1-5-21-<machine_SID>-500
                string strSid = sid.Value;
                // Takes the last RID of the SID; for example "S-1-5-21-a-b-c-500" ends in "500".
                int index = strSid.LastIndexOf('-');
                if (index != -1 && index < strSid.Length - 1 &&
                    strSid.Substring(index + 1, strSid.Length - index - 1).Equals(BULTIIN_ADMINSTRATOR_RID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if SID corresponds to the Administrator or Builtin or Local user
        /// </summary>
        /// <param name="sid">SecurityIdentifier to check</param>
        /// <returns>true if sid corresponds to the Administrator or Builtin or Local user</returns>
        private static bool IsLocalSystemOrAdministrator(SecurityIdentifier sid)
        {
            // Accepts the Administrators group SID, LocalSystem, or a local account with RID 500.
            return sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid) ||
                   sid.IsWellKnown(WellKnownSidType.LocalSystemSid) ||
                   IsBuiltInAdministrator(sid);
        }

        /// <summary>
        /// Determines whether file has vulnerabilities 
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <exception cref="SecurityVulnerabilityException">Thrown if some access rules allow to write to file only by trusted users</exception>
        private static void CheckSecurityVulnerability(string filePath)
        {
            // check file owner
            IdentityReference owner = ExtendedFileInfo.GetFileOwner(filePath);
            // An owner that cannot be translated to a SID is not checked here; only the access
            // rules below apply.
            if (owner != null)
            {
                SecurityIdentifier ownerSid = owner.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                if (ownerSid != null &&
                    !IsLocalSystemOrAdministrator(ownerSid))
                {
                    throw new SecurityVulnerabilityException(SafeFormat.Format(Resources.ErrorNotificationCliVulnerability, filePath));
                }
            }
            // check access rules
            AuthorizationRuleCollection accessRules = File.GetAccessControl(filePath).GetAccessRules(
                includeExplicit: true,
                includeInherited: true,
                targetType: typeof(SecurityIdentifier));
            foreach (FileSystemAccessRule accessRule in accessRules)
            {
                // Only write-type rights are checked; rights to read or execute the file do not
                // matter.
                if (accessRule.FileSystemRights.HasFlag(FileSystemRights.AppendData) ||
                    accessRule.FileSystemRights.HasFlag(FileSystemRights.ChangePermissions) ||
                    accessRule.FileSystemRights.HasFlag(FileSystemRights.TakeOwnership) ||
                    accessRule.FileSystemRights.HasFlag(FileSystemRights.WriteData) // Also relates to Create Files / Write Data permission
                    )
                {
                    // Deny rules are ignored; any Allow entry granting these rights to another
                    // principal rejects the file.
                    if (accessRule.AccessControlType == AccessControlType.Allow &&
                        !IsLocalSystemOrAdministrator(new SecurityIdentifier(accessRule.IdentityReference.Value)))
                    {
                        throw new SecurityVulnerabilityException(SafeFormat.Format(Resources.ErrorNotificationCliVulnerability, filePath));
                    }
                }
            }
        }

        /// <summary>
        /// Validate notification command
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <exception cref="ZalmevikException">Thrown when file doesn't exist</exception>
        /// <exception cref="SecurityVulnerabilityException">Thrown if some access rules allow to write to file only by trusted users</exception>
        public static void ValidateNotificationCommand(string filePath)
        {
            // The file must exist and pass the owner and ACL checks, or an exception is thrown.
            if (File.Exists(filePath))
            {
                CheckSecurityVulnerability(filePath);
            }
            else
            {
                throw new ZalmevikException(SafeFormat.Format(Resources.ErrorNotificationCliNotFound, filePath));
            }
        }
    }
}
