/*
 * Database wizard page that narrows the shared database page. Construction is passed straight to
 * the base class with the provider and database type. Any existing database the user adds is
 * checked as a management database, and failures of that check are reported with a more specific
 * message.
 */
extern alias gateway;
using System.Data.SqlClient;
using System.Globalization;
using System.Windows.Forms;


using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;


namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// This wizard page allows users to add DirectAudit Management database, DirectAudit Configuration Database or Central Audit database.
    /// </summary>

    public partial class DatabasePage : Common.Wizards.DatabasePage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DatabasePage(Provider provider, DatabaseType type) : base(provider, type)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Override hook of the base page; m_connection is the base page's connection, and info
        /// describes the database being added.
        /// </summary>
        protected override void ValidateAddExistingDatabase(ImpersonateConnectionInfo info)
        {
            try
            {
                Validation.ValidateManagementDatabase(m_connection, info);
            }
            catch (DirectAuditException ex)
            {
                // The original message is put into the localized management-database error text,
                // so the user sees both. Only DirectAuditException is caught; any other exception
                // passes through unchanged.
                throw new DirectAuditException(string.Format(global::System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ERROR_INVALID_MGNT_DATABASE, ex.Message));
            }
        }
    }
}
