using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// An SQL server name: "machine", "machine\instance" or "machine,port".
    /// </summary>
    public static class ServerInstance
    {
        /// <summary>
        /// The machine part of a server name.
        /// </summary>
        public static string GetMachine(string server)
        {
            int end = server.IndexOfAny(new char[] { '\\', ',' });
            return (end < 0 ? server : server.Substring(0, end)).Trim();
        }

        /// <summary>
        /// Whether the server runs on this machine.
        /// </summary>
        public static bool IsLocalServer(string server)
        {
            string machine = GetMachine(server);
            if (machine == "." || machine == "(local)" || string.Equals(machine, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string host = machine.Split('.')[0];
            return string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(machine, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The SQL Server instances installed on this machine, as server names ("machine" for the
        /// default instance, "machine\instance" for a named one).
        /// </summary>
        public static IEnumerable<string> GetLocalServers()
        {
            List<string> servers = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                string[] instances = key == null ? null : key.GetValue("InstalledInstances") as string[];
                if (instances != null)
                {
                    foreach (string instance in instances)
                    {
                        servers.Add(string.Equals(instance, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                            ? Environment.MachineName
                            : Environment.MachineName + "\\" + instance);
                    }
                }
            }
            return servers;
        }

        /// <summary>
        /// The server name with its machine part made fully qualified through DNS (unchanged when
        /// the machine cannot be resolved).
        /// </summary>
        public static string GetFqdnServerName(ADForest forest, string server)
        {
            string machine = GetMachine(server);
            try
            {
                return Dns.GetHostEntry(machine).HostName + server.Substring(machine.Length);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return server;
            }
        }
    }
}
