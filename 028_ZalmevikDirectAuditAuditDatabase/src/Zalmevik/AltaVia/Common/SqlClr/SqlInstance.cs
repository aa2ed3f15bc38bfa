/*
 * Gathers, once per AppDomain, the identity of the Windows account the SQL Server process runs
 * under and the Kerberos service principal names that account needs, then serves them to T-SQL
 * callers. A private constructor on a static readonly singleton runs Initialize, which uses the
 * in-process context connection. Initialize reads an encrypted integrity-check flag, resolves the
 * account name, SID and domain SID, queries server properties, reads the TCP port from the
 * registry and builds the SPN list. GetRequiredSPNs, a CLR stored procedure, streams that cached
 * list as rows. ComputeHash depends on the cached integrity flag.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Net;
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Zalmevik.AltaVia.Common.SqlClr
{
    /// <summary>
    /// SqlInstance is the class to get the information of System.
    /// </summary>
    public class SqlInstance
    {
        /// <summary>
        /// SQL registry path under HKEY_LOCAL_MACHINE where the instance names are listed.
        /// </summary>
        private const string SQLSERVER_INSTANCENAMES_REGISTRYPATH = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";

        /// <summary>
        /// SQL registry path under HKEY_LOCAL_MACHINE where the TCP ports are listed.
        /// </summary>
        private const string SQLSERVER_INSTANCETCP_REGISTRYPATH_FORMAT = @"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\SuperSocketNetLib\TCP\IPAll";

        /// <summary>
        /// SqlInstance class is a singleton. This is the current instance.
        /// </summary>
        private static readonly SqlInstance m_current = new SqlInstance();

        /// <summary>
        /// List of required SPNs.
        /// </summary>
        private IList<string> m_requiredSPNs;

        /// <summary>
        /// Service account name.
        /// </summary>
        private string m_serviceAccountName;

        /// <summary>
        /// Service account SID.
        /// </summary>
        private byte[] m_serviceAccountSid;

        /// <summary>
        /// Service account domain SID.
        /// </summary>
        private byte[] m_serviceAccountDomainSid;

        /// <summary>
        /// Indicate whether integrity is enabled or not.
        /// </summary>
        private bool m_integrityCheckEnabled;

        /// <summary>
        /// Constructor.
        /// </summary>
        private SqlInstance()
        {
            // Runs during static initialization of m_current, so it happens once per AppDomain.
            // Initialize catches every exception, so construction itself does not throw, and any
            // field it did not reach keeps its default of null or false.
            this.Initialize();
        }

        /// <summary>
        /// Get the current instance of SqlInstance class.
        /// </summary>
        public static SqlInstance Current
        {
            get
            {
                // Returns the instance built at type initialization, so every caller sees the same
                // cached values and nothing is re-read after a change to the account or port.
                return m_current;
            }
        }

        /// <summary>
        /// Required SPNs.
        /// </summary>
        public IList<string> RequiredSPNs
        {
            get
            {
                // Null if Initialize failed before building the list, and an empty list when the
                // service does not run under a domain account.
                return m_requiredSPNs;
            }
        }

        /// <summary>
        /// Service account name.
        /// </summary>
        public string ServiceAccountName
        {
            get
            {
                return m_serviceAccountName;
            }
        }

        /// <summary>
        /// Service account SID.
        /// </summary>
        public byte[] ServiceAccountSid
        {
            get
            {
                // Hands out the cached array itself, so a caller that writes into it changes what
                // every later caller and GetRequiredSPNs see.
                return m_serviceAccountSid;
            }
        }

        /// <summary>
        /// Service account domain SID.
        /// </summary>
        public byte[] ServiceAccountDomainSid
        {
            get
            {
                // Null when the account SID has no account domain part, or when Initialize stopped
                // before reaching this step.
                return m_serviceAccountDomainSid;
            }
        }

        /// <summary>
        /// Compute signature.
        /// </summary>
        public string ComputeHash(params object[] tokens)
        {
            // With the check disabled, callers get null instead of a hash string and must handle
            // that.
            if (!m_integrityCheckEnabled)
            {
                return null;
            }

            // Hashing is delegated to SqlHelper and is reached only when the flag read during
            // Initialize is true.
            return SqlHelper.ComputeHash(tokens);
        }

        /// <summary>
        /// Whether integrity is enabled or not.
        /// </summary>
        public bool IntegrityCheckEnabled
        {
            get
            {
                // Also true when reading the flag failed, because Initialize falls back to true in
                // that case.
                return m_integrityCheckEnabled;
            }
        }

        /// <summary>
        /// Get a list of required SPNs.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure]
        [return: SqlFacet(MaxSize = 512)]
        public static void GetRequiredSPNs()
        {
            // Reads the singleton field directly; touching it forces Initialize to have run before
            // any row is built.
            SqlInstance current = m_current;
            SqlMetaData spn = new SqlMetaData("RequiredSPN", System.Data.SqlDbType.NVarChar, 512);
            SqlMetaData account = new SqlMetaData("AccountName", System.Data.SqlDbType.NVarChar, 512);
            // The SID column is sized to SecurityIdentifier.MaxBinaryLength (68 bytes), which fits
            // any binary SID.
            SqlMetaData sid = new SqlMetaData("AccountSid", System.Data.SqlDbType.VarBinary, SecurityIdentifier.MaxBinaryLength);

            SqlDataRecord record = new SqlDataRecord(spn, account, sid);
            // The result set is started before the null checks, so the caller always receives the
            // three columns, even when no rows follow.
            SqlContext.Pipe.SendResultsStart(record);

            // If initialization left any of these three fields null, the procedure returns an
            // empty result set instead of failing.
            if (current.m_requiredSPNs != null && current.m_serviceAccountName != null && current.m_serviceAccountSid != null)
            {
                foreach (string spnvalue in current.m_requiredSPNs)
                {
                    // One record is reused for every row, and SendResultsRow sends its current
                    // values. Only the SPN changes between rows, while the account name and SID
                    // repeat on each row.
                    record.SetString(0, spnvalue);
                    record.SetString(1, current.m_serviceAccountName);
                    record.SetBytes(2, 0, current.m_serviceAccountSid, 0, current.m_serviceAccountSid.Length);
                    SqlContext.Pipe.SendResultsRow(record);
                }
            }

            // Closes the result set opened by SendResultsStart. It is reached on both the empty
            // and the populated path.
            SqlContext.Pipe.SendResultsEnd();
        }

        /// <summary>
        /// Get service account name.
        /// </summary>
        /// <param name="serviceIdentity">service identity.</param>
        /// <returns>service account name</returns>
        private static string GetServiceAccountName(WindowsIdentity serviceIdentity)
        {
            // Built-in service identities such as LocalSystem act on the network as the computer
            // account. For a machine named SRV01, the name tried is "SRV01$". If it cannot be
            // resolved, the process identity name is used instead.
            if (IsSystemAccount(serviceIdentity))
            {
                // In this case service account name stands for machine account name.
                string computerSamAccountName = string.Format("{0}$", System.Environment.MachineName);
                string computerAccountName = null;
                if (!GetComputerAccountName(computerSamAccountName, out computerAccountName))
                {
                    return serviceIdentity.Name;
                }
                else
                {
                    return computerAccountName;
                }
            }
            else
            {
                return serviceIdentity.Name;
            }
        }

        /// <summary>
        /// Maps the SAM name to a SID and back to an account name, which gives the name in
        /// DOMAIN\NAME form. Failures are traced and reported as false, not thrown. The
        /// IdentityNotMappedException handler must stay ahead of the SystemException handler
        /// because it derives from it.
        /// </summary>
        private static bool GetComputerAccountName(string samAccountName, out string computerAccountName)
        {
            computerAccountName = null;
            bool ret = false;
            try
            {
                NTAccount samAccount = new NTAccount(samAccountName);

                // Get the SID of the computer account from Windows API.
                SecurityIdentifier sid = samAccount.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;

                NTAccount ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;

                computerAccountName = ntAccount.Value;

                ret = true;
            }
            catch(IdentityNotMappedException ime)
            {
                ret = false;
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    SqlTrace.Trace(conn, "Failed in finding the computer object from the SAM account name {0}: {1}", samAccountName, ime.Message);
                }
            }
            catch (SystemException sye)
            {
                ret = false;
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    SqlTrace.Trace(conn, "Failed in finding the computer object from the SAM account name {0}: {1}", samAccountName, sye.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Get service account Sid.
        /// </summary>
        /// <param name="serviceAccountName">service account name.</param>
        /// <returns>service account sid.</returns>
        private static byte[] GetServiceAccountSid(string serviceAccountName)
        {
            // Translate throws IdentityNotMappedException for a name that does not resolve. That
            // exception reaches Initialize's outer catch and stops the steps that follow.
            NTAccount account = new NTAccount(serviceAccountName);
            SecurityIdentifier sid = account.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            // The buffer is sized from BinaryLength, so GetBinaryForm fills it exactly, starting
            // at offset 0.
            byte[] bsid = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bsid, 0);
            return bsid;
        }

        /// <summary>
        /// Get service account domain Sid.
        /// </summary>
        /// <param name="serviceAccountName">service account name.</param>
        /// <returns>service account domain sid.</returns>
        private static SecurityIdentifier GetServiceAccountDomainSid(string serviceAccountName)
        {
            NTAccount account = new NTAccount(serviceAccountName);
            SecurityIdentifier sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
            // AccountDomainSid is null for SIDs outside an account domain, such as well-known
            // built-in SIDs. Initialize checks for that null.
            return sid.AccountDomainSid;
        }

        /// <summary>
        /// Get server port used by the current SQL Instance.
        /// </summary>
        /// <param name="serverVersion">SQL server version</param>
        /// <param name="serviceName">SQL service name.</param>
        /// <returns>server port.</returns>
        private static string GetListenPort(string serverVersion, string serviceName)
        {
            // Stays empty when the instance ID or both port values are missing or "0".
            // GetRequiredSPNs then adds no port-qualified SPNs.
            string listenPort = string.Empty;

            string instanceId = string.Empty;

            // Open HKLM\Software\Microsoft\Microsoft SQL Server\Instance Names\SQL 
            // to find the matched instance name.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SQLSERVER_INSTANCENAMES_REGISTRYPATH))
            {
                // Under this key, each value name is a service's instance name and its data is the
                // instance ID used in the TCP key path. A missing value becomes the empty string.
                instanceId = (string)(key.GetValue(serviceName) ?? string.Empty);
            }

            if (!string.IsNullOrEmpty(instanceId))
            {
                // Get the listen port number from registry key:
                // HKLM\Software\Microsoft\Microsoft SQL Server\(instanceid)\MSSQLServer\SuperSocketNetLib\Tcp\IPAll.
                string tcpRegistryPath = string.Format(CultureInfo.InvariantCulture, SQLSERVER_INSTANCETCP_REGISTRYPATH_FORMAT, instanceId);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(tcpRegistryPath))
                {
                    string tcpDynamicListenPort = (string)(key.GetValue("TcpDynamicPorts") ?? string.Empty);
                    string tcpListenPort = (string)(key.GetValue("TcpPort") ?? string.Empty);

                    // A dynamic port is preferred over a static one, and "0" counts as unset. For
                    // example, TcpDynamicPorts "" and TcpPort "1433" give "1433". The value may
                    // hold a comma-separated list, which GetRequiredSPNs splits.
                    if (!string.IsNullOrEmpty(tcpDynamicListenPort) && tcpDynamicListenPort != "0")
                    {
                        listenPort = tcpDynamicListenPort;
                    }
                    else if (!string.IsNullOrEmpty(tcpListenPort) && tcpListenPort != "0")
                    {
                        listenPort = tcpListenPort;
                    }
                }
            }
            return listenPort;
        }

        private static bool IsSystemAccount(WindowsIdentity accountIdentity)
        {
            // Counts the three built-in service SIDs and any name beginning NT SERVICE\MSSQL, such
            // as NT SERVICE\MSSQLSERVER or NT SERVICE\MSSQL$INST1, as system accounts whose
            // network identity is the machine.
            SecurityIdentifier sid = accountIdentity.User;
            return sid.IsWellKnown(WellKnownSidType.LocalServiceSid) ||
                sid.IsWellKnown(WellKnownSidType.LocalSystemSid) ||
                sid.IsWellKnown(WellKnownSidType.NetworkServiceSid) ||
                accountIdentity.Name.StartsWith(@"NT SERVICE\MSSQL", StringComparison.OrdinalIgnoreCase);
        }
        
        private static bool IsLocalAccount(string accountName)
        {
            // An account name prefixed with this machine's name and a backslash is local. The
            // comparison is ordinal and case-sensitive.
            return accountName.StartsWith(System.Environment.MachineName + @"\");
        }

        private static IList<string> GetRequiredSPNs(bool runInDomainAccount, string serverName, string instanceName, 
                string instancePort, bool runInCluster)
        {
            // Returns an empty list unless the service runs under a domain account, since only
            // then are SPNs listed for it.
            List<string> requiredSPNs = new List<string>();
            if (runInDomainAccount)
            {
                if(runInCluster)
                {
                    // A clustered instance also gets a port-less SPN on the server name.
                    string requiredSPN = "MSSQLSvc/" + serverName;
                    requiredSPNs.Add(requiredSPN);
                }

                // Empty entries are dropped and each port is trimmed. For example, "1433, 50000"
                // gives MSSQLSvc/host.domain:1433 and MSSQLSvc/host.domain:50000, and an empty
                // port string adds nothing.
                string[] instancePorts = instancePort.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(string port in instancePorts)
                {
                    string requiredSPN = "MSSQLSvc/" + serverName + ":" + port.Trim();
                    requiredSPNs.Add(requiredSPN);
                }
            }

            return requiredSPNs;
        }

        /// <summary>
        /// Initializes members of the SqlInstance class.
        /// </summary>
        private void Initialize()
        {
            // Catch all exceptions here.
            try
            {
                // The context connection runs inside the calling session, so it works only while
                // the code is invoked from within SQL Server.
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    conn.Open();
                    SqlTrace.Trace(conn, "Initializing SqlInstance...");

                    // Get intergrity check enable or not.
                    string query = string.Format(@"SELECT CONVERT(VARCHAR, DECRYPTBYPASSPHRASE(DB_NAME(), CONVERT(VARBINARY(8000), value, 2))) FROM sys.extended_properties WHERE name = '{0}'",
                        "IntegrityCheckEnabled");
                    // The extended property holds a hex string. It is converted to varbinary and
                    // decrypted with the current database name as the passphrase, and the result
                    // is expected to read "True" or "False".
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn, query))
                    {
                        try
                        {
                            // A null result, meaning no such property, leaves the flag false. A
                            // NULL value comes back as DBNull, so "as string" yields null,
                            // bool.Parse throws and the catch below applies.
                            object executeRet = cmd.ExecuteScalar();
                            if (executeRet != null)
                            {
                                m_integrityCheckEnabled = bool.Parse(executeRet as string);
                            }
                        }
                        catch (Exception e)
                        {
                            // Just to mark couldn't retrieve this or not.
                            SqlTrace.Trace(conn, "Failed to check if IC is enabled or not. {0}", e.Message);
                            // Any failure to read or parse the flag is treated as enabled.
                            m_integrityCheckEnabled = true;
                        }
                    }
                    SqlTrace.Trace(conn, "IntegrityCheckEnabled: {0}", m_integrityCheckEnabled);

                    // Get service account name.
                    WindowsIdentity serviceIdentity = WindowsIdentity.GetCurrent();
                    // The name must be resolved first because the SID and the domain SID below are
                    // both looked up from it. For system accounts it is the computer account name,
                    // not the process identity.
                    string serviceAccountName = GetServiceAccountName(serviceIdentity);
                    m_serviceAccountName = serviceAccountName;
                    SqlTrace.Trace(conn, "serviceAccountDomainName: {0}", m_serviceAccountName);

                    // Get service account Sid.
                    m_serviceAccountSid = GetServiceAccountSid(serviceAccountName);
                    // Logs the SID bytes as dash-separated hex pairs.
                    SqlTrace.Trace(conn, "m_serviceAccountSid: {0}", BitConverter.ToString(m_serviceAccountSid));

                    // Get service account domain Sid.
                    SecurityIdentifier serviceAccountDomainSid = GetServiceAccountDomainSid(serviceAccountName);
                    SqlTrace.Trace(conn, "serviceAccountDomainSid: {0}", serviceAccountDomainSid == null ? "null" : serviceAccountDomainSid.Value);
                    // The domain SID field is filled only when the account has an account domain,
                    // and stays null otherwise.
                    if (serviceAccountDomainSid != null)
                    {
                        m_serviceAccountDomainSid = new byte[serviceAccountDomainSid.BinaryLength];
                        serviceAccountDomainSid.GetBinaryForm(m_serviceAccountDomainSid, 0);
                    }
                    
                    // Classification uses the process identity, not the computer-account name
                    // resolved above. A local account is detected by its MACHINE\ prefix.
                    bool runInSystemAccount = IsSystemAccount(serviceIdentity);
                    string runInAccountName = serviceIdentity.Name;

                    StringBuilder command = new StringBuilder();
                    // One SELECT assigns all five server facts to output parameters, so a single
                    // round trip fills them.
                    command.AppendLine(@"SELECT @isClustered = CAST(SERVERPROPERTY('IsClustered') AS bit),");
                    command.AppendLine(@"@machineName = CAST(SERVERPROPERTY('MachineName') AS nvarchar),");
                    // A default instance has a NULL InstanceName, which ISNULL turns into an empty
                    // string.
                    command.AppendLine(@"@instanceName = CAST(ISNULL(SERVERPROPERTY('InstanceName'), '') AS nvarchar),");
                    command.AppendLine(@"@serviceName = @@SERVICENAME,");
                    command.AppendLine(@"@serverVersion = CAST(SERVERPROPERTY('ProductVersion') AS nvarchar)");

                    string query2 = command.ToString();
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn, query2))
                    {
                        // Output parameters need an explicit direction, and NVarChar outputs need
                        // a Size. Here it is 128 characters.
                        cmd.Parameters.Add(new SqlParameter("@isClustered", System.Data.SqlDbType.Bit) { Direction = System.Data.ParameterDirection.Output });
                        cmd.Parameters.Add(new SqlParameter("@machineName", System.Data.SqlDbType.NVarChar) { Direction = System.Data.ParameterDirection.Output, Size = 128 });
                        cmd.Parameters.Add(new SqlParameter("@instanceName", System.Data.SqlDbType.NVarChar) { Direction = System.Data.ParameterDirection.Output, Size = 128 });
                        cmd.Parameters.Add(new SqlParameter("@serviceName", System.Data.SqlDbType.NVarChar) { Direction = System.Data.ParameterDirection.Output, Size = 128 });
                        cmd.Parameters.Add(new SqlParameter("@serverVersion", System.Data.SqlDbType.NVarChar) { Direction = System.Data.ParameterDirection.Output, Size = 128 });
                        cmd.ExecuteNonQuery();

                        // Output values are read only after ExecuteNonQuery has completed.
                        bool runInCluster = (bool)cmd.Parameters["@isClustered"].Value;
                        string serverName = (string)cmd.Parameters["@machineName"].Value;
                        string instanceName = (string)cmd.Parameters["@instanceName"].Value;
                        string serviceName = (string)cmd.Parameters["@serviceName"].Value;
                        string serverVersion = (string)cmd.Parameters["@serverVersion"].Value;

                        SqlTrace.Trace(conn, "runInCluster: {0}", runInCluster);
                        SqlTrace.Trace(conn, "machineName: {0}", serverName);
                        SqlTrace.Trace(conn, "instanceName: {0}", instanceName);
                        SqlTrace.Trace(conn, "serviceName: {0}", serviceName);
                        SqlTrace.Trace(conn, "serverVersion: {0}", serverVersion);

                        // DNS resolves the NetBIOS machine name to its fully qualified host name,
                        // which is the host part of every SPN.
                        string machineFqdnName = Dns.GetHostEntry(serverName).HostName;

                        SqlTrace.Trace(conn, "machineFqdnName: {0}", machineFqdnName);

                        // Get the listen port for this instance.
                        string listenPort = GetListenPort(serverVersion, serviceName);

                        SqlTrace.Trace(conn, "listenPort: {0}", listenPort);

                        // Only an account that is neither a built-in system account nor local to
                        // this machine counts as a domain account. No SPNs are produced otherwise.
                        bool runInDomainAccount = !runInSystemAccount && !IsLocalAccount(runInAccountName);
                        SqlTrace.Trace(conn, "runInDomainAccount: {0}", runInDomainAccount);

                        // With four SPN rules combined, a non-clustered domain-account instance on
                        // port 1433 gets the single entry MSSQLSvc/host.domain:1433.
                        m_requiredSPNs = GetRequiredSPNs(runInDomainAccount, machineFqdnName, instanceName, listenPort, runInCluster);

                        {
                            // Copied into an array so string.Join can format the list for the
                            // trace.
                            string[] spns = new string[m_requiredSPNs.Count];
                            m_requiredSPNs.CopyTo(spns, 0);
                            SqlTrace.Trace(conn, "requiredSPNs: {0}", string.Join(", ", spns));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends initialization at that point: fields set earlier keep their
                // values and later ones stay at their defaults. A fresh context connection is
                // created so the message can still be traced.
                using (SqlConnection conn = new SqlConnection("context connection=true"))
                {
                    SqlTrace.Trace(conn, "Error occurred in initializing SqlInstance: {0}", ex.Message);
                }
            }
        }
    }
}
