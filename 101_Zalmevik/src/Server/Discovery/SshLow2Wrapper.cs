/*
 * Exposes an SshLow2 session through a small send, expect and close surface, turning the caller's
 * pattern strings into Regex objects before each expect.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Zalmevik.Proxy.Server.RoboTyper;
using Zalmevik.Server.netio.ssh;

namespace Zalmevik.Server.Discovery
{
    public class SshLow2Wrapper
    {
        private readonly ILowShell m_sshLow;
        public SshLow2Wrapper(string host, string user, string password, int port, Action<string> trace)
        {
            m_sshLow = new SshLow2(host, user, password, port, trace);
        }


        public void Send(string data, bool eat)
        {
            m_sshLow.Send(data, eat);
        }

        public IExpectReply Expect(string[] exprs, int readTimeout)
        {
            // Same as ExpectWithOverallTimeout with overallTimeout fixed at 0.
            return ExpectWithOverallTimeout(exprs, readTimeout, 0);
        }

        public IExpectReply ExpectWithOverallTimeout(string[] exprs, int readTimeout, int overallTimeout)
        {
            // Each string is compiled as a regular expression, so callers must escape
            // metacharacters to match literal text, and an invalid pattern throws here.
            var regexps = exprs.Select(s => new Regex(s)).ToArray();
            return m_sshLow.Expect(regexps, false, readTimeout, overallTimeout);
        }
        public void Close()
        {
            m_sshLow.Close();
        }
    }
}
