using System;
using log4net;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    /// <summary>
    /// Per-thread log properties shared by the appenders: the transaction id ("TxId") that ties
    /// the log lines of one call together across processes.
    /// </summary>
    public static class CommonAppenderHelper
    {
        public const string TX_ID = "TxId";

        /// <summary>
        /// Starts the thread's log context with a new transaction id.
        /// </summary>
        public static void InitThreadInfo()
        {
            InitThreadInfo(Guid.NewGuid().ToString("N").Substring(0, 12));
        }

        /// <summary>
        /// Starts the thread's log context with the caller's transaction id.
        /// </summary>
        public static void InitThreadInfo(string txId)
        {
            ThreadContext.Properties.Clear();
            SetTxId(txId);
        }

        public static void SetTxId(string txId)
        {
            ThreadContext.Properties[TX_ID] = txId;
        }

        public static string GetTxId()
        {
            return ThreadContext.Properties[TX_ID] as string;
        }
    }
}
