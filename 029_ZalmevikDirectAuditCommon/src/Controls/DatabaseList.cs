using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;

using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Properties;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// DropDown list control with the database names.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DatabaseList : DropDownList
    {
        private Connection m_connection;
        private DatabaseType m_databaseType;
        private bool m_isV1DirectAudit;
        private string m_server = string.Empty;
        private string m_additionalConnectionParameters;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates a new DatabaseList.
        /// </summary>
        public DatabaseList()
        {
            InitializeComponent();
            // New lists browse audit store (session) databases unless DatabaseType is changed.
            m_databaseType = DatabaseType.AuditStoreDatabase;
        }

        /// <summary>
        /// Gets/Sets the configuration database type.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get
            {
                return m_databaseType;
            }

            set
            {
                m_databaseType = value;
            }
        }

        /// <summary>
        /// Gets/Sets the flag indicate if the database version is V1 or not.
        /// </summary>
        public bool IsV1DirectAudit
        {
            get
            {
                return m_isV1DirectAudit;
            }

            set
            {
                m_isV1DirectAudit = value;
            }
        }

        /// <summary>
        /// Gets/Sets the server name which will be used to browse databases
        /// </summary>
        public string ServerName
        {
            get
            {
                return m_server;
            }

            set
            {
                // A null or empty server name disables the control, because there is nothing to
                // browse.
                m_server = value;
                Enabled = !string.IsNullOrEmpty( m_server );
            }
        }

        /// <summary>
        /// Gets/Sets the addtional syntax string of connection string.
        /// </summary>
        public string AdditionalConnectionParameters
        {
            get
            {
                return m_additionalConnectionParameters;
            }
            set
            {
                m_additionalConnectionParameters = value;
            }
        }

        public bool AllowEmptyDatabase { get; set; }

        /// <summary>
        /// This flag indicates that the browsed databases must be my selected databases.
        /// </summary>
        public bool CheckDatabaseGuid { get; set; }

        /// <summary>
        /// This flat indicates that the browsed databases accessible databases.
        /// </summary>
        public bool AllowAccessDeniedDatabase { get; set; }

        /// <summary>
        /// Gets/Sets the connection provider.
        /// </summary>
        public Provider Provider { get; set; }

        /// <summary>
        /// Gets/Sets the database connection.
        /// </summary>
        public Connection Connection
        {
            get
            {
                return m_connection;
            }

            set
            {
                m_connection = value;
            }
        }

        /// <summary>
        /// Brwoses for a datbase
        /// </summary>
        /// <returns>Name of the selected database or null if user clicked cancel.</returns>
        protected override string BrowseForMore()
        {
            // An empty string means nothing was chosen. The base class treats it the same as null.
            string selectedDatabase = string.Empty;

            string server = m_server;

            /*
             * This method is only called from the mouse click event handler - thus we need to show error messages
             * Bug 29693 -- When databasetype is the management (configuration) one and it's not a v1 status DB, do not get FqdnName
             */
            if ( m_databaseType != DatabaseType.ManagementDatabase || m_isV1DirectAudit )
            {
                try
                {
                    server = ServerInstance.GetFqdnServerName( Provider.Forest, m_server );
                }
                catch ( DirectAuditException exception )
                {
                    // If the lookup fails, a warning is shown and the browse goes ahead with the
                    // unresolved name.
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning( exception.Message );
                }
            }
            // No dialog opens without a server name.
            if ( !string.IsNullOrEmpty( server ) )
            {
                using ( BrowseDatabaseDialog dialog = new BrowseDatabaseDialog( m_connection, server,
                    m_additionalConnectionParameters, m_databaseType, m_isV1DirectAudit, AllowEmptyDatabase,AllowAccessDeniedDatabase,CheckDatabaseGuid ) )
                {
                    if ( dialog.ShowDialog() == DialogResult.OK )
                    {
                        Log.Verbose( "Selected database: {0}", dialog.SelectedDatabase );
                        selectedDatabase = dialog.SelectedDatabase;
                    }
                }
            }
            return selectedDatabase;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
