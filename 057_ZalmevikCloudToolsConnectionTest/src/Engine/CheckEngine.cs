using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Tools.ConnectionTest
{
    /// <summary>
    /// Severity of one progress message. Higher values are worse, so the higher of two levels wins.
    /// </summary>
    public enum ProgressLevel
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    /// <summary>
    /// Outcome of one check routine.
    /// </summary>
    public enum CheckRoutineResult
    {
        Success,
        Issues,
        Skipped
    }

    /// <summary>
    /// One check. Run reports progress through ProgressReported and leaves ResultState and Result set.
    /// </summary>
    public interface ICheckRoutine
    {
        string Name { get; }
        CheckRoutineResult ResultState { get; }
        string Result { get; }
        event EventHandler<CheckProgressEventArgs> ProgressReported;
        void Run();
    }

    public interface ICheckController
    {
        event EventHandler<CheckRoutineEventArgs> CheckRoutineStarted;
        event EventHandler<CheckRoutineEventArgs> CheckRoutineFinished;
        event EventHandler<CheckProgressEventArgs> CheckRoutineProgressReported;
        event EventHandler<CheckFinishedEventArgs> Finished;
        void Run();
    }

    public interface IView
    {
        void SetController(ICheckController controller);
        void Run();
    }

    public class CheckRoutineEventArgs : EventArgs
    {
        public CheckRoutineEventArgs(ICheckRoutine routine)
        {
            Routine = routine;
        }

        public ICheckRoutine Routine { get; private set; }
    }

    public class CheckProgressEventArgs : CheckRoutineEventArgs
    {
        public CheckProgressEventArgs(ICheckRoutine routine, string id, string message, ProgressLevel level, IEnumerable<Exception> exceptions)
            : base(routine)
        {
            Id = id;
            Message = message;
            Level = level;
            Exceptions = exceptions;
        }

        public string Id { get; private set; }
        public string Message { get; private set; }
        public ProgressLevel Level { get; private set; }
        public IEnumerable<Exception> Exceptions { get; private set; }
    }

    public class CheckFinishedEventArgs : EventArgs
    {
        public enum FinishedStatus
        {
            Success,
            Warning,
            Fail,
            CANCEL
        }

        public CheckFinishedEventArgs(FinishedStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public FinishedStatus Status { get; private set; }
        public string Message { get; private set; }
    }
}
