using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;

namespace Zalmevik.DirectAuthorize.Mdm.Config
{
    /// <summary>
    ///     Publisher event to mimic the C# event, except an Invoke method to raise event and multiple threads subscribe as long as it is the same UI thread.
    /// </summary>
    internal class PublisherEvent
    {
        ///<summary>Subscriber callbacks</summary>
        private readonly List<SubscriberCallback> m_callbacks = new List<SubscriberCallback>();

        /// <summary>
        ///     Add the callback; assuming it is added on main thread.
        /// </summary>
        /// <param name="callback">callback function of subscriber</param>
        public void Add(Delegate callback)
        {
            lock (m_callbacks)
            {
                // The dispatcher captured is the one for the calling thread, and later invocations
                // are marshalled back to it, so subscribe from the thread that should receive the
                // callback.
                m_callbacks.Add(new SubscriberCallback(callback, Dispatcher.CurrentDispatcher));
            }
        }

        /// <summary>
        ///     Remove callback of subscriber.
        /// </summary>
        /// <param name="callback">callback function of subscriber</param>
        public void Remove(Delegate callback)
        {
            lock (m_callbacks)
            {
                // Matching uses the target instance and method name, so removing one handler also
                // removes every duplicate registration of it; a handler whose target was collected
                // never matches.
                var removals = m_callbacks.Where(h => h.Equals(callback)).ToArray();
                foreach (var rm in removals)
                {
                    m_callbacks.Remove(rm);
                }
            }
        }

        /// <summary>
        ///     Subscriber count.
        /// </summary>
        public int SubscriberCount
        {
            get
            {
                lock (m_callbacks)
                {
                    return m_callbacks.Count();
                }
            }
        }

        /// <summary>
        ///     Invoke the publisher event.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        ///     Normally it is publisher's instance, but can also be something else to indicate its probably the
        ///     event source. Different events probably have different semantics of this field.
        /// </param>
        /// <param name="args">Event data</param>
        public void Invoke(object sender, EventArgs args)
        {
            SubscriberCallback[] callbacks;
            lock (m_callbacks)
            {
                // Snapshot under the lock so handlers can add or remove subscribers while the loop
                // runs without changing the list being iterated.
                callbacks = m_callbacks.Select(h => h).ToArray();
            }
            // C# event provides similar functionality.
            // One practice is copy callback list and then loop it to actual callback., and it is required to prevent 
            // invalidation or modification of underlying list.

            foreach (var callback in callbacks)
            {
                // Runs outside the lock, because a call into another dispatcher blocks until that
                // thread runs the handler and holding the lock then could deadlock.
                callback.Invoke(sender, args);
            }

            lock (m_callbacks)
            {
                // Entries whose target or dispatcher was collected are removed only here, after a
                // raise, so SubscriberCount can include dead subscribers until the next Invoke.
                callbacks = m_callbacks.Where(h => h.IsDisposable).ToArray();
                foreach (var cb in callbacks)
                {
                    m_callbacks.Remove(cb);
                }
            }
        }

        /// <summary>
        ///     Using Weak references to help avoid memory leak for the subscriber.
        ///
        ///     .Net Reflection is slow, so, first time creates the delegates and later times Invoke (DynamicInvoke)
        ///     only needed.
        /// </summary>
        private class SubscriberCallback
        {
            ///<summary>Subscriber callback recorded for call later</summary>
            private readonly MethodInfo m_handlerInfo;

            ///<summary>Target instance reference (weak)</summary>
            private readonly WeakReference m_targetRef;

            ///<summary>Main dispatcher to enable invoke on UI thread.</summary>
            private readonly WeakReference m_dispatcherRef;

            /// <summary>
            ///     Constructor
            /// </summary>
            /// <param name="callback">Subscriber event handler callback</param>
            /// <param name="dispatcher">Dispatcher for result synchronization between different threads</param>
            public SubscriberCallback(Delegate callback, Dispatcher dispatcher)
            {
                // Only the method and a weak target are kept, so a subscription never keeps its
                // subscriber alive; for a static handler the target is null.
                m_handlerInfo = callback.Method;
                m_targetRef = new WeakReference(callback.Target);
                m_dispatcherRef = new WeakReference(dispatcher);
            }

            /// <summary>
            ///     Subscriber's dispatcher, or null once it has been collected.
            /// </summary>
            private Dispatcher Dispatcher => m_dispatcherRef?.Target as Dispatcher;

            /// <summary>
            ///     Target invoker object.
            /// </summary>
            private object Target => m_targetRef.Target;

            /// <summary>
            ///     Checking if the SubscriberCallback is disposable, if the target object or dispatcher has been garbage collected mark
            ///     this callback
            /// </summary>
            public bool IsDisposable
            {
                get
                {
                    var target = Target;
                    var dispatcher = Dispatcher;
                    return (target == null && !m_handlerInfo.IsStatic) || dispatcher == null;
                }
            }

            /// <summary>
            ///     Invoke the subscriber callback.
            /// </summary>
            /// <param name="sender">
            ///     The source of the event.
            ///     Normally it is publisher's instance, but can also be something else to indicate its probably the
            ///     event source. Subscriber semantics should be aware of the value for the specific events.
            /// </param>
            /// <param name="args">Event data</param>
            public void Invoke(object sender, EventArgs args)
            {
                // Take strong references first, so target and dispatcher cannot be collected
                // between the check and the call.
                var target = Target;
                // Check dispatcher value before calling in case the target changes in-between our two statements above
                var dispatcher = Dispatcher;

                // IsDisposable rereads the weak references; the locals above keep them alive, so
                // the check agrees with the values used below.
                if (!IsDisposable)
                {
                    // register an unhandled exception handler
                    dispatcher.UnhandledException += DispatcherUnhandledException;

                    try
                    {
                        // Same thread calls the handler directly, because a synchronous Invoke
                        // onto its own dispatcher is unnecessary; other threads block until the
                        // subscriber's thread has run the handler.
                        if (dispatcher == Dispatcher.CurrentDispatcher)
                        {
                            // resurrect within dispatcher thread
                            try
                            {
                                m_handlerInfo.Invoke(target, new[] { sender, args });
                            }
                            catch (Exception e)
                            {
                                Cfw.Log.Critical("Unexpected exception from PublisherEvent: {0}", e);
                            }
                        }
                        else
                        {
                            // resurrect within the main UI dispatcher thread
                            dispatcher.Invoke(new EventHandler((innerSender, innerArgs) =>
                            {
                                // Reflection wraps handler exceptions in
                                // TargetInvocationException, and those travel back through
                                // Dispatcher.Invoke to the publisher's thread.
                                m_handlerInfo.Invoke(target, new[] { innerSender, innerArgs });
                            }),
                                DispatcherPriority.Normal, sender, args);
                        }
                    }
                    finally
                    {
                        // unregister the unhandled exception handler
                        dispatcher.UnhandledException -= DispatcherUnhandledException;
                    }
                }
            }

            /// <summary>
            ///     Unhandled exception within the dispatcher thread of the subscriber's main thread.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
            {
                // Marking the exception handled stops an error on the subscriber's dispatcher from
                // ending that thread; it is logged instead.
                e.Handled = true;
                Cfw.Log.Critical("Unexpected exception from PublisherEvent: {0}", e.Exception);
            }

            public bool Equals(Delegate other)
            {
                var target = Target;
                // ReSharper disable once AssignNullToNotNullAttribute
                return (target != null || m_handlerInfo.IsStatic) && ReferenceEquals(target, other.Target) &&
                       m_handlerInfo.Name == other.Method.Name;
            }
        }
    }
}
