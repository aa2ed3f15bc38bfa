/*
 * Debug-only assertion helpers. The formatted overload logs a failed condition and its stack trace
 * to the ASSERT logger, then breaks into an attached debugger or asks to launch one. A nested
 * trace listener forwards failures to an optional wrapped DefaultTraceListener. It turns the
 * assert dialog off when there is no wrapped listener or when a debugger is attached.
 */
using System;
using System.Diagnostics;

namespace Zalmevik.Dravonex.Core
{
    public static class Assertion
    {
        /// <summary>
        /// Calls to these overloads are compiled out unless DEBUG is defined at the call site, so
        /// their arguments are not evaluated either.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, String message)
        {
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, String messageFormat, params object[] args)
        {
            if (!condition)
            {
                // An explicitly null args array falls back to logging the message format on its
                // own.
                if (args != null)
                    CoreLogger.GetLogger("ASSERT").ErrorFormat(messageFormat, args);
                else
                    CoreLogger.GetLogger("ASSERT").ErrorFormat(messageFormat);
                
                // Passing true asks for file and line details where symbols are available.
                var stackTrace = new StackTrace(true);

                CoreLogger.GetLogger("ASSERT").ErrorFormat("Stack: {0}", stackTrace.ToString());
                if (Debugger.IsAttached)
                    Debugger.Break();
                else
                    Debugger.Launch();
            }
        }

        public class AssertionTraceListener : DefaultTraceListener
        {
            private DefaultTraceListener m_proxyObject;

            public AssertionTraceListener() : this(null)
            {
            }

            public AssertionTraceListener(DefaultTraceListener proxy)
            {
                // If there is an active debugger we disable UI as the display dialog would 
                // hang in the debugger, not be noticed by the developer and 
                // eventually eat up all the system's memory.
                m_proxyObject = proxy;
                if (m_proxyObject != null)
                {
                    // The dialog stays on only if the wrapped listener had it on and no debugger
                    // is attached; the value is copied back so both listeners agree.
                    AssertUiEnabled = m_proxyObject.AssertUiEnabled && !Debugger.IsAttached;
                    m_proxyObject.AssertUiEnabled = AssertUiEnabled;
                }
                else
                    AssertUiEnabled = false;
            }

            public override void Fail(string message, string detailMessage)
            {
                if (m_proxyObject != null)
                    m_proxyObject.Fail(message, detailMessage);
                else
                    base.Fail(message, detailMessage);
            }
        }
    }

}
