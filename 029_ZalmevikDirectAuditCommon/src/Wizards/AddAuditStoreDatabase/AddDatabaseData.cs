using System.Diagnostics.CodeAnalysis;


namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
    /// <summary>
    /// Audit Store add database parameters.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AddDatabaseData
    {
        /// <summary>
        /// The audit store ID to contain the database.
        /// </summary>
        public int AuditStoreId { get; set; }

        /// <summary>
        /// A value indicating whether the database should be set to active or not.
        /// </summary>
        public bool SetActive { get; set; }

        /// <summary>
        /// The name of the database.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name of the database server.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// The name of the database.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Additional connection parameters.
        /// </summary>
        public string AdditionalConnectionParameters { get; set; }

        /// <summary>
        /// Atrtach a new database.
        /// </summary>
        public bool IsAttach { get; set; }

        /// <summary>
        /// Generate a script.
        /// </summary>
        public bool IsGenerateScript { get; set; }

        /// <summary>
        /// The DA database username.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password associated with the username.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Script location.
        /// </summary>
        public string ScriptLocation { get; set; }

        /// <summary>
        /// The setup username/password for auto self generating.
        /// </summary>
        public string SetupUserName { get; set; }

        /// <summary>
        /// The execution context for database script.
        /// </summary>
        public string CustomExecuteAs { get; set; }

        /// <summary>
        /// Whether the sql server is aws rds.
        /// </summary>
        public bool IsAwsRdsSqlServer { get; set; }

        /// <summary>
        /// Whether to enable integrity check.
        /// </summary>
        public bool? IntegrityCheckEnabled { get; set; }
    }
}
