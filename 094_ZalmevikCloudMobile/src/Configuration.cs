using Zalmevik.Cloud.Core.ProxyLib;
using System;
using System.Linq;
using System.Security.Principal;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Global configuration
    /// </summary>
    internal abstract class Configuration
    {
        public static void Initialize(string[] args)
        {
            // Case-insensitive exact match, so "/SETUP" counts but "/setup:x" or "-setup" do not;
            // an empty args array yields false.
            IsLaunchedFromInstaller = args.Any(arg => "/setup".Equals(arg, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsLaunchedFromInstaller { get; private set; }

        /// <summary>
        /// Whether the proxyservice is running in elevated mode
        /// </summary>
        public static bool IsAdministrator
        {
            get { return m_isAdmin.Value; }
        }
        /// <summary>
        /// Evaluated once on first read and cached for the process; a later change of token or role
        /// is not seen.
        /// </summary>
        private static Lazy<bool> m_isAdmin = new Lazy<bool>(CheckIsAdmin);

        /// <summary>
        /// Whether the computer has been AD Integrated
        /// </summary>
        public static bool IsADIntegrated
        {
            get { return ADHelper.IsADIntegrated; }
        }

        /// <summary>
        /// Whether the proxy service will be run as an AD user
        /// </summary>
        public static bool IsADUser
        {
            get { return m_isADUser.Value; }
        }
        /// <summary>
        /// Cached on first read like the other lazy flags, so the user context at that moment
        /// decides it.
        /// </summary>
        private static Lazy<bool> m_isADUser = new Lazy<bool>(CheckIsADUser);

        /// <summary>
        /// Whether proxyservice will work in OnPrem mode
        /// </summary>
        public static bool IsOnPremMode
        {
            get { return m_isOnPremMode.Value; }
        }
        private static Lazy<bool> m_isOnPremMode = new Lazy<bool>(CheckOnPremMode);

        private static bool CheckIsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// A local account reports the machine name as its domain; the comparison is
        /// case-sensitive, so differing case would count as a domain user.
        /// </summary>
        private static bool CheckIsADUser()
        {
            // Non-AD user's domain name is same as local computer name
            return Environment.UserDomainName != Environment.MachineName;
        }

        private static bool CheckOnPremMode()
        {
            // Read once through the lazy field, so a later change to the OnPremMode setting needs
            // a restart; absent means false.
            return Settings.GetBool("OnPremMode", false);
        }
    }
}
