using System;
using System.Text.RegularExpressions;
using Zalmevik.Server.Interface;
using Zalmevik.Proxy.NetIO;
using Jint;

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// Outcome of a login script step; Message defaults to empty rather than null so callers can
    /// read it without a null check.
    /// </summary>
    public class RTResult
    {
        public bool Success;
        public bool UseProxyAccount;
        public string Message = "";
    }

    // Ah, if only RoboTyper were an interface we could implement
    public class RoboTyperWrapper
    {
        /// <summary>
        /// Wraps one SSH session and its expector so login scripts run under Jint can type into the
        /// terminal and wait on its output.
        /// </summary>
        internal RoboTyperWrapper(SlaveSession session, Expector2 expect)
        {
            m_session = session;
            m_expect = expect;
        }
        
        [JintCallable]
        public void Send(string message, bool eatit)
        {
            // Characters outside ASCII become '?' here, so the bytes sent can differ from the text
            // later matched against the echo.
            byte [] data = System.Text.Encoding.ASCII.GetBytes(message);
            m_session.Send(data);
            if (eatit)
            {
                // Escape characters that Regex.Escape does not appropriately escape.
                // Any sequence that looks like an escape sequence should be escaped.  In particular we worry
                // about the trailing \r.  When starting with an SSH batch file an initial character sequence
                // \s*\u0008 is added.
                // We just add a backslash inside any sequence that matches
                // ('$' | '^' | '{' | '[' | '(' | '|' | ')' | '*' | '+' | '?' | '\\' | ']' | '}')
                int skipbegin=0;
                int next;
                // Each hit gets a backslash inserted in front, so the search resumes two places
                // on, past the character and its new backslash; "a(b" becomes "a\(b" and the scan
                // restarts after "(".
                while((next = message.IndexOfAny(ESCAPE_SPECIAL_CHARS,skipbegin)) > -1)
                {
                    // '.' is not in the set, so a dot in the message still matches any single
                    // character in the echo.
                    message = message.Insert(next,"\\");
                    skipbegin = next+2;
                    if (skipbegin >= message.Length)
                        break;
                }

                // Also escape '\r' to match anything that was typed
                message = message.Replace("\r","\\s*\\u0008*\\r");
         
                // We do this to eat up the prompt.  Robotyper usually does this.
                m_expect.Expect(new Regex[] {new Regex(message)}, false, EXPECT_TIMEOUT);
            }
        }

        [JintCallable]
        private RTExpectReply Expect(string[] exprs, bool truncate, int readTimeout, int overallTimeout)
        {
            // Each string is compiled as a regular expression, so an invalid pattern throws here
            // before any waiting starts.
            Regex[] regExprs = Array.ConvertAll(exprs, s => new Regex(s));
            int which = m_expect.Expect(regExprs, truncate, readTimeout, overallTimeout);
            return new RTExpectReply
            {
                Before = m_expect.Before,
                After = m_expect.After,
                Match = m_expect.Match,
                MatchedExpression = which
            };
        }
        
        [JintCallable]
        public RTExpectReply Expect(string[] exprs, int readTimeout)
        {
            // An overall timeout of 0 is passed through to the expector as the "no overall limit"
            // call shape.
            return ExpectWithOverallTimeout(exprs, readTimeout, 0);
        } 

        [JintCallable]
        public RTExpectReply ExpectWithOverallTimeout(string[] exprs, int readTimeout, int overallTimeout)
        {
            return Expect(exprs, false, readTimeout, overallTimeout);
        }

        [JintCallable]
        public void Close()
        {
            m_session.Close();
        }

        private SlaveSession m_session;
        private Expector2 m_expect;
        private const int EXPECT_TIMEOUT = 10000;  // 10 seconds
        private static readonly char[] ESCAPE_SPECIAL_CHARS = 
            {'$', '^', '{', '[', '(', '|', ')', '*', '+', '?', ']', '}', '\\'};
    }
}
