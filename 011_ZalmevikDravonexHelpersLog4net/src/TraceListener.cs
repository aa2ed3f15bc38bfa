/*
 * Routes System.Diagnostics trace output into log4net without logging on the writer's thread. Each
 * listener pushes its logger and text onto one static producer-consumer queue, and the queue's
 * worker logs every item at Debug level. The queue is created only once, by whichever listener
 * runs Initialize first.
 */
using System;
using log4net;
using log4net.Core;
using Zalmevik.Dravonex.Core;
using System.Threading;
using System.Diagnostics;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    internal class TraceListener : System.Diagnostics.TraceListener
    {
        const string DEFAULT_NAME = "Cfw2.Helpers.Log4net.TraceListener";

        /// <summary>
        /// Shared by every instance and null until the first Initialize, which both constructors
        /// call before any Write can reach it.
        /// </summary>
        static AsyncProducerConsumer<Tuple<ILog, string>> s_asyncOutput = null;
        static readonly object s_initLock = new object();
        string m_name;
        /// <summary>
        /// Initialize replaces this with a logger for the listener's own name.
        /// </summary>
        ILog m_logger = LogManager.GetLogger(DEFAULT_NAME);

        public TraceListener() : base()
        {
            Initialize(DEFAULT_NAME);
        }

        public TraceListener(string name) : base(name)
        {
            Initialize(name);
        }

        public override void Write(string message)
        {
            s_asyncOutput.Produce(Tuple.Create(m_logger, message));
        }

        public override void WriteLine(string message)
        {
            // Differs from Write only by the appended "\n"; both queue the text rather than
            // logging it directly.
            s_asyncOutput.Produce(Tuple.Create(m_logger, message + "\n"));
        }

        void Initialize(string name)
        {
            lock (s_initLock)
            {
                // The lock plus the null check mean only the first listener creates and starts the
                // queue, and later listeners reuse it.
                if (s_asyncOutput == null)
                {
                    s_asyncOutput = new AsyncProducerConsumer<Tuple<ILog, string>>(DEFAULT_NAME,
                        new Action<Tuple<ILog, string>>(WriteToLog),
                        1,
                        0,
                        ThreadPriority.Lowest);
                    s_asyncOutput.MaximumQueuedEvents = 1000;
                    s_asyncOutput.Initialize();
                }
            }
            m_name = name;
            m_logger = LogManager.GetLogger(name);
        }

        static void WriteToLog(Tuple<ILog, string> tuple)
        {
            // Runs on the queue's consumer side and logs every trace message at Debug on the
            // logger captured when the message was queued.
            tuple.Item1.Debug(tuple.Item2);
        }
    }
}
