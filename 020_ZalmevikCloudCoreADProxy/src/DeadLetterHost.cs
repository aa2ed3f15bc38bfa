/*
 * Pulls dead-letter messages from the cloud core service with a background pump, runs each one as
 * a local JSON RPC call and posts the result back. Connect fetches the server certificate over RPC
 * and then starts the pump thread. Disconnect clears the running flag, wakes the thread and joins
 * it. When no message is waiting, the pump sleeps on a static event for up to ten seconds, and a
 * SignalR "MessagePing" callback can end that sleep early.
 */
namespace Zalmevik.Cloud.Core.ADProxy
{
    using Zalmevik.Dravonex.Core;
    using Zalmevik.Dravonex.Data;
    using Zalmevik.Dravonex.Helpers.Log4net;
    using Zalmevik.Dravonex.Rpc;
    using Zalmevik.Cloud.Core.Interfaces;
    using Zalmevik.Cloud.Core.ProxyLib;
    using Zalmevik.Cloud.Core.ProxySignalR;
    using log4net;
    using Microsoft.AspNet.SignalR.Client;
    using Newtonsoft.Json;
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;

    class DeadLetterHost : CloudPipeHostBase
    {
        /// <summary>
        /// Shared by every instance. As an auto-reset event it releases one waiter per Set and then
        /// resets, so a ping that arrives while the pump is busy still makes its next wait return
        /// at once.
        /// </summary>
        static AutoResetEvent s_messageEvent = new AutoResetEvent(false);

        /// <summary>
        /// Keeps the hub handler from being registered twice. It stays false when the hub was
        /// unavailable, so a later InternalInit tries again.
        /// </summary>
        static bool s_callbacksInitialized = false;

        /// <summary>
        /// Decoded in Connect from the base64 certificate returned by GetDeadLetterCert.
        /// HandleMessage attaches it for each local call, and while it is null NeedsReconnect
        /// returns true.
        /// </summary>
        X509Certificate2 m_serverCert = null;


        object m_lock = new object();

        bool m_running = false;

        Thread m_pumpThread = null;
        

        internal override string PipeName => "DeadLetter"; //Do not rename or otherwise remove, server recognizes by this name

        protected override void InternalInit()
        {
            m_logger.DebugFormat("Establishing DeadLetter host object for cloud RPC");
            InitSignalRCallbacks();
        }

        internal override bool NeedsReconnect(CloudPipeData settings)
        {
            m_logger.DebugFormat("Server: {0}, Thread State: {1} Running: {2}", m_serverCert?.Subject ?? "<none>", m_pumpThread?.ThreadState.ToString() ?? "<null>", Running);

            // A reconnect is needed when there is no certificate or pump thread, or when the
            // thread is neither running nor blocked in a wait, for example after it has stopped.
            return 
                m_serverCert == null ||
                m_pumpThread == null ||
                ((m_pumpThread.ThreadState != ThreadState.Running) && (m_pumpThread.ThreadState != ThreadState.WaitSleepJoin));
        }

        internal override string Dump()
        {
            return $"DeadLetter => Server: {m_serverCert?.Subject ?? "<none>"}, Thread State: {m_pumpThread?.ThreadState.ToString() ?? "<null>"} Running: {Running}";
        }

        internal override void Connect()
        {
            if (m_pumpThread == null)
            {
                Running = true;

                ServiceCallHelper.ExecuteCloudRpc((ICoreService core)=>
                {
                    string cert = core.GetDeadLetterCert();
                    m_serverCert = new X509Certificate2(Convert.FromBase64String(cert));
                });

                m_pumpThread = new Thread(DeadLetterPump);
                m_pumpThread.Name = "DeadLetterHost-MessagePump";
                m_pumpThread.Start();
            }
        }

        internal override void Disconnect()
        {
            if (m_pumpThread != null)
            {
                // The order matters: clearing Running before setting the event means a waiting
                // pump wakes, re-checks the flag and exits, instead of sleeping up to ten seconds
                // first.
                Running = false;
                s_messageEvent.Set();
                m_pumpThread.Join();
                m_pumpThread = null;
            }
        }

        internal override bool IsOnline()
        {
            return true;
        }

        public static void SignalMessageAvailable()
        {
            LogManager.GetLogger("DeadLetterHost").VerboseDebug("Signal says message available, waking");
            s_messageEvent.Set();
        }

        static void InitSignalRCallbacks()
        {
            if (!s_callbacksInitialized)
            {
                var hub = HubManager.GetHubProxyIncoming("DeadLetterHub");
                if (hub != null)
                {
                    hub.On("MessagePing", new Action(SignalMessageAvailable));

                    s_callbacksInitialized = true;
                }
            }
        }

        private bool Running
        {
            get
            {
                lock (m_lock)
                {
                    return m_running;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_running = value;
                }
            }
        }

        void DeadLetterPump()
        {
            while (Running)
            {
                try
                {
                    DataEntity nextMessage = null;

                    ServiceCallHelper.ExecuteCloudRpc((ICoreService core) =>
                    {
                        nextMessage = core.GetNextDeadLetterMessage();
                    });

                    if (nextMessage == null)
                    {
                        // Returns true if signalled before the 10000 ms timeout. Either way the
                        // loop polls again, so the event only shortens the wait.
                        if (s_messageEvent.WaitOne(10000))
                        {
                            m_logger.VerboseDebugFormat("Pulse indicates new message");
                        }
                    }
                    else
                    {
                        m_logger.VerboseDebugFormat("Got message: {0}", nextMessage.Get("MessageId")); //PII_EXCEMPTION

                        // Handing the message to a work item lets the pump fetch the next message
                        // at once. nextMessage is declared fresh in each pass, so each closure
                        // keeps its own message.
                        Threading.QueueUserWorkItem(() =>
                        {
                            HandleMessage(nextMessage);
                        }, "DeadLetterPump");
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one pass, such as a failed RPC, is logged, and the loop tries
                    // again straight away while Running stays true.
                    m_logger.DebugFormat("PumpLoop issue: {0}", ex);
                }
            }
        }

        private void HandleMessage(DataEntity message)
        {
            try
            {
                // The message holds its JSON payload under "Data" and its identifier under
                // "MessageId". The payload in turn names the Method, CallInfo and Args for the
                // local endpoint.
                var json = message.Get("Data");
                var messageId = message.Get("MessageId");

                DataEntity payload = JsonConvert.DeserializeObject<DataEntity>(json);

                // The server certificate is attached to this thread's security context only for
                // the local call and cleared afterwards, even if the call throws.
                CustomSecurityContext.Current.Certificates.Add(m_serverCert);

                string result;
                try
                {
                    result = RpcHostEndpointRegistrar.Endpoint.ExecuteJsonMethod(
                        payload.Get("Method"),
                        payload.Get("CallInfo"),
                        payload.Get("Args")
                    );
                }
                finally
                {
                    CustomSecurityContext.Current.Certificates.Clear();
                }

                ServiceCallHelper.ExecuteCloudRpc((ICoreService core) =>
                {
                    m_logger.VerboseDebugFormat("Replying to {0} with {1} bytes of result", messageId, result?.Length ?? 0);
                    core.ReplyToDeadLetterMessage(messageId, result);
                });
            }
            catch (Exception ex)
            {
                // Parse, execution and reply failures are only logged, so that message gets no
                // reply from this handler.
                m_logger.DebugFormat("Unable to reply to message: {0} => {1}", message.Get("MessageId"), ex); //PII_EXCEMPTION
            }
        }
    }
}
