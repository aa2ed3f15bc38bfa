extern alias audit;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using Microsoft.Win32;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.SqlClr;

using Database = Zalmevik.DirectAudit.Common.Logic.Api.DB.Database;
using SqlLoginList = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.SqlLoginList;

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

        /// <summary>
        /// The user databases of the server (the system databases master, tempdb, model and msdb
        /// left out), by name.
        /// </summary>
        public static IEnumerable<string> GetDatabases(string server, string additionalConnectionParameters)
        {
            return ReadNames(new ImpersonateConnectionInfo(server, null, null, null, additionalConnectionParameters),
                "SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name");
        }

        /// <summary>
        /// The SQL Server authentication logins of the server, read in master.
        /// </summary>
        public static IEnumerable<string> GetSqlLogins(string server, string additionalConnectionParameters)
        {
            return ReadNames(new ImpersonateConnectionInfo(server, null, null, null, additionalConnectionParameters),
                "SELECT name FROM sys.server_principals WHERE type = 'S' ORDER BY name");
        }

        /// <summary>
        /// The SQL Server authentication logins as the audit store database lists them (its
        /// SqlLoginList procedure).
        /// </summary>
        public static IEnumerable<string> GetSqlLogins(string server, string database, string additionalConnectionParameters)
        {
            List<string> logins = new List<string>();
            string connectionString = Database.GetConnectionString(server, database, false);
            Log.Verbose("AuditDatabase.SqlLoginList: {0}", connectionString);
            foreach (SqlLoginList.Output output in StoredProcedure<SqlLoginList, SqlLoginList.Input>.Execute(connectionString, new SqlLoginList.Input()))
            {
                logins.Add(output.Login);
            }
            return logins;
        }

        /// <summary>
        /// The fully qualified name of an Amazon RDS SQL Server. Its endpoint is no machine of the
        /// forest, so the host name the server gives for itself is joined with the DNS domain that
        /// the forest resolves for the endpoint.
        /// </summary>
        public static string GetAwsRdsFqdnServerName(ADForest forest, Connection connection, ImpersonateConnectionInfo info, string server)
        {
            string host = null;
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                try
                {
                    using (SqlConnection sc = impersonateConnection.GetServerConnection())
                    {
                        sc.Open();
                        using (SqlCommand cmd = sc.CreateCommand("SELECT CAST(SERVERPROPERTY('MachineName') AS nvarchar(128))"))
                        {
                            host = cmd.ExecuteScalar() as string;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Log.Error("Failed to read the machine name of Amazon RDS SQL Server {0}, error={1}", server, ex.Message);
                    ExceptionHandler.HandleSqlException(ex);
                }
            }
            if (string.IsNullOrEmpty(host))
            {
                return server;
            }
            string resolved = GetMachine(GetFqdnServerName(forest, server));
            int dot = resolved.IndexOf('.');
            return host + (dot > 0 ? resolved.Substring(dot) : string.Empty) + server.Substring(GetMachine(server).Length);
        }

        private static IEnumerable<string> ReadNames(ImpersonateConnectionInfo info, string sql)
        {
            List<string> names = new List<string>();
            using (ImpersonateConnection impersonateConnection = ImpersonateConnection.Impersonate(info))
            {
                using (SqlConnection sc = impersonateConnection.GetServerConnection())
                {
                    sc.Open();
                    using (SqlCommand cmd = sc.CreateCommand(sql))
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            names.Add(reader.GetString(0));
                        }
                    }
                }
            }
            return names;
        }
    }
}
