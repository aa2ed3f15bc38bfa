using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Helpers that decide which audit store, and which of its databases, receive events from the
    /// audit server running this code.
    /// </summary>
    public class AuditTrailEventUtil
    {
        private const string SITE_REGISTRY_KEY_PATH = @"SYSTEM\CurrentControlSet\Services\Netlogon\Parameters";
        private const char SEPARATOR = '@';

        /// <summary>
        /// Gets the site name and forest name of the machine that this method is executed. Bug#47830
        /// </summary>
        /// <param name="site">site name</param>
        /// <param name="forest">forest name. If there is no forest, empty string is returned</param>
        /// <exception cref="Exception">Exception is thrown if any error occurs when getting the information</exception>
        public static void GetAuditServerSite(out string site, out string forest)
        {
            // Both outputs start empty, so the registry fallback leaves forest empty.
            site = string.Empty;
            forest = string.Empty;

            // Try to get the site and forest name from AuditServer table first. This makes sure that audit events
            // are distributed strictly depending on database subnet site configuration.  If the info is not available,
            // get it from the registry.
            try
            {
                SiteInformationGet.Output sio = StoredProcedure<SiteInformationGet, SiteInformationGet.Input, SiteInformationGet.Output, SiteInformationGet.Variables>.ExecuteNonQuery("context connection=true", new SiteInformationGet.Input());
                // Only a single stored site row is used; zero or several rows fall through to the
                // registry.
                if (sio.Count == 1)
                {
                    string[] parts = sio.SiteAndForest.Split(SEPARATOR);
                    if (parts.Length == 2) // SiteName@ForestName, ForestName can be empty if there is no forest
                    {
                        site = parts[0];
                        forest = parts[1];
                        return;
                    }
                    else if (parts.Length == 1) // SiteName will not be empty, we always get parts[0]
                    {
                        site = parts[0];
                        forest = string.Empty;
                        return;
                    }
                }
            }
            catch (SqlException ex)
            {
                // Any failure while reading the database aborts the method, so the registry is
                // read only when the database returned nothing usable, never as a recovery from an
                // error.
                throw new Exception(string.Format("Cannot get site information from Audit Server database: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get site information: {0}", ex.Message));
            }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SITE_REGISTRY_KEY_PATH))
                {
                    // A missing DynamicSiteName value gives an empty site, which the store
                    // matching treats as matching the first store-type entry.
                    site = (string)(key.GetValue("DynamicSiteName") ?? String.Empty);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get site information from registry: {0}", ex.Message));
            }
        }

        // Bug#59193
        public static int GetAssociatedAuditStoreDatabase()
        {
            // 0 is returned when no listed store has the associated id, and the caller reads 0 as
            // no audit store.
            int databaseId = 0;
            try
            {
                System.Collections.Generic.IEnumerable<AuditStoreListV3.Output> sl = StoredProcedure<AuditStoreListV3, AuditStoreListV3.Input, AuditStoreListV3.Output, AuditStoreListV3.Variables>.Execute("context connection=true", new AuditStoreListV3.Input());

                int id = GetAssociatedAuditStore();
                foreach (AuditStoreListV3.Output storeInfo in sl)
                {
                    if (storeInfo.Id == id)
                    {
                        databaseId = storeInfo.ActiveDatabaseId;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get active store database ID for audit server: {0}", ex.Message));
            }
            return databaseId;
        }

        /// <summary>
        /// Gets the ID of the active Audit Store database that the audit server that calls this proc is associated with.
        /// There are effectively 2 passes: One to find a store based on subnet and one to find a compatible
        /// site-based store, falling back to a default store.
        /// </summary>
        /// <returns>the ID of the Audit Store database that the Audit Server is associated with</returns>
        public static int GetAssociatedAuditStore()
        {
            // bestMatchSubnetSize holds the prefix length of the best subnet so far, so the
            // longest prefix wins: a /24 match beats a /16 match.
            int bestMatchSubnetSize = 0;
            int bestMatchStoreId = 0;
            bool match = false;

            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(string.Empty);
                System.Collections.Generic.IEnumerable<AuditStoreSiteGetAll.Output> aasl = StoredProcedure<AuditStoreSiteGetAll, AuditStoreSiteGetAll.Input, AuditStoreSiteGetAll.Output, AuditStoreSiteGetAll.Variables>.Execute("context connection=true", new AuditStoreSiteGetAll.Input());

                // First pass - find a store based on the subnet this server is on
                foreach (IPAddress address in addresses)
                {
                    // Only IPv4 addresses are compared, because Subnet handles only 32-bit
                    // addresses.
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        foreach (AuditStoreSiteGetAll.Output si in aasl)
                        {
                            // The loop stops at the first entry that is not a subnet, so it
                            // depends on AuditStoreSiteGetAll listing subnet entries first.
                            if ((Zalmevik.DirectAudit.GatewayDatabase.Tables.SiteTableMapping.SiteType)(si.Type) != Zalmevik.DirectAudit.GatewayDatabase.Tables.SiteTableMapping.SiteType.IpSubnets)
                            {
                                break;
                            }

                            Subnet subnet = new Subnet(si.Name);
                            // A /0 subnet returns 0 from Contains and so can never beat the
                            // initial size of 0.
                            int subnetSize = subnet.Contains(address);
                            if (subnetSize > bestMatchSubnetSize)
                            {
                                bestMatchSubnetSize = subnetSize;
                                bestMatchStoreId = si.AuditStoreId;
                                match = true;
                            }
                        }
                    }
                }

                // Second pass - find a store based on the site this server is on
                // Because the site matching algorithm is different than the selection algorithm for the audit server 
                // and from stored procedures to admin client executables, an audit may not be saved to the same store 
                // that it was sent to and that the administrator is viewing.  In order to compensate, we do best matching by site:
                //  1) a store whose siteFilter is an exact match of the site of this machine
                // If we can't find an exact match near this site, we turn to finding the first store that would be returned by an administrator.
                //  2) a store whose siteFilter given matches everything - usually the administrator default forest and site
                //  3) a store whose siteFilter leaves the forest empty - matching the administration default forest but not default site
                //  4) a store whose siteFilter leaves the site empty - matching the administration default site but not the default forest
                if (!match)
                {
                    // The site pass runs only when no subnet matched; a subnet match always takes
                    // priority over site and forest.
                    string site, forest;
                    GetAuditServerSite(out site, out forest);

                    foreach (AuditStoreSiteGetAll.Output si in aasl)
                    {
                        if ((Zalmevik.DirectAudit.GatewayDatabase.Tables.SiteTableMapping.SiteType)(si.Type) != Zalmevik.DirectAudit.GatewayDatabase.Tables.SiteTableMapping.SiteType.Store)
                        {
                            continue;
                        }

                        // With an empty site the first store-type entry is chosen, whatever its
                        // filter says.
                        if (string.IsNullOrEmpty(site)) // No site? - the closest match is the first store found 
                        {
                            bestMatchStoreId = si.AuditStoreId;
                            match = true;
                            break;
                        }

                        string[] parts = si.Name.Split(SEPARATOR);
                        // Site names and forest names cannot contain '@'
                        if (parts.Length > 2)
                        {
                            continue;
                        }
                        // A filter with an empty site part accepts any site; a non-empty one must
                        // equal this server's site, ignoring case.
                        if (!string.IsNullOrEmpty(parts[0]) && !parts[0].Equals(site, StringComparison.OrdinalIgnoreCase))
                        {
                            continue; // Site names must match if the store filter specifies a site
                        }

                        // At this point, the site name either matched or was empty
                        if (string.IsNullOrEmpty(forest)) // no forest? - the closest match is the first store found without a forest
                        {
                            // A filter with no '@' splits into one part and is treated as having
                            // no forest.
                            if (parts.Length < 2 || string.IsNullOrEmpty(parts[1]))
                            {
                                bestMatchStoreId = si.AuditStoreId;
                                match = true;
                                break;
                            }

                            // we didn't match yet, so the first (but worst match) was for the default site and not the default forest.
                            // record that but keep looking for an exact site/forest match
                            if (!match)
                            {
                                // A filter with a forest is taken only as a fallback when this
                                // server has no forest; a later filter without a forest replaces
                                // it.
                                bestMatchStoreId = si.AuditStoreId;
                                match = true;
                            }
                            continue;
                        }

                        // forest was not empty
                        if (parts.Length < 2 || string.IsNullOrEmpty(parts[1])) // store filter forest can be empty - match anything
                        {
                            // Filters with an empty forest are a fallback only, and the first one
                            // found is kept, so the listing order decides between them.
                            if (!match) // don't overwrite a better match 
                            {
                                bestMatchStoreId = si.AuditStoreId;
                                match = true;
                            }
                            continue; // no point in checking
                        }

                        // At this point the site matched (or both where empty) and the forest is not empty on both.
                        if (parts[1].Equals(forest, StringComparison.OrdinalIgnoreCase))
                        {
                            // exact site and forest match
                            bestMatchStoreId = si.AuditStoreId;
                            match = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Cannot get active store ID for audit server: {0}", ex.Message));
            }
            return bestMatchStoreId;
        }

        /// <summary>
        /// IPv4 network in "a.b.c.d/n" form, with the address and mask held as 32-bit values in a
        /// long.
        /// </summary>
        private class Subnet
        {
            private IPAddress m_networkIp;
            private long m_network;
            private int m_bitsMasked;
            private long m_mask;

            public static long GetIp(IPAddress address)
            {
                if (address.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new ArgumentException(string.Format("IP address of type {0} is not supported", address.AddressFamily));
                }
                long ip = 0;
                foreach (byte addressByte in address.GetAddressBytes())
                {
                    // Bug#18027 - SQL on x64 is little endian, .NET IPAddress is big endian, so ordering is backwards.
                    ip = (ip << 8) | addressByte;
                }
                return ip;
            }

            public Subnet(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentException("Subnet string may not be null or empty", "name");
                }

                try
                {
                    string[] parts = name.Split('/');
                    if (parts.Length != 2)
                    {
                        throw new ArgumentException(string.Empty);
                    }

                    IPAddress networkIp = IPAddress.Parse(parts[0]);
                    int bitsMasked = int.Parse(parts[1]);
                    if (bitsMasked < 0 || bitsMasked > 32)
                    {
                        throw new ArgumentException("Bits masked out of range", "bitsMasked");
                    }

                    m_networkIp = networkIp;
                    m_bitsMasked = bitsMasked;
                    m_mask = 0;
                    // Each pass shifts in one more high bit, so /24 gives 0xFFFFFF00 and /0 leaves
                    // the mask at 0.
                    for (int i = 0; i < m_bitsMasked; ++i)
                    {
                        m_mask >>= 1;
                        m_mask |= 0x80000000;
                    }

                    m_network = GetIp(networkIp) & m_mask;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Badly formed subnet.  Expected {0} to be in form nn.nn.nn.nn/m {1}", name, ex.Message));
                }
            }

            public int Contains(IPAddress address)
            {
                if ((GetIp(address) & m_mask) == m_network)
                {
                    // The prefix length is returned so callers can prefer the narrowest subnet
                    // that matches.
                    return m_bitsMasked;
                }

                return 0;
            }
        }
    }

    /// <summary>
    /// Stored procedure that writes one audit trail event to the active database of the associated
    /// store, and spools the event locally when that fails.
    /// </summary>
    public class AuditTrailEventAdd : GatewayStoredProcedure<AuditTrailEventAdd, AuditTrailEventAdd.Input, AuditTrailEventAdd.Output, AuditTrailEventAdd.Variables>
    {
        /// <summary>
        /// Negative status codes are failures except -6, which means the event was spooled; -2 is
        /// the only failure that is not spooled.
        /// </summary>
        const int status_Success = 0;
        const int status_UndefinedEvent = -1;
        const int status_ParametersMismatch = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoAuditStore = -4;
        const int status_DatabaseNotAvailable = -5;
        const int status_EventSpooled = -6;

        public struct Input
        {
            [InputMapping(0)]
            public DateTime EventTime;
            [InputMapping(1)]
            public String Machine;
            [InputMapping(2)]
            public String Username;
            [InputMapping(3)]
            public Byte[] UserSid;
            [InputMapping(4)]
            public Guid SessionID;
            [InputMapping(5)]
            public String Product;
            [InputMapping(6)]
            public String Category;
            [InputMapping(7)]
            public Int32 EventID;
            [InputMapping(8)]
            public String ParameterString;
            [InputMapping(9)]
            public String ProcessSessionId;

            public Input(DateTime eventTime, String machine, String username, Byte[] userSid, Guid sessionID, String product, String category, int eventID, String parameterString, String processSessionId)
            {
                this.Product = product;
                this.Category = category;
                this.EventTime = eventTime;
                this.Machine = machine;
                this.Username = username;
                this.UserSid = userSid;
                this.SessionID = sessionID;
                this.EventID = eventID;
                this.ParameterString = parameterString;
                this.ProcessSessionId = processSessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Output indices follow the ten event inputs: 10 is status and 11 is count.
            /// </summary>
            [OutputMapping(10, SqlDbType.Int)]
            public int Status;
            [OutputMapping(11, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            EventTime,
            [Variable(Direction.Input)]
            Machine,
            [Variable(Direction.Input)]
            Username,
            [Variable(Direction.Input)]
            UserSid,
            [Variable(Direction.Input)]
            SessionID,
            [Variable(Direction.Input)]
            Product,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Input)]
            ParameterString,
            [Variable(Direction.Input)]
            ProcessSessionId,
            [Variable(Direction.Output)]
            Status,
            [Variable(Direction.Output)]
            Count,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, DateTime eventTime, String machine, String username, [SqlFacet(IsFixedLength = true, MaxSize = 85, IsNullable = true)] Byte[] userSid, [SqlFacet(IsNullable = true)] Guid sessionID, string product, String category, Int32 eventID, String parameterString, String processSessionId, out int status, out int count)
        {
            CheckVersion(clientVersion);

            status = status_Success; //Success defined as 0.  Change to the appropriate status (enumerated above)
            count = 0;

            //Identify the database for the target audit store
            int databaseId = AuditTrailEventUtil.GetAssociatedAuditStoreDatabase(); // Bug#59193

            // With no store database found the forward is skipped and the event goes straight to
            // the spool.
            if (0 == databaseId)
            {
                status = status_NoAuditStore;
            }

            try
            {
                if (status == status_Success)
                {
                    String connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                    const string AuditTrailEventAddProcedure = "AuditTrailEventAdd";

                    using (SqlConnection connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        using (SqlCommand auditCommand = CreateCommand(connection, AuditTrailEventAddProcedure, true))
                        {
                            auditCommand.Parameters.Add(new SqlParameter("@EventTime", eventTime));
                            auditCommand.Parameters.Add(new SqlParameter("@Machine", machine));
                            auditCommand.Parameters.Add(new SqlParameter("@Username", username));
                            auditCommand.Parameters.Add(new SqlParameter("@UserSid", (Object)userSid ?? DBNull.Value));
                            auditCommand.Parameters.Add(new SqlParameter("@SessionID", sessionID));
                            auditCommand.Parameters.Add(new SqlParameter("@Product", product));
                            auditCommand.Parameters.Add(new SqlParameter("@Category", category));
                            auditCommand.Parameters.Add(new SqlParameter("@EventID", eventID));
                            auditCommand.Parameters.Add(new SqlParameter("@ProcessSessionId", (Object)processSessionId ?? DBNull.Value));
                            auditCommand.Parameters.Add(new SqlParameter("@ParameterString", parameterString));
                            SqlParameter param = new SqlParameter("@Status", SqlDbType.Int);
                            param.Direction = ParameterDirection.Output;
                            auditCommand.Parameters.Add(param);
                            param = new SqlParameter("@Count", SqlDbType.Int);
                            param.Direction = ParameterDirection.Output;
                            auditCommand.Parameters.Add(param);

                            auditCommand.ExecuteNonQuery();

                            //Get outputs
                            SqlHelper.GetValue(auditCommand, Variables.Status, ref status);
                            // Status and count come from the store database's own
                            // AuditTrailEventAdd, so any nonzero status it returns, other than -2,
                            // also leads to spooling.
                            SqlHelper.GetValue(auditCommand, Variables.Count, ref count);
                        }
                    }
                }
            }
            catch (SqlException)
            {
                // Only SqlExceptions are turned into a status; other exceptions, such as a failed
                // connection string lookup, propagate and nothing is spooled.
                status = status_DatabaseNotAvailable;
            }

            // A parameter mismatch would fail the same way on a retry from the spool, so it is the
            // one failure that is not spooled.
            if (status != status_Success && status != status_ParametersMismatch)
            {
                string spoolQuery = Build("INSERT INTO ", typeof(AuditTrailSpoolEvents),
                    "(",
                        List(AuditTrailSpoolEvents.EventTime, AuditTrailSpoolEvents.Machine, AuditTrailSpoolEvents.Username,
                            AuditTrailSpoolEvents.UserSid, AuditTrailSpoolEvents.SessionID, AuditTrailSpoolEvents.Product, AuditTrailSpoolEvents.Category,
                            AuditTrailSpoolEvents.EventID, AuditTrailSpoolEvents.Parameters, AuditTrailSpoolEvents.ProcessSessionId),
                    ") VALUES (",
                        List(Variables.EventTime, Variables.Machine, Variables.Username, Variables.UserSid, Variables.SessionID, Variables.Product, Variables.Category, Variables.EventID, Variables.ParameterString, Variables.ProcessSessionId),
                    ")",
                    "SET", Variables.Count, "=@@ROWCOUNT");

                try
                {
                    using (SqlCommand spoolCommand = CreateCommand(spoolQuery))
                    {
                        spoolCommand.Parameters.Add(new SqlParameter("@EventTime", eventTime));
                        spoolCommand.Parameters.Add(new SqlParameter("@Machine", machine));
                        spoolCommand.Parameters.Add(new SqlParameter("@Username", username));
                        spoolCommand.Parameters.Add(new SqlParameter("@UserSid", (Object)userSid ?? DBNull.Value));
                        spoolCommand.Parameters.Add(new SqlParameter("@SessionID", sessionID));
                        spoolCommand.Parameters.Add(new SqlParameter("@Product", product));
                        spoolCommand.Parameters.Add(new SqlParameter("@Category", category));
                        spoolCommand.Parameters.Add(new SqlParameter("@EventID", eventID));
                        spoolCommand.Parameters.Add(new SqlParameter("@ParameterString", parameterString));
                        spoolCommand.Parameters.Add(new SqlParameter("@ProcessSessionId", (Object)processSessionId ?? DBNull.Value));
                        SqlParameter param = new SqlParameter("@Count", SqlDbType.Int);
                        param.Direction = ParameterDirection.Output;
                        spoolCommand.Parameters.Add(param);

                        // We need to send the rows back so the client can actually 
                        // execute the SQL statement and this command will write output
                        SqlContext.Pipe.ExecuteAndSend(spoolCommand);

                        // GetValue the count, make sure it is 1.
                        SqlHelper.GetValue(spoolCommand, Variables.Count, ref count);
                        // The event counts as spooled only when exactly one row was inserted;
                        // otherwise the earlier failure status stays.
                        if (count == 1)
                        {
                            status = status_EventSpooled;
                        }
                    }
                }
                catch (SqlException)
                {
                    // A failed spool insert overwrites the original failure status with -3.
                    status = status_SqlExceptionStatus;
                }
            }
        }
    }
}
