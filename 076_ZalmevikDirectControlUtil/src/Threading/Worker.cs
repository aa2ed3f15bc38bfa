/*
 * Holds values that a worker thread and UI threads share, with each read or write guarded by the
 * ReadLock and WriteLock scopes inherited from WorkerThreadData. Those values are a flag, a status
 * code with the last error, and a list of control/callback pairs. The worker sets Code and
 * LastError. FireStatusCallback posts a status code to every registered control through
 * Control.BeginInvoke, so the callbacks run later on each control's own thread and not on the
 * caller's. Listeners are added and removed under the write lock and walked under the read lock.
 */
using System;

namespace Zalmevik.DirectControl.Util.Threading
{
    public class WorkerThreadBool : WorkerThreadData
    {
        private bool m_value;

        public bool Value
        {
            get
            {
                bool value;

                using (ReadLock)
                {
                    // The value is copied to a local inside the lock so the lock scope ends before
                    // the value is returned.
                    value = m_value;
                }

                return value;
            }
            set
            {
                using (WriteLock)
                {
                    m_value = value;
                }
            }
        }
    }

    public class WorkerThreadStatus : WorkerThreadData
    {
        public WorkerThreadStatusCode Code
        {
            get
            {
                WorkerThreadStatusCode value;

                using (ReadLock)
                {
                    // Same pattern as WorkerThreadBool.Value: copy under the read lock, return
                    // outside it.
                    value = m_code;
                }

                return value;
            }
            set
            {
                using (WriteLock)
                {
                    m_code = value;
                }
            }
        }

        public Exception LastError
        {
            get
            {
                Exception value = null;

                // The write lock is taken, not the read lock, because reading rewinds and advances
                // the shared stream's Position, and two readers at once would move it under each
                // other.
                using (WriteLock)
                {
                    if( m_lastErrorStream != null )
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        m_lastErrorStream.Position = 0;

                        try
                        {
                            // Each read deserializes a new Exception object from the stored bytes,
                            // so callers get their own copy and not the instance that was passed
                            // to the setter.
                            value = (Exception)bf.Deserialize(m_lastErrorStream);
                        }
                        catch (System.Runtime.Serialization.SerializationException e)
                        {
                            Trace.Error("Unable to deserialize the exception from worker thread.", e);
                            // Bytes that cannot be deserialized yield a generic exception carrying
                            // the UNKNOWN_THREAD_ERROR resource text.
                            value = new Exception(Zalmevik.DirectControl.Util.Properties.Resources.UNKNOWN_THREAD_ERROR);
                        }
                    }
                }

                // Null when no error has been set yet.
                return value;
            }
            set
            {
                // lock the portion of the code using the using construct to ensure the
                // lock is always released.
                using (WriteLock)
                {
                    // Each set replaces the previous stream, so only the most recent error is
                    // kept, and it is held as bytes, not as an object reference.
                    m_lastErrorStream = new System.IO.MemoryStream();

                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    try
                    {
                        //Serialize exception
                        bf.Serialize(m_lastErrorStream, value);
                    }
                    catch (System.Runtime.Serialization.SerializationException e)
                    {
                        // A serialization failure is only logged; the setter does not throw.
                        Trace.Error("Unable to serialize exception in worker thread", e);
                    }
                }
            }
        }

        /// <summary>
        /// Serialized form of the last error; null until LastError is first set.
        /// </summary>
        protected System.IO.MemoryStream    m_lastErrorStream;
        protected WorkerThreadStatusCode    m_code;
    }

    public class WorkerThreadListeners : WorkerThreadData
    {
        // class defining the connection from the controls to the worker threads
        protected class WorkerThreadListener
        {
            public System.Windows.Forms.Control Control
            {
                get
                {
                    return m_control;
                }
            }
            public StatusCallback StatusDelegate
            {
                get
                {
                    return m_statusDelegate;
                }
            }

            public WorkerThreadListener(System.Windows.Forms.Control control, StatusCallback statusDelegate)
            {
                m_control = control;
                m_statusDelegate = statusDelegate;
            }

            /// <summary>
            /// Two listeners match when their controls are equal and either both delegates are
            /// equal (delegate == compares target and method) or at least one delegate is null. A
            /// null delegate therefore acts as a wildcard: Remove(form, null) matches every entry
            /// for form. ArrayList.IndexOf in Remove finds entries through this method.
            /// </summary>
            public override bool Equals(object other)
            {
                bool bResult = false;

                if (this.Control.Equals(((WorkerThreadListener)other).Control))
                {
                    if (this.StatusDelegate != null
                        && ((WorkerThreadListener)other).StatusDelegate != null)
                    {
                        if (((WorkerThreadListener)other).StatusDelegate == this.StatusDelegate)
                        {
                            bResult = true;
                        }
                    }
                    else
                    {
                        bResult = true;
                    }
                }

                return bResult;
            }

            public override int GetHashCode() { return base.GetHashCode(); }

            protected System.Windows.Forms.Control m_control;
            protected StatusCallback m_statusDelegate;
        }

        public void Add(System.Windows.Forms.Control control, StatusCallback statusDelegate)
        {
            try
            {
                using(WriteLock)
                {
                    // There is no duplicate check: adding the same pair twice stores two entries,
                    // and each status is then posted twice to that control.
                    m_listeners.Add(new WorkerThreadListener(control, statusDelegate));
                }
            }
            catch (ApplicationException e)
            {
                // Any ApplicationException from the locked block is logged and swallowed, so the
                // caller is not told that the listener was not added.
                Trace.Error("Listener.Add: We guess we failed to obtain write lock", e);
            }
        }

        public void Remove(System.Windows.Forms.Control control, StatusCallback statusDelegate)
        {
            try
            {
                using (WriteLock)
                {
                    WorkerThreadListener other = new WorkerThreadListener(control, statusDelegate);
                    int index = 0;

                    // IndexOf is repeated until it finds nothing, so every entry equal to the
                    // probe is removed, not only the first. With a null delegate, that is every
                    // entry for the control.
                    do
                    {
                        index = m_listeners.IndexOf(other);

                        if (index != -1)
                        {
                            m_listeners.RemoveAt(index);
                        }
                    } while (index != -1);
                }
            }
            catch (ApplicationException e)
            {
                Trace.Error("Listener.Remove: We guess we failed to obtain write lock", e);
            }
        }

        public void FireStatusCallback(WorkerThreadStatusCode status)
        {
            try
            {
                using (ReadLock)
                {
                    // Suppress FxCop warning CA1305: Specify IFormatProvider.
                    // We are only passing an enum in, hence the conversion to String will never
                    // be affected by different locale settings.
#pragma warning disable 1305
                    foreach (WorkerThreadListener listener in m_listeners)
                    {
                        // Entries with a null control or null delegate stay in the list but are
                        // never notified.
                        if (listener.Control != null && listener.StatusDelegate != null)
                        {
                            try
                            {
                                // BeginInvoke queues the call on the control's thread and returns
                                // at once, so the callback does not run inside this loop and a
                                // slow handler does not hold up the worker.
                                listener.Control.BeginInvoke(listener.StatusDelegate, new object[] { status });
                                Trace.Information("StatusCallback event \"{0}\" is posted to control", status);
                            }
                            catch (System.InvalidOperationException e)
                            {
                                // The exception is logged and the loop goes on to the remaining
                                // listeners.
                                Trace.Error("Listener.FireStatusCallback: Control {0} is closed : {1}", listener.Control, e);
                            }
                        }
                    }
#pragma warning restore 1305
                }
            }
            catch (ApplicationException e)
            {
                Trace.Error("Listener.FireStatusCallback: We guess we failed to obtain read lock", e);
            }
        }

        /// <summary>
        /// Holds WorkerThreadListener entries and is read or changed only inside the inherited
        /// locks.
        /// </summary>
        protected System.Collections.ArrayList m_listeners = new System.Collections.ArrayList();
    }
}
