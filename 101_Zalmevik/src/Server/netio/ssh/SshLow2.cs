/*
 * Drives an SSH terminal shell for scripted interaction. The constructor starts a SlaveSession
 * with this object as its remote client and opens a terminal shell with optional environment
 * variables. It then wires an Expector2 that reads from an AsyncStream, plus a RoboTyperWrapper
 * for sending input. Output the session pushes through SendDataToClient is written into that
 * stream, where Expect matches regular expressions against it. The other client notifications are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Zalmevik.Proxy.NetIO;
using Zalmevik.Proxy.Server.RoboTyper;
using Zalmevik.Proxy.Server.RoboTyper.Ssh;
using Zalmevik.Util;

using Zalmevik.Server.Audit;
using Zalmevik.Server.SSH;
using Zalmevik.Server.Common;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.netio.ssh
{
    public class SshLow2 : ILowShell, IRemoteClient
    {
        private Expector2 m_expector = null;

        private SlaveSession m_session = null;

        private AsyncStream m_asyncStream = null;

        RoboTyperWrapper m_robotyper = null;

        /// <summary>
        /// Convenience form that builds a user/password jump description from the plain arguments.
        /// </summary>
        public SshLow2(string host, string user, string password, int port, Action<string> trace)
            : this(new JumpSessionDescription { Host = host, Port = port, UserName = user, Password = password, AuthMethod = AuthMethod.UserPassword }, trace, null)
        {
        }

        public SshLow2(JumpSessionDescription desc, Action<string> trace, Func<SlaveSession, Dictionary<string, string>> envVarFunc = null)
        {
            // A zero height or width becomes 800 or 600; this changes the caller's description
            // object.
            if (desc.Height == 0)
                desc.Height = 800;
            if (desc.Width == 0)
                desc.Width = 600;
            // Created before the session starts, because the session delivers its output through
            // SendDataToClient, which writes to this stream.
            m_asyncStream = new AsyncStream();

            m_session = new SlaveSession(this, null, "SshLow2", desc, false, 32768, SshConnectionInstance.DefaultAuthTimeout);
            m_session.Start();
            // The callback receives the already started session; without a callback the shell
            // starts with null environment variables.
            Dictionary<string, string> envVars = (envVarFunc!=null) ? envVarFunc(m_session):null;
            m_session.StartTermShell(envVars);
            m_expector = new Expector2(m_asyncStream, trace);
            m_robotyper = new RoboTyperWrapper(m_session, m_expector);
        }

        public RoboTyperWrapper RoboTyper()
        {
            return m_robotyper;
        }

        public void Send(string message, bool eatit)
        {
            m_robotyper.Send(message, eatit);
        }

        public IExpectReply Expect(Regex[] exprs, bool truncate, int readTimeout)
        {
            // Uses 0 as the overall timeout.
            return Expect(exprs, truncate, readTimeout, 0);
        }

        public IExpectReply Expect(Regex[] exprs, bool truncate, int readTimeout, int overallTimeout)
        {
            int rc = m_expector.Expect(exprs, truncate, readTimeout, overallTimeout);
            // Wraps the expector's return code together with the expector so the reply can be
            // inspected.
            return new SshExpectReply(m_expector, rc);
        }

        /// <summary>
        /// Closes the session before the stream, then drops the stream reference.
        /// </summary>
        public void Close()
        {
            m_session.Close();
            m_asyncStream.Close();
            m_asyncStream = null;
        }

        public void SendDataToClient(byte[] data)
        {
            // Null data is ignored.
            if (data != null)
                m_asyncStream.Write(data, 0, data.Length);
        }

        public void SendExitStatusToClient(int exitStatus)
        {
        }

        public void SendEofToClient()
        {
        }

        public void SendChannelCloseToClient()
        {
        }

        public void AnnounceClose()
        {
        }

        public void AnnounceDisconnect()
        {
        }
    }
}
