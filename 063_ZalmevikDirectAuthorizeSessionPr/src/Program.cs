/*
 * Runs a per-session helper process that connects to the agent through a session server and
 * handles its requests until the agent asks it to exit. Main first sends logging to a mailslot
 * listener, applies domain filters from the agent settings and starts a registry watcher that
 * keeps the logging level current. It then hooks unhandled exceptions and session-end handling. It
 * needs exactly two arguments and uses the second as the server name. Each request is received,
 * processed and answered in turn, with failures turned into error replies. The finally block
 * removes the session-ended handler and disposes the watcher, even after an early return.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Session.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Session.Process
{
    class Program
    {
        [DllImport("kernel32.dll")]
        static extern bool SetProcessShutdownParameters(uint dwLevel, uint dwFlags);
        /// <summary>
        /// 0x100 is at the low end of the shutdown levels for applications, so the system shuts
        /// this process down after applications with higher levels.
        /// </summary>
        const uint SHUTDOWN_LEVEL = 0x100;
        /// <summary>
        /// If the process does not exit in time during shutdown, the system ends it without showing
        /// a retry dialog.
        /// </summary>
        const uint SHUTDOWN_NORETRY = 0x00000001;
        /// <summary>
        /// Keeps the delegate so the same instance can be removed later; null means no handler is
        /// attached, which prevents a second subscription.
        /// </summary>
        static SessionEndedEventHandler m_sessionEndedEventhandler = null;

        /// <summary>
        /// Windows versions with a major number below this get the SessionEnded subscription.
        /// </summary>
        const int VISTA_MAJOR_VERSION = 6;

        static void Main(string[] args)
        {
            // Turns off the assert dialog on default listeners, so a failed Debug.Assert does not
            // wait on a message box.
            foreach (var listener in System.Diagnostics.Debug.Listeners)
            {
                if(listener is DefaultTraceListener)
                {
                    (listener as DefaultTraceListener).AssertUiEnabled = false;
                }
            }

            // Add a tracelistener that will send events to the agent for proper logging
            MailSlotTraceListener mailSlotListener = new MailSlotTraceListener("dzsession", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(mailSlotListener);
            Log.LoggingLevel = Zalmevik.DirectAuthorize.Common.AgentSettings.LoggingLevel;

            Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.IgnoredDomains = Zalmevik.DirectAuthorize.Common.AgentSettings.IgnoredDomains;
            Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest.AllowedDomains = Zalmevik.DirectAuthorize.Common.AgentSettings.AllowedDomains;

            // Watches value changes under the agent key; the handler re-reads only the logging
            // level.
            RegistryWatcher RegistryWatcher = new RegistryWatcher(RegistryHive.LocalMachine, RegistrySchema.Agent.AGENT_REG_KEY, RegistryWatcher.RegChangeNotifyFilter.Value);
            RegistryWatcher.Changed += new EventHandler(RegistryWatcherChanged);
            RegistryWatcher.Start();

            // Setup event source to not blow up while logging error.
            Event.EventSource = "dzsession";
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Subscribe session ended event
            SubscribeSessionEndedEvent();

            // Set process shutdown parameters so we can disconnect the broker at the end
            SetProcessShutdownParameters(SHUTDOWN_LEVEL, SHUTDOWN_NORETRY);

            // Intiialize the session server and process the requests from the agent
            try
            {
                foreach (string arg in args)
                {
                    Log.Verbose("Arg = '{0}'", arg);
                }
                // With any other count, for example one argument, the process logs an error and
                // returns; the finally block still cleans up. args[0] is logged but not otherwise
                // used.
                if (args.Length != 2)
                {
                    Log.Error("Arguments are not as expected");
                    return;
                }

                string sessionServerName = args[1];
                // The using block disposes the server whether ProcessRequests returns normally or
                // throws.
                using (SessionServer sessionServer = new SessionServer(sessionServerName))
                {
                    sessionServer.Connect();
                    Log.Verbose("Connected to dzagent");
                    ProcessRequests(sessionServer);
                }
            }
            finally
            {
                UnsubscribeSessionEndedEvent();
                RegistryWatcher.Dispose();
            }
        }

        private static void SubscribeSessionEndedEvent()
        {
            // Subscribes only when the major version is below 6 and no handler is attached yet, so
            // repeated calls add nothing.
            if ((Environment.OSVersion.Version.Major < VISTA_MAJOR_VERSION) && (m_sessionEndedEventhandler == null))
            {
                Log.Information("Subscribe SessionEnded event handler");
                m_sessionEndedEventhandler = new SessionEndedEventHandler(SystemEvents_SessionEnded);
                SystemEvents.SessionEnded += m_sessionEndedEventhandler;
            }
        }

        private static void UnsubscribeSessionEndedEvent()
        {
            if (m_sessionEndedEventhandler != null)
            {
                Log.Information("Unsubscribe SessionEnded event");
                SystemEvents.SessionEnded -= m_sessionEndedEventhandler;
                m_sessionEndedEventhandler = null;
            }
        }

        private static void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs eventArgs)
        {
            Log.Information("SessionEnded event received: {0}", eventArgs.Reason);
            // Detaches first, so a later SessionEnded event cannot start another logoff.
            UnsubscribeSessionEndedEvent();

            if (eventArgs.Reason == SessionEndReasons.Logoff)
            {
                try
                {
                    // Only launch shutdown /l when no shutdown process is already running
                    System.Diagnostics.Process[] shutdowns = System.Diagnostics.Process.GetProcessesByName("shutdown");
                    // Starts "shutdown /l" only when no process named "shutdown" is found, which
                    // avoids stacking logoff requests.
                    if (shutdowns.Length == 0)
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo("shutdown");
                        startInfo.Arguments = "/l";
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        Log.Information(SafeFormat.Format("Starting {0} {1}", startInfo.FileName, startInfo.Arguments));
                        System.Diagnostics.Process.Start(startInfo);
                    }
                }
                catch (Win32Exception e)
                {
                    Log.Error("Failed to launch shutdown to logoff: {0},{1}", e.Message, e.NativeErrorCode);
                }
            }
        }

        /// <summary>
        /// This routine processes requests from dzagent.
        /// </summary>
        /// <param name="sessionServer"></param>
        public static void ProcessRequests(SessionServer sessionServer)
        {
            // The loop ends only when a processed message yields an ExitReply or the connection is
            // lost.
            bool Exiting = false;

            while (!Exiting)
            {
                SessionMessage message;
                try
                {
                    // Start processing request from dzagent
                    try
                    {
                        // An EndOfStreamException here means the agent side has closed, so the
                        // method returns without sending a reply.
                        message = sessionServer.ReceiveRequest();
                    }
                    catch (EndOfStreamException)
                    {
                        Log.Error("Lost connection to dzagent.  Exiting.");
                        return;
                    }

                    Log.Verbose("Processing message {0} from dzagent: {1}", message.GetType(), message);
                    // The processed result replaces the request and becomes the reply sent below.
                    message = sessionServer.ProcessMessage(message);

                    // Exit this process when the agent asks for it.
                    Exiting = message is ExitReply;
                    if (Exiting)
                        Log.Verbose("The dzsession process is exiting per request from dzagent");
                }
                catch (Exception err)
                {
                    // Any failure while processing becomes a SessionErrorReply that carries the
                    // exception text, so the agent still gets an answer and the loop goes on.
                    Log.Verbose("Got exception processing request: {0}", err);
                    message = new SessionErrorReply
                    {
                        ShortMessage = err.Message
                    };
                }

                Log.Verbose("Message reply {0}", message);

                // Send back the reply.
                try
                {
                    // A failed send is only logged and the reply is dropped. The one-second pause
                    // keeps repeated send failures from spinning the loop.
                    sessionServer.SendReply(message);
                }
                catch (Exception err)
                {
                    Log.Verbose("Got an exception sending back reply: {0}", err);
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
        }

        static void RegistryWatcherChanged(object sender, EventArgs e)
        {
            // Called for any value change under the watched key; only the logging level is
            // refreshed.
            Log.LoggingLevel = Zalmevik.DirectAuthorize.Common.AgentSettings.LoggingLevel;
        }

        #region Asserts, Exceptions, and Errors

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; when it is not, nothing is logged.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Log.Error("Unhandled exception in dzsession: {0}", ex);
            }
        }

        #endregion
    }
}
