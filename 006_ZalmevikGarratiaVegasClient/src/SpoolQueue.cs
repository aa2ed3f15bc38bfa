using Zalmevik.Garratia.Vegas.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    /// Manages spooling.
    /// <para>When read requests are processed by the broker, if they are not
    /// closed immediately then they are added to a queue of pending requests
    /// that will be closed in the future.  All read replies will be spooled
    /// when the connection to the server is lost.  When the connection is
    /// reestablished, these spooled messages will be transmitted allowing
    /// any pending client requests to proceed.</para>
    /// <para>When write requests are processed by the broker, the broker will
    /// attempt to send them immediately.  If it cannot because the connection is
    /// lost, it will spool them.  When the connection is reestablished, these
    /// spooled messages will be transmitted.</para>
    /// </summary>
    public class SpoolQueue
    {
        /// <summary>
        /// State of the sychronous channel to the server.  The channel is a
        /// unique connection to the server that will be created for each client
        /// mode and instance that has a spool file present at Broker
        /// initialization time.  It remains open until the last spool file is
        /// exhausted.
        /// </summary>
        private SyncChannel m_syncChannel;

        /// <summary>
        /// Ensures consistent access to m_syncChannel across threads.
        /// </summary>
        private readonly object m_channelMutex = new object();

        /// <summary>
        /// Object that manages the spool file dequeuing.
        /// </summary>
        private readonly DBQ_Manager m_dbqm;

        /// <summary>
        /// The module guid, as retrieved from the spool file map.  Will be empty
        /// for new queues.
        /// </summary>
        private Guid m_moduleGuid;

        /// <summary>
        /// The session guid, as retrieved from the spool file map.  Managed by
        /// the spooler manager.
        /// </summary>
        private Guid m_sessionGuid;

        /// <summary>
        /// The broker.
        /// </summary>
        private readonly Broker m_broker;

        /// <summary>
        /// The queue argments, as retrieved from the spool file map.  Will be
        /// empty for new queues.
        /// </summary>
        private readonly byte[] m_arguments;

        /// <summary>
        /// The queue paused state.
        /// </summary>
        private volatile bool m_paused;

        /// <summary>
        /// Timer used to implement retry delays.
        /// </summary>
        private Timer m_retryTimer;

        /// <summary>
        /// Set to true when the queue has been deleted.
        /// </summary>
        private bool m_deleted = false;

        /// <summary>
        /// Set when HandleCorruptData has already removed the head record.
        /// </summary>
        private bool m_corruptDropped = false;

        /// <summary>
        /// The timeout to use when reading reply messages from the server.
        /// </summary>
        private readonly TimeSpan m_replyTimeout;

        /// <summary>
        /// Creates a queue for an orphan spool.
        /// </summary>
        /// <param name="spoolFileSet">A sorted list of spoolfiles.</param>
        /// <param name="broker">The broker object.</param>
        /// <param name="replyTimeout">The reply timeout.</param>
        internal SpoolQueue(
            SortedList<string, string> spoolFileSet,
            Broker broker,
            TimeSpan replyTimeout)
        {
            // Opened read-only, which makes IsOrphan true, so Write refuses new messages and
            // SendMessage deletes the queue once it is drained.
            m_dbqm = new DBQ_Manager(spoolFileSet, DBQ_FIFO_MODE.ReadOnly);
            m_broker = broker;
            m_replyTimeout = replyTimeout;

            try
            {
                // The descriptor holds the module guid bytes and then the argument bytes. It must
                // be read in the same order the live constructor writes it.
                byte[] desc = m_dbqm.GetDescriptor();
                MemoryReader mr = new MemoryReader(desc, 0, desc.Length, false);
                m_moduleGuid = new Guid(mr.GetBytes());
                m_sessionGuid = m_dbqm.SessionGuid;
                m_arguments = mr.GetBytes();
                InitCounters();
                Log.Trace("Spooler: new SQ {0} is Orphan", m_sessionGuid);
                // Registration comes only after the descriptor has parsed. On failure nothing is
                // registered and the catch releases the files.
                m_broker.DeSpooler.AddQueue(this);
            }
            catch (Exception)
            {
                // The caller never gets this object, so the files opened above must be released
                // here before rethrowing.
                m_dbqm.Dispose();
                throw;
            }
        }
        
        /// <summary>
        /// Creates an orphaned queue
        /// </summary>
        /// <param name="filePath">The file path of the spool file</param>
        /// <param name="replyTimeout">The reply timeout.</param>
        public SpoolQueue(string filePath, TimeSpan replyTimeout)
        {
            // No broker is set and the queue is not added to the despooler. Only members that
            // avoid m_broker, such as IsEmpty, Count, GetArguments and the guid properties, apply
            // to this instance.
            m_replyTimeout = replyTimeout;

            // The DBQ_Manager accepts a file path and name as a list.  Construct
            // the list and then pass it.
            SortedList<string, string> spoolFileSet = new SortedList<string, string>();
            string fileName = Path.GetFileName(filePath);
            // The key is the bare file name and the value is the full path, giving a one-entry
            // set.
            spoolFileSet.Add(fileName, filePath);
            m_dbqm = new DBQ_Manager(spoolFileSet, DBQ_FIFO_MODE.ReadOnly);
            try
            {
                byte[] desc = m_dbqm.GetDescriptor();
                MemoryReader mr = new MemoryReader(desc, 0, desc.Length, false);
                m_moduleGuid = new Guid(mr.GetBytes());
                m_sessionGuid = m_dbqm.SessionGuid;
                m_arguments = mr.GetBytes();
            }
            catch (Exception)
            {
                m_dbqm.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a new queue.
        /// </summary>
        /// <param name="filePath">File path to spool file.</param>
        /// <param name="broker">The broker object.</param>
        /// <param name="moduleGuid">Module guid.</param>
        /// <param name="sessionGuid">Session guid.</param>
        /// <param name="arguments">Packed arguments.</param>
        /// <param name="replyTimeout">The reply timeout.</param>
        internal SpoolQueue(
            string filePath,
            Broker broker,
            Guid moduleGuid,
            Guid sessionGuid,
            byte[] arguments,
            TimeSpan replyTimeout)
        {
            m_broker = broker;
            m_moduleGuid = moduleGuid;
            m_sessionGuid = sessionGuid;
            m_arguments = arguments;
            m_replyTimeout = replyTimeout;
            InitCounters();

            // The DBQ_Manager accepts a file path and name as a list.  Construct
            // the list and then pass it.
            SortedList<string, string> spoolFileSet = new SortedList<string, string>();
            string fileName = Path.GetFileName(filePath);
            spoolFileSet.Add(fileName, filePath);
            // Mode First gives a live queue that accepts Enqueue, so IsOrphan is false until Close
            // or Delete forces ReadOnly.
            m_dbqm = new DBQ_Manager(spoolFileSet, DBQ_FIFO_MODE.First);

            // Set the spool file's descriptor. The client module's spool file has a
            // descriptor with its module guid and start parameters.
            MemoryWriter mw = new MemoryWriter(false);
            mw.Put(m_moduleGuid.ToByteArray());
            mw.Put(m_arguments);
            // The layout is guid bytes then argument bytes, matching the order the orphan
            // constructors read back.
            m_dbqm.PutDescriptor(fileName, mw.ToArray());
            Log.Trace("Spooler: new SQ {0} is Live", filePath);
            // The queue is registered last, after the spool file and its descriptor exist.
            m_broker.DeSpooler.AddQueue(this);
        }

        private void InitCounters() {}

        private void RemoveCounters() {}

        internal bool IsEmpty
        {
            get
            {
                return m_dbqm.IsEmpty;
            }
        }

        internal bool IsOrphan
        {
            get
            {
                return (m_dbqm.Mode == DBQ_FIFO_MODE.ReadOnly);
            }
        }

        /// <summary>
        /// Transmit a message to the server.
        /// </summary>
        /// <param name="message">Message to transmit.</param>
        internal void TransmitMessage(byte[] message)
        {
            // Consistency checks
            if (message.Length == 0)
            {
                // An empty record is taken as corruption. It is dropped and the call returns
                // normally, with no callback.
                Log.Warning("packet size is zero, the spool file is corrupted.");
                HandleCorruptData();
                return;
            }

            MemoryReader mr = null;
            Exception e = null;
            bool needChannel;
            SyncChannel newChannel = null;

            lock (m_channelMutex)
            {
                // Only the null check runs under the lock, so opening a connection does not hold
                // m_channelMutex.
                needChannel = m_syncChannel == null;
            }

            // The channel is opened outside the lock.
            if (needChannel)
            {
                Log.Trace("Opening async channel, module-guid: {0}", m_moduleGuid.ToString());
                newChannel = m_broker.OpenSyncChannel(m_moduleGuid, m_arguments);
            }

            lock (m_channelMutex)
            {
                try
                {
                    // Another thread may have installed a channel since the first check. In that
                    // case the existing channel is used.
                    if (m_syncChannel == null)
                    {
                        if (newChannel == null)
                        {
                            // Opening the channel can yield null. This IOException is logged by
                            // the generic catch below and rethrown.
                            throw new IOException("Connection has been closed");
                        }
                        Log.Trace("Using async channel, module-guid: {0}", m_moduleGuid.ToString());
                        m_syncChannel = newChannel;
                    }

                    MemoryWriter mw = m_syncChannel.StartPacket(true);
                    mw.PutRaw(message);
                    // The lock is held for the whole request and reply, so two exchanges never
                    // interleave on one channel. The reply is awaited for up to m_replyTimeout.
                    mr = m_syncChannel.Exchange(mw, m_replyTimeout);
                }
                catch (EndOfStreamException)
                {
                    Log.Verbose("Connection has been disconnected");
                    // The channel is dropped so the next call opens a fresh one. Rethrowing skips
                    // the Dequeue in SendMessage, so the message stays at the head.
                    if (m_syncChannel != null)
                    {
                        m_syncChannel.Dispose();
                        m_syncChannel = null;
                    }
                    throw;
                }
                catch (RetryException re)
                {
                    Log.Verbose("Server requested a delay of {0} seconds.  Reason: {1}",
                        re.Delay, re.Message, re);
                    // The delay arrives in seconds and the timer takes milliseconds, so 30 becomes
                    // 30000. The channel stays open and the message stays spooled.
                    Retry(re.Delay * 1000);
                    throw;
                }
                catch (ModuleException mex)
                {
                    Log.Warning("Failed to transmit message", mex);
                    // A module failure is not rethrown. The message counts as delivered, is
                    // dequeued, and the error goes to the callback with mr null.
                    e = mex;
                }
                catch (Exception ex)
                {
                    // This case is matched on the exact message text. Any other wording falls to
                    // the disconnect branch.
                    if (ex.Message == "Unable to process version 0 start arguments")
                    {
                        Log.Warning("Start argument version is zero, the spool file is corrupted.");
                        HandleCorruptData();
                        return;
                    }
                    else
                    {
                        Log.Warning("Disconnecting because an exception was generated on the server: {0}", ex);
                        if (m_syncChannel != null)
                        {
                            m_syncChannel.Dispose();
                            m_syncChannel = null;
                        }
                        throw;
                    }
                }
            }

            // Runs after the lock is released. Either mr holds the reply or e holds the module
            // failure.
            m_broker.Callback(m_moduleGuid, m_arguments, message, mr, e);
        }

        internal void SendMessage()
        {
            // While unbound nothing is read or removed, so the head stays in place for a later
            // call.
            if (!m_broker.IsBound) return;

            // The head is only read here. It is removed after TransmitMessage returns, so a throw
            // leaves the same message to be resent.
            byte[] message = m_dbqm.GetHead();

            m_corruptDropped = false;
            TransmitMessage(message);

            // The transmit was successful so remove the message from the spool,
            // unless it was already removed as corrupt.
            if (!m_corruptDropped) m_dbqm.Dequeue();

            // Orphan queues, including closed ones, delete themselves when drained. Live queues
            // stay for further writes.
            if (m_dbqm.IsEmpty && m_dbqm.Mode == DBQ_FIFO_MODE.ReadOnly)
            {
                this.Delete();
            }
        }

        internal void UnPause(object state)
        {
            // Called on a thread-pool thread by the one-shot retry timer.
            m_retryTimer = null;
            this.Paused = false;
        }

        public void HandleCorruptData()
        {
            Log.Warning("Handling corrupted data");

            m_dbqm.DequeueCorruptOne();
            m_corruptDropped = true;

            Log.Warning("Handling corrupted data completed");
        }

        internal void Delete()
        {
            // m_deleted makes repeated calls no-ops.
            if (!m_deleted)
            {
                RemoveCounters();
                // Taken off the despooler first so no further SendMessage is driven for this
                // queue.
                m_broker.DeSpooler.RemoveQueue(this);

                // Force queue to be read-only.  This prevents us from writing
                // into a spool that we are deleting on close().
                m_dbqm.Mode = DBQ_FIFO_MODE.ReadOnly;
                lock (m_channelMutex)
                {
                    if (m_syncChannel != null)
                    {
                        try
                        {
                            Log.Trace("Spooler: Close channel {0}", m_syncChannel);
                            m_syncChannel.Dispose();
                            m_syncChannel = null;
                        }
                        catch (Exception e)
                        {
                            // A failure to close the channel is logged and ignored, so the spool
                            // files are still deleted.
                            Log.Verbose("Problem closing channel", e);
                        }
                    }
                }

                try
                {
                    m_dbqm.Delete();
                }
                catch (Exception ex)
                {
                    Log.Verbose("Exception - {0}", ex);
                }

                // Set even when file deletion failed, so later calls do nothing.
                m_deleted = true;
            }
        }

        internal void Write(MemoryWriter memoryWriter)
        {
            Log.StartLogicalOperation(m_sessionGuid);
            try
            {
                // Closed, deleted and orphan queues are all ReadOnly and refuse writes.
                if (m_dbqm.Mode == DBQ_FIFO_MODE.ReadOnly)
                {
                    throw new ApplicationException("Dead channel");
                }

                byte[] message = memoryWriter.ToArray();

                // A direct send is tried only when nothing is spooled and the queue is not paused,
                // so a new message never overtakes spooled ones.
                bool tryToSend = m_dbqm.IsEmpty && !m_paused;
                if (tryToSend)
                {
                    try
                    {
                        Log.Trace("Transmitting packet of size {0}", message.Length);
                        TransmitMessage(message);
                        Log.Trace("Transmitted packet without spooling");
                        return;
                    }
                    catch (EndOfStreamException)
                    {
                        Log.Verbose("Lost connection to server.  Starting spooling of messages.");
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to transmit packet.  Starting spooling of messages.  Details: {0}", ex);
                    }
                }
                else if (m_paused)
                {
                    Log.Trace("Spooling packet because queue is paused");
                }
                else
                {
                    Log.Trace("Spooling packet because spool queue isn't empty");
                }

                // Every failed direct attempt falls through to here, including one that paused the
                // queue, so the message is kept.
                m_dbqm.Enqueue(message);

                if (tryToSend)
                {
                    // The despooler is woken only after a failed direct attempt.
                    m_broker.DeSpooler.WakeUp();
                }
            }
            finally
            {
                Log.StopLogicalOperation();
            }
        }
        internal byte[] GetArguments()
        {
            // Returns the raw descriptor, guid bytes followed by arguments, not m_arguments alone.
            return m_dbqm.GetDescriptor();
        }

        internal void UpdateArguments(byte[] arguments)
        {
            m_dbqm.PutDescriptor(arguments);
        }

        internal void Close()
        {
            // ReadOnly makes the queue behave as an orphan. The wake-up lets it drain, after which
            // SendMessage deletes it.
            m_dbqm.Mode = DBQ_FIFO_MODE.ReadOnly;
            m_broker.DeSpooler.WakeUp();
        }

        internal void CloseChannel()
        {
            lock (m_channelMutex)
            {
                if (m_syncChannel != null)
                {
                    // SyncChannel.Close disposes the channel.
                    m_syncChannel.Close();
                    m_syncChannel = null;
                }
            }
        }

        internal int Count
        {
            get
            {
                return m_dbqm.Count;
            }
        }

        internal bool Paused
        {
            get
            {
                return m_paused;
            }
            set
            {
                Log.Trace("Setting queue to '{0}paused'", value ? "" : "not ");
                // The field is volatile because the timer thread clears it while Write reads it on
                // other threads.
                m_paused = value;

                // If we are unpausing, wake up the spooler.
                if (!m_paused)
                {
                    // Pausing needs no wake-up. Unpausing does, so spooled messages resume.
                    m_broker.DeSpooler.WakeUp();
                }
            }
        }

        internal Guid ModuleGuid
        {
            get
            {
                return m_moduleGuid;
            }
        }

        internal Guid SessionGuid
        {
            get
            {
                return m_sessionGuid;
            }
        }
        internal void Retry(int delay)
        {
            // Paused is set before the timer exists, so UnPause can never run ahead of the pause.
            this.Paused = true;

            // This is a single shot. The field keeps the timer referenced so it is not collected
            // before it fires.
            m_retryTimer = new Timer(
                UnPause,
                null,
                delay,
                // Don't make the timer repeated.
                Timeout.Infinite);

            Log.Trace("Retry requested {0}", delay);
        }

        internal void Retry()
        {
            // The default delay is one second.
            Retry(1000);
        }
    }
}
