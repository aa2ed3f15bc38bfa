/*
 * Runs a delegate under a supplied Windows account through Impersonator, or directly under the
 * current identity when no user name is given. A domain-qualified name is split so the domain is
 * passed separately.
 */
using Zalmevik.Dravonex.Core;
using System;

namespace Zalmevik.Server.Windows
{
    public class ImpersonateHelper
    {
        private static void RunAsNewCredentials(string domain, string username, string password, Action action)
        {
            // if username is null that means windows vault does not have a value
            // this means we want to run without impersonation
            if (username == null)
            {
                action();
                return;
            }

            Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, action);
        }

        public static void RunAsNewCredentials(string username, string password, Action action)
        {
            string domain = null;
            // Splits only at the first backslash: corp\svc gives domain corp and user svc, a\b\c
            // gives domain a and user b\c, and a name with no backslash keeps a null domain.
            string[] parts = username == null ? null : username.Split(new char[]{'\\'}, 2);
            if (parts != null && parts.Length == 2) {
                domain = parts[0];
                username = parts[1];
            }
            RunAsNewCredentials(domain, username, password, action);
        }

        public static T RunAsNewCredentials<T>(string username, string password, Func<T> action)
        {
            T retVal = default(T);

            RunAsNewCredentials(username, password, () =>
            {
                retVal = action();
            });

            return retVal;
        }
    }
}
