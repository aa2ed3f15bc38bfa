/*
 * Base class for long operations that report progress through an optional callback. The step
 * counter starts at -1, so the first report gives 0, and it stops at ProgressMax.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public abstract class Task
    {
        public delegate void ProgressFunc(int progressMax, int progressValue, string progressStatus);

        private ProgressFunc m_progFunc = null;
        /// <summary>
        /// Without a callback the counter never moves.
        /// </summary>
        private int m_progressValue = -1;

        protected Task(ProgressFunc progFunc)
        {
            m_progFunc = progFunc;
        }

        protected abstract int ProgressMax { get; }
        protected abstract string ProgressStatus { get; }

        protected void ReportProgress()
        {
            ReportProgress(1, ProgressStatus);
        }

        protected void ReportProgress(string status)
        {
            ReportProgress(1, status);
        }

        protected void ReportProgress(int steps, string status)
        {
            if (m_progFunc != null)
            {
                m_progressValue += steps;
                // With ProgressMax 3, the fifth single step computes 4, clamped to 3.
                if (m_progressValue > ProgressMax)
                {
                    m_progressValue = ProgressMax;
                }
                m_progFunc(ProgressMax, m_progressValue, status);
            }
        }
    }
}
