using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Facts about this computer: its domain, account, site and Windows installation type.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// Admin: Windows with its desktop and administrative tools (client, or server with
        /// desktop); ServerCore: server without them.
        /// </summary>
        public enum InstallationState
        {
            Unknown,
            Admin,
            ServerCore,
        }

        /// <summary>
        /// DNS name of the domain this computer belongs to; empty when it belongs to none.
        /// </summary>
        public static string GetDomainName()
        {
            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        /// <summary>
        /// The computer's account, DOMAIN\NAME$.
        /// </summary>
        public static string GetComputerAccountName()
        {
            return Environment.UserDomainName + "\\" + Environment.MachineName + "$";
        }

        /// <summary>
        /// The computer object's distinguished name.
        /// </summary>
        public static string GetComputerDN()
        {
            return NameFormats.TranslateName(GetComputerAccountName(), NameFormats.ExtendedNameFormat.NameSamCompatible, NameFormats.ExtendedNameFormat.NameFullyQualifiedDN);
        }

        /// <summary>
        /// Name of this computer's site; null when it has none.
        /// </summary>
        public static string GetSiteName()
        {
            AdSite site = AdSite.GetCurrent();
            return site == null ? null : site.Name;
        }

        /// <summary>
        /// From the Windows installation type (HKLM\Software\Microsoft\Windows NT\CurrentVersion
        /// InstallationType).
        /// </summary>
        public static InstallationState GetInstallationState()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
            {
                string type = key == null ? null : key.GetValue("InstallationType") as string;
                switch (type)
                {
                    case "Client":
                    case "Server": return InstallationState.Admin;
                    case "Server Core": return InstallationState.ServerCore;
                    default: return InstallationState.Unknown;
                }
            }
        }
    }
}
