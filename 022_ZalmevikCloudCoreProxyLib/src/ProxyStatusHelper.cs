using System;
namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Process-wide static status holding the outcome of the last reported data sync.
    /// </summary>
    public class ProxyStatusHelper
    {
        /// <summary>
        /// Flag that shows if the latest data sync is successful.
        /// </summary>
        public static bool IsOverallSuccessful
        {
            get; private set;
        }

        /// <summary>
        /// UTC ticks of the last report, whether success or failure.
        /// </summary>
        public static long LastTimestamp
        {
            get; private set;
        }

        public static Exception LastException
        {
            get; private set;
        }

        public static string LastFailureMessage
        {
            get; private set;
        }


        /// <summary>
        /// Report data sync failure status.
        /// </summary>
        public static void ReportException(string description, Exception exception)
        {
            // The properties are set one by one without a lock, so a concurrent reader may see a
            // mix of old and new values.
            LastTimestamp = DateTime.UtcNow.Ticks;
            IsOverallSuccessful = false;
            LastException = exception;
            LastFailureMessage = description;
        }

        /// <summary>
        /// Report data sync failure status.
        /// </summary>
        public static void ReportException(string description)
        {
            ReportException(description, null);
        }

        /// <summary>
        /// Reset the overall sync status flag.
        /// </summary>
        public static void ReportSuccess()
        {
            LastTimestamp = DateTime.UtcNow.Ticks;
            IsOverallSuccessful = true;
            LastException = null;
            LastFailureMessage = null;
        }
    };
}
