using System;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Server.Common;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.SSHJump
{
    /// <summary>
    /// The cloud's command execution on a host over SSH: OpenExecuter signs in and keeps the
    /// SshExec under the connection id among the sessions, Execute runs a command on it, Close
    /// signs out and drops it.
    /// </summary>
    public class SshExecRpcService : CloudOnlyRpcController, ISshExecute
    {
        public void OpenExecuter(JumpSessionDescription desc, string connid)
        {
            var exec = new SshExec(desc.Host, desc.Port == 0 ? 22 : desc.Port, desc.UserName, desc.Password);
            if (!Service.TryAddSession(connid, exec))
            {
                exec.Dispose();
                throw new ArgumentException(string.Format("Connection {0} is already open", connid), "connid");
            }
        }

        public SshExecResult Execute(string command, string connid)
        {
            return SessionManager.GetSession<SshExec>(connid).Execute(command);
        }

        public void Close(string connid)
        {
            var exec = SessionManager.GetSession<SshExec>(connid);
            Service.TryRemoveSession(connid);
            exec.Dispose();
        }
    }
}
