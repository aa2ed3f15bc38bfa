using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Threading;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Newtonsoft.Json;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel.LintBall;
using static Zalmevik.Cloud.Core.DsService.TempPersistedStorageHelper;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// This class uses ADSearcher to detect AD change.
    /// </summary>
    public class ADChangeDetector : IDisposable
    {
        /// <summary>
        /// Set only inside the disposing branch of Dispose(bool), so later Dispose calls return at
        /// once and the notifiers are disposed a single time.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Built in the constructor with this detector as its argument, and its Changed event
        /// carries the caller's user-change handler. Dispose(true) disposes it and sets the field
        /// to null.
        /// </summary>
        private ADUserBatchNotifier m_adUserBatchNotifier;
        /// <summary>
        /// Built in the constructor with this detector, and its Notify event carries the caller's
        /// object-change handler. It is disposed and set to null in Dispose(true) after checking
        /// for null.
        /// </summary>
        private BatchNotifier m_adBatchNotifier;

        /// <summary>
        /// A special custom property added to DirectoryEntry to tell whether a group is a primary group or not for one or more other principals.
        /// </summary>
        internal const string IsPrimaryGroupCustomProperty = "__zalmevik_custom_prop_ad_proxy_is_primary_group__";

        /// <summary>
        /// Occurs when we are about to start check change, and enable the subscripers to tell us whether it is ready or not
        /// </summary>
        public event EventHandler<CheckStartArgs> Starting;

        /// <summary>
        /// Occurs when user AD data changed
        /// </summary>
        public event EventHandler<AdUserChangedEventArgs> Changed;

        /// <summary>
        /// Occurs when a user is added in AD
        /// </summary>
        public event EventHandler<AdUserMonitorEventArgs> Added;

        /// <summary>
        /// Occurs when a user is removed from AD
        /// </summary>
        public event EventHandler<AdUserMonitorEventArgs> Removed;

        /// <summary>
        /// Occurs when check change is completed
        /// </summary>
        public event EventHandler<AdUserMonitorEventArgs> Completed;

        /// <summary>
        /// Occurs when the AD informaiton of an object is changed, including User, Notifiable Person, and Group
        /// </summary>
        public event EventHandler<ADObjectChangedEventArgs> ADObjectChanged;

        /// <summary>
        /// Occurs when the AD of user, notifialbe person or group is added in AD
        /// </summary>
        public event EventHandler<ADObjectChangedEventArgs> ADObjectAdded;

        /// <summary>
        /// Occurs when the AD of user, notifialbe person or group is removed from AD
        /// </summary>
        public event EventHandler<ADObjectChangedEventArgs> ADObjectRemoved;

        /// <summary>
        /// Occurs when check change is completed
        /// </summary>
        public event EventHandler<ADObjectChangeNotificationCompletedEventArgs> ADObjectCompleted;

        /// <summary>
        /// Guards the whole scan. CheckChanges takes it with Monitor.TryEnter and no timeout, so a
        /// second concurrent call returns at once instead of waiting, and CheckPrerequisites runs
        /// only while it is held.
        /// </summary>
        private readonly object m_checkChangeProcessLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ADChangeDetector" /> class.
        /// </summary>
        public ADChangeDetector(EventHandler<ADUserBatchNotifier.ChangeEventArgs> announceUserChanged, EventHandler<BatchNotifier.BatchFullEventArgs> announceADObjectChanged)
        {
            // register the announcement task
            m_adUserBatchNotifier = new ADUserBatchNotifier(this);
            // The caller's handler is added right after the notifier is built. Adding a null
            // handler to a C# event leaves the event without subscribers, so no error is raised
            // here.
            m_adUserBatchNotifier.Changed += announceUserChanged;

            // register the announcement task
            m_adBatchNotifier = new BatchNotifier(this);

            // Same wiring for object-level batches: whatever the BatchNotifier raises through
            // Notify goes to the handler supplied by the caller.
            m_adBatchNotifier.Notify += announceADObjectChanged;

            s_logger.DebugFormat("ADChangeDetector and notifiers created.");
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed teardown, then stops finalization for this instance as in the
            // standard dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing"><c>true</c> to dispose resources</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless, since the notifier fields may already be
            // null.
            if (m_disposed)
            {
                return;
            }

            // With disposing false nothing is released and m_disposed stays false, so a later
            // Dispose() can still release the notifiers.
            if (disposing)
            {
                // dispose our batch notifier
                if (m_adBatchNotifier != null)
                {
                    // The batch notifier is disposed before the user batch notifier. Setting each
                    // field to null afterwards makes the null checks skip them on any later call.
                    m_adBatchNotifier.Dispose();
                    m_adBatchNotifier = null; // Just to be sure its killed.
                }

                // dispose our user batch notifier
                if (m_adUserBatchNotifier != null)
                {
                    m_adUserBatchNotifier.Dispose();
                    m_adUserBatchNotifier = null; // Just to be sure its killed.
                }

                s_logger.DebugFormat("ADChangeDetector disposed.");

                // Marked only after both notifiers are released, so an exception from either
                // Dispose leaves the flag false.
                m_disposed = true;
            }
        }

        /// <summary>
        /// Check pre-requisites of calling CheckChanges.
        /// </summary>
        /// <remarks>
        /// The caller must own m_checkChangeProcessLock.
        /// </remarks>
        /// <param name="methodName">It should be "CheckChanges".</param>
        /// <returns><c>true</c> if all pre-requisites are met; Otherwise, <c>false</c>.</returns>
        private bool CheckPrerequisites(string methodName)
        {
            // ensure we have subscribers
            if (Starting != null)
            {
                // Every Starting subscriber gets this one args instance, so the Canceled value
                // read afterwards is whatever the subscribers left in it once the invocation list
                // has run.
                var eventArgs = new CheckStartArgs();
                // Starting was checked for null just above. The null-conditional call only adds
                // protection if the last subscriber detaches between the check and the call.
                Starting?.Invoke(this, eventArgs);

                // A cancel makes CheckChanges return before the master check, the store deletion
                // or any search, so a veto costs nothing but this warning.
                if (eventArgs.Canceled)
                {
                    s_logger.WarnFormat("Skip {0} because one or more subscribers are not ready", methodName);
                    return false;
                }
            }

            // With no Starting subscribers there is nobody to ask, so the prerequisites count as
            // met.
            return true;
        }

        /// <summary>
        /// Decides whether this connector scans in this run. Done=true tells CheckChanges to stop,
        /// which happens when the service call fails or another connector is master. For a master
        /// that must clear its store, the store file is deleted here before any search starts.
        /// </summary>
        private ConnectorNotificationCheckMasterResult CheckNotificationMaster()
        {
            // The debug override skips the service call and builds a master result that enables
            // every kind of search and never clears the store.
            if (Settings.GetBool("Debug.AssumeNotificationMaster", false))
            {
                // We are told to assume NotificationMaster role
                s_logger.WarnFormat("CheckNotificationMaster assumed as NotificationMaster.");
                var checkMasterResult = new ConnectorNotificationCheckMasterResult
                {
                    IsMaster = true,
                    ClearStore = false,
                    IsFirstMaster = false,
                    ShouldSearchComputerAccount = true,
                    ShouldSearchDistributionGroup = true,
                    ShouldSearchDomainLocalGroup = true,
                    ShouldSearchNotifiablePerson = true,
                    Done = false,
                    IsConnectorStartup = false,
                };

                return checkMasterResult;
            }

            // The service may return null, and that is treated as a failed check rather than as
            // "not master".
            var masterCheckResult = ServiceCallHelper.CheckConnectorNotificationMaster();
            if (masterCheckResult == null)
            {
                s_logger.WarnFormat("CheckNotificationMaster failed. Bail.");
                // All other flags keep their default values, and only Done matters to the caller,
                // which returns before any disk or directory work.
                return new ConnectorNotificationCheckMasterResult() { Done = true };  // Just quit
            }

            // Both flags are reset here so that this method alone decides them. IsConnectorStartup
            // becomes true only in the ClearStore branch below.
            masterCheckResult.Done = false;
            masterCheckResult.IsConnectorStartup = false;

            // A connector that is not master stops here with Done=true, so only the master
            // searches the directory and writes the store.
            if (!masterCheckResult.IsMaster)
            {
                masterCheckResult.Done = true;
                return masterCheckResult;
            }
            
            // Deleting the store file before any search means that every object found afterwards
            // has no stored counterpart, so all of them take the "new object" path in the Create*
            // handlers.
            if (masterCheckResult.ClearStore)
            {
                // connector first startup or connector fail over
                s_logger.DebugFormat("CheckNotificationMaster: Connector start up or failover. Clearing store...");
                ADChangeDetectorStore.DeleteStoreFile();
                s_logger.DebugFormat("CheckNotificationMaster: Store cleared.");

                // Check if we need to notify CCS because we are in start up
                bool doNotNotifyOnNewMaster = Settings.GetBool("ADChangeDetector.DoNotNotifyOnNewMaster", false);
                s_logger.DebugFormat("CheckNotificationMaster: DoNotNotifyOnNewMaster={0}", doNotNotifyOnNewMaster);
                // IsConnectorStartup makes the handlers refresh the store without queuing
                // notifications. For example, on the first start every user found is written to
                // the store, but RegisterUserCreate is not called for any of them. The setting
                // turns this off, so a new master sends notifications for what it finds.
                if (!doNotNotifyOnNewMaster)
                {
                    // This means notification master is ready.
                    masterCheckResult.IsConnectorStartup = true;
                }

                // The failover event is logged on every ClearStore result, whichever way the
                // notify setting went.
                ADHelperUtil.LogConnectorFailoverEvent();
            }

            return masterCheckResult;
        }

        /// <summary>   
        /// Checks for changes in AD atomically. Only one thread can run CheckChanges, a second call will return immediately.
        /// </summary>
        /// <remarks>
        /// For a ConnectorNotificationMaster, this method will run for a new connector start up, connector fail over, startup, and 1 hour
        /// For other connectors, this method will only runs for start up.
        /// </remarks>
        public void CheckChanges(CancellationToken cancelToken)
        {
            // Runs before the Changed check and before the lock, so it runs on every call,
            // including calls that return at once.
            TokenGroupSidToGuidCachePopulater.Populate();

            // With no Changed subscriber the whole scan is skipped, even if other events such as
            // ADObjectChanged have subscribers.
            if (Changed == null)
            {
                return;
            }

            // We should share the same lock as CheckChanges so only one thread can do the detection.
            if (!Monitor.TryEnter(m_checkChangeProcessLock))
            {
                // TryEnter without a timeout returns false at once while another thread is
                // scanning. This call then does nothing, because the running scan covers the same
                // USN range.
                s_logger.Warn("CheckChanges unable to enter Monitor.");
                // We didn't get the lock and do notification - bail
                return;
            }

            s_logger.Debug("CheckChanges starts");

            // The finally block below releases the lock on every path, including the early returns
            // after the prerequisite, master and disable checks.
            try
            {
                // Checked inside the lock so that subscribers are asked only by the thread that
                // will actually scan.
                if (!CheckPrerequisites("CheckChanges"))
                {
                    return;
                }

                // Check if connector notification master is found and ready before we save anything to disk
                var checkMasterResult = this.CheckNotificationMaster();
                s_logger.DebugFormat("CheckNotificationMaster for ProxyGuid {0}: IsMaster={1}, ClearStore={2}, IsFirstMaster={3}, ShouldSearchComputerAccount={4}, ShouldSearchDistributionGroup={5}, ShouldSearchDomainLocalGroup={6}, ShouldSearchNotifiablePerson={7}, IsConnectorStartup={8}, Done={9}",
                    Settings.ProxyGuid,
                    checkMasterResult.IsMaster,
                    checkMasterResult.ClearStore,
                    checkMasterResult.IsFirstMaster,
                    checkMasterResult.ShouldSearchComputerAccount,
                    checkMasterResult.ShouldSearchDistributionGroup,
                    checkMasterResult.ShouldSearchDomainLocalGroup,
                    checkMasterResult.ShouldSearchNotifiablePerson,
                    checkMasterResult.IsConnectorStartup,
                    checkMasterResult.Done);

                // Done is true when the service check failed or this connector is not master, and
                // in both cases no search or store write follows.
                if (checkMasterResult.Done)
                {
                    return;
                }

                // This switch is read after the master check, so even with scanning disabled a
                // master with ClearStore still deletes its store and logs the failover.
                if (Settings.GetBool("ADChangeDetector.DisableCheckChanges", false))
                {
                    s_logger.Debug("CheckChanges is disabled.");
                    return;
                }

                // Make sure the temp folder is clean before we create any files in that folder
                RemoveWorkingTempDirectory();

                // This is assigned on the HashedDirectoryEntry type, so the attribute filter list
                // is shared by every HashedDirectoryEntry built during this run. It is refreshed
                // at the start of each scan so that settings changes are picked up.
                HashedDirectoryEntry.PropertiesToSave = ADUserMonitorAttributeFilterHelper.GetAllAttributeFilters();

                // The whole per-name scan runs inside the lambda passed to Drop on the value
                // obtained from Build("ADChangeDetector").Get("CheckChanges").
                var lval = Build("ADChangeDetector").Get("CheckChanges");
                lval.Drop(() =>
                {
                    // A configured container list limits the scan to those containers. Without
                    // one, every domain is scanned.
                    string[] names = Settings.GetStrings("ADChangeDetector.Containers", null);
                    // Only a missing setting means domains, so a configured but empty list counts
                    // as containers and the loop below has nothing to visit.
                    bool isDomain = names == null;
                    if (names == null)
                    {
                        names = ADHelper.GetAllDomainNames().ToArray();
                    }

                    // The default of int.MaxValue lets a name be processed until no search reports
                    // more data. A smaller value such as 3 stops after three rounds, and the rest
                    // of the changes waits for the next CheckChanges call.
                    int maxIterationCount = Settings.GetInt("ADChangeDetector.MaxIterationCount", int.MaxValue);
                    s_logger.DebugFormat("CheckChanges maxIterationCount={0}, isDomain={1}, Names.Length={2}: {3}",
                        maxIterationCount, isDomain, names.Length, String.Join(", ", names));

                    // One context serves every name in this run, and its flags come from the
                    // master result. It is disposed after the last name.
                    using (var ccc = new CheckChangesContext(cancelToken, checkMasterResult.IsConnectorStartup,
                        checkMasterResult.ShouldSearchComputerAccount,
                        checkMasterResult.ShouldSearchDistributionGroup,
                        checkMasterResult.ShouldSearchDomainLocalGroup,
                        checkMasterResult.ShouldSearchNotifiablePerson))
                    {
                        // Store statistics are logged once per run, before any name is processed.
                        ccc.Store.DumpStats();

                        // Names are handled one after another. The inner catch means a failure on
                        // one domain or container does not stop the rest.
                        foreach (var name in names)
                        {
                            try
                            {
                                var iterationCount = 0;

                                bool moreData;
                                // For each domain or container, process all changes in one or more iterations
                                do
                                {
                                    s_logger.DebugFormat("CheckChanges: Iteration #{0} for {1} {2}", iterationCount,
                                        isDomain ? "domain" : "container", name);

                                    // True when a search returned exactly MaxChangesPerIteration
                                    // results or ProcessObjects stopped early. For example, with a
                                    // limit of 500 and 1200 pending changes, the rounds return
                                    // 500, 500 and 200, so the loop runs three times. It returns
                                    // false after a search exception so that the retry waits for
                                    // the next call.
                                    moreData = ProcessDomainOrContainer(ccc, name, isDomain);

                                    // Counted after each round, so a cap of 1 allows exactly one
                                    // round per name.
                                    iterationCount++;
                                    // no more data, or too many iterations for the same domain or container - break
                                } while (moreData && iterationCount < maxIterationCount);
                            }
                            catch (Exception ce)
                            {
                                // This also catches OperationCanceledException from the token.
                                // After a cancel, each remaining name throws at the start of
                                // ProcessDomainOrContainer and is logged here, so the run ends
                                // without scanning further names.
                                s_logger.WarnFormat(
                                    "CheckChanges: Unexpected exception caught and swallowed for {0} {1} : {2}",
                                    isDomain ? "domain" : "container", name, ce);
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Exceptions from the master check or setup are logged and swallowed, so the
                // caller of CheckChanges never sees them.
                s_logger.WarnFormat("CheckChanges: Unexpected exception caught and swallowed: {0}", e);
            }
            finally
            {
                // Released in finally so that a later CheckChanges call can acquire the lock
                // whatever happened above.
                Monitor.Exit(m_checkChangeProcessLock);
                s_logger.Debug("CheckChanges done");
            }
        }

        /// <summary>
        /// Called after a failed search. A marker that names a server and was stored within the
        /// grace period is kept, so the same domain controller is tried again. Otherwise the marker
        /// is replaced in the context by a new one built from only its name and IsDomain flag.
        /// </summary>
        private void ForgetDomainOrContainerWithGracePeriod(CheckChangesContext ccc, DomainMarker domainMarker)
        {
            var now = DateTime.UtcNow;
            // The grace period is in minutes and defaults to 240, which is four hours.
            var gracePeriod = Settings.GetInt("DCFailoverGracePeriodInMinutes", 240);

            // Example with a grace period of 240: server "dc1" stored 180 minutes ago gives 180 <
            // 240, so the marker is kept; stored 300 minutes ago, it is replaced. A null, empty or
            // whitespace server is replaced whatever its age.
            var shouldKeepDomain = !string.IsNullOrWhiteSpace(domainMarker.Server) &&
                                   (now - domainMarker.StoredTimeStamp) < TimeSpan.FromMinutes(gracePeriod);
            s_logger.DebugFormat(
                "ForgetDomainOrContainerWithGracePeriod: {0} name={1}, server={2}, storedTimeStamp={3}, gracePeriodInMinutes={4}: shouldKeepDomain={5}",
                domainMarker.IsDomain ? "domain" : "container",
                domainMarker.Name,
                domainMarker.Server,
                domainMarker.StoredTimeStamp,
                gracePeriod,
                shouldKeepDomain);

            if (!shouldKeepDomain)
            {
                // The new marker has no Server, so the next FindObjects call for this name goes
                // through the preferred-server search and records the server it ends up using.
                ccc.SetDomainMarker(new DomainMarker(domainMarker.Name, domainMarker.IsDomain));
                s_logger.DebugFormat("ForgetDomainOrContainerWithGracePeriod: Set blank DomainMarker for {0} '{1}'",
                    domainMarker.IsDomain ? "domain" : "container",
                    domainMarker.Name);
            }
        }

        /// <summary>
        /// Processes all the change in a domain.
        /// </summary>
        /// <param name="ccc"><seealso cref="CheckChangesContext"/></param>
        /// <param name="domainOrContainerName">Name of the domain or container</param>
        /// <param name="isDomain"><c>true</c> if the domain name is a domain; Otherwise, <c>false</c>.</param>
        /// <returns><c>true</c> if there are more changes to be processed; Otherwise, <c>false</c>.</returns>
        private bool ProcessDomainOrContainer(CheckChangesContext ccc, string domainOrContainerName, bool isDomain)
        {
            // Set to true by any search that hits the size limit or when processing stops early.
            // The caller loops on it.
            bool moreData = false;

            // A cancel throws before any context state is reset. CheckChanges catches the
            // exception per name.
            ccc.CancelToken.ThrowIfCancellationRequested();

            // Clears the objects and queues recorded in the previous round, so each round handles
            // only its own search results.
            ccc.ResetTempLists(); // clear temp storage from previous call and start clean

            // The marker holds the last processed USN and the server in use for this name.
            // FindObjects may set its Server, and it is stored back only after notifications
            // succeed.
            var domainMarker = ccc.GetDomainMarker(domainOrContainerName, isDomain);

            // -1 means no object was found. Later comparisons and the "nothing processed" check
            // rely on this value.
            var highestUsnAmongNewObjects = -1L;

            try
            {
                bool moreDataDuringNewObjectsSearch;
                var highestUsnAmongDeletedObjects = -1L;

                // First search: objects changed after the marker's USN with no upper bound, sorted
                // ascending, and up to MaxChangesPerIteration of them.
                highestUsnAmongNewObjects = FindObjects(ccc, domainMarker, false, domainMarker.UsnChanged,
                    long.MaxValue, out moreDataDuringNewObjectsSearch);
                // A full page means more changes remain past this round's highest USN.
                if (moreDataDuringNewObjectsSearch)
                {
                    moreData = true;
                }

                // The filter turns an upper bound N into usnChanged<=N-1, so passing highest
                // yields usnChanged<=highest-1. With a highest new USN of 1500, tombstones up to
                // 1499 are returned. With no new objects (-1) this search is unbounded. The out
                // flag is shared by all three searches, so any search that hits the size limit
                // sets moreData.
                highestUsnAmongDeletedObjects = FindObjects(ccc, domainMarker, true, domainMarker.UsnChanged,
                    (highestUsnAmongNewObjects == -1L) ? long.MaxValue : highestUsnAmongNewObjects,
                    out moreDataDuringNewObjectsSearch);
                // The out variable is reused for each search, so it holds the limit flag of the
                // tombstone search that just ran.
                if (moreDataDuringNewObjectsSearch)
                {
                    moreData = true;
                }

                // If a tombstone at or above the highest new USN were found, the two searches
                // would not describe one consistent moment, so the round throws. The catch below
                // then applies the grace-period rule to the marker and returns false.
                if (highestUsnAmongNewObjects != -1L && highestUsnAmongDeletedObjects >= highestUsnAmongNewObjects)
                {
                    // Second query returns objects deleted** AFTER** the first query.
                    // We should throw exception and drop the result because it may cause inconsistency:
                    // For a new object, put in both list
                    // For an updated object, we can only process the 'deleted object'
                    // For a deleted object, same as the above case
                    // To be consistent, we discard the whole VCResult here.
                    throw new ApplicationException(
                        string.Format(
                            "highestUsnAmongDeletedObjects ({0}) is greater than or equal to highestUsn ({1})",
                            highestUsnAmongDeletedObjects,
                            highestUsnAmongNewObjects));
                }

                // Reached when no live object changed but tombstones did, for example with the
                // highest tombstone at 1800. The third search asks for live objects up to 1799 so
                // that both lists cover the same range before processing.
                if (highestUsnAmongNewObjects == -1L && highestUsnAmongDeletedObjects != -1L)
                {
                    // Third search with tailing exclusive in the third search
                    // The tailing exclusive case will handle the case if we get newer objects between 2nd and 3rd searches
                    // i.e. 1st search finds new objects with upper bound as 'max', 2nd find newer deleted objects,
                    // 3rd looks for objects in between the 1st and 2nd again
                    var secondHighestUsnAmongNewObjects = FindObjects(ccc, domainMarker, false, domainMarker.UsnChanged,
                        highestUsnAmongDeletedObjects, out moreDataDuringNewObjectsSearch);
                    // The third search can also fill a page, and then another round follows.
                    if (moreDataDuringNewObjectsSearch)
                    {
                        moreData = true;
                    }
                    // The search filter puts an upper bound on this search, so a result at or
                    // above the tombstone high mark means the results are inconsistent. The round
                    // is then abandoned through the catch below.
                    if (secondHighestUsnAmongNewObjects >= highestUsnAmongDeletedObjects)
                    {
                        throw new ApplicationException(
                            string.Format(
                                "highestUsnDuring3rdSearch ({0}) is greater than highestUsnAmongDeletedObjects ({1})",
                                secondHighestUsnAmongNewObjects, highestUsnAmongDeletedObjects));
                    }

                    // Raises the target to the tombstone high mark, for example 1800, so that the
                    // check after ProcessObjects compares the processed USN against the tombstones
                    // and not against -1.
                    highestUsnAmongNewObjects = highestUsnAmongDeletedObjects;
                }
            }
            catch (Exception e)
            {
                // We can tolerate one DC failure.
                s_logger.WarnFormat("Exception caught while searching domain {0}: {1}",
                    domainOrContainerName, e);
                // Unregister DC
                ForgetDomainOrContainerWithGracePeriod(ccc, domainMarker);
                // put `moreData` to false here because we want to retry in the next iteration
                return false;
            }


            // Handlers run in ascending USN order, and processing may stop early once the user
            // change set reports its limit.
            var highestUsnProcessed = ProcessObjects(ccc);
            // Example: 1000 to 1500 recorded but processing stopped after 1200, so 1200 < 1500 and
            // another round is needed. When no new object was found both sides are -1, and the
            // result is false.
            bool stopDueInLoopBreak = (highestUsnProcessed < highestUsnAmongNewObjects);
            if (stopDueInLoopBreak)
            {
                s_logger.DebugFormat(
                    "More data to be processed: highestUsnProcessed ({0}) not equal to highestUsn({1})",
                    highestUsnProcessed, highestUsnAmongNewObjects);
                moreData = true;
            }

            // Finally, send notifications about the changes
            if (SendNotifications(ccc))
            {
                // Pending store adds, updates and removals are written only after every subscriber
                // reports success. On failure the store and the marker stay unchanged, so the same
                // USN range is found and notified again.
                ccc.FlushPendingOperations();

                // -1 means nothing was processed, so the old USN stays and the next search starts
                // from the same point.
                if (highestUsnProcessed != -1L)
                {
                    // change the DomainMarker highestUsn to the highestUsn we processed
                    domainMarker.UsnChanged = highestUsnProcessed;
                }

                // Store DomainMarker back to Store
                ccc.SetDomainMarker(domainMarker);
            }

            // The caller uses this to decide whether to run another round for the same name.
            return moreData;
        }

        /// <summary>
        /// Find User or Group Objects from A domain
        /// </summary>
        /// <remarks>
        /// We only need to load specific attributes
        /// </remarks>
        /// <param name="ccc"></param>
        /// <param name="domainMarker">
        /// The domain to find
        /// USN is in domainMarker.UsnChanged
        /// </param>
        /// <param name="isFindingDeletedObjects"></param>
        /// <param name="usnLowerBound">UsnChanged is `greater than` usnLowerBound</param>
        /// <param name="usnUpperBound">UsnChanged is `less than` usnUpperBound</param>
        /// <param name="moreData">Signals if there is more data to check on domain iteration</param>
        private long FindObjects(CheckChangesContext ccc, DomainMarker domainMarker,
            bool isFindingDeletedObjects, long usnLowerBound, long usnUpperBound, out bool moreData)
        {
            // Stays -1 when nothing usable is returned. The value returned feeds the comparisons
            // in ProcessDomainOrContainer.
            long localHighestUsn = -1;

            string name = domainMarker.Name;
            bool isDomain = domainMarker.IsDomain;
            // For a container, its distinguished name gives the domain that the servers are chosen
            // for.
            string domainName = isDomain ? name : ADUtility.DomainFromDN(name);
            // A null container makes the search cover the whole domain.
            string container = isDomain ? null : name;

            var searchFilter = GetSearchFilter(isFindingDeletedObjects, usnLowerBound, usnUpperBound,
                ccc.ShouldSearchComputerAccount);
            // The ascending usnChanged sort is needed by the check in the loop below, which
            // rejects any result that does not strictly raise the USN.
            var usnChangedSortOption = new SortOption("usnChanged", SortDirection.Ascending);
            // This is the size limit. A result count equal to it is read as "more data" further
            // down.
            var maxQueryResults = ccc.MaxChangesPerIteration;
            var pageSize = 0; // Get all items in one search result object.

            // Set by the callback below only when the search goes through the preferred-server
            // list.
            string newServerUsed = null;
            var servers = ADHelperUtil.GetNotificationPreferredServers(domainName, "Search");
            // Without a recorded server, the search picks one from the preferred list and reports
            // it through the callback. Once a server is recorded, searches go to that one domain
            // controller only, because usnChanged values are local to each domain controller and
            // cannot be compared across them.
            IEnumerable<SearchResult> searchResults = domainMarker.Server == null
                ? ADHelper.SearchForMultipleInDomain(domainName, servers, searchFilter,
                    container, usnChangedSortOption, maxQueryResults, pageSize, isFindingDeletedObjects,
                    serverUsed => { newServerUsed = serverUsed; })
                : ADHelper.SearchForMultipleInDomainController(domainMarker.Server, searchFilter,
                    container, usnChangedSortOption, maxQueryResults, pageSize, isFindingDeletedObjects);

            // Counts every raw result, including null or skipped ones, so the more-data test
            // reflects what the server returned.
            var count = 0;
            foreach (var sr in searchResults)
            {
                count += 1;

                var userObject = (SerializedDirectoryEntry)null;
                if (sr != null)
                {
                    // Tombstones are serialized without member expansion. For live groups this may
                    // load the full membership, and that can fail and yield null.
                    userObject = GetSerializedDirectoryEntry(sr, !isFindingDeletedObjects);
                }

                // A null entry is skipped before its USN is read, so it does not raise
                // localHighestUsn and is not recorded.
                if (userObject == null)
                {
                    continue;
                }

                // record highest USN
                var usnChanged = sr.Properties["uSNChanged"].OfType<long>().FirstOrDefault();
                // USNs must strictly increase across the sorted results. A result without
                // uSNChanged reads as 0, so a second such result fails the check because 0 > 0 is
                // false.
                if (usnChanged > localHighestUsn)
                {
                    localHighestUsn = usnChanged;
                }
                else
                {
                    // The exception leaves FindObjects and is caught in ProcessDomainOrContainer,
                    // which applies the grace-period rule to the marker and ends the round.
                    throw new ApplicationException(
                        string.Format("usnChanged ({0}) is less than or equal to highestUsn ({1})", usnChanged,
                            localHighestUsn));
                }
                // Recorded under its USN together with whether it came from the tombstone search.
                // ProcessObjects later walks these keys in order.
                ccc.RecordChangedObject(usnChanged, userObject, isFindingDeletedObjects);
            }

            // On the first search after a reset, the server that actually answered is recorded on
            // the marker, so later searches for this name stay on that domain controller. If the
            // callback never ran, Server stays null.
            if (domainMarker.Server == null)
            {
                s_logger.DebugFormat("Connector start up or failover to DC {0} for {1} {2}", newServerUsed, isDomain ? "domain" : "container", name);
                domainMarker.Server = newServerUsed;
            }

            // if the result collection count equals the sizeLimit, theres is more data to check
            moreData = count == maxQueryResults;

            // Logs the server, the filter and the counts, which shows which domain controller and
            // USN range each round covered.
            s_logger.DebugFormat(
                "Search {0} objects in {1} '{2}' from server {3} with filter '{4}' completed with USNChanged={5}, resultCount={6}, sizeLimit={7}, moreData={8}",
                isFindingDeletedObjects ? "deleted" : "changed", isDomain ? "domain" : "container", name, domainMarker.Server, searchFilter,
                localHighestUsn, count, maxQueryResults, moreData);

            // Returns -1 if every result was null or skipped.
            return localHighestUsn;
        }

        /// <summary>
        /// Builds one LDAP AND filter. Example: for live objects with lower bound 1000, no upper
        /// bound and no computers, the result is
        /// "(&amp;(|(objectCategory=group)(&amp;(objectCategory=person)(objectClass=user))(&amp;(objectCategory=person)(objectClass=person)))(usnChanged&gt;=1001)(whenChanged&gt;=&lt;time&gt;))".
        /// </summary>
        private string GetSearchFilter(bool isFindingDeletedObjects, long usnLowerBound, long usnUpperBound,
            bool shouldSearchComputerAccount)
        {
            string objectClassFilter = null;
            // Tombstones are matched by objectClass, and live objects below by objectCategory.
            if (isFindingDeletedObjects)
            {
                // Search user and group deleted object
                var customDeleteClassFilter = Settings.GetString("ADChangeDetector.CustomDeleteClassFilter", null);
                // A configured filter replaces the whole class clause. Because it is pasted inside
                // the AND, it must be a complete, parenthesized LDAP filter of its own.
                objectClassFilter = string.IsNullOrWhiteSpace(customDeleteClassFilter)
                    ? "(|(objectClass=group)(objectClass=user)(objectClass=person))"
                    : customDeleteClassFilter;
            }
            else
            {
                // The custom live-object filter works the same way and also ignores the
                // computer-account flag.
                var customClassFilter = Settings.GetString("ADChangeDetector.CustomClassFilter", null);
                // Search for users & groups
                objectClassFilter = string.IsNullOrWhiteSpace(customClassFilter)
                    ? "(|(objectCategory=group)" + (shouldSearchComputerAccount
                          ? "(&(|(objectCategory=person)(objectCategory=computer))(objectClass=user))"
                          : "(&(objectCategory=person)(objectClass=user))") + "(&(objectCategory=person)(objectClass=person)))"
                    : customClassFilter;
            }
            // Only objects whose whenChanged lies within SearchWindow of now match, so an older
            // object is skipped even if its USN is in range.
            var ad_whenlowerbound = DateTime.UtcNow - ADChangeDetectorSettings.SearchWindow;

            // The timestamp uses the LDAP generalized-time layout in UTC, for example
            // 20240101120000.0Z.
            var changedTimestampFilter = string.Format("(whenChanged>={0})",
                ad_whenlowerbound.ToString("yyyyMMddHHmmss.0Z"));

            // The marker USN was already processed, so the lower bound is exclusive: a marker of
            // 1000 gives usnChanged>=1001.
            var usnChangedFilter = string.Format("(usnChanged>={0})", (usnLowerBound + 1));

            var searchFilterStringBuilder = new StringBuilder();
            searchFilterStringBuilder.Append("(&");
            if (isFindingDeletedObjects)
            {
                searchFilterStringBuilder.Append("(isDeleted=TRUE)");
            }

            searchFilterStringBuilder.Append(objectClassFilter);
            searchFilterStringBuilder.Append(usnChangedFilter);
            // long.MaxValue stands for "unbounded", and then no upper clause is added.
            if (usnUpperBound != long.MaxValue)
            {
                // The upper bound is exclusive: 1500 becomes usnChanged<=1499.
                var usnUpperBoundChangedFilter = string.Format("(usnChanged<={0})", (usnUpperBound - 1));
                searchFilterStringBuilder.Append(usnUpperBoundChangedFilter);
            }

            searchFilterStringBuilder.Append(changedTimestampFilter);

            // Closes the AND opened at the start. Each clause inside was already self-contained.
            searchFilterStringBuilder.Append(")");
            return searchFilterStringBuilder.ToString();
        }

        /// <summary>
        /// Process all the chaned objects
        /// </summary>
        /// <param name="ccc"></param>
        /// <returns>The highest usn processed.</returns>
        private long ProcessObjects(CheckChangesContext ccc)
        {
            // Stays -1 when the context holds no objects.
            var highestUsnProcessed = -1L;

            // Keys are read in the collection's own order. The check below throws if a key is
            // lower than the one before, so an unsorted collection stops the round.
            foreach (var usnChanged in ccc.ChangedObjectList.Keys)
            {
                ccc.CancelToken.ThrowIfCancellationRequested();

                // Equal keys pass this check, and only a decrease throws.
                if (usnChanged < highestUsnProcessed)
                {
                    // not sorted
                    throw new ApplicationException(
                        string.Format("Key not sorted?! highestUsnProcessed={0}, usnChanged={1}",
                            highestUsnProcessed, usnChanged));
                }

                // The handlers queue notifications and store writes. Stop becomes true once the
                // user change set reports its limit.
                var stop = ProcessChangedObject(ccc, ccc.ChangedObjectList[usnChanged]);

                // Assigned before the break, so the object that reached the limit counts as
                // processed and its USN becomes the new marker.
                highestUsnProcessed = usnChanged;
                if (stop)
                {
                   break;
                }
            }

            // The caller compares this with the highest USN found to decide whether another round
            // is needed.
            return highestUsnProcessed;
        }

        /// <summary>
        /// Process usn changed of a User or Group
        /// </summary>
        /// <param name="ccc"></param>
        /// <param name="coe">Changed Object entry will be used to get User Object</param>
        /// <returns><c>true</c> if we should stop processing; otherwise, <c>false</c>.</returns>
        private bool ProcessChangedObject(CheckChangesContext ccc, ChangedObjectEntry coe)
        {
            // Defaults to false, so with an empty change set processing continues.
            bool stopProcessing = false;

            // The type is a set of flags, so one entry can go through several handlers below.
            var objectChangeType = GetObjectChangeType(coe);

            // Pre-processing. Prepare changes to be applied according to change type
            if ((objectChangeType & ObjectChangeType.Deleted) != 0)
            {
                // Only tombstones have the Deleted flag, and GetObjectChangeType adds no other
                // flag for them, so a tombstone reaches no other handler.
                CreateNotificationForDelete(ccc, coe.Sde);
            }

            if ((objectChangeType & ObjectChangeType.GroupChanged) != 0)
            {
                // Groups are handled before users. Both kinds of handler feed the same user change
                // set.
                CreateNotificationForGroupChange(ccc, coe.Sde);
            }

            if ((objectChangeType & ObjectChangeType.UserChanged) != 0)
            {
                // An object that is both a user and matches IsNotifiablePerson goes through both
                // handlers. Each looks up the same store entry by Guid and each queues a store
                // update for it.
                CreateNotificationForUserChange(ccc, coe.Sde);
            }

            if ((objectChangeType & ObjectChangeType.NotifiablePersonChanged) != 0)
            {
                CreateNotificationForNotifiablePersonChange(ccc, coe.Sde);
            }

            // The limit is checked only after all handlers for this object have run, so the set
            // may go past its limit by what this one object added.
            stopProcessing = ccc.UserChangedSet.LimitExceeded();

            return stopProcessing;
        }

        /// <summary>
        /// Gets the type of the object changed according to HashedDirEntry
        /// </summary>
        /// <param name="coe"></param>
        /// <returns>ObjectChangeType</returns>
        private ObjectChangeType GetObjectChangeType(ChangedObjectEntry coe)
        {
            // Starts empty. An object that matches no class test has no flags, and
            // ProcessChangedObject then does nothing with it.
            var objectChangeType = ObjectChangeType.None;

            // Tombstones are not tested by class here. The delete handler tests them itself.
            if (coe.IsDeleted)
            {
                objectChangeType |= ObjectChangeType.Deleted;
            }
            else
            {
                // The class tests are independent, so several flags can be set on one live object.
                if (IsGroup(coe.Sde))
                {
                    objectChangeType |= ObjectChangeType.GroupChanged;
                }

                if (IsUser(coe.Sde))
                {
                    objectChangeType |= ObjectChangeType.UserChanged;
                }

                if (IsNotifiablePerson(coe.Sde))
                {
                    objectChangeType |= ObjectChangeType.NotifiablePersonChanged;
                }
            }

            // Returned as a combination of flags. Callers test each one with a bitwise AND.
            return objectChangeType;
        }

        /// <summary>
        /// Actually send out AD change notifications
        /// </summary>
        /// <param name="ccc"></param>
        /// <returns>
        /// <c>true</c> if all subscribers reports success; otherwise, <c>false</c>.
        /// </returns>
        private bool SendNotifications(CheckChangesContext ccc)
        {
            // Combined with &=, so one false result makes the whole send fail, while every later
            // handler still runs.
            bool success = true;

            // All events for this round are raised inside the lambda passed to Drop on the value
            // from Build("ADChangeDetector").Get("HandleUserChangeSet").
            var lval = Build("ADChangeDetector").Get("HandleUserChangeSet");
            lval.Drop(() =>
            {
                // Process changes according to Change type
                foreach (SerializedDirectoryEntry sde in ccc.UserChangedSet.GetDeletedUsers(ccc))
                {
                    // Order of events: removals, then additions, then modifications, then
                    // Completed, then the object-level queue.
                    if (Removed != null)
                    {
                        // All subscribers share one args instance, so Success is read once after
                        // the whole invocation list has run.
                        var args = new AdUserMonitorEventArgs(sde);
                        Removed?.Invoke(this, args);
                        success &= args.Success;
                    }

                    // MessageHub is told whether or not anyone subscribed to Removed, and its
                    // outcome does not affect success.
                    MessageHub.OnAdUserRemoved(this, sde);
                }

                // New users come only from RegisterUserCreate, which the handlers skip in
                // connector-startup mode.
                foreach (SerializedDirectoryEntry sde in ccc.UserChangedSet.GetNewUsers(ccc))
                {
                    if (Added != null)
                    {
                        var args = new AdUserMonitorEventArgs(sde);
                        Added?.Invoke(this, args);
                        success &= args.Success;
                    }

                    MessageHub.OnAdUserAdded(this, sde);
                }

                // Each item pairs two values that go unchanged into the event args and to
                // MessageHub.
                foreach (var modifiedUser in ccc.UserChangedSet.GetModifiedUsers(ccc, 0))
                {
                    if (Changed != null)
                    {
                        // Item1 and Item2 are passed positionally to AdUserChangedEventArgs.
                        var args = new AdUserChangedEventArgs(modifiedUser.Item1, modifiedUser.Item2);
                        Changed?.Invoke(this, args);
                        success &= args.Success;
                    }

                    MessageHub.OnAdUserChanged(this, modifiedUser.Item1, modifiedUser.Item2);
                }

                // Completed is raised once per round even when no user changed, so subscribers can
                // use it as a round boundary.
                if (Completed != null)
                {
                    var args = new AdUserMonitorEventArgs();
                    Completed?.Invoke(this, args);
                    success &= args.Success;
                }

                // The cancel check runs before each object notification. A cancel exception thrown
                // here skips the store flush and the marker update in ProcessDomainOrContainer.
                foreach (var key in ccc.PendingNotificationQueue.Keys)
                {
                    ccc.CancelToken.ThrowIfCancellationRequested();
                    // Each queued notification counts toward success separately. The keys are read
                    // in the queue's own order.
                    success &= SendNotification(ccc.PendingNotificationQueue[key]);
                }

                // Raised after all object notifications, and its Success also decides whether the
                // store is flushed.
                if (ADObjectCompleted != null)
                {
                    var args = new ADObjectChangeNotificationCompletedEventArgs();
                    ADObjectCompleted?.Invoke(this, args);
                    success &= args.Success;
                }

                // MessageHub hears about the end of the round whatever the subscribers returned.
                MessageHub.OnADMonitorCompleted(this);
            });

            // Stays true when there are no subscribers at all, so changes with no listener still
            // advance the marker.
            return success;
        }

        private bool SendNotification(PendingNotification pendingNotification)
        {
            // Starts true, so a change type whose event has no subscriber counts as handled.
            var eventHandled = true;

            var entryNew = pendingNotification.EntryNew;
            var entryOld = pendingNotification.EntryOld;

            // The enqueued change type decides which event is raised. Only the three values below
            // are accepted.
            switch (pendingNotification.ADObjectChangeType )
            {
                case ADObjectChangeType.Added:
                    if (ADObjectAdded != null)
                    {
                        // Added carries only the new entry, and the old side is null.
                        var args = new ADObjectChangedEventArgs(ADObjectChangeType.Added, entryNew, null);
                        ADObjectAdded?.Invoke(this, args);
                        eventHandled = args.Success;
                    }

                    MessageHub.OnADObjectAdded(this, entryNew);
                    break;
                case ADObjectChangeType.Removed:
                    if (ADObjectRemoved != null)
                    {
                        // For removals, EntryNew is the tombstone that CreateNotificationForDelete
                        // enqueued.
                        var args = new ADObjectChangedEventArgs(ADObjectChangeType.Removed, entryNew, null);
                        ADObjectRemoved?.Invoke(this, args);
                        eventHandled = args.Success;
                    }

                    MessageHub.OnADObjectRemoved(this, entryNew);
                    break;
                case ADObjectChangeType.Changed:
                    if (ADObjectChanged != null)
                    {
                        // Changed carries both the live entry and the stored entry converted back.
                        var args = new ADObjectChangedEventArgs(ADObjectChangeType.Changed, entryNew, entryOld);
                        ADObjectChanged?.Invoke(this, args);
                        eventHandled = args.Success;
                    }

                    MessageHub.OnADObjectChanged(this, entryNew, entryOld);
                    break;
                default:
                    // Any other type throws out of SendNotifications before the store is flushed.
                    throw new ApplicationException("Unknown ADObjectChangeType " + pendingNotification.ADObjectChangeType);
            }

            return eventHandled;
        }

        private static bool IsGroup(SerializedDirectoryEntry sde)
        {
            // True only if the schema classes contain an element equal to "group". The user,
            // person and contact tests below work the same way.
            return sde.SchemaClasses.Contains("group");
        }

        private static bool IsUser(SerializedDirectoryEntry sde)
        {
            return sde.SchemaClasses.Contains("user");
        }

        private static bool IsPerson(SerializedDirectoryEntry sde)
        {
            // person/contact
            return sde.SchemaClasses.Contains("person");
        }

        private static bool IsContact(SerializedDirectoryEntry sde)
        {
            // contact
            return sde.SchemaClasses.Contains("contact");
        }

        /// <summary>
        /// Requires the "person" class. It then returns true for a contact, for any
        /// msExchResourceMetaData value starting with "ResourceType: " (compared
        /// case-insensitively), or for msExchRemoteRecipientType containing either of the two
        /// values tested. Everything else is false.
        /// </summary>
        private static bool IsNotifiablePerson(SerializedDirectoryEntry sde)
        {
            if (IsPerson(sde))
            {
                // contact object
                if (IsContact(sde))
                {
                    return true;
                }

                // exchange 2016, exchange 2013, exchange 2010 - meetingroom declared by msExchResourceMetaData with attribute value of "ResourceType: 2"
                if (sde.Properties.ContainsKey("msExchResourceMetaData"))
                {
                    // Each value is cast to String as it is enumerated. The first matching value
                    // ends the method.
                    foreach (String tmpVal in sde.Properties["msExchResourceMetaData"])
                    {
                        if (tmpVal.StartsWith("ResourceType: ", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                // exchange 2007 - meetingroom declared by msExchRemoteRecipientType
                if (sde.Properties.ContainsKey("msExchRemoteRecipientType") &&
                    sde.Properties["msExchRemoteRecipientType"].Contains("65"))
                {
                    return true;
                }

                // exchange 2007 - space declared by msExchRemoteRecipientType
                if (sde.Properties.ContainsKey("msExchRemoteRecipientType") &&
                    sde.Properties["msExchRemoteRecipientType"].Contains("33"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for a user-class entry whose objectCategory list contains an element exactly
        /// equal to "computer".
        /// </summary>
        private static bool IsComputer(SerializedDirectoryEntry sde)
        {
            // objectClass=user/computer
            if (IsUser(sde) && sde.Properties.ContainsKey("objectCategory") &&
                sde.Properties["objectCategory"].Contains("computer"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a tombstone. It looks up the stored copy so that removal events can carry
        /// attributes from before the deletion, queues the stored copy for removal, and then queues
        /// notifications by class unless the connector is starting up.
        /// </summary>
        private void CreateNotificationForDelete(CheckChangesContext ccc, SerializedDirectoryEntry entry)
        {
            // These values are used only in the log lines below, and each is null when the
            // tombstone lacks the attribute.
            var usnChanged = entry.Properties.ContainsKey("uSNChanged") ? entry.Properties["uSNChanged"][0] : null;
            var whenChanged = entry.Properties.ContainsKey("whenChanged") ? entry.Properties["whenChanged"][0] : null;
            HashedDirectoryEntry existingEntry = null;
            // The debug switch forces the "not in store" branch without looking in the store.
            if (Settings.GetBool("Debug.ForceDeletedObjectStoreNotFound", false))
            {
                s_logger.DebugFormat("Forcing DeletedObjectStoreNotFound case...");
            }
            else
            {
                existingEntry = ccc.Store.GetHashedDirectoryEntryByGuid(entry.Guid);
            }

            // With no stored copy, a HashedDirectoryEntry built from the tombstone stands in. It
            // is not queued for removal because it was never stored.
            if (existingEntry == null)
            {
                s_logger.WarnFormat("Cannot find deleted object from store. Will used the one from Tombstone. entry.Name={0}, entry.Guid={1}, entry.Path={2}",
                    entry.Name,
                    entry.Guid,
                    entry.Path);
                existingEntry = new HashedDirectoryEntry(entry);
            }
            else
            {
                ccc.PendingRemoveAdObject(existingEntry); // will do real remove later
            }

            // On startup the store removal is still queued, but no user or object notification is
            // created.
            if (ccc.IsConnectorStartup)
            {
                // We needed to do the store cleanup, and bail.
                return;
            }

            // The user delete registers the stored copy, converted back, so that subscribers see
            // the user's last known attributes rather than the reduced tombstone.
            if (IsUser(entry))
            {
                // A non-null DetailedChangedAttributesSet turns on full JSON dumps of the entries
                // involved.
                if (ccc.DetailedChangedAttributesSet != null)
                {
                    var json = JsonConvert.SerializeObject(existingEntry);
                    s_logger.DebugFormat("Detected removed USER object, Path={0}, Guid={1} : {2}",
                        existingEntry.Path, existingEntry.GetGuidString(), json);
                }
                s_logger.DebugFormat("Preprocessing deleted user {0}, uSNChanged={1}, whenChanged={2}",
                    existingEntry.Path,
                    usnChanged,
                    whenChanged);
                var deletedUserSde = ConvertToSerializedDirectoryEntry(existingEntry);
                ccc.UserChangedSet.RegisterUserDelete(deletedUserSde);
            }

            if (IsGroup(entry))
            {
                if (ccc.DetailedChangedAttributesSet != null)
                {
                    // use AD Object entry because its json relfects what it is in DC.
                    var json = JsonConvert.SerializeObject(entry);
                    s_logger.DebugFormat("Detected removed GROUP object, Path={0}, Guid={1} : {2}",
                        existingEntry.Path, existingEntry.GetGuidString(), json);
                }

                var groupDn = entry.Properties.ContainsKey("distinguishedName")
                    ? entry.Properties["distinguishedName"][0]
                    : null;
                // The tombstone's groupType is parsed as a long with no presence check. An
                // exception from a missing or non-numeric value leaves ProcessObjects and is
                // caught per name in CheckChanges. Example: 8 in the tombstone with no stored
                // groupType gives a storedGroupType of 9.
                var existingEntryGroupType = long.Parse(entry.Properties["groupType"][0]);
                // if the stored entry has no group type, derive a different one from the deleted object
                var storedGroupType = existingEntry.Properties.ContainsKey("groupType")
                    ? long.Parse(existingEntry.Properties["groupType"][0])
                    : existingEntryGroupType + 1;

                // Distribution groups are skipped unless the master result enabled them, and they
                // get neither a user-level nor an object-level notification.
                if (!ccc.ShouldSearchDistributionGroup && !ADUtility.IsSecurityGroup(existingEntryGroupType))
                {
                    s_logger.DebugFormat(
                        "Skip deleted group {0}({1}) of type {2} because it is a distribution group", groupDn,
                        entry.Guid, ADUtility.GetGroupTypeDesc(existingEntryGroupType));
                }
                else if (!ccc.ShouldSearchDomainLocalGroup && ADUtility.IsDomainLocalGroup(existingEntryGroupType))
                {
                    // Domain-local groups are skipped in the same way when their search is
                    // disabled.
                    s_logger.DebugFormat(
                        "Skip deleted group {0}({1}) of type {2} because it is a domain local group", groupDn,
                        entry.Guid, ADUtility.GetGroupTypeDesc(existingEntryGroupType));
                }
                else
                {
                    // The tombstone and stored group types are compared by ADHelper together with
                    // the group DN to decide whether members' users need notifying.
                    bool shouldSendUserNotificationForGroupChange =
                        ADHelper.ShouldSendUserNotificationForGroupChange(groupDn, existingEntryGroupType,
                            storedGroupType);

                    s_logger.DebugFormat(
                        "Preprocessing deleted group {0}, uSNChanged={1}, whenChanged={2}, groupType={3}, storedGroupType={4}, shouldSendUserNotificationForGroupChange={5}",
                        existingEntry.Path,
                        usnChanged,
                        whenChanged,
                        ADUtility.GetGroupTypeDesc(existingEntryGroupType),
                        ADUtility.GetGroupTypeDesc(storedGroupType),
                        shouldSendUserNotificationForGroupChange);

                    // The stored group is registered with null changes, so the user change set
                    // works from the group's last known membership.
                    if (shouldSendUserNotificationForGroupChange)
                    {
                        var existingEntrySde = ConvertToSerializedDirectoryEntry(existingEntry);
                        ccc.UserChangedSet.RegisterGroupChange(existingEntrySde, null);
                    }
                    // The object-level removal carries the tombstone entry, with no old entry.
                    ccc.PendingNotificationQueue.Enqueue(new PendingNotification()
                    {
                        ADObjectChangeType = ADObjectChangeType.Removed,
                        EntryNew = entry,
                        EntryOld = null
                    });
                }
            }

            // Checked on the tombstone, which may keep fewer attributes than the live object had.
            if (IsNotifiablePerson(entry))
            {
                var notifiablePersonDn = entry.Properties.ContainsKey("distinguishedName")
                    ? entry.Properties["distinguishedName"][0]
                    : null;
                // Returns before queuing. Since this is the last block, only this notification is
                // lost, and the store removal above still happens.
                if (!ccc.ShouldSearchNotifiablePerson)
                {
                    s_logger.DebugFormat("Skip deleted NotifiablePerson {0}({1})", notifiablePersonDn, entry.Guid);
                    return;
                }
                ccc.PendingNotificationQueue.Enqueue(new PendingNotification()
                {
                    ADObjectChangeType = ADObjectChangeType.Removed,
                    EntryNew = entry,
                    EntryOld = null
                });
            }
        }

        /// <summary>
        /// Handles a live group. Filtered types are skipped, a new group is recognised by its
        /// absence from the store, and a known group is diffed attribute by attribute.
        /// Notifications are queued unless the connector is starting up, and the store is updated
        /// whenever something changed.
        /// </summary>
        private void CreateNotificationForGroupChange(CheckChangesContext ccc, SerializedDirectoryEntry entry)
        {
            var groupDn = entry.Properties.ContainsKey("distinguishedName")
                ? entry.Properties["distinguishedName"][0]
                : null;
            var usnChanged = entry.Properties.ContainsKey("uSNChanged") ? entry.Properties["uSNChanged"][0] : null;
            var whenChanged = entry.Properties.ContainsKey("whenChanged") ? entry.Properties["whenChanged"][0] : null;
            // Live groups must carry a parseable groupType. A failure here ends the round through
            // the per-name catch in CheckChanges.
            var groupType = long.Parse(entry.Properties["groupType"][0]);

            // skip distribution group if configured
            if (!ccc.ShouldSearchDistributionGroup && !ADUtility.IsSecurityGroup(groupType))
            {
                // Skipped groups return before the store update, so the store holds no copy of
                // them.
                s_logger.DebugFormat("Skip group {0}({1}) of type {2} because it is a distribution group", groupDn,
                    entry.Guid, ADUtility.GetGroupTypeDesc(groupType));
                return;
            }

            if (!ccc.ShouldSearchDomainLocalGroup && ADUtility.IsDomainLocalGroup(groupType))
            {
                s_logger.DebugFormat("Skip group {0}({1}) of type {2} because it is a domain local group", groupDn,
                    entry.Guid, ADUtility.GetGroupTypeDesc(groupType));
                return;
            }

            // Pre-process modified groups.  Prepare AD cache update and calculate affected users.
            var groupObjectChanged = false;
            // The hashed copy of the current entry is used both for the diff and as the value
            // written to the store.
            var latestDirectoryEntry = new HashedDirectoryEntry(entry);
            var existingEntry = ccc.Store.GetHashedDirectoryEntryByGuid(entry.Guid);
            // Without a stored groupType, the stored type is taken as groupType + 1, so the two
            // differ. For example, 4 gives 5.
            var storedGroupType = existingEntry != null && existingEntry.Properties.ContainsKey("groupType")
                ? long.Parse(existingEntry.Properties["groupType"][0])
                : groupType + 1;
            bool shouldSendUserNotificationForGroupChange =
                ADHelper.ShouldSendUserNotificationForGroupChange(groupDn, groupType, storedGroupType);

            // A group absent from the store counts as added. That covers every group found right
            // after a store clear.
            if (existingEntry == null)
            {
                if (ccc.DetailedChangedAttributesSet != null)
                {
                    var json = JsonConvert.SerializeObject(entry);
                    s_logger.DebugFormat("Detected addded GROUP object, Path={0}, Guid={1} : {2}",
                        entry.Path, entry.Guid, json);
                }

                // There wasn't a previous DirectoryEntry, so this is a new Group
                groupObjectChanged = true;
                s_logger.DebugFormat(
                    "Preprocessing new group {0}, groupObjectChanged={1}, groupDn={2}, groupType={3}, shouldSendUserNotificationForGroupChange={4}, uSNChanged={5}, whenChanged={6}",
                    entry.Path,
                    groupObjectChanged,
                    groupDn,
                    ADUtility.GetGroupTypeDesc(groupType),
                    shouldSendUserNotificationForGroupChange,
                    usnChanged,
                    whenChanged);

                // During startup the group is still stored, because groupObjectChanged is true,
                // but no event is queued.
                if (!ccc.IsConnectorStartup)
                {
                    if (shouldSendUserNotificationForGroupChange)
                    {
                        // Null changes mark the whole group as new for the user change set.
                        ccc.UserChangedSet.RegisterGroupChange(entry, null);
                    }
                    ccc.PendingNotificationQueue.Enqueue(new PendingNotification()
                    {
                        ADObjectChangeType = ADObjectChangeType.Added,
                        EntryNew = entry,
                        EntryOld = null

                    });
                }
            }
            else
            {
                // We previously had a DirectoryEntry, now we need to compare it with that one to see what has changed
                var changedAttributes =
                    GetChangedAttributesWithOldValues(latestDirectoryEntry, existingEntry,
                        ccc.DetailedChangedAttributesSet, "GROUP");
                // Any attribute that was added, removed or modified, with value order counting,
                // marks the group as changed.
                groupObjectChanged = changedAttributes.Count > 0;
                s_logger.DebugFormat(
                    "Preprocessing group {0} with attribute changes: {1}, groupObjectChanged={2}, groupDn={3}, groupType={4}, shouldSendUserNotificationForGroupChange={5}, uSNChanged={6}, whenChanged={7}",
                    entry.Path,
                    string.Join(", ", changedAttributes.Keys),
                    groupObjectChanged,
                    groupDn,
                    ADUtility.GetGroupTypeDesc(groupType),
                    shouldSendUserNotificationForGroupChange,
                    usnChanged,
                    whenChanged);

                // Both operands are plain bools, so & gives the same result as && here.
                if (!ccc.IsConnectorStartup & groupObjectChanged)
                {
                    // if the group membership has changed, we need to keep track
                    // and expand out to group members later
                    if (shouldSendUserNotificationForGroupChange)
                    {
                        // The changed-attribute map carries the old values, so the user change set
                        // can work out which members were added or removed.
                        ccc.UserChangedSet.RegisterGroupChange(entry, changedAttributes);
                    }
                    // EntryOld is the stored copy converted back, which gives subscribers the
                    // state before the change.
                    ccc.PendingNotificationQueue.Enqueue(new PendingNotification()
                    {
                        ADObjectChangeType = ADObjectChangeType.Changed,
                        EntryNew = entry,
                        EntryOld = ConvertToSerializedDirectoryEntry(existingEntry)
                    });
                }
            }

            // Only new or changed groups are written, so an unchanged group does not cause a store
            // write. This happens during startup as well.
            if (groupObjectChanged)
            {
                // add to AD update queue
                ccc.PendingAddOrUpdateADObject(latestDirectoryEntry);
            }
        }

        /// <summary>
        /// Same pattern for users, but all user notifications go through the user change set rather
        /// than the object-level queue.
        /// </summary>
        private void CreateNotificationForUserChange(CheckChangesContext ccc, SerializedDirectoryEntry entry)
        {
            var usnChanged = entry.Properties.ContainsKey("uSNChanged") ? entry.Properties["uSNChanged"][0] : null;
            var whenChanged = entry.Properties.ContainsKey("whenChanged") ? entry.Properties["whenChanged"][0] : null;

            // Pre-process modified users.  Prepare AD cache update and calculate affected users.
            var userObjectChanged = false;
            // The hashed copy is compared with the stored entry and, if it differs, written to the
            // store.
            var latestDirectoryEntry = new HashedDirectoryEntry(entry);
            var existingEntry = ccc.Store.GetHashedDirectoryEntryByGuid(entry.Guid);
            // A user absent from the store counts as created.
            if (existingEntry == null)
            {
                if (ccc.DetailedChangedAttributesSet != null)
                {
                    var json = JsonConvert.SerializeObject(entry);
                    s_logger.DebugFormat("Detected addded USER object, Path={0}, Guid={1} : {2}",
                        entry.Path, entry.Guid, json);
                }

                // There wasn't a previous DirectoryEntry, so this is a new User
                userObjectChanged = true;
                s_logger.DebugFormat("Preprocessing new user {0}, userObjectChanged={1}, uSNChanged={2}, whenChanged={3}",
                    entry.Path,
                    userObjectChanged,
                    usnChanged,
                    whenChanged);

                if (!ccc.IsConnectorStartup)
                {
                    // Skipped during startup. The store update below still runs, so later scans
                    // see this user as known.
                    ccc.UserChangedSet.RegisterUserCreate(entry);
                }
            }
            else
            {
                // We previously had a DirectoryEntry, now we need to compare it with that one to see what has changed
                var changedAttributes =
                    GetChangedAttributesWithOldValues(latestDirectoryEntry, existingEntry,
                        ccc.DetailedChangedAttributesSet, "USER");
                // Attribute comparison follows GetChangedAttributesWithOldValues, so a reordered
                // multi-valued attribute counts as a change.
                userObjectChanged = changedAttributes.Count > 0;
                s_logger.DebugFormat(
                    "Preprocessing user {0} with attribute changes: {1}, userObjectChanged={2}, uSNChanged={3}, whenChanged={4}",
                    entry.Path,
                    string.Join(", ", changedAttributes.Keys),
                    userObjectChanged,
                    usnChanged,
                    whenChanged);

                // The & here evaluates both bools and gives the same result as &&.
                if (!ccc.IsConnectorStartup & userObjectChanged)
                {
                    // if the user has changed, we need to keep track and register it
                    ccc.UserChangedSet.RegisterUserChange(entry, changedAttributes);
                }
            }

            // Writes the new or changed user to the store. The write happens only when
            // SendNotifications succeeds and FlushPendingOperations runs.
            if (userObjectChanged)
            {
                // add to AD update queue
                ccc.PendingAddOrUpdateADObject(latestDirectoryEntry);
            }
        }

        /// <summary>
        /// Same pattern for notifiable persons, using only the object-level notification queue.
        /// </summary>
        private void CreateNotificationForNotifiablePersonChange(CheckChangesContext ccc, SerializedDirectoryEntry entry)
        {
            var notifiablePersonDn = entry.Properties.ContainsKey("distinguishedName")
                ? entry.Properties["distinguishedName"][0]
                : null;
            var usnChanged = entry.Properties.ContainsKey("uSNChanged") ? entry.Properties["uSNChanged"][0] : null;
            var whenChanged = entry.Properties.ContainsKey("whenChanged") ? entry.Properties["whenChanged"][0] : null;
            // Returns before the store update, so while this search is disabled notifiable persons
            // are neither notified nor stored.
            if (!ccc.ShouldSearchNotifiablePerson)
            {
                s_logger.DebugFormat("Skip NotifiablePerson {0}({1})", notifiablePersonDn, entry.Guid);
                return;
            }

            // Pre-process NotifiablePerson
            var notifiablePersonObjectChanged = false;
            var latestDirectoryEntry = new HashedDirectoryEntry(entry);
            var existingEntry = ccc.Store.GetHashedDirectoryEntryByGuid(entry.Guid);
            // Absent from the store means a new notifiable person.
            if (existingEntry == null)
            {
                if (ccc.DetailedChangedAttributesSet != null)
                {
                    var json = JsonConvert.SerializeObject(entry);
                    s_logger.DebugFormat("Detected addded NOTIFIABLE_PERSON object, Path={0}, Guid={1} : {2}",
                        entry.Path, entry.Guid, json);
                }

                // There wasn't a previous DirectoryEntry, so this is a new notifiable person
                notifiablePersonObjectChanged = true;
                s_logger.DebugFormat(
                    "Queueing notification for new notifiable person {0}, notifiablePersonObjectChanged={1}, uSNChanged={2}, whenChanged={3}",
                    entry.Path,
                    notifiablePersonObjectChanged,
                    usnChanged,
                    whenChanged);

                // Startup suppresses the Added notification, but the store is still updated below.
                if (!ccc.IsConnectorStartup)
                {
                    ccc.PendingNotificationQueue.Enqueue(new PendingNotification()
                    {
                        ADObjectChangeType = ADObjectChangeType.Added,
                        EntryNew = entry,
                        EntryOld = null
                    });
                }
            }
            else
            {
                // We previously had a DirectoryEntry, now we need to compare it with that one to see what has changed
                var changedAttributes =
                    GetChangedAttributesWithOldValues(latestDirectoryEntry, existingEntry,
                        ccc.DetailedChangedAttributesSet, "NOTIFIABLE_PERSON");
                // Any added, removed or modified attribute marks the person as changed.
                notifiablePersonObjectChanged = changedAttributes.Count > 0;
                s_logger.DebugFormat(
                    "Queueing notification for notifiable person {0} with attribute changes: {1}, notifiablePersonObjectChanged={2}, uSNChanged={3}, whenChanged={4}",
                    entry.Path,
                    string.Join(", ", changedAttributes.Keys),
                    notifiablePersonObjectChanged,
                    usnChanged,
                    whenChanged);

                // The & gives the same result as && for these two bools.
                if (!ccc.IsConnectorStartup & notifiablePersonObjectChanged)
                {
                    ccc.PendingNotificationQueue.Enqueue(new PendingNotification()
                    {
                        ADObjectChangeType = ADObjectChangeType.Changed,
                        EntryNew = entry,
                        EntryOld = ConvertToSerializedDirectoryEntry(existingEntry)
                    });
                }
            }

            // Only new or changed entries are queued for the store.
            if (notifiablePersonObjectChanged)
            {
                // add to AD update queue
                ccc.PendingAddOrUpdateADObject(latestDirectoryEntry);
            }
        }

        /// <summary>
        /// Will be used to get all of the changed attributes with old values
        /// </summary>
        /// <param name="entryNew"></param>
        /// <param name="entryOld"></param>
        /// <param name="detailedChangedAttributesSet"></param>
        /// <param name="tag">a string that was put into Log, will only be used for calling DumpChangedAttribute, should be GROUP/USER</param>
        /// <returns>
        /// A Dictionary. The Keys represents the attribute name that is changed.
        /// The Values are the old value that created according to entryOld object.
        /// </returns>
        public static Dictionary<string, List<string>> GetChangedAttributesWithOldValues(HashedDirectoryEntry entryNew,
            HashedDirectoryEntry entryOld, HashSet<string> detailedChangedAttributesSet, string tag)
        {
            // Maps each changed attribute to its old values. Added attributes map to null because
            // they had no old values.
            var properties = new Dictionary<string, List<string>>();

            // dump changed attributes
            var logBuilder = new StringBuilder();
            // The union removes duplicate names case-insensitively, while the lookups below use
            // each Properties dictionary's own key comparer.
            var attributeNames = entryOld.Properties.Keys.Union(
                entryNew.Properties.Keys,
                StringComparer.OrdinalIgnoreCase);

            foreach (var a in attributeNames)
            {
                string changeOperation = null;

                if (!entryNew.Properties.ContainsKey(a))
                {
                    // Removed attribute: all of its old values are copied.
                    properties.Add(a, new List<string>(entryOld.Properties[a]));
                    changeOperation = "Removed";
                }
                else if (!entryOld.Properties.ContainsKey(a))
                {
                    // Added attribute: the value is null, so callers must check for null before
                    // reading old values.
                    properties.Add(a, null);
                    changeOperation = "Added";
                }
                else if (!entryOld.Properties[a]
                            .SequenceEqual(entryNew.Properties[a]))
                {
                    // SequenceEqual is order-sensitive. For example, old [a, b] and new [b, a]
                    // count as Modified and keep [a, b] as the old values.
                    properties.Add(a, new List<string>(entryOld.Properties[a]));
                    changeOperation = "Modified";
                }

                // A null set turns detailed dumps off, an empty set dumps every changed attribute,
                // and otherwise only the listed names are dumped.
                if (changeOperation != null && detailedChangedAttributesSet != null &&
                    (detailedChangedAttributesSet.Count == 0 || detailedChangedAttributesSet.Contains(a)))
                {
                    DumpChangedAttribute(logBuilder, changeOperation, a, entryOld, entryNew);
                }
            }

            // Logs only when something changed. The dump part is empty when detailed logging is
            // off.
            if (properties.Count > 0)
            {
                s_logger.DebugFormat("Detected {0} changed object, Path={1}, Guid={2} : {3}", tag,
                    entryOld.Path, entryOld.GetGuidString(), logBuilder);
            }

            // An empty dictionary means the entries match in every attribute present.
            return properties;
        }

        /// <summary>
        /// Convenience overload that always asks for group members to be expanded.
        /// </summary>
        public static SerializedDirectoryEntry GetSerializedDirectoryEntry(DirectoryEntry entry)
        {
            return GetSerializedDirectoryEntry(entry, true);
        }

        public static SerializedDirectoryEntry GetSerializedDirectoryEntry(
            DirectoryEntry entry,
            bool needMembers)
        {
            // Serializes first. Only entries with the group class may have their members filled
            // in.
            var sde = ADHelper.SerializeDirectoryEntry(entry);
            // The member fill disposes the entry passed to it, so after a group is expanded the
            // caller's DirectoryEntry is disposed.
            if (IsGroup(sde) && needMembers)
            {
                /* Fill in the members if groups are big. */
                sde = FillInGroupMembersForBiggerGroups(entry, sde);
            }

            return sde;
        }

        /// <summary>
        /// The search-result overload is what FindObjects uses. The group is fetched as a
        /// DirectoryEntry only if members are needed.
        /// </summary>
        public static SerializedDirectoryEntry GetSerializedDirectoryEntry(SearchResult searchResult, bool needMembers)
        {
            var sde = ADHelper.SerializeDirectoryEntry(searchResult);
            if (IsGroup(sde) && needMembers)
            {
                // The DirectoryEntry created from the search result is disposed inside the fill
                // method.
                sde = FillInGroupMembersForBiggerGroups(searchResult.GetDirectoryEntry(), sde);
            }

            return sde;
        }

        /// <summary>
        /// Returns the entry unchanged, apart from a completeness flag, when its member list looks
        /// complete. Otherwise it loads the full membership. Any exception gives null, and
        /// FindObjects then skips the group.
        /// </summary>
        private static SerializedDirectoryEntry FillInGroupMembersForBiggerGroups(DirectoryEntry groupDirectoryEntry, SerializedDirectoryEntry groupSde)
        {
            try
            {
                // The primary-group check runs first, so its failure also ends in the catch and a
                // null result.
                var primaryGroup = ADHelper.IsPrimaryGroup(groupDirectoryEntry, groupDirectoryEntry.Path);
                List<string> groupMembers;
                // The list is treated as complete when it exists, is non-empty and its count
                // equals neither known return limit. For example, 250 members are kept as they
                // are, while 1000 or 0 members lead to a full lookup.
                if (groupSde.Properties.TryGetValue("member", out groupMembers)
                    && groupMembers.Count != 0
                    && groupMembers.Count != 1000  // Active Directory Default group member return limit
                    && groupMembers.Count != 1500) // AD LDS Default group member return limit
                {
                    // The flag value is the text of a negated bool: "True" when the group is not a
                    // primary group and "False" when it is.
                    groupSde.Properties[CustomSerializedDirectoryEntryProperties.GroupMembershipCompleteCustomProperty] =
                        new List<string>(1) { (!primaryGroup).ToString() };
                    return groupSde;
                }

                // The explicit member enumerator is used by default. The legacy path reads ranged
                // member attributes instead.
                if (Settings.GetBool("ADChangeDetector.UseExplicitGroupMemberSearcher", true))
                {
                    groupSde = FillInGroupMemberships(groupDirectoryEntry, groupSde);
                }
                else
                {
                    s_logger.Warn("Using legacy group membership expansion");
                    groupSde = LegacyFillInGroupMemberships(groupDirectoryEntry, groupSde);
                }

                // Either fill method can return null. In that case no flag is set and null is
                // passed back to the caller.
                if (groupSde != null)
                {
                    // update the serialized DirectoryEntry to indicate whether group is primary group or not
                    groupSde.Properties[CustomSerializedDirectoryEntryProperties.GroupMembershipCompleteCustomProperty] =
                        new List<string>(1) { (!primaryGroup).ToString() };
                }

                return groupSde;
            }
            catch (Exception ex)
            {
                // The primary-group check and both fill paths end here. The null returned makes
                // FindObjects skip the group.
                s_logger.ErrorFormat("Unable to get chck if group is primary group for other principals. Path: {0}(Name: {1}, Guid: {2}). Error: {3}",
                    groupDirectoryEntry.Path,
                    groupSde == null ? "<null>" : groupSde.Name,
                    groupSde == null ? Guid.Empty : groupSde.Guid,
                    ex);

                // Null tells the caller to skip this group for the round.
                return null;
            }
            finally
            {
                // The entry is disposed on every path, including the early return, so callers must
                // not use it afterwards.
                if (groupDirectoryEntry != null)
                {
                    groupDirectoryEntry.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads every member the enumerator yields and replaces the member list with them. On any
        /// failure it logs and returns null.
        /// </summary>
        private static SerializedDirectoryEntry FillInGroupMemberships(DirectoryEntry groupDirectoryEntry, SerializedDirectoryEntry groupSde)
        {
            try
            {
                // Filled completely before being assigned, so a failure partway through leaves the
                // earlier member list in place.
                var members = new List<string>();

                using (var enumerator = new ExplicitGroupMemberEnumerator(groupDirectoryEntry))
                {
                    while (enumerator.MoveNext())
                    {
                        members.Add(enumerator.Current);
                    }
                }

                // The full list replaces any truncated or missing member attribute.
                groupSde.Properties["member"] = members;

                return groupSde;
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Unable to get group members for bigger groups. Path: {0}(Name: {1}, Guid: {2}). Error: {3}",
                    groupDirectoryEntry.Path,
                    groupSde.Name,
                    groupSde.Guid,
                    ex);

                // Null here leads to FindObjects skipping the group.
                return null;
            }
        }

        /// <summary>
        /// Collects members from ranged attributes named like "member;range=0-1499", then fetches
        /// the rest by repeated range queries starting after the highest upper bound seen.
        /// </summary>
        private static SerializedDirectoryEntry LegacyFillInGroupMemberships(DirectoryEntry groupDirectoryEntry, SerializedDirectoryEntry groupSde)
        {
            try
            {
                var members = new List<string>();
                // -1 means no ranged attribute has been seen yet.
                var maxUpperBound = -1;

                // Only names with the "member;" prefix count. A plain "member" attribute is
                // ignored on this path.
                foreach (var attributeName in groupSde.Properties.Keys)
                {
                    if (attributeName.StartsWith("member;"))
                    {
                        members.AddRange(groupSde.Properties[attributeName]);
                        // For example, "member;range=0-1499" gives 1499, so the next query starts
                        // at 1500.
                        var upperBound = ParseAttributeRangeUpperBound(attributeName);
                        if (upperBound > maxUpperBound) maxUpperBound = upperBound;
                    }
                }

                // An upper bound of Int32.MaxValue stands for "*", the last chunk, so no further
                // query is made. -1 means there was nothing ranged to continue.
                if (maxUpperBound >= 0 && maxUpperBound < Int32.MaxValue)
                {
                    using (var searcher = ADUtility.GetDirectorySearcher(groupDirectoryEntry))
                    {
                        // A base-scope search reads only the group object itself.
                        searcher.SearchScope = SearchScope.Base;
                        // The query starts one past the highest upper bound already held.
                        members.AddRange(RetrieveAttributeValue(searcher, "member", maxUpperBound + 1));
                    }
                }

                // The member list is replaced only if something was collected. Otherwise the entry
                // is returned unchanged.
                if (members.Count > 0)
                {
                    s_logger.DebugFormat("Found {0} paged members for {1}.", members.Count, groupDirectoryEntry.Path);
                    groupSde.Properties["member"] = members;
                }

                return groupSde;
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Failed to serialize {0}(Name: {1}, Guid: {2}), Exception: {3}",
                    groupDirectoryEntry.Path,
                    groupSde.Name,
                    groupSde.Guid,
                    ex);

                return null;
            }
        }

        // name is of form "attribute;range=n-((\d+|\*)"
        private static int ParseAttributeRangeUpperBound(string attributeName)
        {
            // Example: "member;range=0-1499" is split at ';' into "member" and "range=0-1499",
            // then at '-' into "range=0" and "1499", giving 1499. "member;range=1500-*" fails to
            // parse, giving Int32.MaxValue. "member" gives -1.
            s_logger.DebugFormat("ParseAttributeRangeUpperBound({0})", attributeName);
            var attrSplit = attributeName.Split(new[] { ';' }, 2);
            // Only the first ';' splits, so everything after it stays in the range part.
            if (attrSplit.Length < 2) return -1; // not a properly formated range attribute
            var rangeSplit = attrSplit[1].Split(new[] { '-' }, 2);
            if (rangeSplit.Length < 2) return -1;
            int upperBound;
            // Only the text after the first '-' is parsed as the upper bound.
            if (Int32.TryParse(rangeSplit[1], out upperBound)) return upperBound;
            // Any text that does not parse as an int, including "*", is treated as the last chunk.
            return Int32.MaxValue; // rangeSplit[1] must be "*"
        }

        private static IEnumerable<string> RetrieveAttributeValue(
            DirectorySearcher searcher,
            string attributeName,
            int index)
        {
            // Recursive: each call asks for the attribute from index onward and recurses while the
            // server reports a bounded chunk.
            s_logger.DebugFormat("RetrieveAttributeValue({0}, {1}, {2})", searcher.SearchRoot.Path, attributeName, index);
            var values = Enumerable.Empty<string>();
            // -1 or Int32.MaxValue means there is no further chunk, so an empty sequence is
            // returned.
            if (index < 0 || index == Int32.MaxValue) return values; // not a properly formated range attribute
            searcher.PropertiesToLoad.Clear();
            // The request takes the form "member;range=1500-*", which asks the server for
            // everything from that index onward.
            searcher.PropertiesToLoad.Add(string.Format("{0};range={1}-*",
                attributeName, index));
            // The search set up by the caller has base scope, so it reads only the one group
            // object.
            var result = searcher.FindOne();
            var attrPrefix = attributeName + ";";
            var maxUpperBound = -1;
            foreach (string name in result.Properties.PropertyNames)
            {
                if (name.StartsWith(attrPrefix))
                {
                    // Chunks are chained with Concat. The recursive call runs its search at once,
                    // while the values are materialized when the caller enumerates them.
                    values = values.Concat(result.Properties[name].Cast<string>());
                    var upperBound = ParseAttributeRangeUpperBound(name);
                    if (upperBound > maxUpperBound) maxUpperBound = upperBound;
                }
            }

            // For example, a reply of "member;range=1500-2999" recurses at 3000, and a reply of
            // "member;range=3000-*" ends the recursion.
            if (maxUpperBound >= 0 && maxUpperBound < Int32.MaxValue)
            {
                values = values.Concat(RetrieveAttributeValue(searcher, attributeName, maxUpperBound + 1));
            }

            // Without any matching range attribute, the empty sequence from the start is returned.
            return values;
        }

        private static void DumpChangedAttribute(StringBuilder sb, string changeOperation, string attrName,
            HashedDirectoryEntry oldEntry, HashedDirectoryEntry newEntry)
        {
            // Each changed attribute becomes one JSON object, and these are appended to the same
            // builder separated by spaces.
            var changedAttribute = new Zalmevik.Dravonex.Data.DataEntity();
            changedAttribute.Set("ChangeOperation", changeOperation);
            changedAttribute.Set("AttrName", attrName);
            // Values are sorted for the dump. A change that only reorders values therefore shows
            // old and new lists that look the same.
            changedAttribute.Set("OldValues", oldEntry.Properties.ContainsKey(attrName)
                ? oldEntry.Properties[attrName].OrderBy(v => v)
                : null);
            changedAttribute.Set("NewValues", newEntry.Properties.ContainsKey(attrName)
                ? newEntry.Properties[attrName].OrderBy(v => v)
                : null);
            sb.Append(JsonConvert.SerializeObject(changedAttribute));
            // The separator keeps the JSON objects apart in the single log line.
            sb.Append("   ");
        }

        /// <summary>
        /// Convert user, group, notifiablePerson from HashedDirectoryEntry in store back to SerializedDirectoryEntry
        /// </summary>
        /// <param name="hde"></param>
        /// <returns></returns>
        private SerializedDirectoryEntry ConvertToSerializedDirectoryEntry(HashedDirectoryEntry hde)
        {
            // A null input returns null.
            SerializedDirectoryEntry sde = null;
            if (hde != null)
            {
                sde = new SerializedDirectoryEntry();
                sde.Name = hde.GetName();
                // The Guid is rebuilt from its string form, and a string that is not a valid Guid
                // throws FormatException.
                sde.Guid = new Guid(hde.GetGuidString());
                sde.Path = hde.Path;

                // Schema classes are copied first, so the class tests such as IsGroup and IsUser
                // work on the converted entry.
                foreach (var schemaClass in hde.SchemaClasses)
                {
                    sde.SchemaClasses.Add(schemaClass);
                }

                foreach (var key in hde.Properties.Keys)
                {
                    // Each stored attribute is assigned under the same key, giving subscribers the
                    // stored state as the old side of an event.
                    sde.Properties[key] = hde.Properties[key];
                }
            }

            return sde;
        }

        // Our logger
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("ADChangeDetector");
    }
}
