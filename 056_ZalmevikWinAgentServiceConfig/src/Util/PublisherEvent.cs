/*
 * Keeps a list of event handlers and calls each one on the thread that subscribed it, without
 * holding strong references to the handler's object or that thread's dispatcher. Add stores the
 * handler's MethodInfo plus weak references to its target and the current dispatcher, all under a
 * lock on the list. Invoke copies the list under the lock, calls each entry outside the lock, then
 * removes entries whose target or dispatcher has been collected. Remove drops every entry with the
 * same target and method name, and exceptions thrown by handlers are logged as critical.
 */
namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Threading;

    using Zalmevik.Garratia;

    internal class PublisherEvent
    {
        /// <summary>
        /// The handler is kept as reflection data plus weak references, so it can be called later
        /// without keeping its subscriber or dispatcher alive.
        /// </summary>
        private class SubscriberCallback
        {
            private readonly MethodInfo m_handlerInfo;
            private readonly WeakReference m_targetRef;
            /// <summary>
            /// This is the dispatcher of the thread that called Add, and it decides where the
            /// handler runs.
            /// </summary>
            private readonly WeakReference m_dispatcherRef;

            public SubscriberCallback(Delegate callback, Dispatcher dispatcher)
            {
                this.m_handlerInfo = callback.Method;
                this.m_targetRef = new WeakReference(callback.Target);
                this.m_dispatcherRef = new WeakReference(dispatcher);
            }

            private Dispatcher Dispatcher
            {
                get
                {
                    return this.m_dispatcherRef == null ? null : (Dispatcher)this.m_dispatcherRef.Target;
                }
            }

            private object Target
            {
                get
                {
                    return this.m_targetRef.Target == null ? null : this.m_targetRef.Target;
                }
            }

            public bool IsDisposable
            {
                get
                {
                    var target = this.Target;
                    var dispatcher = this.Dispatcher;
                    // A static handler has a null target, so only a collected dispatcher makes it
                    // dead. An instance handler is also dead once its target is collected.
                    return (target == null && !this.m_handlerInfo.IsStatic) || dispatcher == null;
                }
            }

            public void Invoke(object sender, EventArgs args)
            {
                var target = this.Target;
                var dispatcher = this.Dispatcher;
                // The locals read above are strong references, so the target and dispatcher stay
                // alive once this check passes.
                if (!IsDisposable)
                {
                    // catch all the exceptions in the callback
                    dispatcher.UnhandledException += DispatcherUnhandledException;
                    try
                    {
                        // On the subscriber's own thread the handler runs inline and its exception
                        // is logged here. From any other thread, Dispatcher.Invoke blocks until
                        // the handler has run on the subscriber's thread.
                        if (dispatcher == Dispatcher.CurrentDispatcher)
                        {
                            try
                            {
                                m_handlerInfo.Invoke(target, new[] { sender, args });
                            }
                            catch (Exception e)
                            {
                                Log.Critical("Unexpected exception from PublisherEvent: {0}", e);
                            }
                        }
                        else
                        {
                            dispatcher.Invoke(new EventHandler((innerSender, innerArgs) =>
                            {
                                m_handlerInfo.Invoke(target, new[] { innerSender, innerArgs });
                            }), DispatcherPriority.Normal, sender, args);
                        }
                    }
                    finally
                    {
                        // Detaching in finally keeps repeated Invoke calls from stacking handlers
                        // on the dispatcher.
                        dispatcher.UnhandledException -= DispatcherUnhandledException;
                    }
                }
            }

            void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
            {
                // Setting Handled stops the dispatcher from treating the handler's exception as
                // unhandled.
                e.Handled = true;
                Log.Critical("Unexpected exception from PublisherEvent: {0}", e.Exception);
            }

            /// <summary>
            /// Matches on the same target and the same method name, so overloads with one name are
            /// treated as equal; a collected target never matches, a static handler matches by name.
            /// </summary>
            public bool Equals(Delegate other)
            {
                var target = this.Target;
                return (target != null || m_handlerInfo.IsStatic) && target == other.Target && m_handlerInfo.Name == other.Method.Name;
            }
        }
        /// <summary>
        /// Serves as both the subscriber list and the lock object for every member.
        /// </summary>
        private List<SubscriberCallback> m_callbacks = new List<SubscriberCallback>();
        public void Add(Delegate callback)
        {
            lock (m_callbacks)
            {
                // Adding the same delegate twice makes two entries, and Invoke then calls it
                // twice.
                m_callbacks.Add(new SubscriberCallback(callback, Dispatcher.CurrentDispatcher));
            }
        }

        public void Remove(Delegate callback)
        {
            lock (m_callbacks)
            {
                // Every match is removed, so one Remove undoes duplicate Adds. It also removes
                // same-named overloads on the same target.
                var found = from h in m_callbacks
                            where h.Equals(callback)
                            select h;
                foreach (var f in found.ToArray())
                {
                    m_callbacks.Remove(f);
                }
            }
        }

        public void Invoke(object sender, EventArgs args)
        {
            // Invoke will call subscribers on the registered is thread
            // so invoke doesn't need to hold on to this lock. 
            SubscriberCallback[] callbacks;
            lock (m_callbacks)
            {
                // Callbacks run on a copy, so a handler can call Add or Remove. A blocking
                // cross-thread call also never waits while this lock is held.
                callbacks = (from h in m_callbacks select h).ToArray();
            }
            foreach (var c in callbacks)
            {
                c.Invoke(sender, args);
            }

            // remove objects that are no longer valid
            lock (m_callbacks)
            {
                // Dead entries are pruned only here, after a publish.
                callbacks = (from h in m_callbacks where h.IsDisposable select h).ToArray();
                foreach (var c in callbacks)
                {
                    m_callbacks.Remove(c);
                }
            }
        }

        public int SubscriberCount
        {
            get
            {
                lock (m_callbacks)
                {
                    // Dead entries are still counted until the next Invoke prunes them.
                    return m_callbacks.Count();
                }
            }
        }
    }


}
