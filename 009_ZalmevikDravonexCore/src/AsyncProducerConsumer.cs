namespace Zalmevik.Dravonex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using static Zalmevik.Dravonex.Core.Diagnostics.Navel;

    /// <summary>
    /// This class provides an enqueuer and dequeuer method. This class is also internally
    /// maintaining a pool on N threads that will asynchronously dequeue objects and call back to
    /// the ConsumerDelegate registered when the object was enqueued.
    /// </summary>
    public class AsyncProducerConsumer<T>
    {
        /// <summary>
        /// Queue used for storing events
        /// </summary>
        private AsyncQueue<T> m_queue;

        /// <summary>
        /// Name of the declared producer/consumer
        /// </summary>
        private string m_name;

        /// <summary>
        /// Name that should be used for Navel. This is to prevent use of '/' in the name which is a navel path separator
        /// </summary>
        private string m_lintName;

        /// <summary>
        /// Delegate for asynchronous consumption
        /// </summary>
        private Action<T> m_consumerDelegate;

        /// <summary>
        /// Delegate for asynchronous batch consumption
        /// </summary>
        private Action<IEnumerable<T>> m_batchConsumerDelegate;

        /// <summary>
        /// Used to get greatest value for MaximumBatchSize at time of batch
        /// created
        /// </summary>
        private Stopwatch m_stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Maximum batch size that consumption should be done in.  
        /// Consumption will complete on first occurrence
        /// o pull timeout
        /// o m_maximumBatchSize reached
        /// </summary>
        private int m_maximumBatchSize = 10;

        /// <summary>
        /// Track total memory used by queue.
        /// </summary>
        private long m_queuedMemoryUsed;

        /// <summary>
        /// Track when we are dropping events
        /// </summary>
        private long m_droppedEvents;

        /// <summary>
        /// Background threads that will asynchronously dequeue and execute
        /// the given consumer delegate.
        /// </summary>
        private Thread[] m_backgroundThreads;

        /// <summary>
        /// This is the amount of time the dequeue threads should wait for an object to dequeue.
        /// If this time expires, they will come back and check the stop event.
        /// If an object is found and the stop event is not set, they will execute the consumer delegate.
        /// </summary>
        private int m_pullTimeoutInMs;

        /// <summary>
        /// milliseconds that Stop should be willing to wait for background thread completion
        ///  Default is 10 seconds
        /// </summary>
        private int m_stopWaitMs = 10000;

        /// <summary>
        /// Used to set maximum wait to dequeue an item from the queue.
        /// </summary>
        private TimeSpan m_maxWaitOverall = TimeSpan.MinValue;

        /// <summary>
        /// Used to tune trading off of batch size for overall latency for waiting to get the smallest batch.
        /// Defines the amount of time until the consumer stops trying to get new items and provide what it has.
        /// May be exceeded if waiting for an item takes longer than this value.
        /// </summary>
        private TimeSpan m_minWaitForItems = TimeSpan.MinValue;

        /// <summary>
        /// Whether the underlying queue uses a BlockingCollection
        /// </summary>
        private bool m_useBlockingCollection;

        /// <summary>
        /// Delegate to calculate memory usage for an object added to the queue.
        /// </summary>
        public Func<T, long> MemoryUsageDelegate { get; set; }

        /// <summary>
        /// Maximum number of queued events to allow. 0 means use no limit.
        /// Changing this value will not remove outstanding events from the queue.
        /// </summary>
        public int MaximumQueuedEvents
        {
            get
            {
                return this.m_maximumQueuedEvents;
            }

            set
            {
                // The write is Interlocked so producer threads see the new value. A cap lowered
                // below the current length takes effect on the next Produce, which starts
                // dropping.
                Interlocked.Exchange(ref this.m_maximumQueuedEvents, value);
            }
        }

        /// <summary>
        /// See documentation for m_maximumBatchSize for behavior details
        /// </summary>
        public int MaximumBatchSize
        {
            get
            {
                return this.m_maximumBatchSize;
            }

            set
            {
                // Consumer threads read this on every check of the batch loop, so a change applies
                // to the batch being built. A value of 1 or less gives single-item batches.
                Interlocked.Exchange(ref this.m_maximumBatchSize, value);
            }
        }

        /// <summary>
        /// Maximum memory usage allowed. 0 means use no limit.
        /// Changing this value will not remove outstanding events from the queue.
        /// </summary>
        public long MaxMemoryUsage
        {
            get { return Interlocked.Read(ref m_maximumMemory); }
            // Memory is added and subtracted only while this is above zero, so set it before
            // producing if QueueMemoryUsage is to match the queued items.
            set { Interlocked.Exchange(ref m_maximumMemory, value); }
        }

        /// <summary>
        /// Current number of unconsume objects in the queue
        /// </summary>
        public int QueueLength
        {
            get { return this.m_queue.Count; }
        }

        /// <summary>
        /// Current queue memory usage
        /// </summary>
        public long QueueMemoryUsage
        {
            get { return Interlocked.Read(ref m_queuedMemoryUsed); }
        }

        /// <summary>
        /// Gets or sets the MS having a background thread wait during waits for a thread to end.
        /// </summary>
        public int StopWaitMilliseconds
        {
            get { return m_stopWaitMs; }
            set { Interlocked.Exchange(ref m_stopWaitMs, value); }
        }

        /// <summary>
        /// Sets max time to wait while collecting a batch. See note in m_maxWaitOverall.
        /// </summary>
        public TimeSpan MaxSingleWait
        {
            // TimeSpan.MinValue, the default, means no cap. The cap is checked before each extra
            // pull, so a batch can still overrun it by one pull timeout.
            get { return m_maxWaitOverall; }
            set { m_maxWaitOverall = value; }
        }

        /// <summary>
        /// Sets min time for the consumer thread to wait. See note in m_minWaitForItems
        /// </summary>
        public TimeSpan MinWaitForItems
        {
            // TimeSpan.MinValue, the default, turns the minimum wait off. A batch then ends at the
            // first empty pull.
            get { return m_minWaitForItems; }
            set { m_minWaitForItems = value; }
        }

        /// <summary>
        /// Event to indicate queue is dropping events now
        /// </summary>
        private ManualResetEvent m_droppingEvent = new ManualResetEvent(false);

        /// <summary>
        /// Event used to shut down monitor service
        /// </summary>
        private ManualResetEvent m_stoppedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Event used to block input
        /// </summary>
        private ManualResetEvent m_blockedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Number of threads servicing this producer/consumer
        /// </summary>
        private int m_numThreads = 1;

        /// <summary>
        /// Priority of threads servicing this producer consumer
        /// </summary>
        private ThreadPriority m_threadPrio = ThreadPriority.Normal;

        /// <summary>
        /// Number of background threads currently not waiting on the queue.
        /// This value is accessed by multiple threads and managed by Interlocked class methods.
        /// Only updated when in the pull operation not as a part of consumer logic.
        /// </summary>
        private long m_activeThreads;
        /// <summary>
        /// Creates a producer/consumer system where objects can be produced/enqueued and and consumed/dequeued
        /// asynchronously by a given consumer delegate.
        /// </summary>
        /// <param name="consumerDelegate">Callback invoked when objects are dequeued.</param>
        public AsyncProducerConsumer(
            string name,
            Action<T> consumerDelegate)
            : this(name, consumerDelegate, 1)
        {
        }

        public AsyncProducerConsumer(
            string name,
            Action<T> consumerDelegate,
            int numThreads)
            : this(name, consumerDelegate, numThreads, 0)
        {
        }

        /// <summary>
        /// pullTimeoutInMs is only used for the extra pulls that fill a batch. The first pull of
        /// every item or batch always waits 1000 ms.
        /// </summary>
        public AsyncProducerConsumer(
            string name,
            Action<T> consumerDelegate,
            int numThreads,
            int pullTimeoutInMs)
            : this(name, consumerDelegate, numThreads, pullTimeoutInMs, ThreadPriority.Normal)
        {
        }

        public AsyncProducerConsumer(
            string name,
            Action<T> consumerDelegate,
            int numThreads,
            int pullTimeoutInMs,
            ThreadPriority priority)
            : this(name, consumerDelegate, numThreads, pullTimeoutInMs, priority, false)
        {
        }

        /// <summary>
        /// This the constructor that is intended to be called by all others.
        /// </summary>
        /// <param name="useBlockingCollection">Use a BlockingCollection as the underlying data store.
        /// This is will result in improved performance but will not support some optimizations.
        /// Queued events Count and memory size tracking will be relaxed with up-to-date counts may be inconsistent until later be cleared.</param>
        public AsyncProducerConsumer(
            string name,
            Action<T> consumerDelegate,
            int numThreads,
            int pullTimeoutInMs,
            ThreadPriority priority,
            bool useBlockingCollection)
        {
            m_name = name;
            m_consumerDelegate = consumerDelegate;
            m_numThreads = numThreads;
            m_pullTimeoutInMs = pullTimeoutInMs;
            m_threadPrio = priority;
            m_useBlockingCollection = useBlockingCollection;

            // Must run after every field above is set. Initialize builds the queue from
            // m_useBlockingCollection and starts threads that read the delegates.
            this.Initialize();
        }

        /// <summary>
        /// Constructor for a batch consumer delegate (receives an IEnumerable per invocation)
        /// </summary>
        public AsyncProducerConsumer(
            string name,
            Action<IEnumerable<T>> consumerDelegate)
            : this(name, consumerDelegate, 1)
        {
        }

        public AsyncProducerConsumer(
            string name,
            Action<IEnumerable<T>> consumerDelegate,
            int numThreads)
            : this(name, consumerDelegate, numThreads, 0)
        {
        }

        public AsyncProducerConsumer(
            string name,
            Action<IEnumerable<T>> consumerDelegate,
            int numThreads,
            int pullTimeoutInMs)
            : this(name, consumerDelegate, numThreads, pullTimeoutInMs, ThreadPriority.Normal)
        {
        }

        public AsyncProducerConsumer(
            string name,
            Action<IEnumerable<T>> consumerDelegate,
            int numThreads,
            int pullTimeoutInMs,
            ThreadPriority priority)
            : this(name, consumerDelegate, numThreads, pullTimeoutInMs, priority, false)
        {
        }

        /// <summary>
        /// This the constructor that is intended to be called by all others.
        /// </summary>
        /// <param name="useBlockingCollection">Use a BlockingCollection as the underlying data store.
        /// This is will result in improved performance but will not support some optimizations.
        /// Queued events Count and memory size tracking will be relaxed with up-to-date counts may be inconsistent until later be cleared.</param>
        public AsyncProducerConsumer(
            string name,
            Action<IEnumerable<T>> consumerDelegate,
            int numThreads,
            int pullTimeoutInMs,
            ThreadPriority priority,
            bool useBlockingCollection)
        {
            m_name = name;
            // Leaving m_consumerDelegate null is what puts the worker threads into batch mode.
            m_batchConsumerDelegate = consumerDelegate;
            m_numThreads = numThreads;
            m_pullTimeoutInMs = pullTimeoutInMs;
            m_threadPrio = priority;
            m_useBlockingCollection = useBlockingCollection;

            this.Initialize();
        }

        /// <summary>
        /// Initializes the controls/objects/threads that make up the system.
        /// </summary>
        public void Initialize()
        {
            m_queue = new AsyncQueue<T>(m_useBlockingCollection ? AsyncQueue<T>.QueueMode.BlockingCollection : AsyncQueue<T>.QueueMode.StandardQueue);

            m_lintName = m_name;

            // Counter paths embed m_lintName. Stop removes the same paths, so the strings here and
            // in Stop must stay identical.
            m_lintSize = LintBall.Build("Cfw2.Core").Get(
                $"AsyncProducerConsumer/{m_lintName}/QueueSize",
                Lint.Style.Counter,
                (LintCounterItem lci) =>
                {
                    // Sampling callback that reads the live queue length each time the counter is
                    // collected.
                    lci.C = m_queue.Count;
                });

            m_lintMemory = LintBall.Build("Cfw2.Core").Get(
                $"AsyncProducerConsumer/{m_lintName}/QueueMemory",
                Lint.Style.Counter,
                (LintCounterItem lci) =>
                {
                    lci.C = Interlocked.Read(ref m_queuedMemoryUsed);
                });

            m_lintProduce = LintBall.Build("Cfw2.Core").Get(
                $"AsyncProducerConsumer/{m_lintName}/Produce");

            m_lintDrop = LintBall.Build("Cfw2.Core").Get(
                $"AsyncProducerConsumer/{m_lintName}/Dropped",
                Lint.Style.Counter);

            m_lintFailure = LintBall.Build("Cfw2.Core").Get(
                $"AsyncProducerConsumer/{m_lintName}/AsyncConsume/Failure",
                Lint.Style.Counter).Deposit();

            m_lintConsume = LintBall.Build("Cfw2.Core").Get(
                $"AsyncProducerConsumer/{m_lintName}/AsyncConsume");

            // Both flags are cleared so that an instance restarted after Stop accepts input again
            // and its threads do not exit at once.
            this.Blocked = false;
            this.Stopped = false;
            // Threads are only created when none exist. Calling Initialize after Stop restarts the
            // workers; calling it on a running instance adds none.
            this.StartBackgroundThreads();
        }
        private Lint m_lintMemory;
        private Lint m_lintSize;
        private Lint m_lintProduce;
        private Lint m_lintDrop;
        private Lint m_lintConsume;
        private Lint m_lintFailure;

        /// <summary>
        /// Delegate for handling when the maximum queue depth is exceeded
        /// </summary>
        /// <param name="obj">The object enqueued</param>
        /// <param name="currentCount">The current count of the queue, which would exceed the limit on this object</param>
        public delegate void CountExceededHandler(T obj, int currentCount);

        /// <summary>
        /// Event called when max queue depth limit is exceeded.
        /// </summary>
        public event CountExceededHandler OnCountExceeded;

        /// <summary>
        /// Delegate for handling when the maximum memory usage is exceeded
        /// </summary>
        /// <param name="obj">The object enqueued</param>
        /// <param name="currentMemory">The current memory usage, which would exceed the limit on this object</param>
        public delegate void MemoryExceededHandler(T obj, long currentMemory);

        /// <summary>
        /// Event called when max queue memory limit is exceeded.
        /// </summary>
        public event MemoryExceededHandler OnMemoryExceeded;

        /// <summary>
        /// Delegate for handling when we stop dropping events due to the queue size
        /// </summary>
        /// <param name="droppedEvents">The number dropped while over the threshold.</param>
        public delegate void ResumingHandler(long droppedEvents);

        /// <summary>
        /// Event called when queue drops back below limits, and resumes taking new entries
        /// </summary>
        public event ResumingHandler OnResuming;

        /// <summary>
        /// Maximum number of queued events to allow. 0 means use no limit.
        /// </summary>
        private const int MAX_QUEUED_EVENTS_DEFAULT = 0;
        private int m_maximumQueuedEvents = MAX_QUEUED_EVENTS_DEFAULT;

        /// <summary>
        /// Maximum memory to use for queued events. 0 means use no limit.
        /// </summary>
        private const long MAX_MEMORY_USAGE_DEFAULT = 0;
        private long m_maximumMemory = MAX_MEMORY_USAGE_DEFAULT;

        /// <summary>
        /// Enqueues an object to be consumed asynchronously by other threads.
        /// </summary>
        /// <param name="obj">Object to be enqueued and consumed to asynchronously</param>
        public void Produce(T obj)
        {
            LintBall.Build("Cfw2.Core").Get(
                "AsyncProducerConsumer/Aggregate/Produce").Drop(
                () =>
                {
                    m_lintProduce.Drop(
                    () =>
                    {
                        // Blocked
                        // Drop the event on the floor.
                        if (this.Blocked)
                        {
                            // Items refused while blocked are not added to m_droppedEvents and
                            // raise no event.
                            return;
                        }

                        // The limits are read once so that both checks below use the same pair of
                        // values, even if a setter runs at the same time.
                        long currMaxQueuedEvents = this.MaximumQueuedEvents;
                        long currMaxMemoryUsage = this.MaxMemoryUsage;

                        // With both limits at zero the item goes straight in and its size is never
                        // added.
                        if (currMaxQueuedEvents == 0 && currMaxMemoryUsage == 0)
                        {
                            // No limits so just enqueue
                            m_queue.Put(obj);
                            return;
                        }

                        // See if we need to stop taking more events
                        long memoryUsage = Interlocked.Read(ref m_queuedMemoryUsed);
                        int queueCount = m_queue.Count;

                        // Make sure we do not start until it has dropped below 50% of the maximum for best case
                        // For worst case we will start recording min(currMaxQueuedEvents, currMaxMemoryUsage)
                        if (this.Dropping)
                        {
                            // Dropping stops only when both figures are at or below half their
                            // limits. Example: MaximumQueuedEvents 100 starts dropping with 100
                            // queued and resumes once 50 or fewer remain. A limit of 0 halves to
                            // 0, so an unused memory limit needs a tracked usage of 0; this holds
                            // because nothing is tracked without that limit.
                            if (queueCount <= (currMaxQueuedEvents / 2) && memoryUsage <= (currMaxMemoryUsage / 2))
                            {
                                // The tally is reset before the handler runs, so the reported
                                // number covers the whole dropping period, including the item that
                                // started it. The item that triggers resumption is queued below.
                                long dropped = Interlocked.Exchange(ref m_droppedEvents, 0);
                                // Stop dropping
                                OnResuming?.Invoke(dropped);
                                Dropping = false;
                            }
                            else
                            {
                                LintBall.Build("Cfw2.Core").Get(
                                    "AsyncProducerConsumer/Aggregate/Dropped",
                                    Lint.Style.Counter).Deposit();
                                m_lintDrop.Deposit();
                                Interlocked.Increment(ref m_droppedEvents);
                                return;
                            }
                        }
                        else
                        {
                            // See if we have to start discarding events

                            if (currMaxQueuedEvents > 0 && queueCount >= currMaxQueuedEvents)
                            {
                                // The check is >=, so with a limit of 100 the call that finds 100
                                // queued is the first one dropped. The count check wins when both
                                // limits are exceeded, so only one handler fires. Handlers run on
                                // the producer thread; if one throws, the exception reaches the
                                // caller before the drop is recorded.
                                OnCountExceeded?.Invoke(obj, queueCount);
                                LintBall.Build("Cfw2.Core").Get(
                                    "AsyncProducerConsumer/Aggregate/Dropped",
                                    Lint.Style.Counter).Deposit();
                                m_lintDrop.Deposit();

                                // The tally is set to 1 for this item rather than incremented,
                                // which discards any earlier value.
                                Interlocked.Exchange(ref m_droppedEvents, 1);

                                Dropping = true;
                                return;
                            }

                            else if (currMaxMemoryUsage > 0 && memoryUsage >= currMaxMemoryUsage)
                            {
                                // memoryUsage is the tracked total before this item and does not
                                // include it.
                                OnMemoryExceeded?.Invoke(obj, memoryUsage);
                                LintBall.Build("Cfw2.Core").Get(
                                    "AsyncProducerConsumer/Aggregate/Dropped",
                                    Lint.Style.Counter).Deposit();
                                m_lintDrop.Deposit();
                                Interlocked.Exchange(ref m_droppedEvents, 1);

                                Dropping = true;
                                return;
                            }
                        }

                        // Queue event
                        m_queue.Put(obj);

                        // Track acurrate memory usage if can
                        if (MemoryUsageDelegate != null && currMaxMemoryUsage > 0)
                        {
                            // The size is added after Put, so a consumer may subtract it first and
                            // QueueMemoryUsage can briefly read low.
                            Interlocked.Add(ref m_queuedMemoryUsed, MemoryUsageDelegate(obj));
                        }
                    });
                });
        }

        /// <summary>
        /// Gets or sets whether we are currently dropping events
        /// </summary>
        private bool Dropping
        {
            get
            {
                // WaitOne(0) tests the event without blocking. Using an event makes the flag
                // visible to all producer and consumer threads.
                return m_droppingEvent.WaitOne(0);
            }

            set
            {
                if (value)
                {
                    m_droppingEvent.Set();
                }
                else
                {
                    m_droppingEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether we completely stopped
        /// </summary>
        private bool Stopped
        {
            get
            {
                return m_stoppedEvent.WaitOne(0);
            }

            set
            {
                if (value)
                {
                    m_stoppedEvent.Set();
                }
                else
                {
                    m_stoppedEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether we are blocked from taking new input
        /// </summary>
        private bool Blocked
        {
            get
            {
                return m_blockedEvent.WaitOne(0);
            }

            set
            {
                if (value)
                {
                    m_blockedEvent.Set();
                }
                else
                {
                    m_blockedEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Start the background threads that will asynchronously dequeue objects
        /// and call back the registered consumer delegate.
        /// </summary>
        private void StartBackgroundThreads()
        {
            // The active count starts at the thread count, not zero. Each thread decrements it
            // only when it reaches its first Pull, so Flush cannot see zero before the workers
            // run.
            if (m_backgroundThreads == null)
            {
                // Set the watermark of threads we to up for the flush logic.
                Interlocked.Exchange(ref m_activeThreads, m_numThreads);
                m_backgroundThreads = new Thread[m_numThreads];
                for (int id = 0; id < m_numThreads; ++id)
                {
                    m_backgroundThreads[id] = new Thread(new ParameterizedThreadStart(this.BackgroundThreadExecution));
                    // Background threads do not keep the process alive if Stop's Join times out.
                    m_backgroundThreads[id].IsBackground = true;
                    m_backgroundThreads[id].Priority = m_threadPrio;
                    m_backgroundThreads[id].Start(id);
                }
            }
        }

        /// <summary>
        /// Use this to track which threads are busy.
        /// </summary>
        private void MarkThreadActive()
        {
            Interlocked.Increment(ref this.m_activeThreads);
        }

        /// <summary>
        /// Use this to track which threads have nothing to do.
        /// </summary>
        private void MarkThreadWaiting()
        {
            Interlocked.Decrement(ref this.m_activeThreads);
        }

        /// <summary>
        /// This is the entire execution a single background thread.  It sits in a loop pulling objects from the Queue.
        /// When it retrieves one, it calls back the consumer delegate with the dequeued object.
        /// The loop exits when the Stop event is signaled.
        /// </summary>
        /// <param name="num"></param>
        private void BackgroundThreadExecution(object num)
        {
            // The index passed to Start makes each thread name unique within one instance.
            Thread.CurrentThread.Name = string.Format("AsyncProdConsThread-{0}-{1}", m_name, (int)num);

            while (!this.Stopped)
            {
                // m_activeThreads counts threads outside Pull. A thread running the consumer
                // counts as active, and that is what Flush waits on.
                this.MarkThreadWaiting();
                // Pull() waits at most 1000 ms, so Stopped is rechecked at least once a second.
                T t = this.Pull();
                this.MarkThreadActive();

                // A null result, whether from a timeout or from an item produced as null, is never
                // passed to a consumer.
                if (t != null)
                {
                    try
                    {
                        LintBall.Build("Cfw2.Core").Get(
                            "AsyncProducerConsumer/Aggregate/AsyncConsume").Drop(
                            () =>
                            {
                                m_lintConsume.Drop(
                                () =>
                                {
                                    if (m_batchConsumerDelegate != null)
                                    {
                                        // The first item is already taken, so a batch always holds
                                        // at least one item.
                                        List<T> batchProcessList = new List<T>();
                                        batchProcessList.Add(t);

                                        long waitStart = m_stopwatch.ElapsedMilliseconds;
                                        bool doneWaiting = false;
                                        bool minWaitUsed = m_minWaitForItems != TimeSpan.MinValue;

                                        // Without MinWaitForItems the loop pulls until one pull
                                        // comes back empty or the batch is full. With it, empty
                                        // pulls are ignored until the minimum has passed since the
                                        // first item. doneWaiting is computed before the pull, so
                                        // one more pull follows. Example: MinWaitForItems 200 ms
                                        // and a pull timeout of 50 ms can deliver a batch about
                                        // 250 ms after the first item. MaxSingleWait, when set,
                                        // ends the loop in either mode.
                                        while ((t != null || (minWaitUsed && !doneWaiting))
                                            && batchProcessList.Count < this.MaximumBatchSize
                                            && (!minWaitUsed || !doneWaiting)  // This loop allows us to get one item and return it at some point
                                            && (m_maxWaitOverall == TimeSpan.MinValue || m_stopwatch.ElapsedMilliseconds - waitStart < m_maxWaitOverall.TotalMilliseconds))
                                        {
                                            doneWaiting = m_stopwatch.ElapsedMilliseconds - waitStart >= m_minWaitForItems.TotalMilliseconds;

                                            // Subsequent tries use the pull timeout as we do not want to hold this thread up too long
                                            // when there is only one event
                                            t = this.Pull(m_pullTimeoutInMs);
                                            if (t != null)
                                            {
                                                batchProcessList.Add(t);
                                            }
                                        }

                                        // A new list is built for each batch, so the consumer may
                                        // keep it.
                                        m_batchConsumerDelegate(batchProcessList);
                                    }
                                    else
                                    {
                                        m_consumerDelegate(t);
                                    }
                                }
                                );
                            }
                            );
                    }
                    catch (Exception ex)
                    {
                        // Catch exceptions so the thread doesn't get destroyed.
                        m_lintFailure.Deposit();
                        // The failed item or batch is not retried. It is counted under its
                        // exception type and the thread carries on with the next pull.
                        LintBall.Build("Cfw2.Core").Get(
                            $"AsyncProducerConsumer/AsyncConsume/Failure/{ex.GetType().FullName}",
                            Lint.Style.Counter).
                            Deposit();
                    }
                }
            }
        }

        /// <summary>
        /// Wait for a item to be enqueued, or for a timeout, whichever comes first.
        /// </summary>
        /// <returns>item dequeued or null</returns>
        private T Pull()
        {
            // 1000 ms bounds how long a thread waits before rechecking Stopped, and so how long
            // Stop's Join may need.
            return this.Pull(1000);
        }

        /// <summary>
        /// Wait for a item to be enqueued, or for a timeout, whichever comes first.
        /// </summary>
        /// <param name="waitTime">Milliseconds to wait</param>
        /// <returns>item dequeued or null</returns>
        private T Pull(int waitTime)
        {
            T item = m_queue.Wait(waitTime);
            if (item != null && MemoryUsageDelegate != null && MaxMemoryUsage > 0)
            {
                // MemoryUsageDelegate must return the same size here as when the item was
                // produced, or QueueMemoryUsage drifts.
                Interlocked.Add(ref m_queuedMemoryUsed, MemoryUsageDelegate(item) * -1);
            }
            return item;
        }

        /// <summary>
        /// Flushes the Queue by waiting for the Consumer to emtpy it
        /// </summary>
        /// <returns></returns>
        public bool Flush()
        {
            return Flush(10000);
        }

        /// <summary>
        /// Flushes the Queue by waiting for the Consumer to emtpy it
        /// </summary>
        /// <param name="timeout">Time to wait in milliseconds; -1 means wait forever</param>
        /// <returns></returns>
        public bool Flush(int timeout)
        {
            // If there isn't any consumer, just return as the queue may never empty out
            if (m_backgroundThreads == null)
            {
                // After Stop there are no workers, so the result only says whether the queue is
                // empty right now.
                return m_queue.IsEmpty;
            }

            // Any negative timeout waits without limit.
            DateTime endTime = timeout >= 0 ? DateTime.UtcNow + TimeSpan.FromMilliseconds(timeout) : DateTime.MaxValue;
            while (!m_queue.IsEmpty || !AllThreadsWaiting())
            {
                if (DateTime.UtcNow >= endTime)
                {
                    break;
                }

                // Polling once a second means Flush can return up to a second after the work
                // finished, and can overrun the timeout by the same amount.
                Thread.Sleep(1000);
            }

            // Both conditions are checked again, so a timed-out Flush returns false while work is
            // still queued or running.
            return m_queue.IsEmpty && AllThreadsWaiting();
        }

        private bool AllThreadsWaiting()
        {
            // Zero means every worker is inside Pull and none is running a consumer.
            return Interlocked.Read(ref m_activeThreads) == 0;
        }

        /// <summary>
        /// Stops the background threads and waits patiently for all threads to end.
        /// </summary>
        public void Stop()
        {
            // Block input
            Blocked = true;

            // Flush queued items
            Flush();

            // Stop the background threads
            this.Stopped = true;
            // Blocked is set before Flush so producers cannot keep refilling the queue. Stopped is
            // set only after it so the workers drain the queue first. The Flush waits at most 10
            // s.
            if (m_backgroundThreads != null)
            {
                for (int i = 0; i < m_numThreads; ++i)
                {
                    if (m_backgroundThreads[i] != null)
                    {
                        // Each Join waits up to StopWaitMilliseconds, so the total can reach that
                        // value times the thread count. A thread still running after its Join is
                        // abandoned.
                        m_backgroundThreads[i].Join(StopWaitMilliseconds);
                        m_backgroundThreads[i] = null;
                    }
                }

                m_backgroundThreads = null;
            }

            // Ensure we don't leave orphans in the queue
            m_queue.Clear();
            m_queue.Destroy();

            // Remove counters
            LintBall.Build("Cfw2.Core").Remove(
                $"AsyncProducerConsumer/{m_lintName}/QueueSize");

            LintBall.Build("Cfw2.Core").Remove(
                $"AsyncProducerConsumer/{m_lintName}/QueueMemory");

            LintBall.Build("Cfw2.Core").Remove(
                $"AsyncProducerConsumer/{m_lintName}/Produce");

            LintBall.Build("Cfw2.Core").Remove(
                $"AsyncProducerConsumer/{m_lintName}/Dropped");

            LintBall.Build("Cfw2.Core").Remove(
                $"AsyncProducerConsumer/{m_lintName}/AsyncConsume/Failure");

            LintBall.Build("Cfw2.Core").Remove(
                $"AsyncProducerConsumer/{m_lintName}/AsyncConsume");
        }
    }
}
