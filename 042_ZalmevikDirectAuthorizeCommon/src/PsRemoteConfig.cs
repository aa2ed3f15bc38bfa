using System;
using System.Xml;
using Microsoft.Win32;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Who serves PowerShell remoting on this computer: the WinRM plug-in registered for the
    /// default "microsoft.powershell" endpoint (its ConfigXML under the WSMAN plug-in key). The
    /// agent's PowerShell remote management works only while no other vendor's session
    /// configuration owns that endpoint.
    /// </summary>
    public class PsRemoteConfig
    {
        private const string PLUGIN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WSMAN\Plugin\microsoft.powershell";
        private const string CONFIG_XML = "ConfigXML";
        private const string PRODUCT_ASSEMBLY_PREFIX = "Zalmevik.";

        public enum PsConfigStatus
        {
            /// <summary>Windows' own session configuration</summary>
            Default,
            /// <summary>The agent's session configuration</summary>
            Enabled,
            /// <summary>Another vendor's session configuration; the agent's cannot be used</summary>
            Different,
            /// <summary>The agent's PowerShell remote management is off because of another vendor's configuration</summary>
            Disabled = Different
        }

        /// <summary>
        /// Reads the endpoint's registration; throws when PowerShell remoting is not registered.
        /// </summary>
        public PsRemoteConfig()
        {
            string configXml;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PLUGIN_KEY))
            {
                configXml = key == null ? null : key.GetValue(CONFIG_XML) as string;
            }
            if (string.IsNullOrEmpty(configXml))
                throw new InvalidOperationException("PowerShell remoting is not registered on this computer");

            XmlDocument config = new XmlDocument();
            config.LoadXml(configXml);
            AssemblyName = null;
            foreach (XmlElement parameter in config.GetElementsByTagName("*"))
            {
                if (parameter.LocalName == "Param" &&
                    string.Equals(parameter.GetAttribute("Name"), "assemblyname", StringComparison.OrdinalIgnoreCase))
                {
                    AssemblyName = parameter.GetAttribute("Value");
                }
            }

            if (string.IsNullOrEmpty(AssemblyName))
                Status = PsConfigStatus.Default;
            else if (AssemblyName.StartsWith(PRODUCT_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase))
                Status = PsConfigStatus.Enabled;
            else
                Status = PsConfigStatus.Different;
        }

        /// <summary>
        /// The assembly of the endpoint's session configuration; null for Windows' own
        /// </summary>
        public string AssemblyName { get; private set; }

        public PsConfigStatus Status { get; private set; }
    }
}
