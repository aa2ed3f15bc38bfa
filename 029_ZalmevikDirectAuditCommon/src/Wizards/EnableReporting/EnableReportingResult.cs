namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    /// <summary>
    /// Outcome of enabling reporting: target server and database, any error text, and the scripts
    /// written in script mode.
    /// </summary>
    public struct EnableReportingResult
    {
        public string Server { get; set; }
        public string Database { get; set; }
        /// <summary>
        /// Text describing what failed during enabling reporting, if anything.
        /// </summary>
        public string ErrorMessages { get; set; }

        /// <summary>
        /// If user choose to generate setupreport script the value will be set to true and not to prompt for credentials
        /// </summary>
        public bool IsGenerateScript { get; set; }

        /// <summary>
        /// DA2 databse script, we normally need to run this script to:
        /// 1) grant privilege to this account
        /// 2) configure authentication mode
        /// </summary>
        public string SetupServerScriptFile { get; set; }

        /// <summary>
        /// Reporting databse script, we normally need to run this script to:
        /// 1) create reporting database
        /// 2) grant privilege
        /// 3) restart server
        /// </summary>
        public string SetupDatabaseScriptFile { get; set; }
    }
}
