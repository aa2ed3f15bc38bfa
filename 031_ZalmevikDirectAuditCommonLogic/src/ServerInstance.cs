using System;
using System.Net;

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
    }
}
