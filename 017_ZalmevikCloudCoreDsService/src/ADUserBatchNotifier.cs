/*
 * Collects Active Directory user add, change and remove events from an ADChangeDetector into three
 * pending maps keyed by user Guid and forwards them in batches through the Changed event. Each
 * detector handler merges its entry under locker, then calls NotifyCloud with the configured batch
 * size as a threshold. UpdateCompleted and Dispose call it with zero, so whatever is pending is
 * sent. Starting reloads the monitored attribute set before each pass; UserChanged only queues a
 * user when a changed attribute is in that set. The Success flag from each batch is ANDed into the
 * detector's event args.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel.Lint;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;

using Zalmevik.Cloud.Core.ProxyLib;
namespace Zalmevik.Cloud.Core.DsService
{
    public class ADUserBatchNotifier : IDisposable
    {
        /// <summary>
        /// Subscribed to in the constructor and unsubscribed and nulled in Dispose, so no handler
        /// stays attached to the detector afterwards.
        /// </summary>
        private ADChangeDetector m_adChangeDetector;

        private readonly ILog m_logger = LogManager.GetLogger("ADUserBatchNotifier");

        /// <summary>
        /// Replaced as a whole by RefreshAttributes under m_attributeLock and read under the same
        /// lock in UserChanged.
        /// </summary>
        private HashSet<string> m_attributes;

        /// <summary>
        /// Guards the three pending maps and every NotifyCloud call, so a batch is never built
        /// while a handler is changing the maps.
        /// </summary>
        private readonly object locker = new object();
        private readonly object m_attributeLock = new object();

        /// <summary>
        /// Keyed by Guid so repeated events for one user overwrite the earlier entry instead of
        /// queuing it twice.
        /// </summary>
        private Dictionary<Guid, SerializedDirectoryEntry> m_changed = new Dictionary<Guid, SerializedDirectoryEntry>();
        private Dictionary<Guid, SerializedDirectoryEntry> m_removed = new Dictionary<Guid, SerializedDirectoryEntry>();
        private Dictionary<Guid, SerializedDirectoryEntry> m_added = new Dictionary<Guid, SerializedDirectoryEntry>();

        /// <summary>
        /// Chained from the public constructor, so the attribute set is loaded before any detector
        /// event is subscribed.
        /// </summary>
        private ADUserBatchNotifier()
        {
            RefreshAttributes();
        }

        public ADUserBatchNotifier(ADChangeDetector adChangeDetector):this()
        {
            m_adChangeDetector = adChangeDetector;

            m_adChangeDetector.Starting += Starting;
            m_adChangeDetector.Added += UserAdded;
            m_adChangeDetector.Changed += UserChanged;
            m_adChangeDetector.Removed += UserRemoved;
            m_adChangeDetector.Completed += UpdateCompleted;
        }

        private void RefreshAttributes()
        {
            lock (m_attributeLock)
            {
                // The lowercasing and Distinct collapse spellings such as "Mail" and "mail" into
                // one entry; the comparer also makes later lookups case-insensitive.
                m_attributes = new HashSet<string>(
                    Settings.UserMonitorAttributes
                        .Concat(Settings.UserMonitorAdditionalAttributes)
                        .Select(attr => attr.ToLower()).Distinct(),
                    StringComparer.OrdinalIgnoreCase);
            }
        }

        public event EventHandler<ChangeEventArgs> Changed;

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (m_adChangeDetector != null)
                {
                    m_adChangeDetector.Starting -= Starting;
                    m_adChangeDetector.Added -= UserAdded;
                    m_adChangeDetector.Changed -= UserChanged;
                    m_adChangeDetector.Removed -= UserRemoved;
                    m_adChangeDetector.Completed -= UpdateCompleted;
                    m_adChangeDetector = null;
                }

                // Sends any entries still pending with a threshold of zero, as long as Changed
                // still has subscribers.
                lock (locker)
                {
                    NotifyCloud(0);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_disposed = false;

        private void Starting(object sender, CheckStartArgs e)
        {
            RefreshAttributes();
            // With an empty set no change could ever match in UserChanged, so the whole pass is
            // cancelled instead.
            if (m_attributes.Count  == 0)
            {
                m_logger.WarnFormat("Disabling AD user check because monitored user attributes have not been sync from cloud.");
                e.Canceled = true;
            }
        }

        private void UpdateCompleted(object sender, AdUserMonitorEventArgs e)
        {
            lock (locker)
            {
                // A threshold of zero sends any entry still pending at the end of a detection
                // pass.
                e.Success &= NotifyCloud(0);
            }
        }

        private SerializedDirectoryEntry PatchUserEntry(SerializedDirectoryEntry userEntry)
        {
            ADHelper.FillCrammedGroupList(userEntry);
            ADHelper.FillPasswordExpiryDateAndAccountUnlockTime(userEntry);
            return userEntry;
        }

        private void UserRemoved(object sender, AdUserMonitorEventArgs e)
        {
            lock (locker)
            {
                // A removal replaces any add or change queued for the same user in this batch, so
                // the user is only sent as removed.
                m_removed[e.Entry.Guid] = e.Entry;
                m_changed.Remove(e.Entry.Guid);
                m_added.Remove(e.Entry.Guid);

                e.Success &= NotifyCloud(Settings.UserChangesBatchUpdate);
            }
        }

        private void UserChanged(object sender, AdUserChangedEventArgs e)
        {
            // Only upload AD user entry if any of the monitored attributes has changed
            var needFindNotify = false;
            lock (m_attributeLock)
            {
                // For example, changed attributes {"Title", "pwdLastSet"} match when the set holds
                // "title", so the user is queued.
                needFindNotify = e.ChangedAttributes
                    .Select(attr => attr.ToLower())
                    .Any(attr => m_attributes.Contains(attr));
            }

            if (needFindNotify)
            {
                // PatchUserEntry fills extra properties into the same entry object through
                // ADHelper and returns it.
                var serializedChangedEntry = PatchUserEntry(e.Entry);


                foreach (var attribute in e.ChangedAttributes)
                {
                    LintBall.Build("ADUserBatchNotifier").Get($"AttributeDiff/{attribute}", Style.Counter).Deposit();
                }

                if (serializedChangedEntry.Properties.ContainsKey(CustomSerializedDirectoryEntryProperties.GroupObjectGuids))
                {
                    m_logger.DebugFormat("User {0} ({1} groups) has attribute changes: {2}", serializedChangedEntry.Path,
                        serializedChangedEntry.Properties[CustomSerializedDirectoryEntryProperties.GroupObjectGuids].Count, string.Join(", ", e.ChangedAttributes));
                }
                else
                {
                    m_logger.DebugFormat("User {0} has attribute changes: {1}", serializedChangedEntry.Path, string.Join(", ", e.ChangedAttributes));
                }

                lock (locker)
                {
                    // A user added earlier in the same batch stays in the added map with the newer
                    // entry, so the cloud sees one add rather than an add and a change.
                    if (m_added.ContainsKey(serializedChangedEntry.Guid))
                    {
                        m_added[serializedChangedEntry.Guid] = serializedChangedEntry;
                    }
                    else
                    {
                        m_changed[serializedChangedEntry.Guid] = serializedChangedEntry;
                    }
                    e.Success &= NotifyCloud(Settings.UserChangesBatchUpdate);
                }
            }
        }

        private void UserAdded(object sender, AdUserMonitorEventArgs e)
        {
            lock (locker)
            {
                // Unlike UserChanged, patching here runs inside locker.
                var serializedChangedEntry = PatchUserEntry(e.Entry);

                m_added[serializedChangedEntry.Guid] = serializedChangedEntry;

                e.Success &= NotifyCloud(Settings.UserChangesBatchUpdate);
            }
        }

        private bool NotifyCloud(int size)
        {
            bool notifySuccess = true;
            // The comparison is strict: with a size of 50 the batch is sent when the 51st entry is
            // pending, and with 0 any single entry triggers it. With no subscriber nothing is
            // sent, the maps keep their entries and true is returned.
            if (Changed != null && m_removed.Count + m_added.Count + m_changed.Count > size)
            {
                LintBall.Build("ADUserBatchNotifier").Get("UserAdded", Style.Counter).Deposit(m_added.Values.Count);
                LintBall.Build("ADUserBatchNotifier").Get("UserChanged", Style.Counter).Deposit(m_changed.Values.Count);
                LintBall.Build("ADUserBatchNotifier").Get("UserRemoved", Style.Counter).Deposit(m_removed.Values.Count);

                var eventArgs = new ChangeEventArgs
                {
                    Added = m_added.Values.ToList(),
                    Changed = m_changed.Values.ToList(),
                    Removed = m_removed.Values.ToList()
                };

                // A subscriber reports failure by setting Success to false; the maps are cleared
                // below whether or not it did, and the failure only reaches the caller through the
                // return value.
                Changed?.Invoke(this, eventArgs);
                notifySuccess = eventArgs.Success;

                
                m_added.Clear();
                m_removed.Clear();
                m_changed.Clear();
            }

            return notifySuccess;
        }


        /// <summary>
        /// The lists are built with ToList, so clearing the maps after the event leaves them
        /// intact.
        /// </summary>
        public class ChangeEventArgs : EventArgs
        {
            public List<SerializedDirectoryEntry> Changed { get; set; }
            public List<SerializedDirectoryEntry> Removed { get; set; }
            public List<SerializedDirectoryEntry> Added { get; set; }
            public bool Success { get; set; }

            public ChangeEventArgs()
            {
                // Starts as true, so a subscriber only needs to set it when a batch fails.
                Success = true;
            }
        }
    }
}
