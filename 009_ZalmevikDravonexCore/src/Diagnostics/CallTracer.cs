using System;
using System.Diagnostics;
using System.Text;

namespace Zalmevik.Dravonex.Core.Diagnostics
{
    /// <summary>
    /// A simple call tracer
    /// </summary>
    public static class CallTracer
    {
        // default low impact call trace for debugging
        [Conditional("NOTYET")]
        public static void TraceCall()
        {
            // Offset 2 skips this overload and the private worker, so frame 0 is the code that
            // called TraceCall.
            TraceCall(0, 2, null);
        }

        // call trace with depth
        [Conditional("NOTYET")]
        public static void TraceCall(int depth)
        {
            TraceCall(depth, 2, null);
        }

        // call trace with depth and a log name
        [Conditional("NOTYET")]
        public static void TraceCall(int depth, string logName)
        {
            TraceCall(depth, 2, logName);
        }

        // call trace with a log name (will use the default depth at 1)
        [Conditional("NOTYET")]
        public static void TraceCall(string logName)
        {
            TraceCall(1, 2, logName);
        }

        /// <summary>
        /// Calls to a Conditional method are compiled out unless NOTYET is defined where the call
        /// is made, so nothing here runs in normal builds.
        /// </summary>
        [Conditional("NOTYET")]
        private static void TraceCall(int depth, int offset, string logName)
        {
            StackFrame[] stackFrames = new StackTrace(offset, true).GetFrames();
            if (stackFrames == null || stackFrames.Length < 1)
            {
                return;
            }

            string file = FileName(stackFrames, 0);

            // Keep counter for this frame and its package so we can see who uses a class the most given
            // a package count.
            string metricKey = file + '/' + stackFrames[0].GetMethod().Name;
            // Every call is counted under "file/method", even when no log name is given; frames
            // without symbol info use "[sysCall]" as the file.
            Instrument.Count("CallTrace", metricKey);

            if (!string.IsNullOrEmpty(logName))
            {
                StringBuilder buffer = new StringBuilder();
                buffer.AppendLine(string.Format("Call Trace: ", string.Empty));
                // depth counts extra frames above the caller: depth 0 logs one frame, depth 2 logs
                // three, capped at the frames available.
                for (int i = 0; i < Math.Min(depth + 1, stackFrames.Length); i++)
                {
                    file = FileName(stackFrames, i);
                    buffer.AppendLine(string.Format("    at " + stackFrames[i].GetMethod() + " in " + file + ":" + stackFrames[i].GetFileLineNumber(), string.Empty));
                }
                ILogger logger = CoreLogger.GetLogger(logName);
                logger.DebugFormat(buffer.ToString());
            }
        }

        private static string FileName(StackFrame[] stackFrames, int index)
        {
            // use 'if' instead of ?: to keep the debugger from trying to stop on exceptions
            string name = stackFrames[index].GetFileName();
            if (name == null)
            {
                // GetFileName returns null when no debug symbols are available for the frame.
                return "[sysCall]";
            }
            return name;
        }
    }
}
