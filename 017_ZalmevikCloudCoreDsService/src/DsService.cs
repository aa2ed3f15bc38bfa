/*
 * Keeps this machine's directory data in step with a cloud service. Start creates a cancellation
 * token source and a Quartz-backed job manager, then runs StartHelper on a background thread.
 * StartHelper syncs settings, schedules publication of the internal proxy URI into the machine's
 * service connection point, loads the AD environment cache, and schedules recurring jobs for cache
 * refresh, environment notification, change detection and environment logging. The change detector
 * calls back into AnnounceUserChanged and AnnounceADObjectChanged, which send each batch to
 * ICoreService over a cloud RPC and then write the batch to the debug log. Stop cancels the shared
 * token, waits for the start thread, disposes the detector, withdraws the proxy URI and disposes
 * the job manager, in that order. ProxyCanBeFound is a static tri-state flag shared by all
 * instances, and it decides whether Stop touches the service connection point.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime;
using System.Security.Principal;
using System.Threading;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Helpers.Quartz;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Newtonsoft.Json;
using Quartz.Impl;
using Random = Zalmevik.Dravonex.Core.Random;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Implements the ICfw2Service lifecycle. Only Start, Stop and Shutdown do work, and the
    /// remaining hooks are empty.
    /// </summary>
    public class DsService : Zalmevik.Dravonex.ServiceModel.Service.ICfw2Service
    {
        static readonly ILog s_logger = LogManager.GetLogger("DsService");

        // Define the default attributes used for dump AD notifications to cloud
        static readonly string[] s_defaultDumpAttributes = new string[]
        {
            "name",
            "distinguishedName",
            "objectGuid",
            "objectSid",
            CustomSerializedDirectoryEntryProperties.GroupObjectGuids,
            "member",
            "memberOf"
        };

        /// <summary>
        /// Fallback for the Debug.MaxValueCountToDump setting. In a partial dump, a group-GUID,
        /// member or memberOf list with more values than this is replaced by a single count string.
        /// </summary>
        static readonly int s_defaultMaxValueCountToDump = 50;

        /// <summary>
        /// Set by Start and cleared by Stop. A non-null value makes a second Start return without
        /// doing anything, so the service can be restarted only after Stop has run.
        /// </summary>
        private Thread m_startThread;
        /// <summary>
        /// Created in Start and disposed and nulled near the end of Stop. SetupInternalProxyUri and
        /// RemoveInternalProxyUri check it for null before using it.
        /// </summary>
        private BackgroundJobManager m_backgroundMgr;
        /// <summary>
        /// Created inside StartHelper only after the environment load and only if cancellation was
        /// not requested, so it can still be null when Stop runs.
        /// </summary>
        private ADChangeDetector m_adChangeDetector;
        /// <summary>
        /// Created in Start only when ServiceManager is enabled. Its token goes to the job manager
        /// and to the blocking environment update. Stop cancels it first and disposes it last, and
        /// a null value makes Stop return early.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSource;
        /// <summary>
        /// Backing store for ProxyCanBeFound: -1 means unknown, 0 means false and 1 means true. An
        /// int is used so that Interlocked can read and write it atomically across threads.
        /// </summary>
        private static int m_proxyCanBeFound = -1;

        /// <summary>
        /// Multi-valued attribute on the service connection point. This class adds and removes only
        /// Settings.InternalProxyUri and leaves any other values in place.
        /// </summary>
        private const string m_proxyLocatorAttr = "zalmevik.mobile.proxyUri";

        /// <summary>
        /// Single-valued attribute on the service connection point. It is overwritten on every
        /// successful setup run with the service account SPN, which may be null.
        /// </summary>
        private const string m_scpContainerProxySpnAttr = "zalmevik.mobile.proxySPN";

        public DsService()
        {
            s_logger.DebugFormat("GC mode - is Server GC: {0}", GCSettings.IsServerGC);

            // Registration comes first, so Start can later consult
            // ServiceManager.Instance().IsEnabled.
            ServiceManager.Instance().Add(this);
        }

        /// <summary>
        /// Runs on the start thread. The settings sync comes first so that setting changes take
        /// effect before the long environment load, and the cancellation check afterwards stops
        /// Stop from racing with job scheduling.
        /// </summary>
        private void StartHelper()
        {
            // Before anything "big" get started and take a potentially considerable time,
            // check for configuration updates that might be needed so we can react to those
            // such as resynchronizing AD environment.
            SettingsHelper.SyncSettingsDuringStart("DsService.StartHelper");


            // Setup the internal proxy scp for the first time. The actual once a day
            // update will be done using the background job.
            int startDelay = Random.Instance.Next(Settings.GetInt("setupInternalProxyUriStartupDelayMin", 60),
                Settings.GetInt("setupInternalProxyUriStartupDelayMax", 120));
            // Scheduled before the slow AD load, so publication begins 60 to 120 seconds after
            // start whatever the load takes. A non-positive SetupInternalProxyUriInterval disables
            // it. After its first success the job reschedules itself at a longer interval.
            AddBackgroundJobWithStartDelay("SetupInternalProxyUri", Settings.SetupInternalProxyUriInterval, startDelay,
                SetupInternalProxyUri);

            // Initialize AD data until cache update frequency job will update it once a while...
            s_logger.DebugFormat("DsService.StartHelper: Start initializing AD environment cache");
            // Blocks until the cache is loaded. It takes the shared token, so a Stop during
            // startup can cut it short, which is why cancellation is checked right after it.
            ADUtility.Environment.Update(m_cancellationTokenSource.Token, false,
                "DsService.StartHelper");

            // remember to check cancellation token and stop. we don't want to setup any more jobs
            if (m_cancellationTokenSource.IsCancellationRequested)
            {
                s_logger.DebugFormat("Cancellation requested, exitting starter thread");
                return;
            }

            //
            // schedule all the jobs to start doing their thing...
            //

            if (ADUtility.UseLegacyADEnvCache())
            {
                // Legacy cache refresh every ADseconds seconds, 3600 by default. With the random
                // delay below, the first run with 3600 comes between 3600 and about 5400 seconds
                // after scheduling.
                AddBackgroundJobRandomStartDelay("updateADCache", Settings.GetInt("ADseconds", 3600), cancelToken =>
                {
                    ADUtility.Environment.Update(cancelToken, false, "UpdateDomainCache");
                });
            }

            // Unlike the random-delay jobs, the first environment notification runs a fixed 120
            // seconds after scheduling.
            AddBackgroundJobWithStartDelay("notifyEnvironmentChanged", Settings.NotifyDomainInfoInterval, 120,
                EnvironmentNotifier.Notify);

            // The detector must exist before its CheckChanges is scheduled. It is kept in the
            // field so that Stop can dispose it.
            m_adChangeDetector = new ADChangeDetector(AnnounceUserChanged, AnnounceADObjectChanged);
            AddBackgroundJobRandomStartDelay("detectADChanges", Settings.UserChangeCheckInterval,
                m_adChangeDetector.CheckChanges);

            // log AD Environment cache periodically.
            m_backgroundMgr.AddInfiniteJob("logADEnvironment",
                TimeSpan.FromSeconds(Settings.LogEnvironmentInfoInterval),
                DateTime.UtcNow,
                ADEnvironmentLogger.LogEnvironmentInfo);
        }

        /// <summary>
        /// Splits the batch by change type. For Added and Removed items only Item2 is kept. For
        /// Changed items Item2 and Item3 are paired, and the dump reads the pair as new then old.
        /// Any exception, including one thrown while dumping after the RPC has already succeeded,
        /// sets eventArgs.Success to false.
        /// </summary>
        private void AnnounceADObjectChanged(object sender, BatchNotifier.BatchFullEventArgs eventArgs)
        {
            try
            {
                // send changes to cloud service via CoreService at the proxy bridge

                var added = eventArgs.Batch
                    .Where((x) => x.Item1 == ADObjectChangeType.Added)
                    .Select((x) => x.Item2).ToList();
                var removed = eventArgs.Batch
                    .Where((x) => x.Item1 == ADObjectChangeType.Removed)
                    .Select((x) => x.Item2)
                    .ToList();
                var changed = eventArgs.Batch
                    .Where((tuple) => tuple.Item1 == ADObjectChangeType.Changed)
                    .Select((tuple) => new Tuple<SerializedDirectoryEntry, SerializedDirectoryEntry>(tuple.Item2,
                        tuple.Item3))
                    .ToList();

                s_logger.DebugFormat("AnnounceADObjectChanged(added:{0}, changed:{1}, removed:{2})", added.Count,
                    changed.Count, removed.Count);

                // One RPC carries the whole batch. Arguments go in the order removed, added,
                // changed, which differs from the order the lists are built.
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel =>
                {
                    channel.NotifyEntitiesChanged2(
                        removed,
                        added,
                        changed);
                });
                s_logger.DebugFormat("Notified cloud AnnounceADObjectChanged (added:{0}, changed:{1}, removed:{2}) @ {3}",
                    added.Count,
                    changed.Count,
                    removed.Count,
                    DateTime.Now);

                DumpADObjectNotificationDetails(removed, added, changed);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("AnnounceADObjectChanged() failed: {0}", ex);

                eventArgs.Success = false;
            }
        }

        /// <summary>
        /// Same flow as AnnounceADObjectChanged, except the event args already hold separate user
        /// lists and changed users are single entries, not old/new pairs.
        /// </summary>
        private void AnnounceUserChanged(object sender, ADUserBatchNotifier.ChangeEventArgs eventArgs)
        {
            try
            {
                // send changes to cloud service via CoreService at the proxy bridge
                s_logger.DebugFormat("AnnounceUserChanged(added:{0}, changed:{1}, removed:{2})",
                    eventArgs.Added.Count,
                    eventArgs.Changed.Count,
                    eventArgs.Removed.Count);

                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel =>
                    channel.NotifyUsersChanged(eventArgs.Removed, eventArgs.Added, eventArgs.Changed));
                s_logger.DebugFormat("Notified cloud. AnnounceUserChanged (added:{0}, changed:{1}, removed:{2}) @ {3}",
                    eventArgs.Added.Count,
                    eventArgs.Changed.Count,
                    eventArgs.Removed.Count,
                    DateTime.Now);

                DumpUserNotificationDetails(eventArgs.Removed, eventArgs.Added, eventArgs.Changed);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("AnnounceUserChanged() failed: {0}", ex);

                eventArgs.Success = false;
            }
        }

        /// <summary>
        /// Determines whether ro not to dump detailed notification details
        /// </summary>
        private static bool ShouldDumpNotificationDetails()
        {
            // This flag does not decide whether a dump happens, since the dump methods always log
            // at debug level. It chooses full entries when true and partial entries from
            // CreatePartialSerializedDirectoryEntryForDump when false, which is the default.
            return Settings.GetBool("Debug.DetailedNotificationDump", false);
        }

        /// <summary>
        /// Create partial serialized directory entry with selected attributes
        /// Also truncate the oversize attributes to make debugging log more readable
        /// </summary>
        /// <param name="sde">SerializedDirectoryEntry to filter</param>
        /// <returns>Serialized Directory Entry with partial attributes</returns>
        private static SerializedDirectoryEntry CreatePartialSerializedDirectoryEntryForDump(
            SerializedDirectoryEntry sde)
        {
            // Read on every call, so a setting change applies to the next entry dumped.
            var maxValueCount = Settings.GetInt("Debug.MaxValueCountToDump", s_defaultMaxValueCountToDump);

            // Keeps only the attributes in s_defaultDumpAttributes. The truncation below edits the
            // Properties of this new entry.
            var newSde = new SerializedDirectoryEntry(sde, s_defaultDumpAttributes);

            // Truncate oversize value which could be group memberships, direct user members or nested user members
            if (newSde.Properties.ContainsKey(CustomSerializedDirectoryEntryProperties.GroupObjectGuids) &&
                newSde.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids].Count > maxValueCount)
            {
                newSde.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids] = new List<string>
                {
                    $"{newSde.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids].Count} group Guids"
                };
            }

            if (newSde.Properties.ContainsKey("member") &&
                newSde.Properties["member"].Count > maxValueCount)
            {
                newSde.Properties["member"] = new List<string>
                {
                    $"{newSde.Properties["member"].Count} members"
                };
            }

            if (newSde.Properties.ContainsKey("memberOf") &&
                newSde.Properties["memberOf"].Count > maxValueCount)
            {
                newSde.Properties["memberOf"] = new List<string>
                {
                    $"{newSde.Properties["memberOf"].Count} groups"
                };
            }

            return newSde;
        }

        /// <summary>
        /// Dump AD user changes detected during CheckADForChanges
        /// </summary>
        /// <param name="removed"></param>
        /// <param name="added"></param>
        /// <param name="changed"></param>
        private void DumpUserNotificationDetails(List<SerializedDirectoryEntry> removed,
            List<SerializedDirectoryEntry> added, List<SerializedDirectoryEntry> changed)
        {
            // With nothing to report, even the Begin and End marker lines are skipped.
            if (removed.Count == 0 && added.Count == 0 && changed.Count == 0)
            {
                return;
            }

            // Read once, so every entry in one dump uses the same full or partial mode.
            var shouldDumpAttrs = ShouldDumpNotificationDetails();

            s_logger.DebugFormat("Begin AnnounceUserChanged Notification Detail Dump (shouldDumpAllAttributes={0})",
                shouldDumpAttrs);

            // Reset to 0 for each section, so the indexes count within removed, added and changed
            // separately.
            int i;
            if (removed.Count > 0)
            {
                s_logger.DebugFormat("AnnounceUserChanged REMOVED:");

                i = 0;
                foreach (var entity in removed)
                {
                    var entityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? entity
                        : CreatePartialSerializedDirectoryEntryForDump(entity));

                    s_logger.DebugFormat("Removed#{0}, path={1}: {2}", i++, entity.Path, entityStr);
                }
            }

            if (added.Count > 0)
            {
                s_logger.DebugFormat("AnnounceUserChanged ADDED:");

                i = 0;
                foreach (var entity in added)
                {
                    var entityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? entity
                        : CreatePartialSerializedDirectoryEntryForDump(entity));
                    s_logger.DebugFormat("Added#{0}, path={1}: {2}", i++, entity.Path, entityStr);
                }
            }

            if (changed.Count > 0)
            {
                s_logger.DebugFormat("AnnounceUserChanged CHANGED:");

                i = 0;
                foreach (var entity in changed)
                {
                    var entityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? entity
                        : CreatePartialSerializedDirectoryEntryForDump(entity));
                    s_logger.DebugFormat("Changed#{0}, path={1}: {2}", i++, entity.Path, entityStr);
                }
            }

            s_logger.DebugFormat("End AnnounceUserChanged Notification Detail Dump");
        }

        /// <summary>
        /// Dump AD changes detected during CheckADForChanges
        /// </summary>
        /// <param name="removed"></param>
        /// <param name="added"></param>
        /// <param name="changed"></param>
        private void DumpADObjectNotificationDetails(List<SerializedDirectoryEntry> removed,
            List<SerializedDirectoryEntry> added,
            List<Tuple<SerializedDirectoryEntry, SerializedDirectoryEntry>> changed)
        {
            // Same layout as DumpUserNotificationDetails, but changed items are old/new pairs and
            // produce two serializations per line.
            if (removed.Count == 0 && added.Count == 0 && changed.Count == 0)
            {
                return;
            }

            var shouldDumpAttrs = ShouldDumpNotificationDetails();

            s_logger.DebugFormat("Begin AnnounceADObjectChanged Notification Detail Dump (shouldDumpAllAttributes={0})",
                shouldDumpAttrs);

            int i;
            if (removed.Count > 0)
            {
                s_logger.DebugFormat("AnnounceADObjectChanged REMOVED:");

                i = 0;
                foreach (var entity in removed)
                {
                    var entityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? entity
                        : CreatePartialSerializedDirectoryEntryForDump(entity));
                    s_logger.DebugFormat("Removed#{0}, path={1}: {2}", i++, entity.Path, entityStr);
                }
            }

            if (added.Count > 0)
            {
                s_logger.DebugFormat("AnnounceADObjectChanged ADDED:");

                i = 0;
                foreach (var entity in added)
                {
                    var entityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? entity
                        : CreatePartialSerializedDirectoryEntryForDump(entity));
                    s_logger.DebugFormat("Added#{0}, path={1}: {2}", i++, entity.Path, entityStr);
                }
            }

            if (changed.Count > 0)
            {
                s_logger.DebugFormat("AnnounceADObjectChanged CHANGED:");

                i = 0;
                // Item1 is the new entry and Item2 the old one, matching how
                // AnnounceADObjectChanged built the pairs from the batch's Item2 and Item3. The
                // logged path comes from the new entry.
                foreach (var tuple in changed)
                {
                    var newEntity = tuple.Item1;
                    var oldEntity = tuple.Item2;
                    var newEntityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? newEntity
                        : CreatePartialSerializedDirectoryEntryForDump(newEntity));
                    var oldEntityStr = JsonConvert.SerializeObject(shouldDumpAttrs
                        ? oldEntity
                        : CreatePartialSerializedDirectoryEntryForDump(oldEntity));
                    s_logger.DebugFormat("Changed#{0}, path={1}: new: {2}   old: {3}", i++, newEntity.Path, newEntityStr,
                        oldEntityStr);
                }
            }

            s_logger.DebugFormat("End AnnounceADObjectChanged Notification Detail Dump");
        }

        /// <summary>
        /// repeatInterval and startDelay are in seconds. A non-positive interval disables the job
        /// with an info log. Otherwise the first run is at now plus startDelay and repeats every
        /// interval after that.
        /// </summary>
        private void AddBackgroundJobWithStartDelay(string jobName, int repeatInterval, int startDelay,
            BackgroundJobManager.TimedCancellableJobDelegate callback)
        {
            if (repeatInterval <= 0)
            {
                s_logger.InfoFormat("Job '{0}' has been disabled", jobName);
                return;
            }

            m_backgroundMgr.AddInfiniteJob(
                jobName,
                TimeSpan.FromSeconds(repeatInterval),
                DateTime.UtcNow + TimeSpan.FromSeconds(startDelay),
                callback);
        }

        /// <summary>
        /// The first run is never earlier than one full interval: the delay is repeatInterval plus
        /// a random part taken from 0 up to repeatInterval / 2, using integer division. For 600
        /// that gives a delay between 600 and about 900 seconds, and for 1 the random range is
        /// Next(0, 0).
        /// </summary>
        private void AddBackgroundJobRandomStartDelay(string jobName, int repeatInterval,
            BackgroundJobManager.TimedCancellableJobDelegate callback)
        {
            if (repeatInterval <= 0)
            {
                s_logger.InfoFormat("Job '{0}' has been disabled", jobName);
                return;
            }

            var r = Random.Instance;
            var startDelay = repeatInterval + r.Next(0, repeatInterval / 2);
            m_backgroundMgr.AddInfiniteJob(
                jobName,
                TimeSpan.FromSeconds(repeatInterval),
                DateTime.UtcNow + TimeSpan.FromSeconds(startDelay),
                callback);
        }

        /// <summary>
        /// If ServiceManager is disabled nothing is created, and m_startThread stays null, so a
        /// later Start can still proceed and Stop returns early.
        /// </summary>
        public void Start(string[] args)
        {
            if (m_startThread != null)
            {
                s_logger.Debug("DsService Start skipped. Service already started");
                return;
            }

            if (ServiceManager.Instance().IsEnabled)
            {
                m_cancellationTokenSource = new CancellationTokenSource();
                
                s_logger.Debug("DsService Start");

                var scheduler = new StdSchedulerFactory().GetScheduler();
                m_backgroundMgr = new BackgroundJobManager(scheduler, "DsServiceJobs", false, m_cancellationTokenSource);
                // A background thread, so it does not keep the process alive. StartHelper's work
                // happens here, not in Start.
                m_startThread = new Thread(StartHelper)
                {
                    IsBackground = true
                };
                m_startThread.Start();
            }
        }

        /// <summary>
        /// Shutdown and Stop share one path.
        /// </summary>
        public void Shutdown()
        {
            Stop();
        }

        /// <summary>
        /// Order matters. Cancelling first lets StartHelper and running jobs see the request.
        /// RemoveInternalProxyUri runs while m_backgroundMgr still exists, so it can stop the setup
        /// job before the URI is withdrawn. The token source is disposed last because the manager
        /// and its jobs were given its token.
        /// </summary>
        public void Stop()
        {
            // If not AD integrated, we do not initialize m_cancellationTokenSource and background jobs, 
            // so we do not need to do leave on stop
            if (!ADHelper.IsADIntegrated || m_cancellationTokenSource == null)
            {
                return;
            }

            m_cancellationTokenSource.Cancel();

            s_logger.Debug("DsService Stop");

            if (m_startThread != null)
            {
                var timeout = TimeSpan.FromSeconds(90);
                // The state check only chooses whether to log a warning. Join below waits in every
                // case.
                if (m_startThread.ThreadState == ThreadState.Running)
                {
                    s_logger.WarnFormat(
                        "Trying to stop before fully started, waiting for initial start to finish for up to {0} seconds",
                        timeout.TotalSeconds);
                }

                // Waits up to 90 seconds. The reference is cleared even when Join times out, so
                // Start can create a new thread while the old one may still be running.
                var terminated = m_startThread.Join(timeout);
                s_logger.DebugFormat("Start thread terminated:{0}", terminated);

                m_startThread = null;
            }

            if (m_adChangeDetector != null)
            {
                m_adChangeDetector.Dispose();
                m_adChangeDetector = null;
            }

            try
            {
                // Failures here are logged and not rethrown, so the job manager is still disposed.
                RemoveInternalProxyUri();
            }
            catch (Exception ex)
            {
                s_logger.ErrorFormat("RemoveInternalProxyUri thrown exception. error = {0}", ex);
            }

            //
            // lastly, spin down the scheduler and job manager
            //
            if (null != m_backgroundMgr)
            {
                try
                {
                    s_logger.Debug("Shutting down Job Background Manager...");
                    m_backgroundMgr.Dispose();
                    m_backgroundMgr = null;
                    s_logger.Debug("Shut down Job Background Manager successfully.");
                }
                catch (Exception ex)
                {
                    s_logger.ErrorFormat("Background Manager shut down thrown exception. error = {0}", ex);
                }
            }

            m_cancellationTokenSource.Dispose();
            m_cancellationTokenSource = null;

            s_logger.DebugFormat("Shutdown complete");
        }

        public void Continue()
        {
        }

        public void Pause()
        {
        }

        /// <summary>
        /// Reports true without taking any action on the power event.
        /// </summary>
        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            return true;
        }

        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        public void WebEvent(WebEvent eventType, object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Checks m_cancellationTokenSource, not the token passed by the job manager. On success it
        /// switches itself from the startup schedule to scpUpdateIntervalSeconds. On failure it
        /// keeps the original schedule and tries again at the next run.
        /// </summary>
        private void SetupInternalProxyUri(CancellationToken cancellationToken)
        {
            s_logger.Debug("SetupInternalProxyUri");

            if (m_cancellationTokenSource.IsCancellationRequested)
            {
                s_logger.DebugFormat("Cancelling job execution due to cancellation request");
                return;
            }

            // GetForCurrentMachine can return null. A using statement on a null value simply skips
            // disposal, so the null branch below is reached safely.
            using (var proxyContainer = ServiceConnectionPoint.GetForCurrentMachine())
            {
                if (proxyContainer != null)
                {
                    try
                    {
                        s_logger.Debug($"Get Proxy SCP: {proxyContainer.Name}");

                        var proxyUriList = proxyContainer.GetMultiValues(m_proxyLocatorAttr);
                        // The URI is added only when absent, so repeated runs do not duplicate it
                        // in the multi-valued attribute.
                        if (!proxyUriList.Contains(Settings.InternalProxyUri))
                        {
                            proxyUriList.Add(Settings.InternalProxyUri);
                            proxyContainer.SetMultiValues(m_proxyLocatorAttr, proxyUriList);
                        }

                        // Null when the service runs as SYSTEM or no SPN matches. The attribute is
                        // still written with that value.
                        string spnStr = GetServiceAccountSpn();
                        proxyContainer.SetValue(m_scpContainerProxySpnAttr, spnStr);
                        proxyContainer.UpdateCompulsoryValues();
                        proxyContainer.Commit();

                        // Returning here after the commit leaves ProxyCanBeFound unchanged, so
                        // Stop withdraws the URI only if an earlier run had already set the flag
                        // to true.
                        if (m_cancellationTokenSource.IsCancellationRequested)
                        {
                            s_logger.DebugFormat("Cancelling job execution due to cancellation request");
                            return;
                        }

                        // True is the only value that lets RemoveInternalProxyUri edit the service
                        // connection point on Stop.
                        ProxyCanBeFound = true;

                        // If update succeeded, update schedule for short-term frequent update
                        // Only DsService sets and updates the Internal Proxy URI
                        if (m_backgroundMgr != null)
                        {
                            // The job is stopped before being re-added under the same name. The
                            // new interval defaults to 6 * 3600 = 21600 seconds, and the next run
                            // is one full interval from now.
                            m_backgroundMgr.StopJob("SetupInternalProxyUri");
                            var repeatInterval = TimeSpan.FromSeconds(Settings.GetInt("scpUpdateIntervalSeconds", 6 * 3600));
                            m_backgroundMgr.AddInfiniteJob(
                                "SetupInternalProxyUri",
                                repeatInterval,
                                DateTime.UtcNow + repeatInterval,
                                SetupInternalProxyUri);
                        }

                        return;
                    }
                    catch (Exception ex)
                    {
                        // A failure records false only when the state is still unknown. A true
                        // from an earlier success is kept, so Stop still withdraws the URI.
                        if (!ProxyCanBeFound.HasValue)
                        {
                            ProxyCanBeFound = false;
                        }

                        s_logger.ErrorFormat("SetupInternalProxyUri: Failed to set proxy SCP. Error is {0}", ex);
                    }
                }
                else
                {
                    if (!ProxyCanBeFound.HasValue)
                    {
                        ProxyCanBeFound = false;
                    }

                    s_logger.Error("SetupInternalProxyUri: Failed to create or get proxy SCP.");
                }
            }
        }

        /// <summary>
        /// Stopping the setup job first keeps it from re-adding the URI after it has been removed.
        /// The service connection point is edited only when ProxyCanBeFound is true.
        /// </summary>
        private void RemoveInternalProxyUri()
        {
            s_logger.Debug("Removing InternalProxyUri");

            if (m_backgroundMgr != null)
            {
                m_backgroundMgr.StopJob("SetupInternalProxyUri");
            }

            if (ProxyCanBeFound.HasValue && ProxyCanBeFound.Value)
            {
                using (var proxyContainer = ServiceConnectionPoint.GetForCurrentMachine())
                {
                    if (proxyContainer != null)
                    {
                        s_logger.Debug($"Get proxy SCP: {proxyContainer.Name}");

                        var proxyUriList = proxyContainer.GetMultiValues(m_proxyLocatorAttr);
                        if (proxyUriList.Contains(Settings.InternalProxyUri))
                        {
                            proxyUriList.Remove(Settings.InternalProxyUri);
                            proxyContainer.SetMultiValues(m_proxyLocatorAttr, proxyUriList);
                        }

                        // Committed even when the URI was not present.
                        proxyContainer.Commit();
                    }
                    else
                    {
                        s_logger.Debug("RemoveInternalProxyUri: no proxy object to update.");
                    }
                }

                // Reset back
                ProxyCanBeFound = null;
            }
            else
            {
                s_logger.Debug("RemoveInternalProxyUri: no proxy updated.");
            }

            s_logger.Debug("Removed InternalProxyUri");
        }

        /**
         * Locate the service account SPN, returning null if it can not be located.
         * If Windows integrated authentication is enabled and proxy is not AD-joined or able to get com.zalmevik.bridge SPN by 
         * querying bridge SCP,  Mobile browser will be able to get proxy SPN from proxy SCP and try connecting to proxy.
         * Proxy will fail when receiving the request without authenticated request header.
         * Mobile browser will use username/password authentication.
         * But if proxy does find a SPN attribute, Mobile browser will not authenticate to it.
         * So we update proxy SPN attribute with the service account SPN.
         */
        private string GetServiceAccountSpn()
        {
            // Returns the first SPN, in the attribute's value order, that contains
            // ProxyRpcServicePrincipalNamePrefix anywhere in the string; a prefix position is not
            // required.
            var searchResult = GetRunningServiceAccount();
            if (searchResult == null)
            {
                return null;
            }

            var spnArray = searchResult.Properties["servicePrincipalName"];
            if (spnArray == null)
            {
                return null;
            }

            foreach (string spn in spnArray)
            {
                if (spn.Contains(Settings.ProxyRpcServicePrincipalNamePrefix))
                {
                    return spn;
                }
            }

            return null;
        }

        /// <summary>
        /// Return directory entity of current running service
        /// </summary>
        /// <returns></returns>
        private SearchResult GetRunningServiceAccount()
        {
            using (var loggedInUserIdentity = WindowsIdentity.GetCurrent())
            {
                // LocalSystem has no user object to look up, so the caller gets null and writes a
                // null SPN.
                if (loggedInUserIdentity.IsSystem)
                {
                    return null;
                }

                return ADHelper.FindUserObject(loggedInUserIdentity.Name);
            }
        }

        /// <summary>
        /// Read from any thread and written only inside this class. null means no setup attempt has
        /// finished yet, false means setup failed before any success, and true means a URI was
        /// published.
        /// </summary>
        public static bool? ProxyCanBeFound
        {
            get
            {
                // CompareExchange with 2 and 2 serves as an atomic read: the exchange would happen
                // only if the stored value were 2, which the setter never writes, so it simply
                // returns the current value.
                int value = Interlocked.CompareExchange(ref m_proxyCanBeFound, 2, 2);

                if (value == -1)
                    return null;
                else if (value == 0)
                    return false;
                else
                    return true;
            }
            private set
            {
                // Maps null to -1, false to 0 and true to 1, the inverse of the getter.
                int intValue = value.HasValue ? (value.Value ? 1 : 0) : -1;
                Interlocked.Exchange(ref m_proxyCanBeFound, intValue);
            }
        }
    }
}
