using System;
using System.Security.Principal;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{   
    /// <summary>
    /// Account class that represents user/group account registered in Write database
    /// and who can access Audit Store, manage Audit Collector, or Vaulted Accounts etc
    /// </summary>
    public class Account
    {
        #region Private fields

        private const string SQL_USER_TYPE = "S";
        private const string WINDOWS_GROUP_TYPE = "G";

        private string m_username;
        private string m_password;
        private SecurityIdentifier m_sid;
        private bool m_isWindowsAuthentication;
        private bool m_isGroup;
        private bool? m_isSystemAccount = null;

        #endregion

        #region Constructors

        /// <summary>
        /// constructor is an internal method and only accessed by the API internally.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="sid"></param>
        /// <param name="type"></param>
        internal Account(string username, byte[] sid, string type)
        {
            // The type code decides both flags below, so a missing code is rejected rather than
            // guessed.
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }

            m_username = username;
            m_password = string.Empty;
            // Any type other than "S" counts as Windows authentication, including "G" and any code
            // not named here; only an exact "S" (any case) marks a SQL login.
            m_isWindowsAuthentication = type.Equals(SQL_USER_TYPE, StringComparison.OrdinalIgnoreCase) ? false : true;
            // A group is always also a Windows account here, because "G" is never equal to "S".
            m_isGroup = type.Equals(WINDOWS_GROUP_TYPE, StringComparison.OrdinalIgnoreCase) ? true : false;
            // A SID is kept only for Windows accounts; SQL logins have none even if bytes are
            // passed, so Sid stays null for them.
            if (m_isWindowsAuthentication && sid != null)
            {
                // The SID is read from offset 0 of the byte array, so the array must start with a
                // complete binary SID.
                m_sid = new SecurityIdentifier(sid, 0);
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="username">username , in name format like domain\user</param>
        /// <param name="isWindowsAuthentication">is a windows account</param>
        /// <param name="isGroup">is a windows group account</param>
        public Account(string username, bool isWindowsAuthentication, bool isGroup)
        {
            m_username = username;
            m_password = string.Empty;
            m_isWindowsAuthentication = isWindowsAuthentication;
            m_isGroup = isGroup;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="username">username , in name format like domain\user</param>
        /// <param name="password">password</param>
        /// <param name="isWindowsAuthentication">is a windows account</param>
        public Account(string username, string password, bool isWindowsAuthentication)
        {
            // This overload never sets the group flag, so accounts built here always report
            // IsGroup as false.
            m_username = username;
            m_password = password;
            m_isWindowsAuthentication = isWindowsAuthentication;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="username">username , in name format like domain\user</param>
        /// <param name="password">password</param>
        /// <param name="isWindowsAuthentication">is a Windows account</param>
        /// <param name="userSidBytes">user's SID</param>
        public Account(string username, string password, bool isWindowsAuthentication, byte[] userSidBytes)
            : this(username, password, isWindowsAuthentication)
        {
            // Same rule as the internal constructor: SID bytes are ignored for SQL accounts.
            if (m_isWindowsAuthentication && userSidBytes != null)
            {
                m_sid = new SecurityIdentifier(userSidBytes, 0);
            }
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            Account oAccount = obj as Account;
            if (oAccount == null)
            {
                return false;
            }
            // Equality ignores password and SID; two accounts with the same name in any case and
            // the same kind and group flags are equal.
            return m_username.Equals(oAccount.UserName, StringComparison.OrdinalIgnoreCase)
                && m_isWindowsAuthentication == oAccount.IsWindowsAuthentication
                && m_isGroup == oAccount.IsGroup;
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(m_username);
        }

        #endregion

        #region Public methods

        public void Trace()
        {
            Log.Verbose("User name: {0}", UserName);
            Log.Verbose("Is Windows authentication: {0}", IsWindowsAuthentication);
            if (Sid != null)
            {
                Log.Verbose("SID: {0}", Sid.Value);
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// return true if currently is a Windows account
        /// </summary>
        public bool IsWindowsAuthentication
        {
            get
            {
                return m_isWindowsAuthentication;
            }
        }

        /// <summary>
        /// return true if currently is a Windows group account
        /// </summary>
        public bool IsGroup
        {
            get
            {
                return m_isGroup;
            }
        }

        /// <summary>
        /// Return account name
        /// </summary>
        public string UserName
        {
            get
            {
                return m_username;
            }
        }

        /// <summary>
        /// Return account password
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }
        }


        /// <summary>
        /// Gets the user SID.
        /// </summary>
        public SecurityIdentifier Sid
        {
            get
            {
                return m_sid;
            }
        }

        /// <summary>
        /// Indicates whether the account is a Windows system account
        /// </summary>
        public bool IsSystemAccount
        {
            get
            {
                // Only try to compute it once
                if (!m_isSystemAccount.HasValue)
                {
                    bool isSystemAccount = false;
                    if (m_isWindowsAuthentication)
                    {
                        if (m_sid != null)
                        {
                            // Only LocalService, LocalSystem and NetworkService count as system
                            // accounts; other built-in SIDs do not.
                            isSystemAccount = m_sid.IsWellKnown(WellKnownSidType.LocalServiceSid)
                                || m_sid.IsWellKnown(WellKnownSidType.LocalSystemSid)
                                || m_sid.IsWellKnown(WellKnownSidType.NetworkServiceSid);
                        }
                        else
                        {
                            // Without a SID the account cannot be classified, so it is treated as
                            // a normal account rather than failing.
                            Log.Warning("Missing SID for checking whether the account is a Windows system account");
                            // We have a Windows Account but don't know anything about it
                            isSystemAccount = false;
                        }
                    }
                    else
                    {
                        // A SQL account is not a Windows system account
                        isSystemAccount = false;
                    }
                    m_isSystemAccount = isSystemAccount;
                }
                return m_isSystemAccount.Value;
            }
        }

        #endregion
    }
}
