using System;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Wizards.AddManagementDatabase
{
    /// <summary>
    /// Data used to add a database
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AddDatabaseData
    {
        /// <summary>
        /// Gets/sets the database name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets the server name
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets/sets the database name
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets/sets the additional connection parameters
        /// </summary>
        public string AdditionalConnectionParameters { get; set; }

        /// <summary>
        /// Gets/sets the AD site definitions for this management database.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ADSites { get; set; }

        /// <summary>
        /// Gets/sets the subnets
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Subnets { get; set; }

        /// <summary>
        /// Return whether generate a script to create Database or create 
        /// Database in Audit Store
        /// </summary>
        public bool IsGenerateScript { get; set; }

        /// <summary>
        /// Gets/sets the user name. This is only valid if IsGenerateScript return false.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets/sets the password. This is only valid if IsGenerateScript return false.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets/sets the script location. This is only valid if IsGenerateScript return true.
        /// </summary>
        public string ScriptLocation { get; set; }

        /// <summary>
        /// Optional custom execute grantee when Audit Server database is generated.
        /// </summary>
        public string CustomExecuteAs { get; set; }
    }

    /// <summary>
    /// Management Database data
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct DatabaseData
    {
        /// <summary>
        /// The database id
        /// </summary>
        private int m_id;

        /// <summary>
        /// The database guid
        /// </summary>
        private Guid m_guid;

        /// <summary>
        /// The database name
        /// </summary>
        private string m_name;

        /// <summary>
        /// The server name
        /// </summary>
        private string m_server;

        /// <summary>
        /// The database name
        /// </summary>
        private string m_database;

        /// <summary>
        /// The additional connection parameters
        /// </summary>
        private string m_additionalConnectionParameters;

        /// <summary>
        /// The database machine name
        /// </summary>
        private string m_machine;

        /// <summary>
        /// The database status
        /// </summary>
        private DatabaseStatus m_status;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="database">The database to use to initialize this object. Cannot be null.</param>
        public DatabaseData(ManagementDatabase database)
        {
            // Checked explicitly, because a struct constructor cannot otherwise stop a null source
            // from failing on the first member access.
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            // Every value is copied at construction, so later changes to the ManagementDatabase
            // object are not reflected here.
            m_id = database.Id;
            m_guid = database.Guid;
            m_name = database.Name;
            m_server = database.ServerName;
            m_database = database.DatabaseName;
            m_additionalConnectionParameters = database.AdditionalConnectionParameters;
            m_machine = database.MachineName;
            m_status = database.Status;
        }

        /// <summary>
        /// Gets the guid
        /// </summary>
        public Guid Guid
        {
            get { return m_guid; }
        }

        /// <summary>
        /// Gets the database id
        /// </summary>
        public int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets the database name
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the database server name
        /// </summary>
        public string Server
        {
            get { return m_server; }
        }

        /// <summary>
        /// Gets the database name
        /// </summary>
        public string Database
        {
            get { return m_database; }
        }

        /// <summary>
        /// Gets the additional connection parameters
        /// </summary>
        public string AdditionalConnectionParameters
        {
            get { return m_additionalConnectionParameters; }
        }

        /// <summary>
        /// Gets the database machine name
        /// </summary>
        public string Machine
        {
            get { return m_machine; }
        }

        /// <summary>
        /// Gets the database status
        /// </summary>
        public DatabaseStatus Status
        {
            get { return m_status; }
        }
    }

    /// <summary>
    /// Result returned from the add database task
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AddDatabaseResult
    {
        /// <summary>
        /// Gets/sets the database information
        /// </summary>
        public DatabaseData Database { get; set; }

        /// <summary>
        /// Gets/sets if we generated the script
        /// </summary>
        public bool IsGenerateScript { get; set; }

        /// <summary>
        /// Gets/sets the script file used to create Management setup server
        /// </summary>
        public string SetupServerScriptFile { get; set; }

        /// <summary>
        /// Gets/sets the script file used to create Management setup database
        /// </summary>
        public string SetupDatabaseScriptFile { get; set; }

        /// <summary>
        /// Gets/sets the error messages collected while adding the database
        /// </summary>
        public string ErrorMessages { get; set; }
    }
}
