/*
 * Exposes cloud-called RPC methods that drive an SSH shell session keyed by a connection id.
 * RTConnect builds the session and registers it under the caller's id, then RTExpect, RTSend and
 * RTClose fetch it by that id, so RTConnect must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Proxy.Server.RoboTyper;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.RoboTyper
{
    public class RtRpcService: CloudOnlyRpcController, IRoboTyperCloudToProxy
    {
        public string RTConnect(string connId, JumpSessionDescription desc)
        {
            var ssh = new Server.netio.ssh.SshLow2(desc, DebugMessageProc, slave =>
                {
                    var ret = new Dictionary<string, string>();
                    // Signed data is added only when protocol options exist and enable it, since a
                    // missing option reads as false.
                    if (desc.ProtocolOptions != null && desc.ProtocolOptions.Get("DaSignatureEnabled", false))
                    {
                        // For example, user "bob", local port 2222 and host "db1" give
                        // "bob:2222:db1:" followed by the current Unix seconds.
                        var data = $"{desc.UserName}:{slave.LocalPort}:{desc.Host}:{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                        // The cloud call replaces the plain string with its signed form before it
                        // is stored.
                        ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel => { data = channel.SignData(data);});
                        ret.Add("zalmevik_cip_da_data", data);
                    }

                    return ret;
                }
            );
            Service.TryAddSession(connId, ssh);
            return connId;
        }

        void DebugMessageProc(string s)
        {
            Logger.Debug(s);
        }

        public RTExpectReply RTExpect(string connId, string[] exprs, bool truncate, int readTimeout)
        {
            // Passes an overall timeout of 0.
            return RTExpect(connId, exprs, truncate, readTimeout, 0);
        }


        public RTExpectReply RTExpect(string connId, string[] exprs, bool truncate, int readTimeout, int overallTimeout)
        {
            var sh = Server.Common.SessionManager.GetSession<ILowShell>(connId);
            // Each expression is compiled as a regex, so an invalid pattern throws before anything
            // is read.
            var matches = exprs.Select(s => new Regex(s)).ToArray();
            var er = sh.Expect(matches, truncate, readTimeout, overallTimeout);
            return new RTExpectReply { Before = er.Before, After = er.After, Match = er.Match, MatchedExpression = er.MatchedExpression };
        }

        public void RTSend(string connId, string data, bool eat)
        {
            Server.Common.SessionManager.GetSession<ILowShell>(connId).Send(data, eat);
        }

        public void RTClose(string connId)
        {
            Server.Common.SessionManager.GetSession<ILowShell>(connId).Close();
            Service.TryRemoveSession(connId);
        }
    }
}
