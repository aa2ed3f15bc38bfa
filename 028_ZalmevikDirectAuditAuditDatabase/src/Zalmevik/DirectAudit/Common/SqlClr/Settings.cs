using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Database connection settings for both service broker handler that runs outside of SQL Server process, and stored
    /// procedures that run inside the data base
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// One shared instance lives in SqlHelper.Settings. Every created command copies
        /// CommandTimeout from it, which stays 0, meaning no time limit, until set.
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// Delegate for tracing
        /// </summary>
        public Action<string> TraceHandler { get; set; }

        /// <summary>
        /// The value of SqlCommand.CommandTimeout.  
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Determines whether the execution timing time is required in trace log for all the executed commands.
        /// </summary>
        public bool ReportTimes { get; set; }
    }
}
