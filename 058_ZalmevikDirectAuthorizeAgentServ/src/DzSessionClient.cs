/*
 * Launches the desktop helper process in a chosen Windows session and drives it through a private
 * named pipe as a synchronous request/reply channel. The constructor creates the pipe under a
 * random GUID name, starts the process with that name on its command line, waits on a helper
 * thread for it to connect within a timeout, then blocks until it sends one ready byte. Each
 * public operation checks disposal, sends one typed request through ExchangeMessage and rejects
 * any reply of the wrong type; error replies from the process surface as exceptions. Dispose asks
 * the process to exit and then closes the pipe.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Session.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    // Provides communication between dzagent (running as LocalSystem) and 
    // dzsession, the desktop process (running at any desktop) via a
    // private named pipe created and owned by dzagent.
    internal class DzSessionClient : IDisposable
    {
        /// <summary>
        /// Only the LocalSystem account is granted access by the pipe's security descriptor built
        /// in CreateNamedPipeServerStream.
        /// </summary>
        private static readonly SecurityIdentifier SystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        private const string DZ_SESSION_EXE = "dzsession.exe";

        /// <summary>
        /// The pipe is opened before the process starts, so the process can connect as soon as it
        /// runs. If any later step fails, the pipe is disposed and the exception is rethrown, so
        /// the caller never receives a half-built client.
        /// </summary>
        public DzSessionClient(int sessionId)
        {
            m_sessionId = sessionId;
            
            // Create the ID for this pipe
            m_pipeName = SafeFormat.Format("dzsession-{0}", Guid.NewGuid());

            // Create the named pipe
            m_namedPipeServerStream = CreateNamedPipeServerStream();

            // Everything from here on may fail after the pipe exists; the catch block below
            // releases the pipe in that case.
            try
            {
                // Create dzsession in the console session
                string dzSessionExePath = Path.Combine(Environment.CurrentDirectory, DZ_SESSION_EXE);
                // The quoted full path is followed by the bare executable name and then the pipe
                // name. For example, a pipe name of dzsession-<guid> gives "<dir>\dzsession.exe"
                // dzsession.exe dzsession-<guid>.
                string commandline = SafeFormat.Format("\"{0}\" {1} {2}", dzSessionExePath, DZ_SESSION_EXE, m_pipeName);

                Log.Verbose("Starting dzsession with command line '{0}'", commandline);
                ProcessCreator2.Start(ProcessCreator2.ProcessType.Windows, (uint) sessionId, commandline);
             
                Log.Verbose("Created process, waiting for connection");

                // Accept the connection from dzsession
                Exception waitException = null;
                // WaitForConnection blocks with no timeout of its own, so it runs on a separate
                // thread that the constructor can abandon after a bounded Join.
                var connectionThread = new Thread(() =>
                {
                    try
                    {
                        m_namedPipeServerStream.WaitForConnection();
                        Log.Verbose("dzsession connected");
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose("Unable to accept a connection from dzsession: {0}", ex);
                        // Any exception is stored rather than thrown, because an exception on the
                        // worker thread would not reach the constructor. It is rethrown on the
                        // calling thread after Join.
                        waitException = ex;
                    }
                });
                connectionThread.Start();
                // Join returns false when the thread is still blocked after the configured accept
                // timeout, meaning the process never connected.
                var timedOut = !connectionThread.Join(AgentSettings.DzSessionAcceptTimeout);
                if (timedOut)
                    throw new Exception("Timed out waiting for dzsession to connect");
                if (waitException != null)
                    throw waitException;

                // Read a single byte from 'dzsession' which indicates that it is 
                // ready to accept commands from dzagent
                var bytes = new byte[1];
                // Blocks until the process writes its ready byte. The byte's value is not
                // inspected; only its arrival matters.
                m_namedPipeServerStream.Read(bytes, 0, 1);
            }
            catch (Exception)
            {
                m_namedPipeServerStream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Sends the desktop name, the elevated user SID and the local and network role references
        /// in one request. Any reply other than CreateDesktopReply is treated as a failure.
        /// </summary>
        public void CreateDesktop(string desktopName, string elevatedUserSid, RoleReference localRoleReference, List<RoleReference> networkRoleReferences)
        {
            ThrowIfDisposed();
            
            var request = new CreateDesktopRequest
            {
                DesktopName = desktopName,
                ElevatedUserSid = elevatedUserSid,
                LocalRoleReference = localRoleReference,
                NetworkRoleReferences = networkRoleReferences
            };

            var response = ExchangeMessage(request);

            if (!(response is CreateDesktopReply))
                throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));

            Log.Verbose("Created desktop {0}", desktopName);
        }

        /// <summary>
        /// Returns the Succeeded flag reported by the process. The call still throws on an error
        /// reply or on a reply of the wrong type.
        /// </summary>
        public bool DeleteDesktop(string desktopName, bool force, int clientProcessId)
        {
            ThrowIfDisposed();
            
            var request = new DeleteDesktopRequest
            {
                DesktopName = desktopName,
                Force = force,
                ClientProcessId = clientProcessId
            };

            var response = ExchangeMessage(request);

            if (!(response is DeleteDesktopReply))
                throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));

            Log.Verbose("Deleted desktop {0}", desktopName);

            return ((DeleteDesktopReply) response).Succeeded;
        }

        /// <summary>
        /// Unlike the other operations, an IOException here is swallowed. A broken pipe is read as
        /// the process having already exited, in which case its desktops are treated as gone. Other
        /// exceptions still propagate.
        /// </summary>
        public void DeleteAllDesktops()
        {
            ThrowIfDisposed();
            
            var request = new DeleteAllDesktopsRequest();

            try
            {
                // Dzsession may have been shut down separately
                var response = ExchangeMessage(request);

                if (!(response is DeleteAllDesktopsReply))
                    throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));
            }
            catch (IOException)
            {
                // Relax and assume this was because dzsession had truly quit by itself
                Log.Verbose("Unable to send message to dzsession - it may already exited");
            }
            Log.Verbose("Delete all desktops done");
        }

        /// <summary>
        /// Completes silently on a SwitchToDesktopReply; no data from the reply is used.
        /// </summary>
        public void SwitchToDesktop(string desktopName)
        {
            ThrowIfDisposed();
            
            var request = new SwitchToDesktopRequest
            {
                DesktopName = desktopName,
            };

            var response = ExchangeMessage(request);

            if (!(response is SwitchToDesktopReply))
                throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));

            Log.Verbose("Switch to desktop done");
        }

        /// <summary>
        /// Returns the list carried in the reply as it arrives; this code does not copy or filter
        /// it.
        /// </summary>
        public List<string> GetDesktops()
        {
            ThrowIfDisposed();
            
            var request = new GetDesktopsRequest();

            var response = ExchangeMessage(request);

            if (!(response is GetDesktopsReply))
                throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));

            Log.Verbose("Get desktops done");

            return ((GetDesktopsReply)response).Desktops;
        }

        /// <summary>
        /// Returns whatever name the process reports for the active desktop.
        /// </summary>
        public string GetActiveDesktopName()
        {
            ThrowIfDisposed();
            
            var request = new GetActiveDesktopNameRequest();

            var response = ExchangeMessage(request);

            if (!(response is GetActiveDesktopNameReply))
                throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));

            Log.Verbose("Get active desktop name done");

            return ((GetActiveDesktopNameReply)response).DesktopName;
        }

        /// <summary>
        /// Asks the process which desktop the given thread id belongs to and returns the name it
        /// reports.
        /// </summary>
        public string GetDesktopName(int threadId)
        {
            ThrowIfDisposed();

            var request = new GetDesktopNameRequest
            {
                ThreadId = threadId
            };

            var response = ExchangeMessage(request);

            if (!(response is GetDesktopNameReply))
                throw new Exception(SafeFormat.Format("Unexpected reply: {0}", response));

            Log.Verbose("Get desktop name done");

            return ((GetDesktopNameReply)response).DesktopName;
        }

        /// <summary>
        /// All requests share one pipe. The write, flush and read happen under a single lock, so
        /// concurrent callers cannot interleave one request with another caller's reply.
        /// </summary>
        SessionMessage ExchangeMessage(SessionMessage request)
        {
            Log.Verbose("Sending message to dzsession: {0}", request);

            //
            // Send the request...
            //
            var data = request.ToByteArray();
            lock (m_mutex)
            {
                m_namedPipeServerStream.Write(data, 0, data.Length);
                // Flush pushes the whole request out before blocking on the reply read.
                m_namedPipeServerStream.Flush();

                //
                // ...and process the response
                //
                var response = SessionMessage.DeserializeMessage(m_namedPipeServerStream);

                Log.Verbose("Received reply from dzsession: {0}", response);

                // An error reply is logged with its detail, then turned into an exception carrying
                // only the short message. Callers see one failure path whether the process
                // reported an error or sent the wrong reply type.
                if (response is SessionErrorReply)
                {
                    var error = (SessionErrorReply)response;
                    Log.Error(SafeFormat.Format("dzsession returned error '{0}'.  Details: {1}", error.ShortMessage, error.Detail));
                    throw new Exception(error.ShortMessage);
                }
                
                return response;
            }
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed. It does not touch the
        /// pipe or send an exit request, because other managed objects may already have been
        /// finalized.
        /// </summary>
        ~DzSessionClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// Called at the start of every public operation, so use after Dispose fails with
        /// ObjectDisposedException before any pipe I/O.
        /// </summary>
        void ThrowIfDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException("DzSessionClient");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // The exit request is sent while the pipe is still open; the pipe is closed only
                // afterwards.
                if (disposing)
                {
                    // dzagent.exe -kill will attempt to terminate dzagent which
                    // will cause a call to Dispose so we better not throw an exception
                    StopDzSession();

                    if (m_namedPipeServerStream != null)
                    {
                        m_namedPipeServerStream.Dispose();
                        m_namedPipeServerStream = null;
                    }
                }

                // Set even on the finalizer path, so repeated Dispose calls do nothing.
                m_disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Never throws. An IOException means the pipe is already broken, so it returns quietly.
        /// Any other failure, including an error reply that ExchangeMessage turns into an
        /// exception, is only logged.
        /// </summary>
        void StopDzSession()
        {
            try
            {
                var request = new ExitRequest();
                SessionMessage response;
                try
                {
                    response = ExchangeMessage(request);
                }
                catch (IOException)
                {
                    // Assume that 'dzsession' has already exited - no need to report a problem however
                    Log.Verbose("Unable to stop dzsession - assume already exited");
                    return;
                }

                if (!(response is ExitReply))
                    Log.Error("Unexpected reply when stopping dzsession: {0}", response);
            }

            catch (Exception ex)
            {
                // There is nothing more for us to do
                Log.Error("Problem stopping dzsession: {0}", ex);
            }
        }
        
        /// <summary>
        /// The pipe allows one server instance, so only one client can connect under this GUID
        /// name. It is bidirectional and byte-mode, with asynchronous options and 1-byte in and out
        /// buffer sizes. The handle is inheritable, and ChangePermissions is requested as an
        /// additional access right.
        /// </summary>
        NamedPipeServerStream CreateNamedPipeServerStream()
        {
            var pipeSecurity = new PipeSecurity();

            pipeSecurity.AddAccessRule(new PipeAccessRule(SystemSid, PipeAccessRights.FullControl, AccessControlType.Allow));

            var pipeServerStream = new NamedPipeServerStream(
                m_pipeName, 
                PipeDirection.InOut, 
                1, 
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous, 1, 1,
                pipeSecurity,
                HandleInheritability.Inheritable,
                PipeAccessRights.ChangePermissions
            );

            return pipeServerStream;
        }

        /// <summary>
        /// Set to null once disposed; every operation goes through ThrowIfDisposed before touching
        /// this field.
        /// </summary>
        NamedPipeServerStream m_namedPipeServerStream;
        
        readonly int m_sessionId;
        readonly string m_pipeName;

        bool m_disposed = false; // To detect redundant calls
        /// <summary>
        /// Lock object held only by ExchangeMessage, pairing each request with its reply.
        /// </summary>
        readonly object m_mutex = new object();
    }
}
