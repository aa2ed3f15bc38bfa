using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Partial class to host async load server thread.
    /// </summary>
    public partial class ServerList
    {
        /// <summary>
        /// Async load local sql server thread.
        /// </summary>
        private partial class InitializeThread : WorkerThread<InitializeThread.ProgressData, InitializeThread.ResultData>
        {
            /// <summary> The servers come as progress; the thread has no result of its own. </summary>
            internal struct ResultData { }

            /// <summary>
            /// Expose worker thread name.
            /// </summary>
            protected override string Name
            {
                get { return "Initialize local sql server thread"; }
            }

            /// <summary>
            /// Load local instance and report progress.
            /// </summary>
            /// <param name="arguments">User defined argument.</param>
            protected override void Run(object[] arguments)
            {
                // The provider must be non-null; its forest is used to resolve every server name.
                Provider provider = (Provider)arguments[0];

                // Each server is reported as soon as its FQDN is resolved, so the list fills while
                // the loop runs.
                foreach (string serverName in ServerInstance.GetLocalServers())
                {
                    // The FQDN becomes the case-insensitive lookup key for the default server.
                    string serverFdqn = ServerInstance.GetFqdnServerName(provider.Forest, serverName);
                    this.ReportProgress(new InitializeThread.ProgressData(serverName, serverFdqn));
                }
            }

            /// <summary>
            /// Structure to hold server instance load progress data.
            /// </summary>
            public struct ProgressData
            {
                /// <summary>
                /// Name as returned by the local server search; this is what the list shows.
                /// </summary>
                public string Server; 
                /// <summary>
                /// Resolved full name, used only as the map key.
                /// </summary>
                public string ServerFdqn;

                public ProgressData(string server, string serverFdqn)
                {
                    Server = server;
                    ServerFdqn = serverFdqn;
                }
            }
        }
    }
}
