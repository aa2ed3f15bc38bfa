/*
 * Holds the working state for one change-checking run: the cancellation token, search flags,
 * limits read from settings, the backing store and several temp-persisted collections. Callers
 * record changed objects and queue add, update or remove operations here, and the queued
 * operations reach the store only when FlushPendingOperations runs. ResetTempLists empties the
 * temp collections between passes without touching the store. Dispose releases every collection
 * and the store, after which no other member may be used.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;

namespace Zalmevik.Cloud.Core.DsService
{
    class CheckChangesContext : IDisposable
    {
        private bool m_disposed;
        /// <summary>
        /// A fresh GUID per instance, passed to GenFilepath with a distinct name for each temp
        /// collection, so the four collections of one instance get separate paths from each other
        /// and from other instances.
        /// </summary>
        private string m_sessionId;
        /// <summary>
        /// Store writes deferred until FlushPendingOperations; kept private so callers can only
        /// enqueue through the two Pending methods.
        /// </summary>
        private TempPersistedQueue<PendingOperation> m_pendingStoreOperationQueue;

        public CancellationToken CancelToken { get; private set; }

        // Whether it is the first time connector starts.
        // We need this information so that we can skip comparing ADChange related fields,
        // which do not make sense during connector startup.
        public bool IsConnectorStartup { get; private set; }

        // List of domain/container names being watched currently. It's used to START search at the
        // each domain/container naming context.
        public List<string> DomainNames { get; private set;  }

        /// <summary>
        /// Read from settings with a default of 200; the constructor throws for 0 or for anything
        /// above 1000.
        /// </summary>
        public int MaxChangesPerIteration { get; private set; }

        public HashSet<string> DetailedChangedAttributesSet { get; private set; }

        public bool ShouldSearchComputerAccount { get; private set; }

        public bool ShouldSearchDistributionGroup { get; private set; }

        public bool ShouldSearchDomainLocalGroup { get; private set; }

        public bool ShouldSearchNotifiablePerson { get; private set; }

        public ADChangeDetectorStore Store { get; private set; }
        /// <summary>
        /// Keyed by usnChanged, so a second record with the same USN replaces the first.
        /// </summary>
        internal TempPersistedDictionary<long, ChangedObjectEntry> ChangedObjectList { get; private set; }
        /// <summary>
        /// Unlike the other collections this has an internal setter, so code in the assembly can
        /// replace it; Dispose still disposes whatever instance is set at that time.
        /// </summary>
        internal UserChangedSet UserChangedSet { get; set; }
        internal TempPersistedQueue<PendingNotification> PendingNotificationQueue { get; private set; }
        private static readonly ILog s_logger = LogManager.GetLogger("CheckChangesContext");

        public CheckChangesContext(CancellationToken cancelToken, bool isConnectorStartup, bool shouldSearchComputerAccount, bool shouldSearchDistributionGroup, bool shouldSearchDomainLocalGroup, bool shouldSearchNotifiablePerson)
        {
            this.CancelToken = cancelToken;
            this.IsConnectorStartup = isConnectorStartup;
            m_sessionId = Guid.NewGuid().ToString();
            // The store gets the same token, so cancelling the run also reaches store operations.
            this.Store = new ADChangeDetectorStore(this.CancelToken);
            this.ShouldSearchComputerAccount = shouldSearchComputerAccount;
            this.ShouldSearchDistributionGroup = shouldSearchDistributionGroup;
            this.ShouldSearchDomainLocalGroup = shouldSearchDomainLocalGroup;
            this.ShouldSearchNotifiablePerson = shouldSearchNotifiablePerson;

            this.DetailedChangedAttributesSet = ADHelperUtil.GetDetailedAttributesSet("Debug.DetailedChangedAttributesDump");

            MaxChangesPerIteration = ProxyLib.Settings.GetInt("ADChangeDetector.MaxChangesPerIteration", 200);
            // A bad limit is a hard error: the warning is logged and an ArgumentException stops
            // construction before any temp collection is created. For example 1000 is accepted and
            // 1001 throws.
            if (MaxChangesPerIteration == 0)
            {
                s_logger.WarnFormat("MaxChangesPerIteration must not be 0");
                throw new ArgumentException("MaxChangesPerIteration must not be 0");
            }
            if (MaxChangesPerIteration > 1000)
            {
                s_logger.WarnFormat("MaxChangesPerIteration must not be greater than 1000");
                throw new ArgumentException("MaxChangesPerIteration must not be greater than 1000");
            }

            var tempPersistedDictionaryCacheSizeMaxInMB = ProxyLib.Settings.GetInt("ADChangeDetector.TempPersistedDictionaryCacheSizeMaxInMB", 256);
            // An undersized cache is not an error; it falls back to the default. For example a
            // setting of 32 becomes 256, while 64 is kept as is.
            if (tempPersistedDictionaryCacheSizeMaxInMB < 64)
            {
                s_logger.WarnFormat("tempPersistedDictionaryCacheSizeMaxInMB ({0}) must at least be 64. Will use default ({1})",
                    tempPersistedDictionaryCacheSizeMaxInMB, 256);
                tempPersistedDictionaryCacheSizeMaxInMB = 256;
            }

            s_logger.DebugFormat("MaxChangesPerIteration={0}, tempPersistedDictionaryCacheSizeMaxInMB={1}, ShouldSearchComputerAccount={2}, " +
                "ShouldSearchDistributionOrDomainLocalGroup={3}, ShouldSearchNotifiablePerson={4}",
                MaxChangesPerIteration, tempPersistedDictionaryCacheSizeMaxInMB,
                this.ShouldSearchComputerAccount, this.ShouldSearchDistributionGroup, this.ShouldSearchNotifiablePerson);

            // Each of the four temp collections gets the full cache limit on its own, not a share
            // of it.
            this.ChangedObjectList = new TempPersistedDictionary<long, ChangedObjectEntry>(TempPersistedStorageHelper.GenFilepath(m_sessionId, "ChangedObjectList"), tempPersistedDictionaryCacheSizeMaxInMB);
            m_pendingStoreOperationQueue = new TempPersistedQueue<PendingOperation>(TempPersistedStorageHelper.GenFilepath(m_sessionId, "PendingStoreOperationQueue"), tempPersistedDictionaryCacheSizeMaxInMB);
            this.PendingNotificationQueue = new TempPersistedQueue<PendingNotification>(TempPersistedStorageHelper.GenFilepath(m_sessionId, "PendingGroupOrNotifiablePersonChangedNotificationQueue"), tempPersistedDictionaryCacheSizeMaxInMB);
            this.UserChangedSet = new UserChangedSet(m_sessionId, tempPersistedDictionaryCacheSizeMaxInMB);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each member is disposed and then set to null, so a second Dispose call has nothing left
        /// to release. m_disposed is set only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.ChangedObjectList != null)
                {
                    this.ChangedObjectList.Dispose();
                    this.ChangedObjectList = null;
                }

                if (this.UserChangedSet != null)
                {
                    this.UserChangedSet.Dispose();
                    this.UserChangedSet = null;
                }

                if (m_pendingStoreOperationQueue != null)
                {
                    m_pendingStoreOperationQueue.Dispose();
                    m_pendingStoreOperationQueue = null;
                }

                if (PendingNotificationQueue != null)
                {
                    PendingNotificationQueue.Dispose();
                    PendingNotificationQueue = null;
                }

                if (Store != null)
                {
                    Store.Dispose();
                    Store = null;
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Clears only the temp collections; the store and saved domain markers are kept. Must not
        /// be called after Dispose, since the members are null by then.
        /// </summary>
        public void ResetTempLists()
        {
            this.ChangedObjectList.Clear();
            this.UserChangedSet.ClearLists();
            m_pendingStoreOperationQueue.Clear();
            this.PendingNotificationQueue.Clear();
        }

        /// <summary>
        /// isFindingDeletedObjects is stored as IsDeleted, so the same list holds both live and
        /// deleted objects and marks which is which.
        /// </summary>
        public void RecordChangedObject(long usnChanged, SerializedDirectoryEntry sde, bool isFindingDeletedObjects)
        {
            this.ChangedObjectList[usnChanged] = new ChangedObjectEntry { Sde = sde, IsDeleted = isFindingDeletedObjects };
        }

        /// <summary>
        /// Only queues the entry; the store is unchanged until FlushPendingOperations.
        /// </summary>
        public void PendingAddOrUpdateADObject(HashedDirectoryEntry sde)
        {
            m_pendingStoreOperationQueue.Enqueue(new PendingOperation
            {
                PendingOperationType = PendingOperationType.AddOrUpdateADObject,
                Hde = sde
            });
        }

        public void PendingRemoveAdObject(HashedDirectoryEntry sde)
        {
            m_pendingStoreOperationQueue.Enqueue(new PendingOperation
            {
                PendingOperationType = PendingOperationType.RemoveAdObject,
                Hde = sde
            });
        }

        /// <summary>
        /// Applies queued operations to the store in the order the queue's Keys enumerate. The
        /// queue is not emptied afterwards, so a second flush without ResetTempLists applies the
        /// same operations again. An unknown operation type throws partway through, and the
        /// operations applied before it stay applied.
        /// </summary>
        public void FlushPendingOperations()
        {
            foreach (int index in m_pendingStoreOperationQueue.Keys)
            {
                var operation = m_pendingStoreOperationQueue[index];
                switch (operation.PendingOperationType)
                {
                    case PendingOperationType.AddOrUpdateADObject:
                        this.Store.AddOrUpdateHashedDirectoryEntry(operation.Hde);
                        break;
                    case PendingOperationType.RemoveAdObject:
                        this.Store.RemoveHashedDirectoryEntry(operation.Hde);
                        break;
                    default:
                        throw new ArgumentException("Unknow PendingOperationType " + operation.PendingOperationType);
                }
            }
        }

        /// <summary>
        /// Returns the stored marker or, if none exists, a new empty one for the name. The new
        /// marker is not saved here; it is persisted only when passed to SetDomainMarker.
        /// </summary>
        public DomainMarker GetDomainMarker(string domainOrContainerName, bool isDomain)
        {
            var domainMarker = this.Store.LoadDomainMarker(domainOrContainerName, isDomain);
            if (domainMarker == null)
            {
                domainMarker = new DomainMarker(domainOrContainerName, isDomain);
                s_logger.DebugFormat("Created empty DomainMarker for {0} '{1}'", isDomain ? "domain" : "container", domainOrContainerName);
            }
            return domainMarker;
        }

        public void SetDomainMarker(DomainMarker domainMarker)
        {
            this.Store.SaveDomainMarker(domainMarker);
        }

        /// <summary>
        /// Looks up the store directly, so operations still in the pending queue are not visible
        /// until flushed.
        /// </summary>
        public HashedDirectoryEntry GetHashedDirectoryEntryByGuid(Guid guid)
        {
            return this.Store.GetHashedDirectoryEntryByGuid(guid);
        }
    }
}
