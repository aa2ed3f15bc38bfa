using System;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Wizards.AttachV1DirectAuditDatabase
{
    /// <summary>
    /// Data needed for attaching V1 DirectAudit databases
    /// </summary>
	[SuppressMessage(
        "Microsoft.Performance",
        "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        public struct AttachDatabaseData
    {
        /// <summary>
        /// Gets or sets audit store identifier
        /// </summary>
        public int AuditStoreId { get; set; }

        /// <summary>
        /// Gets or sets user provided friendly name of the database
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets name of the database server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets name of the database
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets additional connection parameters of the database
        /// </summary>
        public string AdditionalConnectionParameters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the wizard is used to generate the script to setup V1DirectAudit database
        /// </summary>
        public bool IsGenerateScript { get; set; }

        /// <summary>
        /// Gets or sets the username to connect to the database.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password to connect to the database.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the script location of the database
        /// </summary>
        public string ScriptLocation { get; set; }
    }

    /// <summary>
    /// Data returned to V1DirectAuditDatabase implementation
    /// </summary>
    [SuppressMessage(
        "Microsoft.Performance",
        "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct DatabaseData
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="database">Database object.</param>
        public DatabaseData(V1DirectAuditDatabase database)
        {
            // A null database is rejected up front, so every field below is copied from a live
            // object and the struct never holds a half-filled snapshot.
            if (database == null)
                throw new ArgumentNullException("database");

            // Values are copied once at construction; later changes to the source database object
            // are not reflected here.
            this.m_id = database.Id;
            this.m_guid = database.Guid;
            this.m_name = database.Name;
            this.m_server = database.ServerName;
            this.m_database = database.DatabaseName;
            this.m_additionalConnectionParameters = database.AdditionalConnectionParameters;
            this.m_machine = database.MachineName;
            // AllowDelete and Status are captured as they stand at attach time, so the wizard
            // shows the state seen right after the attach, not a live value.
            this.m_allowDelete = database.AllowRemoveDatabase;
            this.m_status = database.Status;
        }

        #region Public properties

        /// <summary>
        /// GUID of the database.
        /// </summary>
        public Guid Guid
        {
            // All properties are read-only; the only way to set them is the constructor, so a
            // default-constructed instance has an empty Guid, zero Id and null strings.
            get { return m_guid; }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The id.</value>
        public int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the server.
        /// </summary>
        /// <value>The server.</value>
        public string Server
        {
            get { return m_server; }
        }

        /// <summary>
        /// Gets the database.
        /// </summary>
        /// <value>The database.</value>
        public string Database
        {
            get { return m_database; }
        }

        /// <summary>
        /// Gets the additional connection parameters.
        /// </summary>
        /// <value>The additional connection parameters.</value>
        public string AdditionalConnectionParameters
        {
            get { return m_additionalConnectionParameters; }
        }

        /// <summary>
        /// Gets the machine.
        /// </summary>
        /// <value>The machine.</value>
        public string Machine
        {
            // Machine comes from the database object's MachineName, which may differ from Server
            // when Server is an instance name.
            get { return m_machine; }
        }

        /// <summary>
        /// Gets a value indicating whether [allow delete].
        /// </summary>
        /// <value><c>true</c> if [allow delete]; otherwise, <c>false</c>.</value>
        public bool AllowDelete
        {
            get { return m_allowDelete; }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public DatabaseStatus Status
        {
            get { return m_status; }
        }
        
        #endregion
 
        #region private

        //Identity of the database in the gateway database
        private int m_id;

        //GUID of the database
        private Guid m_guid;

        //Friendly name of the database
        private string m_name;

        //Name of the database server
        private string m_server;

        /// <summary>
        /// Database name
        /// </summary>
        private string m_database;

        /// <summary>
        /// Additional connection parameters for the SQL connection string
        /// </summary>
        private string m_additionalConnectionParameters;

        /// <summary>
        /// Machine name of the database.
        /// </summary>
        private string m_machine;

        /// <summary>
        /// If the database allows the current user to remove it
        /// </summary>
        private bool m_allowDelete;

        /// <summary>
        /// Status of the database.
        /// </summary>
        private DatabaseStatus m_status;

        #endregion
    }

    /// <summary>
    /// Data returned to the wizard.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Performance",
        "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct AttachDatabaseResult
    {
        /// <summary>
        /// Successfully returned database information.
        /// </summary>
        public DatabaseData V1DirectAuditDatabase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the wizard is used to generate the script to setup V1DirectAudit database
        /// </summary>
        public bool IsGenerateScript { get; set; }

        /// <summary>
        /// Gets or sets the generated script to setup v1 DirectAudit database.
        /// </summary>
        public string SetupDatabaseScriptFile { get; set; }

        /// <summary>
        /// Gets or sets the error messages.
        /// </summary>
        /// <value>The error messages.</value>
        public string ErrorMessages { get; set; }

        /// <summary>
        /// Check whether the SPN check on AS service account checking gets error
        /// </summary>
        public bool SPNFixFailed { get; set; }

        /// <summary>
        /// Gets or sets related SPN setting scripts.
        /// </summary>
        public string FixSPNScript { get; set; }
    }
}
