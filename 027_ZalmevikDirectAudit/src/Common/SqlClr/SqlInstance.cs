using Microsoft.SqlServer.Server;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Net;
using System.Security.Principal;
using System.Text;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    public class SqlInstance
    {
        /// <summary>
        /// Registry path for named instance in current local machine.
        /// </summary>
        private const string SQLSERVER_INSTANCENAMES_REGISTRYPATH =
            "SOFTWARE\\Microsoft\\Microsoft SQL Server\\Instance Names\\SQL";

        /// <summary>
        /// Registry path will be used for tcp port.
        /// Format: HKLM\SOFTWARE\Microsoft\Microsoft SQL Server\{NameOfInstance}\MSSQLServer\SuperSocketNetLib\Tcp\IPAll
        /// </summary>
        private const string SQLSERVER_INSTANCETCP_REGISTRYPATH_FORMAT =
            "SOFTWARE\\Microsoft\\Microsoft SQL Server\\{0}\\MSSQLServer\\SuperSocketNetLib\\TCP\\IPAll";

        /// <summary>
        /// SPNs which are required by database instance.
        /// </summary>
        private IList<string> m_requiredSPNs = null;

        /// <summary>
        /// Name of service account.
        /// </summary>
        private string m_serviceAccountName = null;

        /// <summary>
        /// The SID of service account.
        /// </summary>
        private byte[] m_serviceAccountSid = null;

        /// <summary>
        /// The domain SID of service account.
        /// </summary>
        private byte[] m_serviceAccountDomainSid = null;

        /// <summary>
        /// Whether integrity check is enabled or not.
        /// </summary>
        private bool m_integrityCheckEnabled = false;

        /// <summary>
        /// Static instance of SQL instance.
        /// </summary>
        private static readonly SqlInstance m_current = new SqlInstance();

        /// <summary>
        /// Default constructor of SQL instance.
        /// </summary>
        private SqlInstance()
        {
            // Initialize catches and traces every exception, so a failure partway leaves later
            // fields null and construction never throws; callers must handle null properties.
            Initialize();
        }

        /// <summary>
        /// Gets singleton instance of SQL instance.
        /// </summary>
        public static SqlInstance Current
        {
            get { return m_current; }
        }

        /// <summary>
        /// Gets required SPNs.
        /// </summary>
        public IList<string> RequiredSPNs
        {
            get { return m_requiredSPNs; }
        }

        /// <summary>
        /// Gets name of service account.
        /// </summary>
        public string ServiceAccountName
        {
            get { return m_serviceAccountName; }
        }

        /// <summary>
        /// Gets SID of service account.
        /// </summary>
        public byte[] ServiceAccountSid
        {
            get { return m_serviceAccountSid; }
        }

        /// <summary>
        /// Gets domain SID of service account.
        /// </summary>
        public byte[] ServiceAccountDomainSid
        {
            get { return m_serviceAccountDomainSid; }
        }

        /// <summary>
        /// Computes hash by using all tokens.
        /// </summary>
        /// <param name="tokens">The tokens to compute hash.</param>
        /// <returns>The hash value.</returns>
        public string ComputeHash(params object[] tokens)
        {
            // With integrity checking off this returns null instead of a hash, so callers must
            // accept a null hash.
            if (!m_integrityCheckEnabled)
                return null;

            return SqlHelper.ComputeHash(tokens);
        }

        /// <summary>
        /// Gets whether integrity check is enabled or not.
        /// </summary>
        public bool IntegrityCheckEnabled
        {
            get { return m_integrityCheckEnabled; }
        }

        /// <summary>
        /// Sends required SPNs with the service account as a result set.
        /// </summary>
        public void GetRequiredSPNs()
        {
            SqlMetaData[] metaDataList = new SqlMetaData[]
            {
                new SqlMetaData("RequiredSPN", SqlDbType.NVarChar, 512),
                new SqlMetaData("AccountName", SqlDbType.NVarChar, 512),
                new SqlMetaData("AccountSid", SqlDbType.VarBinary, 85)
            };

            SqlDataRecord record = new SqlDataRecord(metaDataList);

            // Sends result start.
            SqlContext.Pipe.SendResultsStart(record);

            // When initialization stopped before these were set, an empty result set with the same
            // columns is still sent, so callers can always read the shape.
            if ((m_requiredSPNs != null) &&
                (m_serviceAccountName != null) &&
                (m_serviceAccountSid != null))
            {
                // An empty list, as for system or local accounts, also yields zero rows.
                foreach (string spn in m_requiredSPNs)
                {
                    record.SetString(0, spn);
                    record.SetString(1, m_serviceAccountName);
                    // The column holds at most 85 bytes, which fits the largest binary SID.
                    record.SetBytes(2, 0, m_serviceAccountSid, 0,
                        m_serviceAccountSid.Length);

                    SqlContext.Pipe.SendResultsRow(record);
                }
            }

            // Sends result end.
            SqlContext.Pipe.SendResultsEnd();
        }

        /// <summary>
        /// Gets account name of service account (domain account that runs current instance).
        /// For the service account of the built-in system account, we cannot use machine$ as account
        /// name which is composed of server name ending with '$'.
        /// The reason is there could be an account who's SAM account name (user logon name in windows 
        /// 2000 format) is SAMNAME123ABC$.
        /// NTAccount.Translate() will return the account as if it is the machine account which incorrect.
        /// </summary>
        /// <param name="serviceIdentity">the service identity.</param>
        /// <returns>account name of service account.</returns>
        private static string GetServiceAccountName(WindowsIdentity serviceIdentity)
        {
            // For the service account of the built-in system account, we cannot use machine$ as account
            // name directly.
            if (IsSystemAccount(serviceIdentity))
            {
                // We need call active directory to translate the sam account name to computer logon name
                // and get a account name suitable for later sid translation.
                string samAccountName = string.Format("{0}$", Environment.MachineName);
                string computerAccountName = null;
                // If the SAM name cannot be mapped, the plain identity name is used instead, so
                // initialization can continue.
                if (!GetComputerAccountName(samAccountName, out computerAccountName))
                    return serviceIdentity.Name;
                return computerAccountName;
            }

            return serviceIdentity.Name;
        }

        private static bool GetComputerAccountName(string samAccountName, out string computerAccountName)
        {
            computerAccountName = null;

            bool hasFound = false;

            try
            {
                NTAccount ntAccount = new NTAccount(samAccountName);
                // Translating the SAM name to a SID and back gives the directory's own account
                // name for the computer, instead of trusting a name built from the machine name
                // and '$'.
                SecurityIdentifier computerSid = (SecurityIdentifier)
                                                 ntAccount.Translate(typeof (SecurityIdentifier));

                NTAccount computerLoginAccount = (NTAccount)
                                                 computerSid.Translate(typeof (NTAccount));

                computerAccountName = computerLoginAccount.Value;

                // Found successfully.
                hasFound = true;
            }
            catch (IdentityNotMappedException inmEx)
            {
                // Mapping failures are only traced; the false result sends the caller to its
                // fallback.
                hasFound = false;
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    SqlTrace.Trace(conn, "Failed in finding the computer object from the SAM account name {0}: {1}",
                                   samAccountName, inmEx.Message);
                }
            }
            catch (SystemException sEx)
            {
                // Other system errors, such as an unreachable domain, are treated the same way as
                // a mapping failure.
                hasFound = false;
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    SqlTrace.Trace(conn, "Failed in finding the computer object from the SAM account name {0}: {1}",
                                   samAccountName, sEx.Message);
                }
            }

            return hasFound;
        }

        /// <summary>
        /// Gets service account SID by using specified account name.
        /// </summary>
        /// <param name="serviceAccountName">the service account name.</param>
        /// <returns>the service account id.</returns>
        private static byte[] GetServiceAccountSid(string serviceAccountName)
        {
            // Translate throws when the name cannot be mapped; Initialize catches this, which
            // leaves the SID and everything after it unset.
            NTAccount ntAccount = new NTAccount(serviceAccountName);
            SecurityIdentifier sid = (SecurityIdentifier)
                                     ntAccount.Translate(typeof (SecurityIdentifier));

            byte[] binaryForm = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binaryForm, 0);

            return binaryForm;
        }

        /// <summary>
        /// Gets service account domain SID by specified service account name.
        /// </summary>
        /// <param name="serviceAccountName">the service account name.</param>
        /// <returns>the service account domain SID.</returns>
        private static SecurityIdentifier GetServiceAccountDomainSid(string serviceAccountName)
        {
            NTAccount ntAccount = new NTAccount(serviceAccountName);
            SecurityIdentifier sid = (SecurityIdentifier)
                                     ntAccount.Translate(typeof (SecurityIdentifier));

            // AccountDomainSid is null for SIDs outside an account domain, such as built-in
            // accounts, which the caller checks.
            return sid.AccountDomainSid;
        }

        /// <summary>
        /// Gets listen port of specified instance.
        /// </summary>
        /// <param name="serverVersion">the server version.</param>
        /// <param name="serviceName">the service name.</param>
        /// <returns>the listen port.</returns>
        private static string GetListenPort(string serverVersion, string serviceName)
        {
            string listenPort = string.Empty;

            string instanceName = string.Empty;

            using (RegistryKey instanceNameKey =
                Registry.LocalMachine.OpenSubKey(SQLSERVER_INSTANCENAMES_REGISTRYPATH))
            {
                // This registry value maps the service name to the instance's registry folder
                // name; an absent value gives an empty port.
                instanceName = (string) (instanceNameKey.GetValue(serviceName) ?? string.Empty);
            }

            if (!string.IsNullOrEmpty(instanceName))
            {
                string instanceRegistryPath = string.Format(CultureInfo.InvariantCulture,
                                                            SQLSERVER_INSTANCETCP_REGISTRYPATH_FORMAT,
                                                            instanceName);

                using (RegistryKey instanceTcpKey =
                    Registry.LocalMachine.OpenSubKey(instanceRegistryPath))
                {
                    // A dynamic port takes precedence over a static one; a value of "0" or an
                    // empty value counts as no port. Either value may be a comma-separated list,
                    // which GetRequiredSPNs splits.
                    string dynamicPort = (string) (instanceTcpKey.GetValue("TcpDynamicPorts") ?? string.Empty);

                    string tcpPort = (string) (instanceTcpKey.GetValue("TcpPort") ?? string.Empty);

                    if (!string.IsNullOrEmpty(dynamicPort) && dynamicPort != "0")
                    {
                        listenPort = dynamicPort;
                    }
                    else if (!string.IsNullOrEmpty(tcpPort) && tcpPort != "0")
                    {
                        listenPort = tcpPort;
                    }
                }
            }
            // An empty result means no port was found, and then no port-based SPNs are produced.
            return listenPort;
        }

        /// <summary>
        /// Checks whether specified account is system account (built-in accounts).
        /// </summary>
        /// <param name="accountIdentity">the account identity.</param>
        /// <returns>True (is a system account) or False (is not a system account).</returns>
        private static bool IsSystemAccount(WindowsIdentity accountIdentity)
        {
            SecurityIdentifier accountSid = accountIdentity.User;
            // Local service, local system, network service and per-service virtual accounts named
            // "NT SERVICE\MSSQL..." all sign in over the network as the computer account, so they
            // count as system accounts here.
            return accountSid.IsWellKnown(WellKnownSidType.LocalServiceSid) ||
                   accountSid.IsWellKnown(WellKnownSidType.LocalSystemSid) ||
                   accountSid.IsWellKnown(WellKnownSidType.NetworkServiceSid) ||
                   accountIdentity.Name.StartsWith(@"NT SERVICE\MSSQL",
                       StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsLocalAccount(string accountName)
        {
            // This comparison is case-sensitive and relies on the identity name being prefixed
            // with the exact machine name.
            return accountName.StartsWith(Environment.MachineName + "\\");
        }
        /// <summary>
        /// Gets required SPNs by using specified instance name and port.
        /// </summary>
        /// <param name="runInDomainAccount">Whether the instance run in domain account.</param>
        /// <param name="serverName">the server name.</param>
        /// <param name="instanceName">the instance name.</param>
        /// <param name="instancePort">the instance port.</param>
        /// <param name="runInCluster">the instance runs in cluster or not</param>
        /// <returns>the Spns which is required by this instance.</returns>
        private static IList<string> GetRequiredSPNs(
            bool runInDomainAccount, string serverName, string instanceName, string instancePort, bool runInCluster)
        {
            List<string> requiredSPNs = new List<string>();

            // Service Principal Name is required only if the instance runs in domain account.
            if (runInDomainAccount)
            {
                // A clustered instance also needs the port-less SPN for the virtual server name.
                if (runInCluster)
                {
                    string spn = "MSSQLSvc/" + serverName;
                    requiredSPNs.Add(spn);
                }

                // Each listed port gives one SPN; for example, the server "db1.example.local" with
                // ports "1433, 1500" gives "MSSQLSvc/db1.example.local:1433" and
                // "MSSQLSvc/db1.example.local:1500".
                foreach (string port in instancePort.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string spn = "MSSQLSvc/" + serverName + ":" + port.Trim();
                    requiredSPNs.Add(spn);
                }
            }

            return requiredSPNs;
        }

        /// <summary>
        /// Initializes SQL instance.
        /// </summary>
        private void Initialize()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    conn.Open();

                    SqlTrace.Trace(conn, "Initializing SqlInstance...");

                    // Get the integrity check switch on/off
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn,
                        string.Format("SELECT CONVERT(VARCHAR, DECRYPTBYPASSPHRASE(DB_NAME(), CONVERT(VARBINARY, value, 2))) FROM sys.extended_properties WHERE name = '{0}'",
                        "IntegrityCheckEnabled")))
                    {
                        try
                        {
                            object res = cmd.ExecuteScalar();

                            // A null result means no such extended property exists, so the switch
                            // keeps its default of false.
                            if (res != null)
                            {
                                // The stored value is decrypted with the database name as
                                // passphrase and must parse as "True" or "False"; any other text
                                // throws and falls to the catch, which turns checking on.
                                m_integrityCheckEnabled = bool.Parse(res as string);
                            }
                        }
                        catch (Exception ex)
                        {
                            SqlTrace.Trace(conn, "Failed to check if IC is enabled or not. {0}", ex.Message);
                            // Any failure to read or parse the stored switch leaves integrity
                            // checking on rather than off, so a damaged or unreadable property
                            // still makes ComputeHash produce hashes.
                            m_integrityCheckEnabled = true; // Keep going with IC enabled.
                        }
                    }

                    SqlTrace.Trace(conn, "IntegrityCheckEnabled: {0}", m_integrityCheckEnabled);

                    // Gets service account information.
                    WindowsIdentity serviceIdentity = WindowsIdentity.GetCurrent();
                    // This must come before the SID lookups below, because both of them translate
                    // this name.
                    m_serviceAccountName = GetServiceAccountName(serviceIdentity);
                    SqlTrace.Trace(conn, "serviceAccountDomainName: {0}", m_serviceAccountName);

                    m_serviceAccountSid = GetServiceAccountSid(m_serviceAccountName);
                    SqlTrace.Trace(conn, "m_serviceAccountSid: {0}", BitConverter.ToString(m_serviceAccountSid));

                    SecurityIdentifier serviceAccountDomainSid = GetServiceAccountDomainSid(m_serviceAccountName);
                    SqlTrace.Trace(conn, "serviceAccountDomainSid: {0}",
                        serviceAccountDomainSid == null ? "null" : serviceAccountDomainSid.Value);

                    if (serviceAccountDomainSid != null)
                    {
                        m_serviceAccountDomainSid = new byte[serviceAccountDomainSid.BinaryLength];
                        serviceAccountDomainSid.GetBinaryForm(m_serviceAccountDomainSid, 0);
                    }

                    bool isSystemAccount = IsSystemAccount(serviceIdentity);
                    // The raw identity name, not the translated name, decides whether the account
                    // is local.
                    string accountName = serviceIdentity.Name;

                    // Gets instance information by executing query.
                    StringBuilder sql = new StringBuilder();
                    sql.AppendLine("SELECT @isClustered = CAST(SERVERPROPERTY('IsClustered') AS bit),");
                    sql.AppendLine("@machineName = CAST(SERVERPROPERTY('MachineName') AS nvarchar),");
                    // A default instance has a null InstanceName, which is turned into an empty
                    // string here so the cast to string below does not fail.
                    sql.AppendLine("@instanceName = CAST(ISNULL(SERVERPROPERTY('InstanceName'), '') AS nvarchar),");
                    sql.AppendLine("@serviceName = @@SERVICENAME,");
                    sql.AppendLine("@serverVersion = CAST(SERVERPROPERTY('ProductVersion') AS nvarchar)");

                    string query = sql.ToString();

                    bool runInCluster;
                    string serverName;
                    string instanceName;
                    string serviceName;
                    string serverVersion;
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn, query))
                    {
                        cmd.Parameters.Add(new SqlParameter("@isClustered", SqlDbType.Bit)
                        {
                            Direction = ParameterDirection.Output
                        });
                        cmd.Parameters.Add(new SqlParameter("@machineName", SqlDbType.NVarChar)
                        {
                            Direction = ParameterDirection.Output,
                            Size = 128
                        });
                        cmd.Parameters.Add(new SqlParameter("@instanceName", SqlDbType.NVarChar)
                        {
                            Direction = ParameterDirection.Output,
                            Size = 128
                        });
                        cmd.Parameters.Add(new SqlParameter("@serviceName", SqlDbType.NVarChar)
                        {
                            Direction = ParameterDirection.Output,
                            Size = 128
                        });
                        cmd.Parameters.Add(new SqlParameter("@serverVersion", SqlDbType.NVarChar)
                        {
                            Direction = ParameterDirection.Output,
                            Size = 128
                        });

                        cmd.ExecuteNonQuery();

                        runInCluster = (bool) cmd.Parameters["@isClustered"].Value;
                        serverName = (string) cmd.Parameters["@machineName"].Value;
                        instanceName = (string) cmd.Parameters["@instanceName"].Value;
                        serviceName = (string) cmd.Parameters["@serviceName"].Value;
                        serverVersion = (string) cmd.Parameters["@serverVersion"].Value;
                    }

                    SqlTrace.Trace(conn, "runInCluster: {0}", runInCluster);
                    SqlTrace.Trace(conn, "machineName: {0}", serverName);
                    SqlTrace.Trace(conn, "instanceName: {0}", instanceName);
                    SqlTrace.Trace(conn, "serviceName: {0}", serviceName);
                    SqlTrace.Trace(conn, "serverVersion: {0}", serverVersion);

                    // The SPNs use the fully qualified host name resolved through DNS, not the
                    // short machine name; a lookup failure aborts the rest of initialization.
                    string machineFqdnName = Dns.GetHostEntry(serverName).HostName;
                    SqlTrace.Trace(conn, "machineFqdnName: {0}", machineFqdnName);

                    // Gets listen port according to registry
                    string listenPort = GetListenPort(serverVersion, serviceName);
                    SqlTrace.Trace(conn, "listenPort: {0}", listenPort);

                    // Builds required SPNs.
                    bool runInDomainAccount = !isSystemAccount && !IsLocalAccount(accountName);
                    SqlTrace.Trace(conn, "runInDomainAccount: {0}", runInDomainAccount);

                    m_requiredSPNs = GetRequiredSPNs(runInDomainAccount,
                        machineFqdnName, instanceName, listenPort, runInCluster);

                    string[] spns = new string[m_requiredSPNs.Count];
                    m_requiredSPNs.CopyTo(spns, 0);
                    SqlTrace.Trace(conn, "requiredSPNs: {0}", string.Join(", ", spns));
                }
            }
            catch (Exception exp)
            {
                // A new context connection is opened here only for tracing, because the one used
                // above has already been disposed.
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    SqlTrace.Trace(conn, "Error occurred in initializing SqlInstance: {0}", exp.Message);
                }
            }
        }
    }
}
