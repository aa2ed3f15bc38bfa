using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Zalmevik.Cloud.Tools.ConnectionTest
{
    /// <summary>
    /// Runs the routines one after another on the calling thread and raises the events the view
    /// listens to. Any routine with issues fails the run; a skipped routine makes it a warning.
    /// </summary>
    public class CheckController : ICheckController
    {
        private readonly IList<ICheckRoutine> m_routines;

        public event EventHandler<CheckRoutineEventArgs> CheckRoutineStarted;
        public event EventHandler<CheckRoutineEventArgs> CheckRoutineFinished;
        public event EventHandler<CheckProgressEventArgs> CheckRoutineProgressReported;
        public event EventHandler<CheckFinishedEventArgs> Finished;

        /// <summary>
        /// The cloud service address comes from the CloudUrl application setting.
        /// </summary>
        public CheckController()
            : this(new Uri(ConfigurationManager.AppSettings["CloudUrl"]))
        {
        }

        public CheckController(Uri cloudUrl)
            : this(new ICheckRoutine[] { new DnsCheckRoutine(cloudUrl), new ProxyCheckRoutine(cloudUrl), new HttpsCheckRoutine(cloudUrl) })
        {
        }

        public CheckController(IList<ICheckRoutine> routines)
        {
            m_routines = routines;
        }

        public void Run()
        {
            foreach (var routine in m_routines)
            {
                EventHandler<CheckProgressEventArgs> forward = (s, a) => CheckRoutineProgressReported?.Invoke(this, a);
                routine.ProgressReported += forward;
                CheckRoutineStarted?.Invoke(this, new CheckRoutineEventArgs(routine));
                routine.Run();
                routine.ProgressReported -= forward;
                CheckRoutineFinished?.Invoke(this, new CheckRoutineEventArgs(routine));
            }

            var failed = m_routines.Where(r => r.ResultState == CheckRoutineResult.Issues).ToList();
            CheckFinishedEventArgs.FinishedStatus status;
            string message = null;
            if (failed.Count > 0)
            {
                status = CheckFinishedEventArgs.FinishedStatus.Fail;
                message = string.Join(Environment.NewLine, failed.Select(r => r.Name + ": " + r.Result));
            }
            else if (m_routines.Any(r => r.ResultState == CheckRoutineResult.Skipped))
            {
                status = CheckFinishedEventArgs.FinishedStatus.Warning;
            }
            else
            {
                status = CheckFinishedEventArgs.FinishedStatus.Success;
            }

            Finished?.Invoke(this, new CheckFinishedEventArgs(status, message));
        }
    }
}
