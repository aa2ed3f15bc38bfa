/*
 * Connects a cloud mobile-device service with on-premises Active Directory and ActiveSync servers.
 * It creates, enables, disables, moves, renames and deletes computer objects for enrolled devices,
 * issues and revokes their certificates, serves group policy for their OUs, and edits per-mailbox
 * ActiveSync allow lists through PowerShell cmdlets. Start registers repeating jobs on one
 * BackgroundJobManager and subscribes to AD user-change events, and Stop undoes both, so Start
 * comes first and Stop last. The user-change handler and the owner-check job share
 * m_changedDeviceOwners under m_deviceOwnerCacheLock. Certificate issuance and hold-lifting feed
 * expiry dates into the certificate-check job so it can run earlier.
 */
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using log4net;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using CrlReason = Zalmevik.Cloud.Core.ProxyLib.Certificate.CrlReason;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Core.GP;
using Zalmevik.Dravonex.Core.Interfaces;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Helpers.Quartz;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Dravonex.ServiceModel.Service;
using System.ServiceModel.Description;

namespace Zalmevik.Cloud.iOS.Proxy
{
    /// <summary>
    /// Holds the scheduler, the background job manager, the retry policy and the owner-change cache
    /// that the jobs and entry points below share. The constructor only wires the managers; no job
    /// runs until Start.
    /// </summary>
    public class iOSProxy
    {
        /// <summary>
        /// Set by the constructor and cleared by Stop. RescheduleCheckDeviceCertByCert reads it
        /// directly to look up the certificate-check trigger, so a call after Stop fails inside
        /// that method's catch and is only logged.
        /// </summary>
        private IScheduler m_scheduler = null;
        /// <summary>
        /// Instance logger under the name "iOSProxy"; static helpers reach the same logger through
        /// GetLogger because they cannot see this field.
        /// </summary>
        private readonly ILog m_logger = GetLogger();

        /// <summary>
        /// JOB_NAME names the manager's job set, and JOB_GROUP_NAME is the group most jobs are
        /// added under. StopJob and GetTrigger must pass the same group to find those jobs again.
        /// </summary>
        private const string JOB_NAME = "iOSServiceJobs";
        private const string JOB_GROUP_NAME = "iOSServiceJobs_group";
        /// <summary>
        /// Key of the certificate-check job: Start adds it, RescheduleCheckDeviceCert stops and
        /// re-adds it under this name, and RescheduleCheckDeviceCertByCert looks up its trigger by
        /// it.
        /// </summary>
        private const string CHECK_DEVICE_CERT_JOB = "checkDeviceCert";
        /// <summary>
        /// Compared with DirectoryServicesCOMException.ExtendedError when a rename fails, to report
        /// DeviceAttributeIsNotUnique instead of CannotRenameDevice.
        /// </summary>
        private const int ERROR_DS_OBJ_STRING_NAME_EXISTS = 8305;
        /// <summary>
        /// Compared with the COM ErrorCode when adding a new computer object; on a match, creation
        /// stops at once instead of trying another name suffix.
        /// </summary>
        private const int ERROR_DS_UNWILLING_TO_PERFORM = -2147016651;
        /// <summary>
        /// Key of the group-policy push job that ScheduleGpUpdate adds and stops as the GP mode and
        /// device count change.
        /// </summary>
        private const string GP_UPDATE_JOB_NAME = "gpUpdate";
        /// <summary>
        /// COM error code that GetErrorCode maps to CertAuthorityNotFound; every other exception
        /// maps to Failed.
        /// </summary>
        private const int RPC_SERVER_UNAVAILABLE = -2147023174;

        /// <summary>
        /// Owns every scheduled job. Stop disposes it and sets it to null.
        /// </summary>
        private BackgroundJobManager m_backgroundMgr = null;
        /// <summary>
        /// Gets this instance in the constructor; SyncDeviceState and PostSyncDeviceData forward
        /// their work to it.
        /// </summary>
        private readonly DeviceSyncManager m_deviceSyncManager;

        /// <summary>
        /// Attribute names whose change on an AD user marks that user as a changed device owner.
        /// Start loads it before subscribing to the change event, so UserChanged never sees it
        /// unset.
        /// </summary>
        private string[] m_userAttrGPUpdateTrigger;
        /// <summary>
        /// Interval of the GP update job as last applied, guarded by m_scheduleGpUpdateJobLock: -1
        /// means ScheduleGpUpdate has not run yet, 0 means no job exists, and a positive value is
        /// the job period in seconds.
        /// </summary>
        private int m_scheduledGpUpdateJobInterval = -1;
        private readonly object m_scheduleGpUpdateJobLock = new object();
        /// <summary>
        /// Distinguished names of users whose watched attributes changed since the last
        /// CheckDeviceOwners pass. A HashSet, so repeated changes to one user count once.
        /// UserChanged fills it and CheckDeviceOwners matches and empties it, both under
        /// m_deviceOwnerCacheLock.
        /// </summary>
        private HashSet<string> m_changedDeviceOwners = new HashSet<string>();
        private object m_deviceOwnerCacheLock = new object();

        /// <summary>
        /// Schema GUID that CheckContainerPermission accepts, together with Guid.Empty, as the
        /// ObjectType of an access rule granting rights on child computer objects.
        /// </summary>
        private static readonly Guid s_computerSchemaGuid = new Guid("bf967a86-0de6-11d0-a285-00aa003049e2");

        #region Retry_helper

        /// <summary>
        /// Settings for m_retryPolicy, which wraps each ActiveSync cmdlet step in
        /// ActOnActiveSyncDevice: RETRY_COUNT retries, with back-off bounded by the MIN, MAX and
        /// DELTA values in milliseconds.
        /// </summary>
        private const int RETRY_COUNT = 5;
        private const int MIN_BACKOFF = 0;
        private const int MAX_BACKOFF = 5000;
        private const int DELTA_BACKOFF = 500;

        /// <summary>
        /// Detection strategy that classes every exception as transient, so the retry policy
        /// retries on any exception type rather than on a chosen subset.
        /// </summary>
        private sealed class TransientErrorAllStrategy : ITransientErrorDetectionStrategy
        {
            public bool IsTransient(Exception ex)
            {
                return true;
            }
        }

        /// <summary>
        /// One policy instance shared by all ActiveSync calls in ActOnActiveSyncDevice.
        /// </summary>
        private readonly Zalmevik.Dravonex.Core.RetryPolicy m_retryPolicy = new Zalmevik.Dravonex.Core.RetryPolicy<TransientErrorAllStrategy>(
                RETRY_COUNT, TimeSpan.FromMilliseconds(MIN_BACKOFF), TimeSpan.FromMilliseconds(MAX_BACKOFF), TimeSpan.FromMilliseconds(DELTA_BACKOFF));

        #endregion

        /// <summary>
        /// Builds the background manager on the given scheduler under JOB_NAME and hands this
        /// instance to a new DeviceSyncManager. Nothing is scheduled until Start.
        /// </summary>
        public iOSProxy(IScheduler sched)
        {
            m_scheduler = sched;
            m_backgroundMgr = new BackgroundJobManager(m_scheduler, JOB_NAME, false);
            m_deviceSyncManager = new DeviceSyncManager(this);
        }

        /// <summary>
        /// Static, so static helpers such as GetCertificate and CheckAndGetEnrollmentGroup log
        /// under the same "iOSProxy" name as the instance.
        /// </summary>
        private static ILog GetLogger()
        {
            return LogManager.GetLogger("iOSProxy");
        }

        /// <summary>
        /// Adds a repeating job whose first run is staggered. For intervals under 10 seconds the
        /// first run waits one full interval; otherwise it waits a random delay from the shared
        /// Random instance between 10 and the interval. Example: interval 3600 starts after at
        /// least 10 s and at most about an hour, then repeats every 3600 s. The jobs added together
        /// in Start therefore do not all begin at the same moment.
        /// </summary>
        private void AddBackgroundJob(string jobName, int interval, BackgroundJobManager.TimedJobDelegate callback)
        {
            var rand = Zalmevik.Dravonex.Core.Random.Instance;
            // Example: interval 5 gives scheduleAfter 5, and the job first runs 5 s from now.
            int scheduleAfter = interval < 10 ? interval : rand.Next(10, interval);
            TimeSpan timespan = TimeSpan.FromSeconds(interval);
            DateTime jobstart = DateTime.UtcNow + TimeSpan.FromSeconds(scheduleAfter);
            m_backgroundMgr.AddInfiniteJob(jobName, timespan, jobstart, callback, JOB_GROUP_NAME);
        }

        /// <summary>
        /// Adds the five repeating jobs, loads the user attribute filter, subscribes to AD user
        /// changes and adds the environment-log job. The periods passed here are fixed TimeSpan
        /// values read from settings once. Only the GP update job is re-evaluated on each run, by
        /// ScheduleGpUpdate.
        /// </summary>
        public void Start()
        {
            // Schedule based on the proxysettings
            AddBackgroundJob("ScheduleGpUpdate", Settings.SettingsUpdateInterval, ScheduleGpUpdate);

            // Owner check, certificate check, device-state sync and ActiveSync statistics each run
            // on their own period. The certificate job is added under CHECK_DEVICE_CERT_JOB so
            // that it can later be stopped and re-added with an earlier start.
            AddBackgroundJob("checkDeviceOwners", iOSSettings.CheckDeviceOwnersInterval, CheckDeviceOwners);
            AddBackgroundJob(CHECK_DEVICE_CERT_JOB, iOSSettings.CheckDeviceCertInterval, CheckDeviceCert);
            AddBackgroundJob("syncDeviceState", iOSSettings.SyncDeviceState, SyncDeviceState);
            AddBackgroundJob("UpdateActiveSyncDevices", iOSSettings.ActiveSyncDeviceBatchUpdateInterval, UpdateActiveSyncDevices);

            // Loaded before the subscription on the next line, so an event arriving at once finds
            // the filter already set.
            m_userAttrGPUpdateTrigger = ADUserMonitorAttributeFilterHelper.GetMobileAttributeFilters();
            MessageHub.ADUserChanged += UserChanged;

            // Environment logging first runs 8 * 60 = 480 seconds after Start, then every
            // LogEnvironmentInfoInterval seconds. This call passes no group argument, unlike the
            // other jobs.
            m_backgroundMgr.AddInfiniteJob("EnvironmentInfo*Mobile",
                TimeSpan.FromSeconds(Settings.LogEnvironmentInfoInterval), DateTime.UtcNow.AddSeconds(8 * 60),
                EnvironmentLog);
        }

        /// <summary>
        /// Unsubscribes first so that no new owner changes arrive, then disposes the job manager
        /// that holds every scheduled job. A failure while disposing is logged, and the scheduler
        /// reference is cleared anyway.
        /// </summary>
        public void Stop()
        {
            m_logger.Debug("iOSProxy Stop");
            MessageHub.ADUserChanged -= UserChanged;

            // If previously scheduled, then cancel the job.
            try
            {
                // If Dispose throws, the null assignment below is skipped and m_backgroundMgr
                // keeps its old reference.
                m_backgroundMgr.Dispose();
                m_backgroundMgr = null;

                m_logger.Debug("Shut down Job Background Manager successfully.");
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Background Manager shut down : Exception : {0}", ex);
            }

            m_scheduler = null;
        }

        #region SyncDeviceState Services

        /// <summary>
        /// Periodic job that starts, stops or re-times the GP update job. It computes the wanted
        /// period (GpUpdateInterval only in Mobile GP mode with active MDM devices, else 0) and
        /// acts only when that differs from m_scheduledGpUpdateJobInterval. Example: the first run
        /// with mode Mobile, active devices and interval 3600 compares 3600 with -1, skips the stop
        /// because -1 is not positive, adds the job and stores 3600. When the devices go away, the
        /// next run computes 0, stops the job and stores 0. The lock keeps two runs from adding the
        /// job twice.
        /// </summary>
        private void ScheduleGpUpdate()
        {
            lock (m_scheduleGpUpdateJobLock)
            {
                bool isCdcMode = iOSSettings.GpMode == GpMode.Mobile.ToString() && iOSSettings.HasActiveMdmDevices;
                // The interval is re-read from settings on every run, so a changed setting
                // re-times the job on the next pass.
                int gpUpdateJobInterval = isCdcMode ? iOSSettings.GpUpdateInterval : 0;

                if (gpUpdateJobInterval != m_scheduledGpUpdateJobInterval)
                {
                    m_logger.DebugFormat("ScheduleGpUpdate: GpUpdateInterval={0}, GpMode={1}, Has Active MDM Devices = {2}",
                        iOSSettings.GpUpdateInterval, iOSSettings.GpMode, iOSSettings.HasActiveMdmDevices);

                    // Only a positive stored interval means a job exists to stop; -1 and 0 both
                    // mean nothing was added.
                    if (m_scheduledGpUpdateJobInterval > 0)
                    {
                        m_backgroundMgr.StopJob(GP_UPDATE_JOB_NAME, JOB_GROUP_NAME);
                        m_logger.DebugFormat("ScheduleGpUpdate: Group policy checking job is stopped.");
                    }

                    if (gpUpdateJobInterval > 0)
                    {
                        var rand = Zalmevik.Dravonex.Core.Random.Instance;
                        // Same staggering as AddBackgroundJob: a period under 10 s starts after
                        // one full period, otherwise after a random 10 s to one period.
                        int scheduleAfter = gpUpdateJobInterval < 10 ? gpUpdateJobInterval : rand.Next(10, gpUpdateJobInterval);
                        DateTime jobstart = DateTime.UtcNow + TimeSpan.FromSeconds(scheduleAfter);

                        m_backgroundMgr.AddInfiniteJob(GP_UPDATE_JOB_NAME, TimeSpan.FromSeconds(gpUpdateJobInterval), jobstart,
                            GroupPolicy.UpdateToCloud, JOB_GROUP_NAME);
                        m_logger.DebugFormat(
                            "ScheduleGpUpdate: Group policy checking job is (re)scheduled to run at {0} and repeat for every {1} seconds.",
                            jobstart, gpUpdateJobInterval);
                    }
                    else if (m_scheduledGpUpdateJobInterval == -1)
                    {
                        // Logged only on the first evaluation, when the stored value is still -1;
                        // later changes to 0 stay silent.
                        m_logger.DebugFormat("ScheduleGpUpdate: Group policy checking job is not scheduled. ");
                    }

                    // Stored last, so the next run compares against what was actually applied.
                    m_scheduledGpUpdateJobInterval = gpUpdateJobInterval;
                }
            }
        }

        /// <summary>
        /// Device-state sync job. It does nothing in Unknown or Office365 GP mode or when no MDM
        /// devices are active; otherwise it hands off to DeviceSyncManager.StartSyncDevices.
        /// </summary>
        private void SyncDeviceState()
        {
            string iosMode = iOSSettings.GpMode;

            // GpMode is compared as text against the enum names, so any mode string other than
            // these two goes on to the MDM check.
            if (iosMode == GpMode.Unknown.ToString())
            {
                m_logger.Debug("Skip SyncDeviceState because GpMode is unknown.");
                return;
            }

            if (iosMode == GpMode.Office365.ToString())
            {
                m_logger.Debug("Skip SyncDeviceState because GpMode is " + iosMode);
                return;
            }

            if (!iOSSettings.HasActiveMdmDevices)
            {
                m_logger.Debug("Skip SyncDeviceState because there is no active enrolled MDM devices.");
                return;
            }

            m_logger.Debug("SyncDeviceState because GpMode is " + iosMode);
            m_deviceSyncManager.StartSyncDevices();
        }

        /// <summary>
        /// Passes device data straight to DeviceSyncManager; no filtering happens here.
        /// </summary>
        public void PostSyncDeviceData(List<DeviceInfoBasic> devices)
        {
            m_deviceSyncManager.PostSyncDeviceData(devices);
        }

        /**
         * Sync device
         * @param device The device to sync
         */
        public void SyncDevice(DeviceInfoBasic device)
        {
            try
            {
                // Only the Inactive state disables. Every other state value, including unexpected
                // ones, leads to EnableDevice. A missing device object is logged inside those
                // methods and gives a false result that is ignored here. Thrown errors are logged
                // per device and do not leave SyncDevice.
                if (device.State == (int)DeviceInfo.DeviceState.Inactive)
                {
                    DisableDevice(device.DeviceId, device.Container);
                }
                else
                {
                    EnableDevice(device.DeviceId, device.Container);
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to sync device state for device({0}): {1}", device.DeviceId, ex);
            }
        }
        #endregion

        #region Group Policy services

        /// <summary>
        /// Pushes group policy for the OU that currently holds the device. When GetDeviceCurrentOU
        /// returns null (device missing or lookup failed), nothing is pushed and the method
        /// returns.
        /// </summary>
        public void GpUpdateForDevice(string deviceId, string container)
        {
            m_logger.Debug("GpUpdateForDevice: deviceId=" + deviceId);

            string deviceOu = GetDeviceCurrentOU(deviceId, container);
            if (deviceOu == null)
            {
                m_logger.Warn("Cannot determine OU for device. Use cached GP instead. deviceId=" + deviceId);
                return;
            }

            GroupPolicy.UpdateToCloud(deviceOu);
        }
        #endregion

        #region Monitor Services


        /// <summary>
        /// Runs on each AD user-change event. A user is recorded only when at least one changed
        /// attribute name matches the mobile attribute filter, ignoring case, and the entry carries
        /// a distinguishedName. The first DN value goes into m_changedDeviceOwners for the next
        /// CheckDeviceOwners pass. Example: changed attributes [Title] with filter [title, mail]
        /// match, and the user is recorded.
        /// </summary>
        private void UserChanged(object sender, AdUserChangedEventArgs e)
        {
            if (e.ChangedAttributes.Any(attr => m_userAttrGPUpdateTrigger.Contains(attr, StringComparer.OrdinalIgnoreCase))
                && e.Entry.Properties.ContainsKey("distinguishedName"))
            {
                // Locked because CheckDeviceOwners reads and clears the same set from a job
                // thread.
                lock (m_deviceOwnerCacheLock)
                {
                    m_changedDeviceOwners.Add(e.Entry.Properties["distinguishedName"].FirstOrDefault());
                }
            }
        }

        /// <summary>
        /// Generate AD ldap search filter for search users by their distinguishedName, maximum length is config in proxy.config with key LdapSearchFilterLengthLimit
        /// </summary>
        /// <param name="userDNs">user distinguishedName list</param>
        /// <returns>List of ldap filter expression</returns>
        private static IEnumerable<string> GenarateUserDNSearchFilter(List<string> userDNs)
        {
            // Lazily splits the DNs into as few LDAP filters as fit
            // Settings.LdapSearchFilterLengthLimit. Clauses build up in this buffer, and a full
            // filter is yielded when the next clause would push past the limit, plus once more
            // after the last DN. The 47 in the check is exactly the length of the outer
            // (&(objectCategory=Person)(objectClass=user)(|...)) wrapper; 21 is added to each raw
            // DN length for its (distinguishedName=...) clause. An empty list yields nothing.
            StringBuilder tempfilter = new StringBuilder();
            for (int i = 0; i < userDNs.Count; i++)
            {
                // Each DN is escaped before insertion, so special characters stay literal inside
                // the filter. Escaping can make a clause longer than the raw-length estimate used
                // in the check below.
                tempfilter.AppendFormat("(distinguishedName={0})", ADUtils.EscapeSearchFilterLiteral(userDNs[i]));

                // when tempfilter make up the full search filter structure, proxy will return expression in this tempfilter and clear it for next round expression generation
                if (i >= userDNs.Count - 1)
                {
                    // After the last DN the remaining clauses are always emitted. The buffer is
                    // never empty here, because a clause was just appended.
                    yield return String.Format("(&(objectCategory=Person)(objectClass=user)(|{0}))", tempfilter);
                }
                else
                {
                    // check the total length for refill tempfilter
                    var nextDNLength = userDNs[i + 1].Length + 21;
                    // Example: limit 200, buffer of 100 characters and a next DN of 40 give 100 +
                    // 61 + 47 = 208 > 200. The current filter is yielded, and the buffer restarts
                    // with the next DN.
                    if (tempfilter.Length + nextDNLength + 47 > Settings.LdapSearchFilterLengthLimit)
                    {
                        // return tempfilter for the expression
                        yield return String.Format("(&(objectCategory=Person)(objectClass=user)(|{0}))", tempfilter);

                        // clear tempfilter for next round expression generation
                        tempfilter.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Owner-change job, with the same skip rules as SyncDeviceState. It scans every active
        /// device object and keeps those whose managed-by DN is in m_changedDeviceOwners. It then
        /// empties the set, groups the matches by parent container and announces a GP update for
        /// each container. Example: one changed owner with devices in two OUs leads to two
        /// AnnounceUpdateToCloud calls, each listing that OU's devices.
        /// </summary>
        private void CheckDeviceOwners()
        {
            string iosMode = iOSSettings.GpMode;

            if (iosMode == GpMode.Unknown.ToString())
            {
                m_logger.Debug("Skip CheckDeviceOwners because GpMode is unknown.");
                return;
            }

            if (iosMode == GpMode.Office365.ToString())
            {
                m_logger.Debug("Skip CheckDeviceOwners because GpMode is " + iosMode);
                return;
            }

            if (!iOSSettings.HasActiveMdmDevices)
            {
                m_logger.Debug("Skip CheckDeviceOwners because there is no active enrolled MDM devices.");
                return;
            }

            try
            {
                m_logger.Debug("CheckDeviceOwners because GpMode is " + iosMode);

                List<Tuple<SearchResult, string>> listOfChangedDevices = new List<Tuple<SearchResult, string>>();
                // The lock is held across the whole directory scan and the Clear, so UserChanged
                // blocks until the set is emptied. Changes recorded after that wait go into the
                // emptied set and are handled on the next run. Owners whose devices are not found
                // are dropped by the Clear.
                lock (m_deviceOwnerCacheLock)
                {
                    foreach (SearchResult entry in DeviceObjects.FindAllActive())
                    {
                        // Devices with no managed-by value are skipped.
                        string managedBy = CrammedMobileAttributes.GetManagedBy(entry);
                        if (managedBy != null && m_changedDeviceOwners.Contains(managedBy))
                        {
                            listOfChangedDevices.Add(Tuple.Create(entry, managedBy));
                        }
                    }
                    m_changedDeviceOwners.Clear();
                }

                // Grouping keys on the parent DN of each device, so each container gets one
                // announcement listing all its changed devices. The owner DN kept in the tuple is
                // not used past this point.
                var devicesByContainer = listOfChangedDevices.Select(t => t.Item1)
                    .GroupBy(d => ADUtility.GetParentDN(d.Properties["distinguishedName"][0] as String))
                    .ToDictionary(p => p.Key, p => p.Select(entry => entry));

                foreach (var container in devicesByContainer.Keys)
                {
                    GroupPolicy.AnnounceUpdateToCloud(container, devicesByContainer[container]);
                }

                m_logger.DebugFormat("Announced changes for devices in {0} containers", devicesByContainer.Count);
            }
            catch (Exception ex)
            {
                // A failure during the scan leaves the owner set intact for the next run. Once the
                // Clear has run, a later failure does not restore it.
                m_logger.WarnFormat("Failed checking users of devices: {0}", ex);
            }
        }

        /// <summary>
        /// Tracks the soonest time the certificate job should run next. It starts at now plus
        /// CheckDeviceCertInterval seconds and only moves earlier: each certificate expiry before
        /// the current value replaces it and marks that a reschedule is needed. Example: interval
        /// 86400 s with certificates expiring in 30 h and 2 h gives a next check in 2 h and
        /// NeedReschedule true. A single expiry 30 h out leaves 24 h and false.
        /// </summary>
        private class CertificateExpireDateWalker
        {
            /// <summary>
            /// Local time, the same kind as X509Certificate2.NotAfter, with which it is compared.
            /// </summary>
            private DateTime m_expire = DateTime.Now.AddSeconds(iOSSettings.CheckDeviceCertInterval);
            private bool m_needReschedule = false;

            public void UpdateExpireDate(DateTime time)
            {
                if (time < m_expire)
                {
                    m_expire = time;
                    m_needReschedule = true;
                }
            }

            public DateTime NextCheckTime { get { return m_expire; } }

            public bool NeedReschedule { get { return m_needReschedule; } }
        }

        /// <summary>
        /// Loads one stored certificate. If it is already past NotAfter, the removal callback runs;
        /// an unexpired certificate instead reports its expiry to the walker. A missing or
        /// unreadable certificate (null from GetCertificate) does neither.
        /// </summary>
        private void RemoveExpiredCertificate(string certDisplayName, Tuple<string, string> storedCert, Action removeCert, CertificateExpireDateWalker checker)
        {
            var x509Cert = GetCertificate(certDisplayName, storedCert);
            if (x509Cert != null && x509Cert.NotAfter < DateTime.Now)
            {
                m_logger.DebugFormat("Certificate {0} expired", certDisplayName);
                removeCert();
            }
            else if (x509Cert != null && checker != null)
            {
                checker.UpdateExpireDate(x509Cert.NotAfter);
            }
        }

        /// <summary>
        /// Checks the user certificate and the machine certificate stored on one device. The
        /// writable entry is Lazy, so a directory write handle is opened only when a removal
        /// callback actually runs. Returns true only when a removal happened and was committed.
        /// Failures are logged and return false, so the caller moves on to the next device.
        /// </summary>
        private bool RemoveExpiredCertificate(SearchResult device, CertificateExpireDateWalker checker)
        {
            bool requireCommit = false;
            try
            {
                Lazy<DirectoryEntry> writableDevice = new Lazy<DirectoryEntry>(() => device.GetWriteableObject());
                RemoveExpiredCertificate("user cert", CrammedMobileAttributes.GetUserCertificate(device),
                    () => CrammedMobileAttributes.SetUserCertificate(writableDevice.Value, null, null), checker);
                RemoveExpiredCertificate("machine cert", CrammedMobileAttributes.GetMachineCertificate(device),
                    () => CrammedMobileAttributes.SetMachineCertificate(writableDevice.Value, null, null), checker);
                // IsValueCreated tells "nothing expired" apart from "expired, but no writable
                // entry came back"; only the second case is logged.
                if (writableDevice.IsValueCreated)
                {
                    if (writableDevice.Value != null)
                    {
                        writableDevice.Value.CommitChanges();
                        writableDevice.Value.Dispose();
                        requireCommit = true;
                    }
                    else
                    {
                        m_logger.WarnFormat(
                            "Failed to update certificate for {0} since AD object is not writable",
                            device.Path);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Failed checking certificates of devices {0}: {1}", device.Path, ex);
            }
            return requireCommit;
        }

        /// <summary>
        /// Scans every active device, removes expired certificates and collects each distinct
        /// parent container of a changed device. It then pushes GP per container with the flag set
        /// to true. Example: three changed devices in two OUs give two UpdateToCloud calls.
        /// </summary>
        private void CheckDeviceCert(CertificateExpireDateWalker checker)
        {
            try
            {
                List<string> devContainers = new List<string>();
                foreach (var entry in DeviceObjects.FindAllActive())
                {
                    if (RemoveExpiredCertificate(entry, checker))
                    {
                        // The DN is read through GetDirectoryEntry; its parent DN names the
                        // container to update.
                        var dn = ADUtility.GetParentDN((string)entry.GetDirectoryEntry().Properties["distinguishedName"].Value);
                        // The Contains check keeps containers unique, in order of first
                        // appearance.
                        if (!devContainers.Contains(dn))
                        {
                            devContainers.Add(dn);
                        }
                    }
                }

                foreach (var container in devContainers)
                {
                    GroupPolicy.UpdateToCloud(container, true);
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Failed checking certificates of devices: {0}", ex);
            }
        }

        /// <summary>
        /// Job entry point. It walks all devices with a fresh walker and, when some certificate
        /// expires before the next regular run, moves the job's start to that expiry.
        /// </summary>
        private void CheckDeviceCert()
        {
            m_logger.DebugFormat("CheckDeviceCert()");

            CertificateExpireDateWalker checker = new CertificateExpireDateWalker();
            CheckDeviceCert(checker);
            if (checker.NeedReschedule)
            {
                RescheduleCheckDeviceCert(checker.NextCheckTime);
            }
        }

        /// <summary>
        /// Imports the PFX with its plain password only to read the expiry. If the import fails,
        /// the job timing stays as it is.
        /// </summary>
        private void RescheduleCheckDeviceCertByCert(string base64cert, string password)
        {
            X509Certificate2 x509 = new X509Certificate2();
            try
            {
                x509.Import(Convert.FromBase64String(base64cert), password, X509KeyStorageFlags.PersistKeySet);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to import certifcate, CheckDeviceCert will not be rescheduled: {0}",
                    ex);
                return;
            }

            RescheduleCheckDeviceCertByCert(x509);
        }

        /// <summary>
        /// Moves the certificate job earlier when this certificate expires before the job's next
        /// fire time. With no trigger or no next fire time, it reschedules to NotAfter
        /// unconditionally. Example: next fire in 12 h and a certificate expiring in 3 h
        /// reschedules to 3 h; an expiry in 20 h leaves the job alone. Errors, including use after
        /// Stop, are logged by message only.
        /// </summary>
        private void RescheduleCheckDeviceCertByCert(X509Certificate2 cert)
        {
            try
            {
                var t = m_scheduler.GetTrigger(new TriggerKey(CHECK_DEVICE_CERT_JOB, JOB_GROUP_NAME));
                if (t != null && t.GetNextFireTimeUtc().HasValue)
                {
                    // The local NotAfter is turned into UTC so it compares with the trigger's UTC
                    // fire time.
                    DateTimeOffset nextDate = cert.NotAfter.ToUniversalTime();
                    var nextFireTime = t.GetNextFireTimeUtc();
                    // Equal times also return; only a strictly earlier expiry moves the job.
                    if (!(nextDate < nextFireTime))
                    {
                        return;
                    }
                }

                RescheduleCheckDeviceCert(cert.NotAfter);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to reschedule CheckDeviceCert, due to {0}", ex.Message);
            }
        }

        /// <summary>
        /// Stop-then-add replaces the trigger. The job first fires at nextTime and then every
        /// CheckDeviceCertInterval seconds, so the regular period counts from that moment.
        /// </summary>
        private void RescheduleCheckDeviceCert(DateTime nextTime)
        {
            m_backgroundMgr.StopJob(CHECK_DEVICE_CERT_JOB, JOB_GROUP_NAME);
            m_backgroundMgr.AddInfiniteJob(CHECK_DEVICE_CERT_JOB,
                TimeSpan.FromSeconds(iOSSettings.CheckDeviceCertInterval),
                nextTime, CheckDeviceCert, JOB_GROUP_NAME);
            m_logger.Debug("CheckDeviceCert() is rescheduled to " + nextTime.ToUniversalTime().ToString("o"));
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Helper to retrieve writable device AD object.
        /// </summary>
        /// <returns>The object or null</returns>
        private static DirectoryEntry GetWritableDeviceObject(string deviceId, string container)
        {
            // Prefers the domain named by the container DN; with no container the domain argument
            // is null.
            string cloudDomainName = container != null ? ADUtility.DomainFromDN(container) : null; // prefer container -> ou -> cloud domain
            return DeviceObjects.FindOneWritable(deviceId, cloudDomainName);
        }

        /// <summary>
        /// Helper to retrieve read-only device AD object.
        /// </summary>
        /// <returns>The object or null</returns>
        private static SearchResult GetReadOnlyDeviceObject(string deviceId, string container)
        {
            string cloudDomainName = container != null ? ADUtility.DomainFromDN(container) : null; // prefer container -> ou -> cloud domain
            return DeviceObjects.FindOneReadOnly(deviceId, cloudDomainName);
        }

        /// <summary>
        /// Retrieves the directory entry for a user.
        /// </summary>
        /// <param name="deviceId">
        /// The device ID.
        /// </param>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <returns>
        /// The <see cref="DirectoryEntry"/>.
        /// </returns>
        private DirectoryEntry GetUserObjectForDeviceInternal(string deviceId, string container)
        {
            // Finds the device read-only and returns its owner's directory entry, or null when the
            // device is missing. The caller owns the returned entry and must dispose it, as
            // GetUserObjectForDevice and GetUserExchangeCertificate do with using.
            m_logger.Debug("GetUserObjectForDeviceInternal(" + deviceId + ", " + container + ")");

            SearchResult device = GetReadOnlyDeviceObject(deviceId, container);
            if (device == null)
            {
                m_logger.Error("Unable to locate device's AD object");
                return null;
            }

            return DeviceObjects.GetDeviceOwner(device);
        }
        
        /// <summary>
        /// Disable a device
        /// </summary>
        /// <param name="deviceId">The device Id</param>
        /// <param name="container">The container to look for the device</param>
        /// <returns></returns>
        private bool DisableDevice(string deviceId, string container)
        {
            // Disables a device's computer object and puts its certificates on hold. CDC-managed
            // OS X computers are flagged through the adjoined-disabled attribute; all others get
            // userAccountControl rewritten. Certificates are held only when this call made a
            // change, so disabling an already disabled device revokes nothing. Returns false only
            // when the device is not found; a missing writable entry is logged but still returns
            // true.
            m_logger.Debug("DisableDevice(" + deviceId + ", " + container + ")");

            SearchResult deviceObj = GetReadOnlyDeviceObject(deviceId, container);
            if (deviceObj == null)
            {
                m_logger.Error("Unable to find object for device: " + deviceId);
                return false;
            }

            // Lazy, so a writable handle is opened only when a change is needed. It is disposed at
            // the end only if it was created.
            Lazy<DirectoryEntry> writableDevice = new Lazy<DirectoryEntry>(() => deviceObj.GetWriteableObject());

            bool commited = false;
            if (IsOSXManagedByCDC(deviceObj))
            {
                // Devices already flagged are left alone, and commited stays false.
                if (!CrammedMobileAttributes.GetAdjoinedDeviceDisabled(deviceObj))
                {
                    m_logger.InfoFormat("Disabling adjoined device({0})", deviceId);
                
                    // disable
                    if (writableDevice.Value == null)
                    {
                        m_logger.Warn("Failed to get writable entry for " + deviceObj.Path);
                    }
                    else
                    {
                        CrammedMobileAttributes.SetAdjoinedDeviceDisabled(writableDevice.Value, true);
                        commited = true;
                    }
                }
            }
            else
            {
                // Takes the first userAccountControl value from the search result and casts it to
                // the flag enum.
                var uac = (Native.ADS_USER_FLAG)deviceObj.Properties["userAccountControl"].OfType<object>().FirstOrDefault();
                // HasFlag with the combined value is true only when both ACCOUNTDISABLE and
                // WORKSTATION_TRUST_ACCOUNT are set, so the write runs when either is missing.
                // Example: WORKSTATION_TRUST_ACCOUNT alone leads to a write; both flags set skips
                // it.
                if (!uac.HasFlag(Native.ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE | Native.ADS_USER_FLAG.ADS_UF_WORKSTATION_TRUST_ACCOUNT))
                {
                    m_logger.Info("Disabling " + deviceObj.Path);
                    // disable
                    if (writableDevice.Value == null)
                    {
                        m_logger.Warn("Failed to get writable entry for " + deviceObj.Path);
                    }
                    else
                    {
                        // The whole value is replaced by exactly these two flags, so any other
                        // bits set before are dropped.
                        writableDevice.Value.Properties["userAccountControl"].Value = Native.ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE | Native.ADS_USER_FLAG.ADS_UF_WORKSTATION_TRUST_ACCOUNT;
                        writableDevice.Value.CommitChanges();
                        commited = true;
                    }
                }
            }

            if (commited)
            {
                // Both certificates are read from the search result loaded before the write.
                // CertificateHold suspends them rather than revoking them for good; EnableDevice
                // later lifts the hold with RemoveFromCrl.
                RevokeCertificate("user cert", CrammedMobileAttributes.GetUserCertificate(deviceObj), CrlReason.CertificateHold);
                RevokeCertificate("machine cert", CrammedMobileAttributes.GetMachineCertificate(deviceObj), CrlReason.CertificateHold);
            }
            else
            {
                m_logger.DebugFormat("Skip disabling device({0})", deviceId);
            }

            if (writableDevice.IsValueCreated && writableDevice.Value != null)
            {
                writableDevice.Value.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Rebuilds a stored certificate from its tuple: Item1 is Base64 PFX data and Item2 is the
        /// cloud-encrypted password. Returns null when either one is blank or decryption fails.
        /// Otherwise it imports the PFX into a collection and returns the first certificate.
        /// Example: a tuple with an empty Item2 returns null without any RPC.
        /// </summary>
        private static X509Certificate2 GetCertificate(string name, Tuple<string, string> storedCert)
        {
            var logger = GetLogger();
            if (string.IsNullOrWhiteSpace(storedCert.Item1) || string.IsNullOrWhiteSpace(storedCert.Item2))
            {
                return null;
            }

            // Don't use "new X509Certificate2(rawCert, entryCert.Password, X509KeyStorageFlags.PersistKeySet)"
            // because it will hang if IIS runs as LocalSystem
            var decrypted = CloudRpc.CloudDecrypt(storedCert.Item2);
            if (decrypted.Code != Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.Success)
            {
                logger.WarnFormat("Failed to revoke certificate from {0}. Failed to decrypt password: {1}", name, decrypted.Message);
                return null;
            }

            var rawCert = Convert.FromBase64String(storedCert.Item1);
            var certs = new X509Certificate2Collection();
            certs.Import(rawCert, decrypted.Value, X509KeyStorageFlags.DefaultKeySet);
            // The first certificate in the PFX, or null when the PFX holds none.
            return certs.OfType<X509Certificate2>().FirstOrDefault();
        }

        /// <summary>
        /// Chooses the CA for enrollment and revocation. Outside CloudOuManagement mode it reads
        /// CAInCloudOUManagement: the literal "&lt;Default&gt;" there gives null, and a null value
        /// falls back to CertificateAuthority. In CloudOuManagement mode the result is
        /// CertificateAuthority. Example: another mode with CAInCloudOUManagement null gives
        /// CertificateAuthority.
        /// </summary>
        private string GetCertificateAuthority()
        {
            string ca = null;
            if (iOSSettings.OuManagementMode != OuManagementMode.CloudOuManagement.ToString())
            {
                ca = iOSSettings.CAInCloudOUManagement;
            }

            if (ca == "<Default>")
            {
                return null;
            }
            return ca ?? iOSSettings.CertificateAuthority;
        }

        /// <summary>
        /// Changes the revocation state of one stored certificate. For RemoveFromCrl, which lifts a
        /// hold, it refuses certificates outside their validity window and, on success, pulls the
        /// certificate-check job forward to this certificate's expiry. Every other reason goes
        /// straight to Certificate.Revoke. Returns false when the certificate cannot be loaded.
        /// Example: a held certificate whose NotAfter has passed returns false and stays held.
        /// </summary>
        private bool RevokeCertificate(string certDisplayName, Tuple<string, string> storedCert, CrlReason reason)
        {
            var logger = GetLogger();
            var cert = GetCertificate(certDisplayName, storedCert);

            if (cert == null)
            {
                logger.WarnFormat("Failed to load certificate from {0}", certDisplayName);
                return false;
            }

            if (reason == CrlReason.RemoveFromCrl)
            {
                DateTime now = DateTime.Now;
                if (now < cert.NotBefore)
                {
                    logger.WarnFormat("The certificate is not valid until {0}", cert.NotBefore);
                    return false;
                }

                if (cert.NotAfter < now)
                {
                    logger.WarnFormat("The certificate has expired since {0}", cert.NotAfter);
                    return false;
                }

                if (Certificate.Revoke(cert.SerialNumber, reason, GetCertificateAuthority()))
                {
                    RescheduleCheckDeviceCertByCert(cert);
                    return true;
                }
                return false;
            }
            return Certificate.Revoke(cert.SerialNumber, reason, GetCertificateAuthority());
        }

        /// <summary>
        /// Enable a device
        /// </summary>
        /// <param name="deviceId">The device Id</param>
        /// <param name="container">The container to look for the device</param>
        /// <returns>True if successful, otherwise false.</returns>
        private bool EnableDevice(string deviceId, string container)
        {
            // Reverses DisableDevice. It clears the disabled bit by setting userAccountControl to
            // WORKSTATION_TRUST_ACCOUNT alone, and it clears the adjoined-disabled flag when set.
            // Unlike DisableDevice, both checks run for every device, not split by CDC management.
            // Certificate holds are lifted only when one of these checks changed something.
            // Returns false only when the device is missing.
            m_logger.Debug("EnableDevice(" + deviceId + ", " + container + ")");

            SearchResult deviceObj = GetReadOnlyDeviceObject(deviceId, container);
            if (deviceObj == null)
            {
                m_logger.Error("Unable to find object for device: " + deviceId);
                return false;
            }

            Lazy<DirectoryEntry> writableDevice = new Lazy<DirectoryEntry>(() => deviceObj.GetWriteableObject());

            bool commited = false;
            // Only the ACCOUNTDISABLE bit is tested here, so a value of WORKSTATION_TRUST_ACCOUNT
            // alone leaves the account as it is.
            if (((Native.ADS_USER_FLAG)deviceObj.Properties["userAccountControl"].OfType<object>().FirstOrDefault())
                .HasFlag(Native.ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE))
            {
                m_logger.Info("Enabling " + deviceObj.Path);
                if (writableDevice.Value == null)
                {
                    m_logger.Warn("Failed to get writable entry for " + deviceObj.Path);
                }
                else
                {
                    // Replaces the whole value, so the result is exactly WORKSTATION_TRUST_ACCOUNT
                    // whatever other bits were set before.
                    writableDevice.Value.Properties["userAccountControl"].Value = Native.ADS_USER_FLAG.ADS_UF_WORKSTATION_TRUST_ACCOUNT;
                    writableDevice.Value.CommitChanges();
                    commited = true;
                }
            }

            if (CrammedMobileAttributes.GetAdjoinedDeviceDisabled(deviceObj))
            {
                m_logger.InfoFormat("Enabling adjoined device({0})", deviceId);
                
                if (writableDevice.Value == null)
                {
                    m_logger.Warn("Failed to get writable entry for " + deviceObj.Path);
                }
                else
                {
                    CrammedMobileAttributes.SetAdjoinedDeviceDisabled(writableDevice.Value, false);
                    commited = true;
                }
            }

            // only revoke cert when there is new operation for the device
            if (commited)
            {
                // RemoveFromCrl lifts the hold that DisableDevice placed. RevokeCertificate skips
                // certificates that are not yet valid or already expired.
                RevokeCertificate("user cert", CrammedMobileAttributes.GetUserCertificate(deviceObj), CrlReason.RemoveFromCrl);
                RevokeCertificate("machine cert", CrammedMobileAttributes.GetMachineCertificate(deviceObj), CrlReason.RemoveFromCrl);
            }
            else
            {
                m_logger.DebugFormat("Skip enabling device({0})", deviceId);
            }

            if (writableDevice.IsValueCreated && writableDevice.Value != null)
            {
                writableDevice.Value.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Delete a device
        /// </summary>
        /// <param name="deviceId">The device Id</param>
        /// <param name="container">The container to look for the device</param>
        /// <returns></returns>
        private bool DeleteDevice(string deviceId, string container)
        {
            // Removes a device's computer object. For CDC-managed OS X computers only
            // altSecurityIdentities is cleared and the object stays; any other object is removed
            // from its parent container. Returns false when no writable object is found. Directory
            // errors are not caught here and reach the caller.
            m_logger.Debug("DeleteDevice(" + deviceId + ", " + container + ")");
            using (DirectoryEntry deviceObj = GetWritableDeviceObject(deviceId, container))
            {
                if (deviceObj == null)
                {
                    m_logger.Error("Unable to find object for device: " + deviceId);
                    return false;
                }

                using (deviceObj)
                {
                    var deviceDn = (string)deviceObj.Properties["distinguishedName"].Value;
                    if (IsOSXManagedByCDC(deviceObj))
                    {
                        // Workaround: just clean the "altSecurityIdentities" property.
                        m_logger.Warn("Clear altSecurityIdentities attribute for CDC managed device: " + deviceDn);
                        deviceObj.Properties["altSecurityIdentities"].Clear();
                        deviceObj.CommitChanges();
                    }
                    else
                    {
                        m_logger.Info("Deleting " + deviceDn);
                        deviceObj.Parent.Children.Remove(deviceObj);
                        deviceObj.CommitChanges();
                        m_logger.Info("Deleted " + deviceDn);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the owner DN without committing. The mobile managed-by attribute is always set.
        /// The standard managedBy attribute is set only when the device and the user are in the
        /// same forest and is cleared otherwise; a null userDn also clears it. The caller must call
        /// CommitChanges, as InternalCreateMachineForDevice and SetManagedByForBulkDevice do.
        /// </summary>
        private static void SetManagedByWithoutCommit(DirectoryEntry adObj, string userDn)
        {
            CrammedMobileAttributes.SetManagedBy(adObj, userDn);
            
            if (userDn != null)
            {
                // if the device is adjoined to CDC's trust domain, proxy will update the managedBy property in the remote domain
                // 1. 'managedBy' is the attr for user's reverse linkage attribute (see the schema for detail), system will not handle linkage attribute consistency issue
                // 2. proxy will set the property in the remote domain, zalmevik engine will handle the mergence work
                string adObjDomain = ADUtility.DomainFromDN(adObj.Path);
                string userDomain = ADUtility.DomainFromDN(userDn);
                if (ADHelper.IsDomainUnderSameForest(adObjDomain, userDomain))
                {
                    adObj.Properties["managedBy"].Value = userDn;
                }
                else
                {
                    adObj.Properties["managedBy"].Clear();
                }
            }
            else
            {
                adObj.Properties["managedBy"].Clear();
            }
        }
        #endregion

        #region ActiveSync server devices

        /// <summary>
        /// Sends one batch of ActiveSync device states to the cloud and returns the service's
        /// answer. The result stays false if the callback never sets it. The caller clears the list
        /// afterwards.
        /// </summary>
        private bool UpdateDevicesToCloud(List<ActiveSyncServerDevice> batchDevice)
        {
            m_logger.DebugFormat("UpdateDevicesToCloud(): Hit {0} affected devices, sending batched update", batchDevice.Count);
            bool isUpdateSuccess = false;
            ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel =>
            {
                isUpdateSuccess = channel.UpdateActiveSyncServerDevices(batchDevice);
            });

            if (!isUpdateSuccess)
            {
                m_logger.WarnFormat("UpdateDevicesToCloud(): Unable to update ActiveSync Server devices to Cloud");
            }

            return isUpdateSuccess;
        }

        /// <summary>
        /// Collects DeviceID and DeviceAccessState for every mobile device of every mailbox on one
        /// ActiveSync server and sends them in batches of ActiveSyncDeviceBatchUpdate. Devices with
        /// no ID or no access state are skipped. If a full batch fails to send, the pass over this
        /// server stops at once; otherwise the leftover partial batch is sent at the end. Example:
        /// batch size 100 and 250 devices give sends of 100, 100 and 50.
        /// </summary>
        private void BatchUpdateDevices(ActiveSyncServer server)
        {
            List<ActiveSyncServerDevice> batchDevice = new List<ActiveSyncServerDevice>();
            ExchangeActiveSync host = null;
            try
            {
                host = new ExchangeActiveSync(server);
                // ToList finishes the mailbox query before any per-mailbox command is queued on
                // the same host.
                foreach (string mailboxId in GetActiveSyncMailboxIds(host).ToList())
                {
                    // Two commands are queued for this mailbox: the device statistics, then
                    // Select-Object so that only the two needed properties come back. host.Run
                    // executes them and returns the resulting objects.
                    host.AddCommand("Get-ActiveSyncDeviceStatistics", p => p.Add("Mailbox", mailboxId));
                    host.AddCommand("Select-Object", p => p.Add("Property", new[] { "DeviceID", "DeviceAccessState" }));

                    foreach (var device in host.Run())
                    {
                        string deviceId = device.Properties["DeviceID"].Value as string;
                        if (string.IsNullOrEmpty(deviceId))
                        {
                            m_logger.WarnFormat("Cannot get ActiveSync Device ID from {0} : {1}", host.DisplayName, mailboxId);
                            continue;
                        }

                        var accessState = device.Properties["DeviceAccessState"].Value as PSObject;
                        if (accessState == null)
                        {
                            m_logger.WarnFormat("Cannot get ActiveSync DeviceAccessState from {0} : {1} [{2}]", host.DisplayName, mailboxId, deviceId);
                            continue;
                        }

                        // The access state comes back wrapped in a PSObject; its BaseObject is
                        // cast to int for the cloud record.
                        batchDevice.Add(new ActiveSyncServerDevice { Uri = server.Uri, MailBoxId = mailboxId, DeviceId = deviceId, AccessState = (int)accessState.BaseObject });

                        if (batchDevice.Count >= iOSSettings.ActiveSyncDeviceBatchUpdate)
                        {
                            if (!UpdateDevicesToCloud(batchDevice))
                            {
                                // Returning here skips the final partial send. The finally block
                                // still clears the list and disposes the host.
                                return;
                            }
                            batchDevice.Clear();
                        }
                    }
                }

                if (batchDevice.Count() > 0)
                {
                    UpdateDevicesToCloud(batchDevice);
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Fail to update {0} devices info: {1}", server.Uri, ex);
            }
            finally
            {
                batchDevice.Clear();
                if (host != null)
                {
                    host.Dispose();
                }
            }
        }

        /// <summary>
        /// Periodic job that asks the cloud for the configured ActiveSync servers and refreshes
        /// each one's device statistics in turn. A null server list does nothing. The success
        /// message is logged once every server was visited, even when some failed, because
        /// BatchUpdateDevices logs and swallows its own errors.
        /// </summary>
        private void UpdateActiveSyncDevices()
        {
            try
            {
                ActiveSyncServer[] servers = null;
                ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel => { servers = channel.GetActiveSyncServers().Servers; });

                if (null != servers)
                {
                    foreach (ActiveSyncServer server in servers)
                    {
                        m_logger.DebugFormat("Update Active Sync Server {0} devices info", server.Uri);
                        BatchUpdateDevices(server);
                    }
                    m_logger.InfoFormat("UpdateActiveSyncDevices(): Update ActiveSync Server devices success");
                }
            }
            catch (RemoteProcedureNotFoundException)
            {
                // We haven't register ourselve yet from the cloud, silently ignore.
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("UpdateActiveSyncDevices(): Unable to update ActiveSync Server devices: {0}", ex);
            }
        }
        #endregion

        #region Enumerations

        // See https://technet.microsoft.com/en-us/library/aa997280.aspx for detailed information on these
        // enumation types.
        private enum DeviceAccessCharacteristic
        {
            DeviceType = 0,
            DeviceModel
        }

        private enum DeviceAccessLevel
        {
            /// <summary>
            /// These numbers are sent as, and compared with, the integer DefaultAccessLevel of the
            /// ActiveSync organization settings: Allow 0, Block 1, Quarantine 2.
            /// </summary>
            Allow = 0,
            Block,
            Quarantine
        }

        private enum DeviceAccessState
        {
            /// <summary>
            /// Integer DeviceAccessState values from device statistics. Only Allowed (1) counts as
            /// an active device in GetActiveSyncActiveDeviceIds.
            /// </summary>
            Unknown = 0,
            Allowed,
            Blocked,
            Quarantined,
            DeviceDiscovery
        }
        #endregion

        /// <summary>
        /// Device-flavor markers stored as values of the multi-valued altSecurityIdentities
        /// attribute. UpdateDevice removes one of the two whenever it adds the other.
        /// </summary>
        private static readonly string DF_QUAVILOR_SSO = "DEVICE_FLAVOR:SSO";
        private static readonly string DF_ZALMEVIK_SSO = "DEVICE_FLAVOR:ZalmevikSSO";

        #region UpdateDevice Service

        /// <summary>
        /// HTML-decodes incoming text and returns null or empty input unchanged; used for device
        /// names and descriptions. Example: "A&amp;amp;B" becomes "A&amp;B".
        /// </summary>
        private string DecodeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return HttpUtility.HtmlDecode(value);
        }

        /// <summary>
        /// Applies key/value updates from the cloud to a device's writable object. Known keys go to
        /// dedicated setters, DeviceName leads to a rename, the two SSO keys edit flavor markers,
        /// and any other key is written directly if the object allows that attribute. All property
        /// changes are committed together once, and then the rename, if any, runs. Errors anywhere
        /// are logged and not passed on.
        /// </summary>
        public void UpdateDevice(string deviceID, string container, Dictionary<string, string> values)
        {
            string change = values == null || !values.Any() ? "<none>" : values.Select(i => i.Key + ":" + i.Value).Aggregate((i1, i2) => i1 + ", " + i2);
            m_logger.DebugFormat("UpdateDevice({0}, {1}, {2})", deviceID, container, change);

            try
            {
                using (DirectoryEntry deviceObj = GetWritableDeviceObject(deviceID, container))
                {
                    if (deviceObj != null)
                    {
                        using (deviceObj)
                        {
                            bool requireCommit = false;
                            string newName = null;

                            // Fetched at most once, and only if some key reaches the generic
                            // branch. allowedAttributesEffective lists the attributes the current
                            // account may write on this object.
                            Lazy<PropertyValueCollection> allowedAttributesEffective = new Lazy<PropertyValueCollection>(() =>
                            {
                                // Prevent supported attributes cached value from being updated together with the device.
                                deviceObj.RefreshCache(new[] { "allowedAttributesEffective" });
                                return deviceObj.Properties["allowedAttributesEffective"];
                            });

                            foreach (var key in values.Keys)
                            {
                                if (key == "DeviceType")
                                {
                                    // The setter sits before ||, so it always runs, and the ||
                                    // keeps requireCommit true once any setter reports a change.
                                    // With requireCommit first, later setters would be skipped as
                                    // soon as one change was seen.
                                    requireCommit = CrammedMobileAttributes.SetDeviceType(deviceObj, values[key]) || requireCommit;
                                }
                                else if (key == "DeviceName")
                                {
                                    string oldName = (string)deviceObj.Properties["name"].Value;
                                    string newVal = DecodeValue(values[key]);
                                    // CDC-managed OS X computers keep their name, and so does an
                                    // unchanged name. The new value is escaped as a DN component
                                    // and applied after the commit below.
                                    if (!IsOSXManagedByCDC(deviceObj) && oldName != newVal)
                                    {
                                        newName = "CN=" + newVal.EscapeDN();
                                    }
                                }
                                else if (key == "QuavilorSafeSdkVersion")
                                {
                                    requireCommit = CrammedMobileAttributes.SetQuavilorSafeSdkVersion(deviceObj, values[key]) || requireCommit;
                                }
                                else if (key == "QuavilorKnoxSdkVersion")
                                {
                                    requireCommit = CrammedMobileAttributes.SetQuavilorKnoxSdkVersion(deviceObj, values[key]) || requireCommit;
                                    // This key also sets a fixed device flavor; both results count
                                    // toward requireCommit.
                                    requireCommit = CrammedMobileAttributes.SetDeviceFlavor(deviceObj, "KNOX") || requireCommit;
                                }
                                else if (key == "EnrollmentType")
                                {
                                    requireCommit = CrammedMobileAttributes.SetEnrollmentType(deviceObj, values[key]) || requireCommit;
                                }
                                else if (key == "IsQuavilorSSODevice" || key == "IsZalmevikSSODevice")
                                {
                                    try
                                    {
                                        // Flavor markers are edited only when
                                        // altSecurityIdentities already has values; a device
                                        // without that attribute is left as it is for these keys.
                                        if (deviceObj.Properties.Contains("altSecurityIdentities"))
                                        {
                                            PropertyValueCollection altSecurityIdentities = deviceObj.Properties["altSecurityIdentities"];
                                            bool hasQuavilorFlavorSSO = altSecurityIdentities.Contains(DF_QUAVILOR_SSO);
                                            bool hasQuavilorSSO = altSecurityIdentities.Contains(DF_ZALMEVIK_SSO);
                                            bool isQuavilorValue = key == "IsQuavilorSSODevice" ? true : false;
                                            string newDF = null, oldDF = null;
                                            if (isQuavilorValue)
                                            {
                                                newDF = DF_QUAVILOR_SSO;
                                                oldDF = DF_ZALMEVIK_SSO;
                                            }
                                            else
                                            {
                                                newDF = DF_ZALMEVIK_SSO;
                                                oldDF = DF_QUAVILOR_SSO;
                                            }

                                            // bool.Parse accepts only true or false, in any case;
                                            // other text throws into the catch below, which logs
                                            // it, and the loop goes on to the next key. Example:
                                            // one key set to True adds its own marker and removes
                                            // the other when its own marker is absent; set to
                                            // False, it removes only its own marker.
                                            if (bool.Parse(values[key]))
                                            {
                                                // SSO is true, set altSecurityIdentities device flavor attributes.
                                                if (!altSecurityIdentities.Contains(newDF))
                                                {
                                                    deviceObj.Properties["altSecurityIdentities"].Remove(oldDF);
                                                    deviceObj.Properties["altSecurityIdentities"].Add(newDF);
                                                    requireCommit = true;
                                                }
                                            }
                                            else
                                            {
                                                // SSO is false, remove altSecurityIdentities device flavor attrubutes.
                                                if (altSecurityIdentities.Contains(newDF))
                                                {
                                                    deviceObj.Properties["altSecurityIdentities"].Remove(newDF);
                                                    requireCommit = true;
                                                }
                                            }
                                        }

                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorFormat("UpdateDevice({0}): Updating Device flavor SSO. Exception: {1}",
                                        deviceID, ex);
                                    }
                                }
                                else
                                {
                                    // Generic keys are written only when the account may write
                                    // that attribute, and sAMAccountName, compared ignoring case,
                                    // is always excluded.
                                    if (allowedAttributesEffective.Value.Contains(key) && (String.Compare(key, "sAMAccountName", true) != 0))
                                    {
                                        var newval = values[key];
                                        if (String.Compare(key, "description", true) == 0)
                                        {
                                            newval = DecodeValue(newval);
                                        }

                                        // Writes only real changes: null to empty counts as no
                                        // change, and other values compare by string form.
                                        // Example: current 5 and new "5" write nothing; current
                                        // null and new "x" write.
                                        if ((deviceObj.Properties[key].Value == null && !String.IsNullOrEmpty(newval)) ||
                                            (deviceObj.Properties[key].Value != null && deviceObj.Properties[key].Value.ToString() != newval))
                                        {
                                            deviceObj.Properties[key].Value = newval;
                                            requireCommit = true;
                                        }
                                    }
                                }
                            }
                            // One commit covers every property change above. The rename runs as a
                            // separate step afterwards, and ActionOnNewDeviceName appends a
                            // numeric suffix if the CN is taken.
                            if (requireCommit)
                            {
                                deviceObj.CommitChanges();
                            }

                            if (newName != null)
                            {
                                ActionOnNewDeviceName(newName, newDeviceName => deviceObj.Rename(newDeviceName));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("UpdateDevice({0}, ...) Exception: {1}",
                    deviceID, ex
                    );
            }
        }
        #endregion

        #region CreateMachineForDevice Services

        /// <summary>
        /// Regular enrollment entry point. It runs the shared creation path with bulk off and no OU
        /// overrides, and returns its codes together with the container the object ended up in.
        /// </summary>
        public CreateMachineResult CreateMachineForDevice(string username, string deviceId, string machineName,
            string deviceOs, string deviceOsVersion)
        {
            string enrollContainer;
            var result = InternalCreateMachineForDevice(false, null, username, deviceId, machineName, deviceOs, deviceOsVersion, null, null, out enrollContainer);
            return new CreateMachineResult
            {
                Container = enrollContainer,
                Code = result.Code,
                Message = result.Message,
            };
        }

        /// <summary>
        /// Bulk enrollment entry point. It passes the requested OU and the fixed OS version
        /// "Unknown"; the shared path skips the enrollment-group check for bulk calls.
        /// </summary>
        public CreateMachineResult CreateMachineForBulkDevice(string username, string deviceId, string ou, string machineName, string deviceOs)
        {
            string enrollContainer;
            var result = InternalCreateMachineForDevice(true, ou, username, deviceId, machineName, deviceOs, "Unknown", null, null, out enrollContainer);
            return new CreateMachineResult
            {
                Container = enrollContainer,
                Code = result.Code,
                Message = result.Message,
            };
        }

        // NOTE: Do not remove this method! We can get Proxy source code patches on field and we need to apply them on their
        // versions with no access to the source code.
        internal CreateMachineResult InternalCreateMachineForDevice(bool bulk, string ouForBulkDevice, string username,
            string deviceId, string machineName, string deviceOs, string deviceOsVersion, string description, string ouFromCloud, out string enrollContainer)
        {
            // Finds or creates the computer object for one device enrollment. It picks the
            // enrollment container, looks for an existing object, resolves the user and derives
            // the sAMAccountName. It then either aligns an existing object (certificates, move,
            // rename, account name) or creates a new one. Finally it stamps enrollment attributes,
            // disables the object until verified, sets the owner and, for new objects, a password.
            // enrollContainer stays null until chosen and on success holds the object's real
            // parent DN.
            enrollContainer = null;

            var logger = GetLogger();
            logger.DebugFormat("CreateMachineForDevice. username:{0}, deviceId:{1}, ouForBulkDevice:{2}, ouFromCloud:{3}", 
                username, deviceId, ouForBulkDevice ?? "null", ouFromCloud ?? "null");

            // Default result: any return that does not touch Code reports UnknownFailure.
            CreateMachineResult result = new CreateMachineResult(
                Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.UnknownFailure, CreateMachineResultCode.UnknownFailure, null);
            DirectoryEntry deviceObj = null;
            SearchResult userObj = null;
            if (bulk)
            {
                logger.Debug("Create machine for bulk enrollment: " + deviceId);
            }
            try
            {
                // Setting certain properties may trigger immediate password update, which causes Enroll service to fail if
                // the object is just created (GPO Enforce Strong Password would fail to enforce the options).
                // Thus we always set password at last.
                bool setPassword = false;

                // validate that user is in one of the enrollment groups (if any groups have been set)
                if (String.IsNullOrWhiteSpace(ouFromCloud))
                {
                    // With no OU from the cloud, regular enrollment takes the container from the
                    // user's first enrollment group, and bulk enrollment uses the given OU after
                    // checking that it exists. With an OU from the cloud, only its existence is
                    // checked and the group check is skipped.
                    string enrollmentGroup = null;

                    if (!bulk)
                    {
                        enrollmentGroup = CheckAndGetEnrollmentGroup(username); // thro in the security concern, we are do not trust 'bulk's username param
                        if (enrollmentGroup == null)
                        {
                            result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.AccessDenied;
                            result.Message = "User is not in the enrollment group";
                            return result;
                        }
                    }
                    else if (!String.IsNullOrEmpty(ouForBulkDevice))
                    {
                        // Validate ou first for the bulk enrollment case
                        if (ADHelper.GetObjectByDN(ouForBulkDevice) == null)
                        {
                            result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.AccessDenied;
                            result.Message = "Unable to locate OU object for bulk enrollment";
                            return result;
                        }
                    }

                    enrollContainer = bulk ? ouForBulkDevice : iOSSettings.EnrollmentContainerForGroup(enrollmentGroup);
                }
                else
                {
                    // The entry is opened only to prove the DN exists and is disposed right away.
                    using (var deviceContainerEntry = ADHelper.GetObjectByDN(ouFromCloud))
                    {
                        if (deviceContainerEntry == null)
                        {
                            result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.AccessDenied;
                            result.Message = "Unable to locate OU";
                            return result;
                        }
                    }
                    enrollContainer = ouFromCloud;
                }

                // Note: current bulk enroll is always for OSX, thus the above strategy is enough. If bulk enroll is extended support for other devices (e.g. windows).
                // we need to review following OSX specific code
                bool isOSXDevice = (!string.IsNullOrEmpty(deviceOs) && deviceOs.Contains("OS X"));
                // The enrollment domain comes from the container DN and scopes both the device
                // lookup and the later sAMAccountName search.
                string enrollDomain = ADUtility.DomainFromDN(enrollContainer);
                // Look for writable device in the enrollment container domain
                deviceObj = DeviceObjects.FindOneWritable(deviceId, enrollDomain);
                // A user is required for regular enrollment. Bulk enrollment may omit the
                // username; userObj then stays null and the owner is cleared later.
                if (!bulk || username != null)
                {
                    userObj = ADHelper.FindUserObject(username);
                    if (userObj == null)
                    {
                        result.Message = "Cannot create machine object, unable to locate user first";
                        logger.Error(result.Message);
                        return result;
                    }
                }

                // An explicit description wins; otherwise the machine name is used.
                string desc = description ?? machineName;
                string samAccountName = null;

                if (isOSXDevice)
                {
                    // OS X computers use the machine name plus '$' as account name. Names over 15
                    // characters are cut to 15, have '=' removed and have '+', '/', '<' and '>'
                    // replaced. Example: "Design-Studio-Mac01" (19 characters) becomes
                    // "Design-Studio-M$". The replacements apply only in the shortening branch.
                    samAccountName = string.Format("{0}$", machineName);
                    if (samAccountName.Length > 16)
                    {
                        samAccountName = string.Format("{0}$", machineName.Substring(0, 15));
                        samAccountName = samAccountName.Replace("=", "").Replace("+", "_").Replace("/", "-").Replace("<", "-").Replace(">", "-");
                        logger.Debug("Device is OSX, using 16 character limit machine name as samAccountName: " + samAccountName);
                    }

                    // With EnableExistingComputerEnroll on, an OS X device not found by device ID
                    // may reuse a computer that already holds the derived account name.
                    if (deviceObj == null && iOSSettings.EnableExistingComputerEnroll)
                    {
                        // Just get existing object if enable special scenario
                        deviceObj = DeviceObjects.FindOneWritableByAccountName(samAccountName);
                    }
                }
                else
                {
                    // Other devices get a 16-character account name from a SHA-256 hash of the
                    // UTF-16 text "{ProxyId}_{username}_{deviceId}". The Base64 form has '='
                    // removed, is cut to 15 characters, has '+' and '/' replaced, and gets '$'
                    // appended. The same proxy, user and device always give the same name.
                    using (var hasher = Zalmevik.Dravonex.Core.Encryption.AlgorithmHelper.GetSha256())
                    {
                        string machineMapKey = $"{Settings.ProxyId}_{username}_{deviceId}";
                        samAccountName = string.Format("{0:X16}", Convert.ToBase64String(hasher.ComputeHash(System.Text.Encoding.Unicode.GetBytes(machineMapKey))));
                        samAccountName = string.Format("{0}$", samAccountName.Replace("=", "").Substring(0, 15).Replace("+", "_").Replace("/", "-"));
                    }
                }

                // Collects certificate attributes that SetIdentityAttributes writes back after
                // altSecurityIdentities is cleared below. It stays empty for new objects and when
                // the owner changes.
                var machineAttrNames = new Dictionary<string, string>();

                if (deviceObj != null)
                {
                    bool isDisabled = DeviceObjects.IsDisabled(deviceObj);
                    string managedBy = CrammedMobileAttributes.GetManagedBy(deviceObj);
                    string userDn = GetDistinguishedNameFromUserObject(userObj);

                    string deviceDn = (string)deviceObj.Properties["distinguishedName"].Value;
                    string compName = (string)deviceObj.Properties["name"].Value;
                    string existingSAMName = (string)deviceObj.Properties["sAMAccountName"].Value;

                    // If the previous owner of the device is same as current owner of the device, certificates will not be revoked
                    if (userDn != null && managedBy == userDn)
                    {
                        // Same owner enrolling again: each certificate has its hold lifted, and
                        // only those for which that succeeded are kept in machineAttrNames to be
                        // written back. A different owner, or no owner, keeps neither.
                        var cert = CrammedMobileAttributes.GetUserCertificate(deviceObj);
                        if (RevokeCertificate("user cert", cert, CrlReason.RemoveFromCrl))
                        {
                            CrammedMobileAttributes.SetUserCertificate(machineAttrNames, cert.Item1, cert.Item2);
                        }

                        var machineCert = CrammedMobileAttributes.GetMachineCertificate(deviceObj);
                        if (RevokeCertificate("machine cert", machineCert, CrlReason.RemoveFromCrl))
                        {
                            CrammedMobileAttributes.SetMachineCertificate(machineAttrNames, machineCert.Item1, machineCert.Item2);
                        }
                    }
                    
                    // These branches only log. In every case the existing object is reused and
                    // enrollment continues, even when another user owns it.
                    if (isDisabled)
                    {
                        logger.Debug("Machine object already exists and is disabled, using this object: " + deviceDn);
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(managedBy))
                        {
                            logger.DebugFormat("Machine object ({0}) already exists, but is not managed by anyone - allowing creation to proceed",
                                deviceDn);
                        }
                        else if (managedBy == userDn)
                        {
                            logger.DebugFormat("Machine object ({0}) already exists, but is managed by {1} (Disabled: {2}) - allowing creation to proceed",
                                deviceDn, managedBy, isDisabled);
                        }
                        else
                        {
                            logger.WarnFormat("Updating existing live Machine object ({0}) currently managed by {1} with different user {2} - allowing creation to proceed.",
                                deviceDn, managedBy, username);
                        }
                    }

                    // With existing-computer enrollment on, an adjoined OS X computer stays where
                    // it is and is neither moved nor renamed here.
                    if (IsOSXManagedByCDC(deviceObj) && iOSSettings.EnableExistingComputerEnroll)
                    {
                        m_logger.DebugFormat("Adjoined computer {0} would not be moved.", deviceObj.Path);
                    }
                    else
                    {
                        // Check if it needs to be moved to the enrollment container
                        if (ADUtility.GetParentDN(deviceDn) != enrollContainer)
                        {
                            string desiredMachineCN = "CN=" + machineName.EscapeDN();

                            // Lookup enroll container
                            using (var newOuEntry = ADHelper.GetObjectByDN(enrollContainer))
                            {
                                try
                                {
                                    // Moves with a collision-safe CN. No failure handler is given,
                                    // so any directory COM error retries with the next numeric
                                    // suffix, while an access error escapes to the catch below and
                                    // fails the call with ActionFailed.
                                    ActionOnNewDeviceName(desiredMachineCN, newCN => { deviceObj.MoveTo(newOuEntry, newCN); deviceObj.CommitChanges(); } );
                                }
                                catch (UnauthorizedAccessException unauthorizedAccessException)
                                {
                                    m_logger.WarnFormat("Unable to move device {0}, exception occurs: {1}", desiredMachineCN, unauthorizedAccessException);
                                    result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.ActionFailed;
                                    result.Message = "Unable to move device.";
                                    return result;
                                }
                            }
                            
                            // After the move the old handle is replaced. The new DN is built from
                            // the entry's name and the enrollment container and opened writable,
                            // with a search by device ID as fallback.
                            var objectCn = deviceObj.Name;
                            var ouCnDn = string.Format("{0},{1}", objectCn, enrollContainer);
                            // clean up previous operation.
                            deviceObj.Dispose();
                            // found the moved object
                            deviceObj = ADHelper.GetWriteableObjectByDN(ouCnDn);
                            // sanity check.
                            if (deviceObj == null)
                            {
                                m_logger.ErrorFormat("After move, Device object {0} COULD NOT BE re-found via GetObjectFromDn()", ouCnDn);
                                deviceObj = DeviceObjects.FindOneWritable(deviceId, enrollDomain);
                                if (deviceObj != null)
                                {
                                    m_logger.DebugFormat("Re-found device object {0} in target domain {1}", deviceObj.Path, enrollDomain);
                                }
                            }
                            else
                            {
                                m_logger.DebugFormat("After move, Device object {0} WAS re-found via GetObjectFromDn()", ouCnDn);
                            }

                            if (deviceObj == null)
                            {
                                m_logger.ErrorFormat("Device object {0} NOT FOUND from all searches.", ouCnDn);
                                result.Message = "Cannot create machine object, unable to locate device after move.";
                                logger.Error(result.Message);
                                return result;
                            }
                        }

                        // Check if it needs to be renamed
                        if (compName != machineName)
                        {
                            // Rename failures are final: the handler always returns true, so no
                            // suffix is tried. A name collision reports
                            // DeviceAttributeIsNotUnique, other errors report CannotRenameDevice,
                            // and the call returns ActionFailed.
                            string desiredMachineCN = "CN=" + machineName.EscapeDN();
                            ActionOnNewDeviceName(desiredMachineCN, newCN => { deviceObj.Rename(newCN); deviceObj.CommitChanges(); },
                                ex => { 
                                    result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.ActionFailed;
                                    if (ex.ExtendedError == ERROR_DS_OBJ_STRING_NAME_EXISTS) {
                                        result.ExtendedCode = CreateMachineResultCode.DeviceAttributeIsNotUnique;
                                    }
                                    else {
                                        result.ExtendedCode = CreateMachineResultCode.CannotRenameDevice;
                                        m_logger.ErrorFormat("Fail to rename device common name: {0}", ex);
                                    }
                                    return true; 
                                });
                            if (result.Code == Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.ActionFailed) {
                                return result;
                            }
                        }
                    }
                    
                    // Align samAccountName (existing one could be different from the one we calculated)
                    if (existingSAMName != samAccountName)
                    {
                        // The derived account name replaces the existing one and is committed
                        // right away, apart from the final commit.
                        deviceObj.Properties["sAMAccountName"].Value = samAccountName;
                        deviceObj.CommitChanges();
                    }
                }

                // No usable object yet. An OS X device may adopt a computer of the same name in
                // the container if CDC or the cloud manages it; otherwise a new computer is
                // created.
                if (deviceObj == null)
                {
                    try
                    {
                        string desiredMachineCN = "CN=" + machineName.EscapeDN();

                        // Look for an existing object (or a disabled entry we can use) and create one if we can't find it
                        logger.Debug("Creating new computer object");
                        // Needs a writable container handle. A null handle throws, and the catch
                        // below turns that into a failed result.
                        using (DirectoryEntry computersContainer = ADHelper.GetWriteableObjectByDN(enrollContainer))
                        {
                            if (computersContainer == null)
                                throw new Exception(string.Format("Cannot get writable for enroll container: {0} for device: {1}", enrollContainer, desiredMachineCN));

                            if (isOSXDevice)
                            {
                                try
                                {
                                    // Children.Find throws DirectoryServicesCOMException when no
                                    // child of that name exists; the catch treats this as none
                                    // found, and creation follows.
                                    deviceObj = computersContainer.Children.Find(desiredMachineCN, "Computer");

                                    // We can only join this if it was previously joined by CDC or cloud
                                    if (!IsOSXManagedByCDC(deviceObj) && !IsManagedByCloud(deviceObj))
                                    {
                                        result.Message = "Cannot create machine object, one already exists and it is not adjoined by CDC or Cloud: " + deviceObj.Properties["distinguishedName"].Value;
                                        logger.Error(result.Message);
                                        return result;
                                    }
                                }
                                catch (System.DirectoryServices.DirectoryServicesCOMException)
                                {
                                    logger.DebugFormat("No OS X machine with name {0} that adjoined by CDC or managed by cloud found in {1}", desiredMachineCN, enrollContainer);
                                }
                            }

                            if (deviceObj == null)
                            {
                                // Lazy, so the domain search for the account name runs only on the
                                // first creation failure other than UNWILLING_TO_PERFORM.
                                Lazy<SearchResult> deviceFoundBySAMAccountName = 
                                    new Lazy<SearchResult>(() => 
                                    GetEntryBySAMAccountName(samAccountName, enrollDomain)); // check if a device with same name exists in the enrollment domain

                                string msgPrefix = string.Format("Creating computer object, machine name ({0}) sAMAccountName: {1} in container: {2}, new computer name: ", 
                                    desiredMachineCN, samAccountName, enrollContainer);
                                // Creation retries name suffixes. UNWILLING_TO_PERFORM throws at
                                // once. A failure while another object already holds the account
                                // name also throws, since a new CN would not help. Any other COM
                                // failure returns false, and the next suffix is tried. Example:
                                // "CN=Phone" taken leads to "CN=Phone_1".
                                ActionOnNewDeviceName(desiredMachineCN, 
                                    newCN => {
                                        logger.Debug(msgPrefix + newCN);
                                        // Created disabled with the account name set, and
                                        // committed so the object exists before more attributes
                                        // are written.
                                        deviceObj = computersContainer.Children.Add(newCN, "computer");
                                        // We need to set password at last
                                        setPassword = true;

                                        // Tell the AD server what account name we'd like
                                        deviceObj.Properties["sAMAccountName"].Value = samAccountName;
                                        deviceObj.Properties["userAccountControl"].Value = Native.ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE | Native.ADS_USER_FLAG.ADS_UF_WORKSTATION_TRUST_ACCOUNT;
                                        deviceObj.CommitChanges();
                                    },
                                    e => {
                                        if (e.ErrorCode == ERROR_DS_UNWILLING_TO_PERFORM)
                                        {
                                            result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.ActionFailed;
                                            throw new Exception(String.Format("Unable to create device in {0}.", computersContainer.Path));
                                        }
                                        else
                                        {
                                            if (deviceFoundBySAMAccountName.Value != null)
                                            {
                                                throw new Exception(String.Format("Machine object with sAMAccountName:{0} already exists for unknown reason.", samAccountName));
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                    });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Message = "Exception while adding computer object: " + ex;
                        logger.Error(result.Message);
                        return result;
                    }
                }

                // Shared tail for existing and new objects; the writes below are saved by one
                // CommitChanges.
                logger.Debug("Updating computer object data");
                string realUserDn = GetDistinguishedNameFromUserObject(userObj);
                // Description and OS fields are kept as they are on CDC-managed OS X computers.
                if (!IsOSXManagedByCDC(deviceObj))
                {
                    // For CDC computers, if there is no matching user, we keep the existing 
                    // data on them
                    deviceObj.Properties["description"].Value = desc;
                    deviceObj.Properties["operatingSystem"].Value = deviceOs;
                    deviceObj.Properties["operatingSystemVersion"].Value = deviceOsVersion;
                }

                // Clear these out
                deviceObj.Properties["altSecurityIdentities"].Clear();

                // Records the proxy ID and device ID on the object, tying it to this enrollment.
                CrammedMobileAttributes.SetDeviceEnrollInfo(deviceObj, Settings.ProxyId, deviceId);

                if (bulk)
                {
                    CrammedMobileAttributes.SetEnrollmentType(deviceObj, EnrollmentType.OSXBulk.ToString());
                }

                // Writes back any certificate attributes collected earlier; an empty map adds
                // nothing.
                CrammedAttributes.SetIdentityAttributes(deviceObj, machineAttrNames.Keys, machineAttrNames.Values);
                
                // Set DISABLED mode...until MDM verifies, or a certificate is issued
                if (IsOSXManagedByCDC(deviceObj))
                {
                    // Just set the disable flag to disable it, since CDC handles it's own userAccountControl
                    CrammedMobileAttributes.SetAdjoinedDeviceDisabled(deviceObj, true);
                }
                else
                {
                    // Disables the account by replacing userAccountControl with the disabled
                    // workstation-trust flags; EnableDevice later clears the disabled bit.
                    deviceObj.Properties["userAccountControl"].Value = Native.ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE | Native.ADS_USER_FLAG.ADS_UF_WORKSTATION_TRUST_ACCOUNT;
                }

                // The device ID suffix selects a flavor marker: "-S-MCM" adds one fixed marker and
                // "-S-SSO" another, while other IDs get none. Example: "1234-S-SSO" gets
                // "DEVICE_FLAVOR:SSO".
                if (deviceId.EndsWith("-S-MCM"))
                {
                    deviceObj.Properties["altSecurityIdentities"].Add("DEVICE_FLAVOR:KNOX");
                }
                else if (deviceId.EndsWith("-S-SSO"))
                {
                    deviceObj.Properties["altSecurityIdentities"].Add("DEVICE_FLAVOR:SSO");
                }

                // The owner is set without its own commit, so the commit on the next line covers
                // it.
                SetManagedByWithoutCommit(deviceObj, realUserDn);

                deviceObj.CommitChanges();

                // A password is set only for objects created in this call, after all attribute
                // writes are committed. GeneratePassword gives 20 characters, at least 5 of them
                // non-alphanumeric.
                if (setPassword)
                {
                    logger.Debug("Setting computer password");
                    deviceObj.Invoke("SetPassword", new object[] { Membership.GeneratePassword(20, 5) });
                    deviceObj.CommitChanges();
                }

                // Reports the object's actual parent, which differs from the requested container
                // when an adjoined computer was left in place.
                enrollContainer = (string)deviceObj.Parent.Properties["distinguishedName"].Value;
                result.Code = Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.Success;
                result.Message = "Computer object at " + deviceObj.Properties["distinguishedName"].Value +
                                 " for deviceId " + deviceId + " and user " + username;

                logger.Info(result.Message);
                return result;
            }
            catch (Exception ex)
            {
                result.Message = string.Format("CreateMachineForDevice Exception: {0}", ex);
                logger.Error(result.Message);
                return result;
            }
            finally
            {
                // Disposes whichever handle deviceObj holds at the end, including one opened again
                // after a move.
                if (deviceObj != null)
                {
                    deviceObj.Dispose();
                }
            }
        }

        /// <summary>
        /// Searches the given domain for an object with this account name and returns the first
        /// hit, or null. The value is escaped before it goes into the filter, and a null name
        /// throws at once.
        /// </summary>
        private SearchResult GetEntryBySAMAccountName(string sAMAccountName, string searchRoot)
        {
            if (sAMAccountName == null)
            {
                throw new ArgumentException("sAMAccountName should not be null");
            }

            var filter = string.Format("(&(sAMAccountName={0}))", ADUtils.EscapeSearchFilterLiteral(sAMAccountName));
            return ADHelper.SearchForMultiple(filter, searchRoot).FirstOrDefault();
        }
        #endregion

        #region Environment Info Recording
        /// <summary>
        /// Environment job. It logs to a separate "EnvironmentInfo" logger and keeps any
        /// permission-check failure from escaping the job.
        /// </summary>
        private static void EnvironmentLog()
        {
            var logger = LogManager.GetLogger("EnvironmentInfo");
            try
            {
                CheckContainerPermission(logger);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Failed to check container permission. Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Warns when the proxy's account appears to lack rights on an enrollment container:
        /// creating child computers, writing properties of child computers and deleting child
        /// computers. It gathers the SIDs of the account and its groups, filters the container's
        /// Allow rules down to those SIDs, and tests each right on its own. Only warnings and
        /// errors are logged; nothing is changed.
        /// </summary>
        private static void CheckContainerPermission(ILog logger)
        {
            logger.DebugFormat("Checking container permission.");

            // When the process runs as LocalSystem, its domain identity is the computer account,
            // so that account's SID is used; otherwise the process user's SID is used.
            var currentIdentity = WindowsIdentity.GetCurrent().IsSystem ? new SecurityIdentifier(Account.GetComputerSid()) : WindowsIdentity.GetCurrent().User;

            string currentUserDn = null;
            HashSet<SecurityIdentifier> sids = null;
            try
            {
                using (var principalContext = ADHelper.GetPrincipalContext(null))
                {
                    using (var user = Principal.FindByIdentity(principalContext, IdentityType.Sid, currentIdentity.Value))
                    {
                        if (user != null)
                        {
                            currentUserDn = user.DistinguishedName;
                            // Group SIDs of the account; the account's own SID is added after this
                            // block.
                            sids = user.GetGroups().OfType<Principal>().Select(p => p.Sid).ToHashSet();
                        }
                        else
                        {
                            logger.ErrorFormat("Failed to get security groups for current user: {0}", currentIdentity);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Failed to get security groups for current user: {0}, Exception: {1}", currentIdentity, ex);
                return;
            }

            // adjoined device has more identities in context of local domain.
            // use a hashset to simplify logic.
            sids.Add(currentIdentity);
            // store a hashset without Builtin (which doesn't have a SecurityIdentifier.AccountDomainSid) for a performance purpose when current user is in the same domain as enrollment OU
            var sidsWithoutBuiltInSid = sids.Where(s => s.AccountDomainSid != null).ToHashSet();

            foreach (var enrollmentGroup in iOSSettings.EnrollmentGroups)
            {
                var container = iOSSettings.EnrollmentContainerForGroup(enrollmentGroup);
                using (DirectoryEntry computersContainer = ADHelper.GetObjectByDN(container))
                {
                    if (computersContainer == null)
                    {
                        logger.WarnFormat("Failed to find directory entry for container {0}", container);
                        continue;
                    }

                    try
                    {
                        // Chooses the SID set: in the same domain every collected SID counts, and
                        // in another domain the set without builtin SIDs (those with no
                        // AccountDomainSid) is used.
                        bool isSameDomain = string.Equals(ADUtility.DomainFromDN(container), ADUtility.DomainFromDN(currentUserDn));

                        // Reads explicit and inherited rules and keeps only SID-based Allow rules
                        // for the collected identities.
                        var rules = computersContainer.ObjectSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier))
                            .OfType<ActiveDirectoryAccessRule>()
                            .Where(rule => rule.IdentityReference is SecurityIdentifier)
                            .Where<ActiveDirectoryAccessRule>(rule => isSameDomain ? sids.Contains(rule.IdentityReference as SecurityIdentifier) : sidsWithoutBuiltInSid.Contains(rule.IdentityReference as SecurityIdentifier))
                            .Where<ActiveDirectoryAccessRule>(rule => rule.AccessControlType == AccessControlType.Allow).ToList();
                        // CreateChild must apply to computer objects: ObjectType is either the
                        // fixed schema GUID or empty, which covers all object types.
                        if (!rules.Any(rule => rule.ActiveDirectoryRights.HasFlag(ActiveDirectoryRights.CreateChild)
                            // Expected to be ObjectType of BF967A86-0DE6-11D0-A285-00AA003049E2 but "Authenticated Users" has ObjectType of "Empty".
                            && (rule.ObjectType == s_computerSchemaGuid || rule.ObjectType == Guid.Empty)))
                        {
                            logger.WarnFormat("Proxy does not have CreateChild computer permission on container {0}.", container);
                        }

                        // WriteProperty counts only when the rule is inherited by child objects
                        // (InheritanceType other than None), because it must reach the device
                        // objects under the container.
                        if (!rules.Any(rule =>
                            {
                                if (rule.ActiveDirectoryRights.HasFlag(ActiveDirectoryRights.WriteProperty))
                                {
                                    if (rule.ObjectType == s_computerSchemaGuid || rule.ObjectType == Guid.Empty)
                                    {
                                        // Rule applies to device object (as opposed to rule applies to current object)
                                        return rule.InheritanceType != ActiveDirectorySecurityInheritance.None;
                                    }
                                }
                                return false;
                            }))
                        {
                            logger.WarnFormat("Proxy does not have WriteProperty permission on child computer objects of container {0}.", container);
                        }

                        // Delete is checked the same way as WriteProperty.
                        if (!rules.Any(rule =>
                        {
                            if (rule.ActiveDirectoryRights.HasFlag(ActiveDirectoryRights.Delete))
                            {
                                if (rule.ObjectType == s_computerSchemaGuid || rule.ObjectType == Guid.Empty)
                                {
                                    return rule.InheritanceType != ActiveDirectorySecurityInheritance.None;
                                }
                            }

                            return false;
                        }))
                        {
                            logger.WarnFormat("Proxy does not have Delete permission on child computer objects of container {0}.", container);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorFormat("Failed to check permission for container: {0}, Exception: {1}", container, ex);
                    }
                }
            }

            logger.DebugFormat("Finished checking container permission.");
        }
        #endregion

        #region Adjoin Services

        /// <summary>
        /// True when operatingSystemServicePack contains a fixed marker and operatingSystem
        /// contains "OS X". Missing values become empty strings, so an object without them never
        /// counts as CDC-managed.
        /// </summary>
        private bool IsOSXManagedByCDC(AbstractDirectoryEntry deviceObj)
        {
            string servicePack = deviceObj.GetValue<string>("operatingSystemServicePack") ?? string.Empty;
            string os = deviceObj.GetValue<string>("operatingSystem") ?? string.Empty;
            return servicePack.Contains("ZalmevikDC") && os.Contains("OS X");
        }

        /// <summary>
        /// True when the object carries a tenant ID; used to decide whether an existing OS X
        /// computer may be adopted.
        /// </summary>
        private bool IsManagedByCloud(DirectoryEntry deviceObj)
        {
            return !string.IsNullOrEmpty(CrammedMobileAttributes.GetTenantId(deviceObj));
        }
        #endregion

        #region Misc Helpers

        /// <summary>
        /// Runs an action with the given name and, after directory COM errors, with numbered
        /// variants until one succeeds. Attempt 0 uses the name cut to 64 characters, and attempt i
        /// uses its first 60 characters plus "_i", at most 64 characters up to i = 999. After a COM
        /// error the optional handler decides: true ends the method, while false or no handler
        /// moves to the next number. Other exceptions leave at once, and after 1000 failed attempts
        /// it throws. Example: "CN=Phone" fails and "CN=Phone_1" succeeds.
        /// </summary>
        private void ActionOnNewDeviceName(string deviceName, Action<string> normalAction, Func<DirectoryServicesCOMException, bool> failureAction = null)
        {
            string nameFormat = deviceName.Substring(0, Math.Min(deviceName.Length, 60)) + "_{0}";
            string currentDeviceName = deviceName;
            for (int i = 0; i <= 999; i++)
            {
                try
                {
                    // Cutting the prefix to 60 characters leaves room for '_' and up to three
                    // digits.
                    currentDeviceName = (i == 0) ? deviceName.Substring(0, Math.Min(deviceName.Length, 64)) : string.Format(nameFormat, i); // Use a number marker of 3 length
                    if (currentDeviceName.Length > 64) {
                        throw new Exception("failed to operate on device object, new device name exceeds maximum length. currentDeviceName.Length=" + currentDeviceName.Length);
                    }

                    if (normalAction != null) {
                        normalAction(currentDeviceName);
                    }
                }
                catch (DirectoryServicesCOMException comException)
                {
                    m_logger.WarnFormat("Trying device operation with device name {0}, but exception occurs: {1}", currentDeviceName, comException);
                    // A handler returning true also ends the method after a failure it recorded,
                    // so callers such as the rename step check their own result afterwards.
                    if (failureAction != null && failureAction(comException))
                    {
                        return;
                    }

                    continue;
                }
                // Reached only when the action finished without an exception.
                return;
            }
            throw new Exception("failed to operate on device object, maximum number of name retries reached.");
        }

        /// <summary>
        /// Returns the owner user's directory data for a device, or null when the device or owner
        /// is missing. The entry is disposed after serialization.
        /// </summary>
        public SerializedDirectoryEntry GetUserObjectForDevice(string deviceId, string container)
        {
            m_logger.Debug("GetUserObjectForDevice(" + deviceId + ", " + container + ")");
            using (DirectoryEntry userObject = GetUserObjectForDeviceInternal(deviceId, container))
            {
                if (userObject != null)
                {
                    return ADHelper.SerializeDirectoryEntry(userObject);
                }
            }
            return null;
        }

        public SerializedDirectoryEntry GetMachineObjectForDevice(string deviceId, string container)
        {
            m_logger.Debug("GetMachineObjectForDevice(" + deviceId + ", " + container + ")");
            SearchResult deviceObj = GetReadOnlyDeviceObject(deviceId, container);
            return deviceObj == null ? null : ADHelper.SerializeDirectoryEntry(deviceObj);
        }

        /// <summary>
        /// This and the two wrappers below log and forward. The private methods return false only
        /// when the device object is not found.
        /// </summary>
        public bool DisableMachineForDevice(string deviceId, string container)
        {
            m_logger.Debug("DisableMachineForDevice(" + deviceId + ", " + container + ")");
            return DisableDevice(deviceId, container);
        }

        public bool DeleteMachineForDevice(string deviceId, string container)
        {
            m_logger.Debug("DeleteMachineForDevice(" + deviceId + ", " + container + ")");
            return DeleteDevice(deviceId, container);
        }

        public bool EnableMachineForDevice(string deviceId, string container)
        {
            m_logger.Debug("EnableMachineForDevice(" + deviceId + ", " + container + ")");
            return EnableDevice(deviceId, container);
        }

        /// <summary>
        /// Returns the parent DN of the device object, that is, the OU or container holding it.
        /// Null when the device is missing or any lookup step throws.
        /// </summary>
        private string GetDeviceCurrentOU(string deviceId, string container)
        {
            string deviceOuDN = null;

            try
            {
                SearchResult deviceObj = GetReadOnlyDeviceObject(deviceId, container);
                if (deviceObj == null)
                {
                    m_logger.Error("Unable to find AD object for device: " + deviceId);
                    return null;
                }

                // Get device OU
                string deviceDN = deviceObj.Properties["distinguishedName"].OfType<string>().FirstOrDefault();
                deviceOuDN = ADUtility.GetParentDN(deviceDN);

                m_logger.Debug("Device object found, resultant ou: " + deviceOuDN);
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat("Fail to determine OU for device: deviceId={0}, exception={1}", deviceId, ex);
                return null;
            }

            return deviceOuDN;
        }

        /// <summary>
        /// Builds one entry per resolvable enrollment group in the current forest, with name, SID,
        /// GUID, mapped OU and that OU's policy as JSON, read with force. Groups that cannot be
        /// resolved are skipped with a warning; other failures are logged and rethrown.
        /// </summary>
        public List<EnrollmentGroupInfo> GetEnrollmentGroupList()
        {
            try
            {
                List<EnrollmentGroupInfo> enrollmentGroups = new List<EnrollmentGroupInfo>();

                foreach (var group in iOSSettings.EnrollmentGroupWithContainersFromCurrentForest)
                {
                    CreateGroupPrincipalBySidAndRunAction(group, (GroupPrincipal groupObj) =>
                    {
                        m_logger.DebugFormat("group {0}: groupObj.Name={1}, groupObj.Sid={2}, groupObj.Guid={3}",
                            group, groupObj.Name, groupObj.Sid, groupObj.Guid);
                        string ou = iOSSettings.EnrollmentContainerForGroup(group);
                        
                        RegistryPolicy reg = GroupPolicy.GetPolicyForOU(ou, true);
                        string jsonPolicy = null;
                        if (reg != null) {
                            // The OU is set on the policy object before serializing, so the JSON
                            // carries it.
                            reg.OU = ou;
                            jsonPolicy = JsonConvert.SerializeObject(reg);
                            m_logger.DebugFormat("jsonPolicy: {0}", jsonPolicy);
                        }

                        enrollmentGroups.Add(new EnrollmentGroupInfo()
                        {
                            Name = groupObj.Name,
                            Sid = groupObj.Sid.ToString(),
                            Guid = groupObj.Guid.ToString(),
                            Ou = ou,
                            Policy = jsonPolicy
                        });
                    });
                }

                return enrollmentGroups;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("GetEnrollmentGroupList Exception: {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Resolves a group given as a SID, optionally prefixed by a domain and a backslash, and
        /// runs the action on it inside its principal context. Example: "CORP\S-1-5-21-..." uses
        /// domain CORP, and a plain "S-1-5-21-..." uses Settings.DomainName. A backslash at
        /// position 0 is not treated as a separator. Nothing runs when the action is null or the
        /// group is not found.
        /// </summary>
        private void CreateGroupPrincipalBySidAndRunAction(string group, Action<GroupPrincipal> groupAction)
        {
            if (groupAction == null)
            {
                return;
            }

            string domainName = Settings.DomainName;
            string sidString = group;
            var backSlashPos = group.IndexOf("\\", StringComparison.Ordinal);
            if (backSlashPos > 0)
            {
                domainName = group.Substring(0, backSlashPos);
                sidString = group.Substring(backSlashPos + 1);
            }

            using (var ctx = ADHelper.GetPrincipalContext(domainName))
            {
                using (var groupPrincipal = GroupPrincipal.FindByIdentity(ctx, IdentityType.Sid, sidString))
                {
                    if (groupPrincipal == null)
                    {
                        m_logger.WarnFormat("CreateGroupPrincipalBySidAndRunAction - Failed to create GroupPrincipal {0}", group);
                        return;
                    }

                    // Run action
                    groupAction(groupPrincipal);
                }
            }
        }

        /// <summary>
        /// Copies the enrollment containers of the current forest. If enumeration throws midway,
        /// the containers read so far are returned.
        /// </summary>
        public List<string> GetOuList()
        {
            var result = new List<string>();

            try
            {
                foreach (var ou in iOSSettings.EnrollmentContainersFromCurrentForest)
                {
                    result.Add(ou);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("GetOuDict Exception: {0}", e);
            }

            return result;
        }

        /// <summary>
        /// Policy for a bulk device's OU, read with force; null on failure.
        /// </summary>
        public RegistryPolicy GetPolicyForBulkDevice(string deviceOu)
        {
            m_logger.Debug("GetPolicyForBulkDevice");
            try
            {
                return GroupPolicy.GetPolicyForOU(deviceOu, true);
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("GetPolicyForBulkDevice Exception: {0}", e);
            }

            return null;
        }

        /// <summary>
        /// Sets or clears the owner of a bulk-enrolled device. With a username, the user must
        /// exist; the owner is set, and the old user certificate is put on hold and removed from
        /// the object. A null username clears the owner and leaves certificates alone. One commit
        /// saves everything, and any failure returns false.
        /// </summary>
        public bool SetManagedByForBulkDevice(string deviceId, string container, string username)
        {
            m_logger.Debug("SetManagedByForBulkDevice");
            try
            {
                using (DirectoryEntry deviceObj = GetWritableDeviceObject(deviceId, container))
                {
                    if (deviceObj == null)
                    {
                        m_logger.Error("Unable to locate device's AD object");
                        return false;
                    }

                    SearchResult userObj = null;
                    if (username != null)
                    {
                        userObj = ADHelper.FindUserObject(username);
                        if (userObj == null)
                        {
                            m_logger.Error("Unable to locate user object");
                            return false;
                        }
                    }

                    using (deviceObj)
                    {
                        string userDn = GetDistinguishedNameFromUserObject(userObj);
                        SetManagedByWithoutCommit(deviceObj, userDn);

                        // If a new owner is set for device, the certificate which related with previous one will be revoked.
                        if (userDn != null)
                        {
                            var cert = CrammedMobileAttributes.GetUserCertificate(deviceObj);
                            RevokeCertificate("user cert", cert, CrlReason.CertificateHold);
                            CrammedMobileAttributes.SetUserCertificate(deviceObj, null, null);
                        }

                        deviceObj.CommitChanges();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("SetManagedByForBulkDevice Exception: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Null-safe: a null user, a missing attribute and an empty value list all give null.
        /// </summary>
        private static string GetDistinguishedNameFromUserObject(SearchResult userObj)
        {
            if (userObj != null && userObj.Properties.Contains("distinguishedName") && userObj.Properties["distinguishedName"].Count > 0)
            {
                return (string)userObj.Properties["distinguishedName"][0];
            }

            return null;
        }

        /// <summary>
        /// Returns group policy for the device's current OU, from cache unless force is set. When
        /// the cache has no entry for that OU, it reads again with force. That second read sits
        /// outside the try, so its exceptions reach the caller. Other failures give null.
        /// </summary>
        public RegistryPolicy GetPolicyForDevice(string deviceId, string container, bool force)
        {
            m_logger.Debug("GetPolicyForDevice(" + deviceId + ", " + container + ", " + (force ? "Force" : "Cached") + ")");

            string deviceOuDN = null;
            
            try
            {                
                SearchResult deviceObj = GetReadOnlyDeviceObject(deviceId, container);
                if (deviceObj == null)
                {
                    m_logger.Error("Cannot get policy, unable to find AD object for device: " + deviceId);
                    return null;
                }
                                
                // Get device OU
                string deviceDN = deviceObj.Properties["distinguishedName"].OfType<string>().FirstOrDefault();
                deviceOuDN = ADUtility.GetParentDN(deviceDN);

                m_logger.Debug("Device object found, resultant ou: " + deviceOuDN);

                return GroupPolicy.GetPolicyForOU(deviceOuDN, force);
            }
            catch (PolicyCache.NoCacheEntryForOUException)
            {
                m_logger.Warn("Unable to find cache entry for device's ou " + deviceOuDN + " - skipping cache and getting synchronously");

                return GroupPolicy.GetPolicyForOU(deviceOuDN, true);
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("GetPolicyForDevice Exception: {0}", e);
            }

            return null;
        }

        /// <summary>
        /// Pushes policy through the parameterless UpdateToCloud overload; no OU is chosen here.
        /// </summary>
        public void DoGpUpdate()
        {
            m_logger.Debug("DoGpUpdate");
            GroupPolicy.UpdateToCloud();
        }

        public PfxCertificateWithPassword GetWifiCertificate(string deviceId, string container)
        {
            m_logger.DebugFormat("GetWifiCertificate({0}, {1})", deviceId, container);
            try
            {
                using (DirectoryEntry deviceObj = GetWritableDeviceObject(deviceId, container))
                {
                    // Item1 is the Base64 PFX and Item2 its encrypted password; a null Item1 means
                    // no certificate is stored yet.
                    Tuple<string, string> mcert = CrammedMobileAttributes.GetMachineCertificate(deviceObj);
                    string rawCert = mcert.Item1;
                    string password = mcert.Item2;
                    if (rawCert != null)
                    {
                        m_logger.DebugFormat("Using certificate from device object");
                    }
                    else
                    {
                        // Otherwise, get one for user and store it
                        password = Guid.NewGuid().ToString("N");
                        // The domain comes from the object path and, with the account name, forms
                        // the UPN alternative name. The PFX password set just above is a new GUID
                        // of 32 hex digits.
                        string domain = ADUtility.DomainFromDN(deviceObj.Path);
                        string subject = (string)deviceObj.Properties["distinguishedName"][0];
                        string machineAccountWithDomain =
                            $"{deviceObj.Properties["sAMAccountName"][0]}@{domain}";
                        rawCert = new CertificateEnrollment()
                        {
                            Username = (string) deviceObj.Properties["sAMAccountName"].Value,
                            Domain = domain,
                            Impersonate = iOSSettings.WifiCertImpersonate,
                            Subject = subject,
                            CertificateAuthority = GetCertificateAuthority(),
                            Template = iOSSettings.WifiCertTemplate,
                            CertPassword = password,
                            MachineContext = true,
                            AlternateSubjectNames =
                            {
                                Tuple.Create(CertificateEnrollment.AlternativeNameType.UserPrincipalName,
                                    machineAccountWithDomain)
                            }
                        }.CreateCertificateFromTemplate();

                        if (rawCert == null)
                        {
                            m_logger.Error("Unable to create certificate for user");
                            return null;
                        }

                        // Conditionally update the device object
                        var encrypted = CloudRpc.CloudEncrypt(password);
                        if (encrypted.Code == Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.Success)
                        {
                            CrammedMobileAttributes.SetMachineCertificate(deviceObj, rawCert, encrypted.Value);
                            // Rescheduling opens the PFX with the plain password, so it must run
                            // before password is overwritten with the encrypted value.
                            RescheduleCheckDeviceCertByCert(rawCert, password);
                            password = encrypted.Value;
                        }
                        else
                        {
                            m_logger.ErrorFormat("Unable to encrypt certificate password, skipping storage on machine object: {0} -> {1}",
                                encrypted.Code, encrypted.Message);
                        }
                    }
                    return new PfxCertificateWithPassword { Password = password, PfxBase64 = rawCert };
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("GetWifiCertificate exception: {0}", ex);
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GetWifiCertificate, for the owner's user certificate. It reuses a stored
        /// one or else requests one for the owner with the Exchange template and settings, stores
        /// it if the password encrypts, and reschedules the certificate check. The subject and a
        /// UPN alternative name are added only when ExchangeCertIncludeSubject is on.
        /// </summary>
        public PfxCertificateWithPassword GetUserExchangeCertificate(string deviceId, string container, string subject)
        {
            m_logger.DebugFormat("GetUserExchangeCertificate({0}, {1}, {2})", deviceId, container, subject);
            try
            {
                using (DirectoryEntry deviceObj = GetWritableDeviceObject(deviceId, container))
                {
                    using (DirectoryEntry userObj = GetUserObjectForDeviceInternal(deviceId, container))
                    {
                        Tuple<string, string> cert = CrammedMobileAttributes.GetUserCertificate(deviceObj);
                        string rawCert = cert.Item1;
                        string password = cert.Item2;
                        if (rawCert != null)
                        {
                            m_logger.DebugFormat("Using certificate from device object");
                        }
                        else
                        {
                            // Otherwise, get one for user and store it
                            password = Guid.NewGuid().ToString("N");
                            string domain = ADUtility.DomainFromDN(userObj.Path);
                            string subjectAlternativeUpn;
                            try
                            {
                                // A missing userPrincipalName makes the index throw, and
                                // sAMAccountName is used instead.
                                subjectAlternativeUpn = userObj.Properties["userPrincipalName"][0].ToString();
                            }
                            catch
                            {
                                subjectAlternativeUpn = userObj.Properties["sAMAccountName"][0].ToString();
                            }
                            var upnWithDomain = subjectAlternativeUpn;
                            if ((!string.IsNullOrEmpty(upnWithDomain)) && (!upnWithDomain.Contains("@")))
                            {
                                upnWithDomain = $"{subjectAlternativeUpn}@{domain}";
                            }
                            m_logger.DebugFormat("Request cert for user: {0}", upnWithDomain);
                            var enroll = new CertificateEnrollment()
                            {
                                Username = subjectAlternativeUpn,
                                Domain = domain,
                                Impersonate = iOSSettings.ExchangeCertImpersonate,
                                CertificateAuthority = GetCertificateAuthority(),
                                Template = iOSSettings.ExchangeCertTemplate,
                                CertPassword = password,
                                MachineContext = iOSSettings.ExchangeCertMachineContext
                            };

                            if (iOSSettings.ExchangeCertIncludeSubject)
                            {
                                enroll.Subject = subject;
                                enroll.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.UserPrincipalName, upnWithDomain));
                            }
                            
                            rawCert = enroll.CreateCertificateFromTemplate();

                            if (rawCert == null)
                            {
                                m_logger.Error("Unable to create certificate for user");
                                return null;
                            }

                            // Conditionally update the device object
                            var encrypted = CloudRpc.CloudEncrypt(password);
                            if (encrypted.Code == Zalmevik.Cloud.Core.Interfaces.AuthorizedActionResult.ResultCode.Success)
                            {
                                CrammedMobileAttributes.SetUserCertificate(deviceObj, rawCert, encrypted.Value);
                                // As in the machine case, the reschedule runs while password still
                                // holds the plain value.
                                RescheduleCheckDeviceCertByCert(rawCert, password);
                                password = encrypted.Value;
                            }
                            else
                            {
                                m_logger.ErrorFormat("Unable to encrypt certificate password, skipping storage on machine object: {0} -> {1}",
                                    encrypted.Code, encrypted.Message);
                            }
                        }
                        return new PfxCertificateWithPassword { Password = password, PfxBase64 = rawCert };
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("GetUserExchangeCertificate exception: {0}", ex);
            }

            return null;
        }

        /// <summary>
        /// Issues a certificate for an arbitrary subject without touching any device object. An
        /// empty CA falls back to GetCertificateAuthority, and an empty template to the Wi-Fi
        /// template in machine context or the Exchange template otherwise. The generated plain
        /// password is returned with the PFX; nothing is stored or rescheduled. Null on failure.
        /// </summary>
        public PfxCertificateWithPassword GetClientCertificate(RequestCertInfo certInfo)
        {
            m_logger.DebugFormat("GetClientCertificate(Subject:{0}, CertificateAuthority:{1}, MachineContext:{2}, Template:{3}, SubjectAlternativeNames:{4}), AltNames: {5}",
                certInfo.Subject, certInfo.CertificateAuthority, certInfo.MachineContext, certInfo.Template, certInfo.SubjectAlternativeName == null ? "<none>" : String.Join(",", certInfo.SubjectAlternativeName), certInfo.AlternateSubjectNames == null ? "<none>" : String.Join(",", certInfo.AlternateSubjectNames.Select( tp => { return string.Format("{0}:{1}", tp.Item1, tp.Item2); }).ToList()));
            PfxCertificateWithPassword output = null;
            try
            {
                {
                    string password = Guid.NewGuid().ToString("N");

                    string ca = certInfo.CertificateAuthority;
                    if (string.IsNullOrWhiteSpace(ca))
                    {
                        ca = GetCertificateAuthority();
                    }

                    string template = certInfo.Template;
                    if (string.IsNullOrWhiteSpace(template))
                    {
                        template = certInfo.MachineContext ? iOSSettings.WifiCertTemplate : iOSSettings.ExchangeCertTemplate;
                    }

                    var enroll = new CertificateEnrollment()
                    {
                        Username = null,
                        Domain = null,
                        Impersonate = false,
                        Subject = certInfo.Subject,
                        CertificateAuthority = ca,
                        Template = template,
                        CertPassword = password,
                        MachineContext = certInfo.MachineContext,
                    };

                    // Alternative names from both request lists are merged into the enrollment
                    // request.
                    FixupCertRequest(certInfo.SubjectAlternativeName, certInfo.AlternateSubjectNames, enroll);

                    var rawCert = enroll.CreateCertificateFromTemplate();

                    if (rawCert == null)
                    {
                        m_logger.Error("Unable to create certificate for client");
                        return output;
                    }

                    output = new PfxCertificateWithPassword { Password = password, PfxBase64 = rawCert };
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("GetClientCertificate exception: {0}", ex);
            }

            return output;
        }

        private void FixupCertRequest(List<string> upnNames, List<Tuple<CertAltNameType, string>> alternateSubjectNames, CertificateEnrollment enrollRequest)
        {
            if (upnNames == null && alternateSubjectNames == null)
            {
                return;
            }

            if (enrollRequest.AlternateSubjectNames == null)
            {
                enrollRequest.AlternateSubjectNames = new List<Tuple<CertificateEnrollment.AlternativeNameType, string>>();
            }

            if (upnNames != null && upnNames.Count > 0)
            {
                foreach (var upn in upnNames)
                {
                    if (upn.StartsWith("upn:"))
                    {
                        // Split into at most two parts, so colons inside the value are kept.
                        var parts = upn.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        enrollRequest.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.UserPrincipalName, parts[1]));
                    }
                    else
                    {
                        m_logger.WarnFormat(
                            "GetClientCertificate: ignoring SAN {0} because it is not in expected format", upn);
                    }
                }
            }

            if (alternateSubjectNames != null && alternateSubjectNames.Count > 0)
            {
                foreach (var altName in alternateSubjectNames)
                {
                    if (altName.Item1 == CertAltNameType.UserPrincipleName)
                    {
                        enrollRequest.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.UserPrincipalName, altName.Item2));
                    }
                    else if (altName.Item1 == CertAltNameType.DirectoryName)
                    {
                        enrollRequest.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.DirectoryName, altName.Item2));
                    }
                    else if (altName.Item1 == CertAltNameType.EmailAddr)
                    {
                        enrollRequest.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.Rfc822Name, altName.Item2));
                    }
                    else if (altName.Item1 == CertAltNameType.DnsName)
                    {
                        enrollRequest.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.Dns, altName.Item2));
                    }
                    else if (altName.Item1 == CertAltNameType.IpAddr)
                    {
                        enrollRequest.AlternateSubjectNames.Add(Tuple.Create(CertificateEnrollment.AlternativeNameType.IpAddress, altName.Item2));
                    }
                    else
                    {
                        m_logger.WarnFormat(
                           "GetClientCertificate: ignoring SAN {0} because it is not in expected format. Format type: {1}", altName.Item2, altName.Item1);
                    }

                }

                // Removes duplicates by type plus lower-cased value, keeping the first. It runs
                // only when the typed list is non-empty. Example: UPN "A@x" and UPN "a@x" collapse
                // to "A@x".
                enrollRequest.AlternateSubjectNames = enrollRequest.AlternateSubjectNames.GroupBy(tp => (tp.Item1 + "||" + tp.Item2.ToLowerInvariant()))
                    .Select(tps => tps.First())
                    .ToList();
            }
        }

        /// <summary>
        /// Revokes each listed serial number in order with reason Superseded, against the given CA
        /// or the default one; an exception ends the loop.
        /// </summary>
        public void RevokeClientCertificates(List<string> certs, string ca)
        {
            m_logger.Debug("RevokeClientCertificates");
            if (string.IsNullOrWhiteSpace(ca))
            {
                ca = GetCertificateAuthority();
            }
            foreach (var cert in certs)
            {
                Certificate.Revoke(cert, CrlReason.Superseded, ca);
            }
        }

        /// <summary>
        /// Version number of IiOSProxy
        /// </summary>
        /// <returns>version (integer) of IiOSProxy</returns>
        public string IiOSProxyVersion()
        {
            // Fixed interface version string.
            return "1";
        }

        // Public interface methods below
        public static string CheckAndGetEnrollmentGroup(string username)
        {
            // Returns the first configured enrollment group the user belongs to, or null for a
            // blank username or no membership; the result is logged either way.
            var logger = GetLogger();

            string enrollmentGroup = null;
            if (string.IsNullOrWhiteSpace(username))
            {
                logger.Error("CheckAndGetEnrollmentGroup: username is null");
            }
            else
            {
                enrollmentGroup = ADHelper.FindFirstUserGroup(username, 
                    iOSSettings.EnrollmentGroupWithContainersFromCurrentForest);
            }

            logger.InfoFormat("CheckAndGetEnrollmentGroup({0}) returns enrollmentGroup: {1}", username, enrollmentGroup);
            return enrollmentGroup;
        }

        /// <summary>
        /// Returns the enrollment container for the user's group, or null when the user may not
        /// enroll.
        /// </summary>
        public string IsAllowedToEnroll(string username)
        {
            return EnrollCheck(username);
        }

        /// <summary>
        /// Static form behind IsAllowedToEnroll. Lookup errors are logged and give null, the same
        /// as having no group.
        /// </summary>
        public static string EnrollCheck(string username)
        {
            string enrollmentContainer = null;

            // Check user inputs
            var logger = GetLogger();
            logger.DebugFormat("IsAllowedToEnroll({0})", username);
            try
            {
                string enrollmentGroup = CheckAndGetEnrollmentGroup(username);
                if (enrollmentGroup != null)
                {
                    enrollmentContainer = iOSSettings.EnrollmentContainerForGroup(enrollmentGroup);
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("IsAllowedToEnroll() Exception: {0}", e);
            }

            logger.InfoFormat("IsAllowedToEnroll({0}) returned enrollContainer: {1}", username, enrollmentContainer ?? "<null>");
            return enrollmentContainer;
        }

        /// <summary>
        /// True only when the organization's DefaultAccessLevel equals Allow (0). Missing settings
        /// or a missing value give false.
        /// </summary>
        private bool CheckActiveSyncDefaultAccessAllowed(ExchangeActiveSync host)
        {
            // Collect current organization settings
            host.AddCommand("Get-ActiveSyncOrganizationSettings", null);
            host.AddCommand("Select-Object", p => p.Add("Property", "DefaultAccessLevel"));

            PSObject settings = host.Run().FirstOrDefault();
            if (settings == null)
            {
                m_logger.WarnFormat("Cannot get ActiveSync organization settings from {0}", host.DisplayName);
                return false;
            }

            var defaultAccessLevel = settings.Properties["DefaultAccessLevel"].Value as PSObject;
            if (defaultAccessLevel == null)
            {
                m_logger.WarnFormat("Cannot get ActiveSync DefaultAccessLevel from {0}", host.DisplayName);
                return false;
            }

            return ((int)defaultAccessLevel.BaseObject == (int)DeviceAccessLevel.Allow);
        }

        /// <summary>
        /// Lazy iterator: the cmdlets run on first enumeration, and mailboxes with an empty
        /// identity are skipped.
        /// </summary>
        private IEnumerable<string> GetActiveSyncMailboxIds(ExchangeActiveSync host)
        {
            host.AddCommand("Get-CASMailbox", null);
            host.AddCommand("Select-Object", p => p.Add("Property", new[] { "Identity" }));

            var mailboxes = host.Run();
            foreach (var mailbox in mailboxes)
            {
                string identity = mailbox.Properties["Identity"].Value.ToString();
                if (!string.IsNullOrEmpty(identity))
                {
                    yield return identity;
                }
            }
        }

        /// <summary>
        /// Finds the mailbox identity for an e-mail address. It first passes the address as
        /// Identity, then lists all mailboxes with unlimited result size and matches addresses.
        /// Exceptions in either step are logged, and the next step, or null, follows.
        /// </summary>
        private string GetActiveSyncMailboxIdByEmail(ExchangeActiveSync host, string email)
        {
            // NOTE:
            // Trying to look up the email using identity/alias/sam name is a lot faster but it won't include all possible mailboxes and hence might report that there is no mailbox under the identity.
            // So the first approach is to do a quick lookup using the email identity/alias/sam name.
            // The second approach is to do a slow lookup on all the mailboxes in the organization, matching the mail ids.
            // --------------------------------------------------------------------------------------------------------
            try
            {
                host.AddCommand("Get-CASMailbox", p => { p.Add("Identity", email); });
                host.AddCommand("Select-Object", p => p.Add("Property", new[] { "Identity", "EmailAddresses" }));

                var mailboxes = host.Run();
                // The quick result is also checked against its addresses, so a mailbox returned by
                // the Identity lookup must really carry the address.
                string identity = this.QueryMailBoxResultsForMailId(mailboxes, email, true);
                if (!string.IsNullOrWhiteSpace(identity))
                {
                    m_logger.DebugFormat("Quick search found mail box id for email {0}. Mail box id is {1}.", email, identity);
                    return identity;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Encountered exception when looking mail box id from email. Error: {0}. Will fallback to slow approach", ex);
            }

            // Approach 2
            // Do a slow lookup
            // -----------------
            try
            {
                m_logger.DebugFormat("Unable to find the mail box id for email {0} using a simple lookup. Performing a slow lookup", email);
                host.AddCommand("Get-CASMailbox", p => { p.Add("ResultSize", "Unlimited"); });
                host.AddCommand("Select-Object", p => p.Add("Property", new[] { "Identity", "EmailAddresses" }));

                var mailboxes = host.Run();
                string identity = this.QueryMailBoxResultsForMailId(mailboxes, email, false);
                if (!string.IsNullOrWhiteSpace(identity))
                {
                    m_logger.DebugFormat("Slow search found mail box id for email {0} is {1}.", email, identity);
                    return identity;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Encountered exception when looking mail box id from email using slow approach. Error: {0}.", ex);
            }
            return null;
        }

        private string QueryMailBoxResultsForMailId(ICollection<PSObject> mailBoxes, string email, bool logAddrProperty)
        {
            m_logger.DebugFormat("Mail box count: {0}", mailBoxes.Count);
            foreach (var mailbox in mailBoxes)
            {
                try
                {
                    var emailAddressPropertyInfo = mailbox.Properties["EmailAddresses"];
                    if (emailAddressPropertyInfo == null)
                    {
                        m_logger.DebugFormat("EmailAddresses property not found on mail box. Email: {0}", email);
                        continue;
                    }

                    var emailAddressPropertyValue = (PSObject)emailAddressPropertyInfo.Value;
                    // EmailAddresses arrives as a PSObject wrapping an ArrayList of address
                    // values.
                    var addressArray = (System.Collections.ArrayList)emailAddressPropertyValue.BaseObject;

                    if (addressArray == null || addressArray.Count <= 0)
                    {
                        m_logger.WarnFormat("EmailAddresses array list is empty. Email: {0}", email);
                        continue;
                    }

                    if (logAddrProperty)
                    {
                        string addr = addressArray.Cast<object>().Aggregate(string.Empty, (current, m) => current + m + ",");
                        m_logger.DebugFormat("EmailAddresses array for specified email {0} is {1}", email, addr);
                    }
                    foreach (var address in addressArray)
                    {
                        var addrString = address.ToString();
                        // We should do a case insensitive compare instead of Contains as this could result in wrong mail ids being returned.
                        var index = addrString.IndexOf(email, StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)
                        {
                            // According to http://technet.microsoft.com/en-us/library/bb201691(v=exchg.141).aspx, the mail attribute can start with "smtp:" if the mailbox has only one email address
                            // So we need to check both scenarios
                            if (index == 0 || addrString.Substring(0, index).Equals("SMTP:", StringComparison.OrdinalIgnoreCase))
                            {
                                string identity = mailbox.Properties["Identity"].Value.ToString();
                                m_logger.DebugFormat("Matched {0} for specified email {1}. Mail box Id: {2}", addrString, email, identity);
                                return identity;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_logger.WarnFormat("Encountered exception when enumerating mailbox. Error: {0}", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Not an iterator, so the cmdlets run at once. Returns the mailbox's allowed device IDs,
        /// keeping only string entries, or an empty sequence when the mailbox or the property is
        /// missing.
        /// </summary>
        private IEnumerable<string> GetActiveSyncAllowedDeviceIds(ExchangeActiveSync host, string identity)
        {
            host.AddCommand("Get-CASMailbox", p => p.Add("Identity", identity));
            host.AddCommand("Select-Object", p => p.Add("Property", "ActiveSyncAllowedDeviceIds"));

            PSObject info = host.Run().FirstOrDefault();
            if (info == null)
            {
                m_logger.WarnFormat("Cannot get ActiveSync devices from {0} : {1}", host.DisplayName, identity);
                return Enumerable.Empty<string>();
            }

            var deviceIds = info.Properties["ActiveSyncAllowedDeviceIds"].Value as PSObject;
            var enumerable = deviceIds == null ? null : deviceIds.BaseObject as System.Collections.IEnumerable;
            if (enumerable == null)
            {
                m_logger.WarnFormat("Cannot get ActiveSync allowed device IDs from {0} : {1}", host.DisplayName, identity);
                return Enumerable.Empty<string>();
            }

            return enumerable.OfType<string>();
        }

        /// <summary>
        /// Lazy iterator that returns only devices whose access state is Allowed; entries without
        /// an ID or state are skipped with a warning.
        /// </summary>
        private IEnumerable<string> GetActiveSyncActiveDeviceIds(ExchangeActiveSync host, string identity)
        {
            host.AddCommand("Get-ActiveSyncDeviceStatistics", p => p.Add("Mailbox", identity));
            host.AddCommand("Select-Object", p => p.Add("Property", new[] { "DeviceID", "DeviceAccessState" }));

            var devices = host.Run();
            foreach (var device in devices)
            {
                string deviceId = device.Properties["DeviceID"].Value as string;
                if (string.IsNullOrEmpty(deviceId))
                {
                    m_logger.WarnFormat("Cannot get ActiveSync Device ID from {0} : {1}", host.DisplayName, identity);
                    continue;
                }

                var accessState = device.Properties["DeviceAccessState"].Value as PSObject;
                if (accessState == null)
                {
                    m_logger.WarnFormat("Cannot get ActiveSync DeviceAccessState from {0} : {1} [{2}]", host.DisplayName, identity, deviceId);
                    continue;
                }

                if ((int)accessState.BaseObject == (int)DeviceAccessState.Allowed)
                {
                    yield return deviceId;
                }
            }
        }

        /// <summary>
        /// Replaces the mailbox's whole allowed list; callers pass the full merged list, not a
        /// delta.
        /// </summary>
        private void SetActiveSyncAllowedDeviceIds(ExchangeActiveSync host, string identity, List<string> deviceIds)
        {
            // Treat an empty array like a null.
            object deviceIdValue = null;
            if (deviceIds.Count > 0)
            {
                deviceIdValue = deviceIds.ToArray();
            }

            // Construct pipeline to send result
            host.AddCommand("Set-CASMailbox",
                p =>
                {
                    p.Add("Identity", identity);
                    p.Add("ActiveSyncAllowedDeviceIds", deviceIdValue);
                }
            );

            host.Run();
        }

        /// <summary>
        /// Reports a server's initialization state to the cloud; failures are only logged.
        /// </summary>
        private static void UpdateActiveSyncServer(ActiveSyncServer server)
        {
            var logger = GetLogger();
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel => channel.UpdateActiveSyncServer(server));
            }
            catch (Exception ex)
            {
                logger.WarnFormat("Unable Update Initalize State and Original Setting from the cloud: {0}", ex);
            }
        }

        /// <summary>
        /// Asks the cloud whether the server is still configured. The result defaults to true, so a
        /// failed call lets initialization continue.
        /// </summary>
        private static bool IsActiveSynServerExist(string uri, string activeSyncServerUuid)
        {
            var logger = GetLogger();
            bool result = true;
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<IiOSService>(channel => result = channel.IsActiveSyncServerExist(uri, activeSyncServerUuid));
            }
            catch (Exception ex)
            {
                logger.WarnFormat("Unable Check Is ActiveSyncServer Exist from the cloud: {0}", ex);
            }
            return result;
        }

        /// <summary>
        /// Starts initialization in the background and returns the same server object at once,
        /// before the work is done. The task records the original DefaultAccessLevel and adds every
        /// mailbox's allowed and currently allowed devices to its allow list. It then sets the
        /// organization default to Quarantine and reports Success. A failed step reports Fail. If
        /// the cloud no longer knows the server, the task stops without reporting.
        /// </summary>
        public ActiveSyncServer InitializeActiveSyncServer(ActiveSyncServer server)
        {
            m_logger.DebugFormat("InitializeActiveSyncServer({0})", server.Uri);

            Task.Factory.StartNew(() =>
            {
                // Time of the last check that the server still exists in the cloud.
                DateTime lastInUseCheckDate = DateTime.Now;

                // Setup and get the original access settings
                //
                // Lets assume we can connect to the server...flip to ERROR if we do not get a connection
                // back.
                ExchangeActiveSync host = null;
                try
                {
                    host = new ExchangeActiveSync(server);

                    m_logger.DebugFormat("Querying organization settings({0})", server.Uri);

                    host.AddCommand("Get-ActiveSyncOrganizationSettings", null);
                    host.AddCommand("Select-Object", p => p.Add("Property", new[] { "DefaultAccessLevel" }));

                    // An empty result gives 0, which is Allow in DeviceAccessLevel.
                    int originalSetting = host.Run()
                        .Select(s => (PSObject)s.Properties["DefaultAccessLevel"].Value)
                        .Select(v => (int)v.BaseObject)
                        .FirstOrDefault();
                    server.OriginalSetting = originalSetting;
                    m_logger.DebugFormat("InitializeActiveSyncServer({0}) - originally {1}. initializing", server.Uri, server.OriginalSetting);
                }
                catch (Exception ex)
                {
                    m_logger.ErrorFormat("Failed to retrieve original access level on {0}: {1}", server.Uri, ex.Message);
                    server.State = ActiveSynServerInitializeState.Fail;
                    UpdateActiveSyncServer(server);

                    if (host != null)
                    {
                        host.Dispose();
                    }

                    return;
                }

                List<string> ids;
                try
                {
                    // A failed mailbox listing is logged and treated as no mailboxes, so the
                    // quarantine step still runs.
                    ids = GetActiveSyncMailboxIds(host).ToList();
                }
                catch (Exception ex)
                {
                    m_logger.ErrorFormat("Failed to retrieve mailboxes from {0}: {1}", server.Uri, ex);
                    ids = new List<string>();
                }

                foreach (var id in ids)
                {
                    try
                    {
                        // Collect our existing connected devices to add them to the allow list
                        var devices = new List<string>();

                        // We have two stages to connecting a device - the "allowed" list and the actual connected list.
                        // To prevent locking folks out of the server, we need to add both before setting it to
                        // "block".
                        //
                        // Get the list of currently connected devices and add them to the allowed devices list
                        devices.AddRange(GetActiveSyncAllowedDeviceIds(host, id));
                        devices.AddRange(GetActiveSyncActiveDeviceIds(host, id));
                        // Distinct keeps an ID present in both lists only once.
                        devices = devices.Distinct().ToList();

                        // Set the complete list back
                        SetActiveSyncAllowedDeviceIds(host, id, devices);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorFormat("Failed to update ActiveSync device list for {1} on {0} : {2}", host.DisplayName, id, ex);
                        server.State = ActiveSynServerInitializeState.Fail;
                        UpdateActiveSyncServer(server);

                        host.Dispose();

                        return;
                    }

                    //Check weather server deleted from cloud side  
                    if (DateTime.Now.Subtract(lastInUseCheckDate).Minutes >= 5)
                    {
                        // Periodic existence check; a removed server ends the task quietly after
                        // disposing the host.
                        bool isServerExist = IsActiveSynServerExist(server.Uri, server.ActiveSyncServerUuid);
                        if (!isServerExist)
                        {
                            host.Dispose();
                            return;
                        }
                        lastInUseCheckDate = DateTime.Now;
                    }
                }

                try
                {
                    //Check weather server deleted from cloud side  
                    if (!IsActiveSynServerExist(server.Uri, server.ActiveSyncServerUuid))
                    {
                        // Returning here still runs the finally block, so the host is disposed,
                        // and no state is reported.
                        return;
                    }
 
                    // Now that the list is complete, we can turn out the server
                    host.AddCommand("Set-ActiveSyncOrganizationSettings", p => p.Add("DefaultAccessLevel", (int)DeviceAccessLevel.Quarantine));
                    host.Run();
                }
                catch (Exception ex)
                {
                    m_logger.ErrorFormat("Failed to quarantine access on {0}: {1}", host.DisplayName, ex);
                    server.State = ActiveSynServerInitializeState.Fail;
                    UpdateActiveSyncServer(server);

                    return;
                }
                finally
                {
                    host.Dispose();
                }

                // Success is reported only after the quarantine command ran.
                server.State = ActiveSynServerInitializeState.Success;
                UpdateActiveSyncServer(server);

                m_logger.DebugFormat("InitializeActiveSyncServer({0}) - done", server.Uri);
            });

            return server;
        }

        /// <summary>
        /// Single-server form of RevertActiveSyncServers.
        /// </summary>
        public void RevertActiveSyncServer(ActiveSyncServer server)
        {
            m_logger.DebugFormat("RevertActiveSyncServer({0})", server.Uri);
            RevertActiveSyncServers(new[] { server });
        }

        /// <summary>
        /// Writes each server's recorded OriginalSetting back as DefaultAccessLevel, opening one
        /// host per server. A failure on one server is logged, and the remaining servers still run.
        /// </summary>
        public void RevertActiveSyncServers(IEnumerable<ActiveSyncServer> servers)
        {
            foreach (var server in servers)
            {
                m_logger.DebugFormat("RevertActiveSyncServer({0})", server.Uri);
                if (server.OriginalSetting < 0)
                {
                    m_logger.InfoFormat("No original setting to restore to Exchange {0}", server.Uri);
                }

                // Check about active sync, and act accordingly
                ExchangeActiveSync host = null;
                try
                {
                    host = new ExchangeActiveSync(server);
                    host.AddCommand("Set-ActiveSyncOrganizationSettings", p => p.Add("DefaultAccessLevel", server.OriginalSetting));
                    host.Run();
                }
                catch (Exception ex)
                {
                    m_logger.ErrorFormat("Failed to revert Exchange server {0} to original settings: {1}", server.Uri, ex);
                }
                finally
                {
                    if (host != null)
                    {
                        host.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Derives the owner's mail address for a device: the mail attribute, else
        /// userPrincipalName, else "{samAccountName}@{domain}" with the domain taken from the user
        /// DN. Returns null when the device or owner cannot be found or a lookup throws.
        /// </summary>
        private string GuessMailboxId(string deviceId, string container)
        {
            // First get the email of the user that is enrolled on the device.
            try
            {
                SearchResult deviceObj = GetReadOnlyDeviceObject(deviceId, container);
                if (deviceObj == null)
                {
                    m_logger.WarnFormat("Failed guess mailbox address. Unable to find AD object for device: {0}", deviceId);
                    return null;
                }

                string userDN = CrammedMobileAttributes.GetManagedBy(deviceObj);
                DirectoryEntry userObj = userDN == null ? null : ADHelper.GetObjectByDN(userDN);
                if (userObj == null)
                {
                    m_logger.WarnFormat("Failed guess mailbox address. Unable to find user for device: {0}", deviceId);
                    return null;
                }

                string mail = userObj.Properties["mail"].Value as string;
                if (mail == null)
                {
                    mail = userObj.Properties["userPrincipalName"].Value as string;
                }

                if (mail == null)
                {
                    string sAMAccountName = userObj.Properties["samAccountName"].Value as string;
                    string fqdn = ADUtility.DomainFromDN(userObj.Properties["distinguishedName"].Value as string);
                    mail = string.Format("{0}@{1}", sAMAccountName, fqdn);
                }

                return mail;
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Failed to guess mailbox address for {0} in container {1}. Exception: {2}", deviceId, container, ex);
                return null;
            }
        }
        /// <summary>
        /// For each server it finds the mailbox for the address, reads its allowed device IDs,
        /// applies the transform, writes the full result back and reads it again for the log. Each
        /// remote step runs under m_retryPolicy, which retries any exception. A server where no
        /// mailbox is found is skipped; a failing server is logged, and the next one is tried. Each
        /// server's host is disposed in finally, also when skipped.
        /// </summary>
        private void ActOnActiveSyncDevice(List<ActiveSyncServer> servers, string email, Func<IEnumerable<string>, IEnumerable<string>> action)
        {
            foreach (var server in servers)
            {
                ExchangeActiveSync host = new ExchangeActiveSync(server);
                string identity = null;
                try
                {
                    m_logger.DebugFormat("Perform active sync operation for user {0} on server {1}.", email, server.Uri);
                    m_retryPolicy.ExecuteAction(() => { identity = this.GetActiveSyncMailboxIdByEmail(host, email); });
                    if (identity == null)
                    {
                        m_logger.DebugFormat("Unable to get mail box id for email {0}", email);
                        continue;
                    }

                    IEnumerable<string> deviceIds = null;
                    // GetActiveSyncAllowedDeviceIds runs its cmdlets eagerly, so the retry covers
                    // the remote call.
                    m_retryPolicy.ExecuteAction(() => { deviceIds = GetActiveSyncAllowedDeviceIds(host, identity); });
                    deviceIds = action(deviceIds);

                    // Materialized once, so a retried Set sends the same list.
                    var deviceIdList = deviceIds.ToList();
                    m_retryPolicy.ExecuteAction(() => { SetActiveSyncAllowedDeviceIds(host, identity, deviceIdList); });
                    m_logger.DebugFormat("Updated ActiveSync device list for {1} on {0}. {2} devices allowed.", server.Uri, identity, deviceIdList.Count);
                    IEnumerable<string> updatedDeviceIds = null;
                    m_retryPolicy.ExecuteAction(() => { updatedDeviceIds = GetActiveSyncAllowedDeviceIds(host, identity); });
                    m_logger.InfoFormat("Applied ActiveSync device list for {1} on {0}: {2}", server.Uri, identity, string.Join(",", updatedDeviceIds));
                }
                catch (Exception ex)
                {
                    m_logger.ErrorFormat("Failed to update ActiveSync device list for {1} on {0}. Exception: {2}",
                        server.Uri, identity, ex);
                }
                finally
                {
                    host.Dispose();
                }
            }
        }

        public void SetActiveSyncIds(List<ActiveSyncServer> servers, List<ActiveSyncAccount> accountSettings)
        {
            try
            {
                foreach (var setting in accountSettings)
                {
                    m_logger.DebugFormat(
                        "SetActiveSyncIds for {0} with AllowedActiveSyncIds: ({1}) BlockedActiveSyncIds: ({2})",
                        setting.Account,
                        string.Join(",", setting.AllowedActiveSyncIds),
                        string.Join(",", setting.BlockedActiveSyncIds));
                    // The transform removes blocked IDs, then adds allowed ones. Example: current
                    // [A, B, C], blocked [B] and allowed [D] give [A, C, D]; an ID in both lists
                    // ends up allowed.
                    this.ActOnActiveSyncDevice(servers, setting.Account, list => list.Except(setting.BlockedActiveSyncIds).Union(setting.AllowedActiveSyncIds));
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("SetActiveSyncIds() Exception: {0}", e);
            }
        }

        /// <summary>
        /// Like SetActiveSyncIds, but settings arrive per device. Each device is mapped to its
        /// owner's mailbox address, settings for the same address are merged, and the result is
        /// applied once per address. Devices whose mailbox cannot be guessed are skipped.
        /// </summary>
        public void SetActiveSyncDevices(List<ActiveSyncServer> servers, List<ActiveSyncDevice> deviceSettings)
        {
            try
            {
                Dictionary<string, string> identityMappingCache = new Dictionary<string, string>();

                var data = deviceSettings
                    .Select(setting =>
                    {
                        // One cache key per device and container pair, so a repeated pair is
                        // guessed once; null results are cached too.
                        string key = string.Format("eas_{0}_{1}", setting.DeviceId, setting.Container);
                        string identity = null;
                        if (!identityMappingCache.TryGetValue(key, out identity))
                        {
                            identity = this.GuessMailboxId(setting.DeviceId, setting.Container);
                            identityMappingCache.Add(key, identity);
                        }

                        if (identity == null)
                        {
                            m_logger.WarnFormat("Cannot update ActiveSync status for {0} (container {1}). Unable to find mailbox for device",
                                setting.DeviceId, setting.Container);
                            return null;
                        }

                        return new { Identity = identity, AllowedSyncIds = setting.AllowedActiveSyncIds, BlockedSyncIds = setting.BlockedActiveSyncIds };
                    })
                    .Where(obj => obj != null)
                    .GroupBy(obj => obj.Identity)
                    .Select(g => new { Mail = g.Key, AllowedSyncIds = g.SelectMany(s => s.AllowedSyncIds).Distinct(), BlockedSyncIds = g.SelectMany(s => s.BlockedSyncIds).Distinct() });

                // The query runs when first enumerated here. Allowed and blocked IDs of all
                // devices of one mailbox are joined without repeats. Example: two devices of one
                // user with allowed [A] and [B] give allowed [A, B].
                foreach (var setting in data)
                {
                    m_logger.DebugFormat(
                        "SetActiveSyncDevices {0} AllowedActiveSyncIds: ({1}) BlockedActiveSyncIds: ({2})",
                        setting.Mail,
                        string.Join(",", setting.AllowedSyncIds),
                        string.Join(",", setting.BlockedSyncIds));
                    this.ActOnActiveSyncDevice(servers, setting.Mail, list => list.Except(setting.BlockedSyncIds).Union(setting.AllowedSyncIds));
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("SetActiveSyncDevices() Exception: {0}", e);
            }
        }

        /// <summary>
        /// Lists the DNs of all organizational units and containers in the current forest,
        /// optionally only those whose name contains the keyword. Example: keyword Sales gives
        /// (&amp;(|(objectCategory=organizationalUnit)(objectCategory=container))(name=*Sales*)).
        /// Errors are logged and rethrown.
        /// </summary>
        public List<string> SearchContainers(string keyword)
        {
            try
            {
                // Prepare ldap query filter
                string filter = $"(|(objectCategory=organizationalUnit)(objectCategory=container))";
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    // Escaping keeps characters such as '*' or '(' in the keyword literal inside
                    // the filter.
                    keyword = ADUtils.EscapeSearchFilterLiteral(keyword);
                    filter = $"(&{filter}(name=*{keyword}*))";
                }

                // Query for containers in current forest
                var containers = ADHelper.SearchForMultipleInCurrentForest(filter, new[] { "distinguishedName" }).Select(result => result.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString()).ToList();
                return containers;
            }
            catch (Exception e)
            {
                m_logger.WarnFormat("Failed to search containers by keyword {0}. Error: {1}", keyword, e);
                throw;
            }
        }

        /// <summary>
        /// Pass-through to Certificate.GetCAs.
        /// </summary>
        public List<string> GetCAs()
        {
            return Certificate.GetCAs();
        }

        /// <summary>
        /// Wraps the template lookup so that callers get an error code instead of an exception;
        /// GetAdCertificateTemplates below works the same way.
        /// </summary>
        public GetCertificateTemplateResponse GetCaCertificateTemplates(string certAuthority, string dcDnsName, ICollection<string> templateNames)
        {
            var result = new GetCertificateTemplateResponse();
            try
            {
                result.CertificateTemplates = Certificate.GetCaCertificateTemplates(certAuthority, dcDnsName, templateNames);
                result.ErrorCode = CertificateTemplateErrorCode.Success;
            }
            catch (Exception ex)
            {
                result.ErrorCode = GetErrorCode(ex);
            }
            return result;
        }

        public GetCertificateTemplateResponse GetAdCertificateTemplates(string dcDnsName)
        {
            var result = new GetCertificateTemplateResponse();
            try
            {
                result.CertificateTemplates = Certificate.GetAdCertificateTemplates(dcDnsName);
                result.ErrorCode = CertificateTemplateErrorCode.Success;
            }
            catch (Exception ex)
            {
                result.ErrorCode = GetErrorCode(ex);
            }
            return result;
        }

        private static CertificateTemplateErrorCode GetErrorCode(Exception ex)
        {
            // Only a COMException with this code maps to CertAuthorityNotFound. Everything else is
            // Failed.
            if (ex is System.Runtime.InteropServices.COMException && (ex as System.Runtime.InteropServices.COMException).ErrorCode == RPC_SERVER_UNAVAILABLE)
            {
                return CertificateTemplateErrorCode.CertAuthorityNotFound;
            }
            else
            {
                return CertificateTemplateErrorCode.Failed;
            }
        }
        #endregion

    }
}
