using System;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Kind of a Windows logon account: a user or a group
    /// </summary>
    public enum AccountType
    {
        User,
        Group,
        Unknown
    }

    /// <summary>
    /// Shared part of the managers that keep a local group of accounts allowed to log on (console,
    /// remote desktop) through the WinNT ADSI provider.
    /// </summary>
    public abstract class WindowsLogonUserManager : IDisposable
    {
        /// <summary>
        /// HRESULT of "The specified account name is already a member of the group"
        /// (ERROR_MEMBER_IN_ALIAS)
        /// </summary>
        protected const int ERROR_CODE_ALREADY_MEMBER = unchecked((int)0x80070562);

        /// <summary>
        /// SIDs of the machine's local users, by their WinNT ADsPath
        /// </summary>
        protected Dictionary<string, SecurityIdentifier> m_cachedAllLocalUsers = new Dictionary<string, SecurityIdentifier>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// WinNT ADsPath of an account, e.g. "WinNT://CONTOSO/Domain Users,group"
        /// </summary>
        protected static string GetWinNtPath(string domainOrMachine, string name, AccountType type)
        {
            return string.Format("WinNT://{0}/{1},{2}", domainOrMachine, name, type == AccountType.Group ? "group" : "user");
        }

        protected static string GetWinNtPath(SamName samName, AccountType type)
        {
            return GetWinNtPath(samName.Domain, samName.User, type);
        }

        public virtual void Dispose()
        {
            m_cachedAllLocalUsers.Clear();
        }
    }
}
