using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Used to gather handle on the client
    /// </summary>
    public class ClientContext
    {
        /// <summary>
        /// Get/set AccessToken of the client doing that the PIPE opened access with
        /// </summary>
        public AccessToken AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// Get/set client PID
        /// </summary>
        public int ProcessId
        {
            get;
            set;
        }

        /// <summary>
        /// Get/set client thread ID
        /// </summary>
        public int ThreadId
        {
            get;
            set;
        }

        /// <summary>
        /// Get/set the session ID of the client doing the PIPE open action
        /// </summary>
        public int SessionId
        {
            get;
            set;
        }

        /// <summary>
        /// For tracing
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(AccessToken.LogonId={0}, ProcessId={1}, ThreadId={2}, SessionId={3})",
                AccessToken == null ? "<none>" : AccessToken.LogonId.ToString(), ProcessId, ThreadId, SessionId);
        }
    }
}
