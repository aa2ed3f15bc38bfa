using System;

namespace Zalmevik.Proxy.NetIO
{
    /// <summary>
    /// None of the expected patterns showed up in the shell's output in time.
    /// </summary>
    public class ExpectTimeOutException : TimeoutException
    {
        public ExpectTimeOutException(string[] expressions, string output)
            : this(expressions, output, null)
        {
        }

        public ExpectTimeOutException(string[] expressions, string output, Exception inner)
            : base("Timed out waiting for " + string.Join(" or ", expressions), inner)
        {
            Expressions = expressions;
            Output = output;
        }

        public string[] Expressions { get; }

        /// <summary>
        /// What the shell had written when the wait ended.
        /// </summary>
        public string Output { get; }
    }

    /// <summary>
    /// The shell wrote more than the expector keeps without any expected pattern in it.
    /// </summary>
    public class ExpectOutOfMemoryException : Exception
    {
        public ExpectOutOfMemoryException(string[] expressions, string output)
            : base("Output buffer full while waiting for " + string.Join(" or ", expressions))
        {
            Expressions = expressions;
            Output = output;
        }

        public string[] Expressions { get; }

        public string Output { get; }
    }
}
