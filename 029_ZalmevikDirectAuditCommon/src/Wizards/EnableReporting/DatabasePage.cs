/*
 * Specializes the shared wizard database page for reporting databases: an existing database chosen
 * by the user is validated as a reporting database against the held connection. Any
 * DirectAuditException from that check is rethrown as a new DirectAuditException whose message
 * wraps the original text in the invalid-reporting-database resource. The caller therefore sees
 * one reporting-specific error.
 */
extern alias gateway;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using DatabaseType = Zalmevik.DirectAudit.Common.Logic.Api.DB.DatabaseType;

namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    public class DatabasePage : Zalmevik.DirectAudit.Common.Wizards.DatabasePage
    {
        private IContainer components;

        public DatabasePage(
            DirectAudit.Common.Logic.Api.AD.Provider provider,
            DirectAudit.Common.Logic.Api.Connection connection,
            DatabaseType type)
            : base(provider, connection, type)
        {
            InitializeComponent();
        }

        protected override void ValidateAddExistingDatabase(ImpersonateConnectionInfo info)
        {
            try
            {
                Logic.Validation.ValidateReportingDatabase(m_connection, info);
            }
            catch (DirectAuditException e)
            {
                // Only the original message text carries over into the new exception, formatted
                // with the current culture.
                throw new DirectAuditException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.ERROR_INVALID_REPORTING_DATABASE, e.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "DatabasePage";
        }
    }
}
