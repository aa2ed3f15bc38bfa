using System;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Abbreviation of this interface is based on Apache's log4net, which has become a de-factor logging framework on .Net platform.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Verbose and useful output for diagnosing problems.
        /// </summary>
        /// <param name="log">contains format control like {0}, {1}</param>
        /// <param name="args">format arguments for log parameter</param>
        void DebugFormat(string log, params Object[] args);

        /// <summary>
        /// Not-fatal problems, which are very likely to cause an issue.
        /// </summary>
        /// <param name="log">contains format control like {0}, {1}</param>
        /// <param name="args">format arguments for log parameter</param>
        void WarnFormat(string log, params Object[] args);

        /// <summary>
        /// Error message, which would not cause application to abort.
        /// </summary>
        /// <param name="log">contains format control like {0}, {1}</param>
        /// <param name="args">format arguments for log parameter</param>
        void ErrorFormat(string log, params Object[] args);

        /// <summary>
        /// Uber Verbose and useful for diagnosing very rare problems affecting production system.
        /// </summary>
        /// <param name="log">contains format control like {0}, {1}</param>
        /// <param name="args">format arguments for log parameter</param>
        void UberVerboseFormat(string log, params Object[] args);
    }
}
