using System;
using System.Security.Principal;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// This machine's account.
    /// </summary>
    public static class Account
    {
        /// <summary>
        /// The SID of this computer's domain account (MACHINE$); throws when it cannot be found.
        /// </summary>
        public static string GetComputerSid()
        {
            return new NTAccount(Environment.MachineName + "$").Translate(typeof(SecurityIdentifier)).Value;
        }

        /// <summary>
        /// The SID of this computer's domain account (MACHINE$), or null when it cannot be found
        /// (e.g. the machine is not joined to a domain).
        /// </summary>
        public static string TryGetComputerSid()
        {
            try
            {
                return GetComputerSid();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
