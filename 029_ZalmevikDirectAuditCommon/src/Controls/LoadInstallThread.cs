using System;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Worker thread class to load install worker.
    /// </summary>
    public partial class InstallationList : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Async load install thread.
        /// </summary>
        private partial class LoadInstallThread : WorkerThread<InstallData, LoadInstallThread.ResultData>
        {
            /// <summary>
            /// Expose worker thread name.
            /// </summary>
            protected override string Name
            {
                get { return "Load installations thread."; }
            }

            /// <summary>
            /// Start the load install thread.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                Provider provider = (Provider)arguments[0];
                // A null provider yields no installations and the run completes normally.
                if (provider != null)
                {
                    foreach (Installation install in provider.FindInstallations())
                    {
                        // Cancellation is checked between installations, so the one in progress is
                        // always finished or skipped first.
                        if (IsCancellationPending)
                        {
                            break;
                        }

                        Log.Verbose("Found installation '{0}'", install.Location);

                        // An installation that fails to convert is logged and skipped; the rest
                        // are still reported.
                        try
                        {
                            ReportProgress(new InstallData(install));
                        }
                        catch (Exception x)
                        {
                            Log.Error("invalid installation, error={0}", x.Message);
                        }
                    }
                }

                // Records whether cancellation was requested by the time the loop ended.
                this.IsCancelled = this.IsCancellationPending;
            }

            /// <summary>
            /// The load hands on no result: the installations go out as progress.
            /// </summary>
            public class ResultData
            {
            }
        }
    }
}
