using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Who serves PowerShell remoting on this computer: the WinRM plug-in registered for the
    /// default PowerShell endpoint (HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\WSMAN\Plugin\
    /// microsoft.powershell, its ConfigXML's Filename). Without WinRM's registration it throws.
    /// </summary>
    public class PsRemoteConfig
    {
        public enum PsConfigStatus
        {
            /// <summary>Zalmevik's plug-in serves the endpoint.</summary>
            Enabled,
            /// <summary>PowerShell's own plug-in serves it, not Zalmevik's.</summary>
            Different,
            /// <summary>A third-party plug-in serves it; Zalmevik's cannot be used.</summary>
            Disabled
        }

        private const string PLUGIN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WSMAN\Plugin\microsoft.powershell";
        private const string CONFIG_XML = "ConfigXML";
        private const string POWERSHELL_PLUGIN = "pwrshplugin.dll";

        public PsRemoteConfig()
        {
            string config;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PLUGIN_KEY))
            {
                config = key == null ? null : key.GetValue(CONFIG_XML) as string;
            }
            if (config == null)
            {
                throw new InvalidOperationException("PowerShell remoting is not registered with WinRM on this computer.");
            }

            Match file = Regex.Match(config, "Filename\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
            string pluginFile = file.Success ? file.Groups[1].Value : string.Empty;
            if (pluginFile.IndexOf("Zalmevik", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Status = PsConfigStatus.Enabled;
            }
            else if (pluginFile.EndsWith(POWERSHELL_PLUGIN, StringComparison.OrdinalIgnoreCase))
            {
                Status = PsConfigStatus.Different;
            }
            else
            {
                Status = PsConfigStatus.Disabled;
            }
            Log.Verbose("PowerShell remoting plug-in: {0} ({1})", pluginFile, Status);
        }

        public PsConfigStatus Status { get; private set; }
    }
}
