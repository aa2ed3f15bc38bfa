/*
 * Collects the computers tied to one user and puts them in a shared queue that another thread
 * reads. Run first binds the user entry to get its DN and managedObjects list, then adds each
 * listed DN that resolves to a computer in the current forest. After that it searches the current
 * forest and every trusted forest in parallel for computers whose altSecurityIdentities name the
 * user as manager. A GUID list shared by both phases, locked in the parallel phase, makes sure
 * each computer is queued only once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Threading.Tasks;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    /// Thread to load all the computers authorized to a user
    /// </summary>
    internal class LoadComputersThread : WorkerThread
    {
        /// <summary>
        /// Prefix of the altSecurityIdentities value whose remainder is the managing user's DN,
        /// read by ReadCrammedIdentity.
        /// </summary>
        private const string DEVICE_MANAGEDBY_ATTRIBUTE = "zalmevik.mobile.managedBy";
        /// <summary>
        /// Prefix that a computer's altSecurityIdentities value must start with to match the search
        /// filter.
        /// </summary>
        private const string DEVICE_DEVICETYPE_ATTRIBUTE = "zalmevik.mobile.deviceType";
        private readonly LoadComputersThreadData m_data;
        private readonly string m_userADsPath;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userADsPath">user's ADsPath</param>
        public LoadComputersThread(string userADsPath)
        {
            m_userADsPath = userADsPath;
            m_data = new LoadComputersThreadData();
        }

        public LoadComputersThreadData Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// 1000 * 10000 = 10,000,000 ticks, which is one second at 100 ns per tick.
        /// </summary>
        protected const int NOTIFY_TIME_TICKS = 1000 * 10000;

        public override string Name
        {
            get { return "Loading managed computers"; }
        }

        /// <summary>
        /// Thread function to load all computers which managed by the user
        /// </summary>
        public override void Run()
        {
            try
            {
                FireStatusCallback();
                string userDN;
                var addedDeviceGuid = new List<Guid>();
                Log.Verbose("Loading managed computers of user: {0}", m_userADsPath);
                var deviceDns = new List<string>();
                using (DirectoryEntry user = ADHelper.GetDirectoryEntryFromSpecifiedDC(m_userADsPath))
                {
                    if (user == null)
                        throw new ApplicationException(string.Format(Resources.ERROR_USER_NOTFOUND, m_userADsPath));
                    // Later compared, ignoring case, with the managedBy DN found on each computer.
                    userDN = (string)user.Properties["distinguishedName"].Value;
                    foreach (string id in user.Properties["managedObjects"])
                    {
                        deviceDns.Add(id);
                    }
                }

                var retrieveAttributes = new[] { AttributeType.AltSecurityIdentities, AttributeType.ObjectClass };
                // The filter keeps computer objects that have a device-type entry. The manager is
                // read afterwards from a separate managedBy entry in the same multi-valued
                // attribute, so a match here does not yet mean the computer belongs to this user.
                SearchFilter filter =
                    SearchFilter.And(
                        SearchFilter.Present(AttributeType.AltSecurityIdentities),
                        SearchFilter.StartsWith(AttributeType.AltSecurityIdentities,
                            DEVICE_DEVICETYPE_ATTRIBUTE),
                        SearchFilter.IsClass(ClassType.Computer));
                var currentForest = ADForest.CreateInstance();
                currentForest.Connect();
                
                // Select is deferred, so TargetForest is only read while Parallel.ForEach
                // enumerates. A forest that fails to connect becomes null and is skipped in the
                // loop body.
                var trustedForests = currentForest.TrustRelations.Select(f =>
                {
                    ADForest adForest = null;
                    try
                    {
                        adForest = f.TargetForest;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error connect to trust forest", e);
                    }
                    return adForest;
                }); 

                //retrieve devices info first
                foreach (var dn in deviceDns)
                {
                    
                    using (DirectoryObject computer = currentForest.GetDirectoryObject(DistinguishedName.Get(dn)))
                    {
                        // Entries in managedObjects that are not computers, or that repeat a GUID
                        // already added, are skipped. This loop runs before the parallel phase, so
                        // it needs no lock.
                        if (null != computer && computer.ClassType == ClassType.Computer && !addedDeviceGuid.Contains(computer.ObjectGuid))
                        {
                            m_data.Add(new Computer(computer));
                            addedDeviceGuid.Add(computer.ObjectGuid);
                        }
                    }
                    FireStatusCallback(1000);
                }

                // The current forest is placed first in the sequence, so it is searched and then
                // disposed along with the trusted forests.
                Parallel.ForEach(Enumerable.Repeat(currentForest, 1).Concat(trustedForests), // include currentForest
                    forest =>
                    {
                        if(forest == null)
                            return;
                        try
                        {
                            ICollection<DirectoryObject> managedComputers =
                                forest.Find(filter, retrieveAttributes);
                            {
                                foreach (DirectoryObject computer in managedComputers)
                                {
                                    //parse deviceGuids
                                    string managedUserDn = ReadCrammedIdentity(computer, DEVICE_MANAGEDBY_ATTRIBUTE);
                                    // The lock makes the Contains check and the Add one step
                                    // across parallel forests, so a computer found in two forests,
                                    // or already added from managedObjects, is queued only once.
                                    lock (addedDeviceGuid)
                                    {
                                        if (!string.IsNullOrEmpty(managedUserDn) && managedUserDn.Equals(userDN, StringComparison.OrdinalIgnoreCase)
                                            && !addedDeviceGuid.Contains(computer.ObjectGuid))
                                        {
                                            m_data.Add(new Computer(computer));
                                            addedDeviceGuid.Add(computer.ObjectGuid);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in one forest is logged and swallowed, so the other
                            // forests still contribute; only errors outside the parallel loop
                            // reach the outer catch and are rethrown.
                            Log.Error("Error load computers from forest", e);
                        }
                        finally
                        {
                            forest.Dispose();
                        }
                    }
                );

                FireStatusCallback();
            }
            catch (Exception e)
            {
                Log.Error("Error load computers which manage by the user", e);
                throw;
            }
        }

        /// <summary>
        /// Read cramped string and return the identity
        /// </summary>
        /// <param name="adComputer"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string ReadCrammedIdentity(DirectoryObject adComputer, string prefix)
        {
            string managed = null;
            // Returns null when the attribute is missing or no value starts with prefix followed
            // by ":". For "zalmevik.mobile.managedBy: CN=User1,DC=corp" the result is
            // "CN=User1,DC=corp".
            if (adComputer.Properties.ContainsKey(AttributeType.AltSecurityIdentities))
            {
                string[] alias = (string[])adComputer.Properties[AttributeType.AltSecurityIdentities];
                if (alias != null)
                {
                    foreach (string s in alias)
                    {
                        if (s.StartsWith(prefix + ":"))
                        {
                            // Replace removes every occurrence of the prefix in the value, not
                            // only the leading one, and Trim drops the space after the colon.
                            managed = s.Replace(prefix + ":", string.Empty).Trim();
                            break;
                        }
                    }
                }
            }
            return managed;
        }
    }
}
