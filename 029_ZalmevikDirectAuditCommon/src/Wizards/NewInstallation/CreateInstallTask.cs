using System;
using System.Globalization;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{
    /// <summary>
    /// Creates a DirectAudit installation on its management database (the database set up when it
    /// is missing or empty, the installation record, the licence keys, the audit options and the
    /// publication in Active Directory), or only writes the database's two SQL setup scripts,
    /// depending on IsGenerateScript.
    /// </summary>
    public sealed class CreateInstallTask : Task
    {
        /// <summary>
        /// Script Step(1) Setup Server, Step(2) Setup Database
        /// </summary>
        private const int SCRIPT_PROGRESS_MAX = 2;

        /// <summary>
        /// Create Step(1) Setup database, Step(2) Installation, Step(3) License keys, Step(4) Audit options, Step(5) Publish
        /// </summary>
        private const int CREATE_PROGRESS_MAX = 5;

        private CreateInstallData m_data;

        public CreateInstallTask(CreateInstallData data, ProgressFunc progFunc)
            : base(progFunc)
        {
            m_data = data;
        }

        protected override int ProgressMax
        {
            get { return m_data.IsGenerateScript ? SCRIPT_PROGRESS_MAX : CREATE_PROGRESS_MAX; }
        }

        protected override string ProgressStatus
        {
            get { return m_data.IsGenerateScript ? Resources.NEW_INSTALL_PROGRESS_SCRIPT : Resources.NEW_INSTALL_PROGRESS_INSTALL; }
        }

        public CreateInstallResult Run()
        {
            Log.Verbose("Create installation {0} on {1} {2} (AdditionalConnectionParameters: {3})",
                m_data.Name, m_data.Server, m_data.Database, m_data.AdditionalConnectionParameters);

            CreateInstallResult result = new CreateInstallResult();
            result.IsGenerateScript = m_data.IsGenerateScript;
            result.Server = m_data.Server;
            result.Database = m_data.Database;
            result.AdditionalConnectionParameters = m_data.AdditionalConnectionParameters;

            if (m_data.IsGenerateScript)
            {
                ReportProgress();
                result.SetupServerScriptFile = AddManagementDatabase.AddDatabaseTask.CreateServerScriptFile(m_data.Database, m_data.ScriptLocation);
                ReportProgress();
                result.SetupDatabaseScriptFile = AddManagementDatabase.AddDatabaseTask.CreateDatabaseScriptFile(m_data.Database, m_data.ScriptLocation, m_data.CustomExecuteAs);
                return result;
            }

            StringBuilder errors = new StringBuilder();
            ImpersonateConnectionInfo connInfo = new ImpersonateConnectionInfo(m_data.Server, m_data.Database, m_data.UserName, m_data.Password, m_data.AdditionalConnectionParameters);

            ReportProgress();
            // A new or empty database gets the management database schema first; a database that
            // already holds one is taken as it is.
            if (!Validation.DatabaseExists(connInfo) || Validation.IsEmptyDatabase(null, connInfo))
            {
                Log.Verbose("Create Audit Server database");
                ManagementDatabase.Setup(m_data.Name, connInfo, String.Empty, String.Empty, String.Empty, m_data.CustomExecuteAs);
            }

            ReportProgress();
            Log.Verbose("Create installation record");
            Installation installation;
            using (ImpersonateConnection.Impersonate(connInfo))
            {
                installation = Installation.Create(m_data.Name, m_data.Server, m_data.Database, m_data.DomainController);
            }
            ManagementDatabase.SetupOwner(connInfo);

            ReportProgress();
            foreach (string licenseKey in m_data.LicenseKeys ?? new string[0])
            {
                try
                {
                    installation.AddLicenseKey(licenseKey);
                }
                catch (DirectAuditException ex)
                {
                    Log.Error("Failed to add license key {0}, error={1}", licenseKey, ex.Message);
                    errors.AppendLine(ex.Message);
                }
            }

            ReportProgress();
            installation.UpdateAuditOption(m_data.DisableVideoAudit, m_data.DisableSelfReview, m_data.DisableSelfDelete);

            ReportProgress();
            if (!String.IsNullOrEmpty(m_data.PublicationLocation))
            {
                Log.Verbose("Publish installation to {0}", m_data.PublicationLocation);
                try
                {
                    installation.AddPublication(m_data.PublicationLocation);
                    new ADPublication(installation).PublishAll();
                    result.PublicationLocation = m_data.PublicationLocation;
                }
                catch (DirectAuditException ex)
                {
                    Log.Error("Failed to publish to AD, error={0}", ex.Message);
                    errors.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", Resources.ERROR_CREATE_PUBLICATION, ex.Message).AppendLine();
                }
            }

            result.ErrorMessages = errors.ToString();
            return result;
        }
    }
}
