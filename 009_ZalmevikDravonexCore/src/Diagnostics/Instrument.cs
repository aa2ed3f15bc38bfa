using System;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;

namespace Zalmevik.Dravonex.Core.Diagnostics
{
    /// <summary>
    /// Provides instrumentation for time-spanning and counter metrics.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class Instrument
    {
        /// <summary>
        /// Measures the time taken by an action.
        /// </summary>
        /// <param name="name1">Logical timer collection name, typically a high level operation.</param>
        /// <param name="name2">Specific timer name.</param>
        /// <param name="action">Action block for measurement.</param>
        public static void Time(string name1, string name2, Action action)
        {
            // Timers and counters are looked up by the same collection and entry names; Time uses
            // Get's default style, while Count asks for Lint.Style.Counter. The action is handed
            // to Drop rather than run here, so timing and exceptions are Drop's concern.
            // DebuggerStepThrough makes the debugger step over these wrappers.
            LintBall.Build(name1).Get(name2).Drop(action);
        }

        /// <summary>
        /// Measures the time taken by a function and returns its result.
        /// </summary>
        /// <param name="name1">Logical timer collection name, typically a high level operation.</param>
        /// <param name="name2">Specific timer name.</param>
        /// <param name="action">Function block for measurement.</param>
        public static T Time<T>(string name1, string name2, Func<T> action)
        {
            // Same lookup as the void overload; the caller receives whatever Drop returns for the
            // function.
            return LintBall.Build(name1).Get(name2).Drop(action);
        }

        /// <summary>
        /// Counts the number of times an action occurs.
        /// </summary>
        /// <param name="name1">Logical counter collection name, typically a high level operation.</param>
        /// <param name="name2">Specific counter name.</param>
        public static void Count(string name1, string name2)
        {
            // Ignore the "Lint" naming
            LintBall.Build(name1).Get(name2, Lint.Style.Counter).Deposit();
        }

        /// <summary>
        /// Counts the number of times an action occurs.
        /// </summary>
        /// <param name="name1">Logical counter collection name, typically a high level operation.</param>
        /// <param name="name2">Specific counter name.</param>
        /// <param name="count">Number of occurrences to add.</param>
        public static void Count(string name1, string name2, int count)
        {
            // Ignore the "Lint" naming
            LintBall.Build(name1).Get(name2, Lint.Style.Counter).Deposit(count);
        }
    }
}
