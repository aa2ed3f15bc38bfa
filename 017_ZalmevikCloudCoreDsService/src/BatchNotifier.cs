using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// BatchNotifier collects AD changes notifications, batches them, and send out notification
    /// to its client when the queued notification hit the batch size or when the notifier is disposed.
    /// It delegates AD changes notification event handling to ADChangeDetector so that it doesn't have
    /// to handling task for every subscribed AD changes.
    /// </summary>
    /// <remarks>
    /// This class and ADChangeDetector concert notification task as follows.
    /// When a new instance of BatchNotifier is created, it subscribes to ADObjectEvents with corresponding
    /// event handlers. ADChangeDetector's ADObjectEvents must be subscribed preceded by the creation of
    /// BatchNotifier instance to get notified with within the correct notification sequence. The order in
    /// which notification handlers in ADObjectEvents are called' the same as the order in which the subscriber's 
    /// event handlers are subscribed and called.
    /// When a BatchNotifier instance is disposed, the notifier detaches itself from the ADChangeDetector and
    /// notify its client with whatever queued notifications. This is because the ADChangeDetector's ADObjectEvent
    /// handlers are empty at this point, while the notifier has queued notifications.
    /// </remarks>
    public class BatchNotifier : IDisposable
    {
        /// <summary>
        /// The arguments which is used to notify the BatchNotifier's client.
        /// </summary>
        /// <remarks>
        /// The client must fill in the Success property so that the caching logic
        /// of BatchNotifier work correctly when multiple BatchFullEventArgs are created
        /// to consume all cached AD changes.
        /// </remarks>
        public class BatchFullEventArgs : EventArgs
        {
            /// <summary>
            /// Handlers that never touch Success count as successful, so a false result means some
            /// handler explicitly reported failure.
            /// </summary>
            public BatchFullEventArgs()
            {
                Success = true;
            }
            public BatchFullEventArgs(IList<Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>> batch) : this()
            {
                Batch = new ReadOnlyCollection<Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>>(batch);
            }
            public bool Success { get; set; }
            public ICollection<Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>> Batch { get; private set; }
        }

        private ADChangeDetector m_adChangeDetector;
        private readonly Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>[] m_batch;
        private int m_size;
        private bool m_disposed;

        private BatchNotifier()
        {
            // Must be at least 1: AddNotificationMessage stores into the array before it checks
            // whether the batch is full.
            int notifierBatchSize = ProxyLib.Settings.GetInt("ADMonitor.NotifierBatchSize", 25);
            m_batch = new Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>[notifierBatchSize];
            m_size = 0;
        }
        /// <summary>
        /// Constructs a BatchNotifier instance with the provided ADChangeDetector.
        /// </summary>
        public BatchNotifier(ADChangeDetector adChangeDetector) : this()
        {
            m_adChangeDetector = adChangeDetector;
            // Subscription order matters; see the class remarks on ordering relative to other
            // ADObjectEvents subscribers.
            m_adChangeDetector.ADObjectAdded += ADObjectAdded;
            m_adChangeDetector.ADObjectChanged += ADObjectChanged;
            m_adChangeDetector.ADObjectRemoved += ADObjectRemoved;
            m_adChangeDetector.ADObjectCompleted += ADObjectCompleted;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            // Unsubscribe before the final flush so no new change is queued while the remaining
            // entries are being sent.
            if (disposing)
            {
                if (m_adChangeDetector != null)
                {
                    m_adChangeDetector.ADObjectAdded -= ADObjectAdded;
                    m_adChangeDetector.ADObjectChanged -= ADObjectChanged;
                    m_adChangeDetector.ADObjectRemoved -= ADObjectRemoved;
					m_adChangeDetector.ADObjectCompleted -= ADObjectCompleted;
                    m_adChangeDetector = null;
                }
                // Sends whatever is still queued; if nothing is queued, no event is raised.
                OnNotify();
            }
            m_disposed = true;
        }

        /// <summary>
        /// Event raised by BatchNotifier indicating either the batch its full or the change detection processing is done.
        /// In the case of batch full, this fires when a new AD change is detected when a full batch of accumulated events
        /// have yet to be sent.
        /// </summary>
        public event EventHandler<BatchFullEventArgs> Notify;

        private void ADObjectAdded(object sender, ADObjectChangedEventArgs e)
        {
            AddNotificationMessage(e, new Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>(ADObjectChangeType.Added, e.NewEntry, null));
        }
        private void ADObjectChanged(object sender, ADObjectChangedEventArgs e)
        {
            AddNotificationMessage(e, new Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>(ADObjectChangeType.Changed, e.NewEntry, e.OldEntry));
        }
        private void ADObjectRemoved(object sender, ADObjectChangedEventArgs e)
        {
            // A removal carries its entry in the second item, like an addition, and leaves the
            // third item null.
            AddNotificationMessage(e, new Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry>(ADObjectChangeType.Removed, e.NewEntry, null));
        }
        private void ADObjectCompleted(object sender, ADObjectChangeNotificationCompletedEventArgs e)
        {
            ForceNotify(e);
        }

        private void AddNotificationMessage(ADObjectChangedEventArgs eventArgs, Tuple<ADObjectChangeType, SerializedDirectoryEntry, SerializedDirectoryEntry> value)
        {
            bool success = true;
            // A full batch is sent as soon as its last slot is filled, not on the next add. For
            // example, with size 25 the 25th queued change raises Notify with all 25 entries.
            m_batch[m_size] = value;
            m_size++;

            if (m_size >= m_batch.Length)
            {
                success = OnNotify();
            }
            // This only ever lowers the detector's flag. A change that does not trigger a send
            // leaves it unchanged, and one failed send keeps it false.
            eventArgs.Success &= success;
        }

        /// <summary>
        /// Notifies the subscribed client of any queued AD changes. Call this when there is need to
        /// notify the client with cached notification regardless the batch size. E.g. when ADChangeDetector
        /// finishes computing new AD notifications for a given monitored AD.
        /// </summary>
        /// <param name="eventArgs">An ADObjectChangeNotificationCompletedEventArgs to tracks if
        /// a client's ADObjectChanged event handler succeeds or not.</param>
        public void ForceNotify(ADObjectChangeNotificationCompletedEventArgs eventArgs)
        {
            // Combined with &= for the same reason as in AddNotificationMessage: a failure already
            // recorded is never cleared.
            eventArgs.Success &= OnNotify();
        }

        private bool OnNotify()
        {
            var success = true;
            // With no subscriber, or nothing queued, this returns true and keeps m_size as it is.
            if (Notify != null && m_size > 0)
            {
                // Copy only the used slots so m_batch can be refilled while the client still holds
                // Batch.
                var batchFullEventArgs = new BatchFullEventArgs(m_batch.Take(m_size).ToList());
                Notify?.Invoke(this, batchFullEventArgs);
                // All handlers share one args object, so this is the value left after the last
                // handler returns.
                success = batchFullEventArgs.Success;
                // Reset even when the client reports failure. Those entries are not sent again,
                // and the failure is visible only through the returned flag.
                m_size = 0;
            }
            return success;
        }
    }
}
