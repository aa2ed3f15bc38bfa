/*
 * Describes an expect-style low-level shell: Send writes text, and Expect waits for any of several
 * regexes and reports which one matched, plus the text before it, the match itself and the text
 * after it.
 */
namespace Zalmevik.Proxy.Server.RoboTyper
{
    using System;
    using System.Text.RegularExpressions;
    
    public interface ILowShell
    {
        void Send(String message, Boolean eat);

        IExpectReply Expect(Regex[] exprs, Boolean truncate, int readTimeout);
        IExpectReply Expect(Regex[] exprs, Boolean truncate, int readTimeout, int overallTimeout);

        void Close();
    }

    public interface IExpectReply
    {
        int MatchedExpression { get; }
        String Before { get; }
        String After { get; }
        String Match { get; }
    }
}
