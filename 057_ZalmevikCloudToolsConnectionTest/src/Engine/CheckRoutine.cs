using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Tools.ConnectionTest
{
    /// <summary>
    /// Base of the routines: Run calls Check and turns an escaped exception into Issues.
    /// </summary>
    public abstract class CheckRoutine : ICheckRoutine
    {
        public abstract string Name { get; }
        public CheckRoutineResult ResultState { get; protected set; }
        public string Result { get; protected set; }
        public event EventHandler<CheckProgressEventArgs> ProgressReported;

        public void Run()
        {
            try
            {
                Check();
            }
            catch (Exception e)
            {
                Report(null, e.Message, ProgressLevel.Error, e);
                ResultState = CheckRoutineResult.Issues;
                Result = e.Message;
            }
        }

        protected abstract void Check();

        protected void Report(string id, string message, ProgressLevel level = ProgressLevel.Info, params Exception[] exceptions)
        {
            ProgressReported?.Invoke(this, new CheckProgressEventArgs(this, id, message, level, exceptions));
        }
    }
}
