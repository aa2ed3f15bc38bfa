using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Configuration.Properties;
using Connection = Zalmevik.DirectAudit.Common.Logic.Api.Connection;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureCollector
{
    /// <summary>
    /// The collector configuration wizard: installation, authentication and ports, then a commit
    /// that grants the collector's account access to the installation's audit store databases and
    /// saves the collector settings.
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        #region Member Variables
        CollectorInstallationPage m_installPage;
        AuthenticationPage m_authenPage;
        PortNumberPage m_portPage;
        Zalmevik.Garratia.Windows.Wizard.WizardSummaryPage m_summaryPage;
        Zalmevik.Garratia.Windows.Wizard.WizardProgressPage m_progressPage;
        Zalmevik.DirectAudit.Common.Wizards.WizardFinalPage m_finalPage;

        CommitThread m_commitThread;
        private Provider m_provider;
        private string m_securedInstallation;
        private System.ComponentModel.IContainer components;
        #endregion

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public Wizard()
        {
            InitializeComponent();
            InitializePages();
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void InitializePages()
        {
            m_provider = new Provider();
            m_provider.Connect(SystemInfo.GetDomainName());
            m_securedInstallation = CollectorSettings.SecuredInstallation;
            m_installPage = new CollectorInstallationPage(m_provider, CollectorSettings.InstallationId);
            m_authenPage = new AuthenticationPage();
            m_portPage = new PortNumberPage();
            m_summaryPage = new Zalmevik.Garratia.Windows.Wizard.WizardSummaryPage();
            m_progressPage = new Zalmevik.Garratia.Windows.Wizard.WizardProgressPage();
            m_finalPage = new Zalmevik.DirectAudit.Common.Wizards.WizardFinalPage();

            m_installPage.Description = Resources.COLLECTOR_CONFIG_INSTALL_DESC;
            m_summaryPage.Title = Resources.COLLECTOR_CONFIG_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.COLLECTOR_CONFIG_SUMMARY_DESC;
            m_progressPage.Title = Resources.COLLECTOR_CONFIG_PROGRESS_TITLE;
            m_progressPage.PageActive += m_progressPage_PageActive;
            m_finalPage.Title = Resources.COLLECTOR_CONFIG_FINAL_TITLE;

            // A secured installation fixes which installation is used, so the installation page
            // is not shown.
            m_installPage.Visible = string.IsNullOrEmpty(m_securedInstallation);

            this.FirstWizardPage = (m_installPage.Visible) ? m_installPage : m_authenPage;
            m_installPage.NextPage = m_authenPage;
            m_authenPage.NextPage = m_portPage;
            m_portPage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            m_progressPage.PreviousPage = null;
        }

        private void m_progressPage_PageActive(object sender, WizardEventArgs args)
        {
            CommitThread.SourceData sourceData = new CommitThread.SourceData();
            sourceData.InstallId = m_installPage.Visible ? m_installPage.SelectedInstall.Value.InstallId : Guid.Empty;
            sourceData.SecuredInstall = m_securedInstallation;
            sourceData.IsUseSqlAuthentication = !m_authenPage.IsWindowsAuthentication;
            sourceData.LoginName = m_authenPage.LoginName;
            sourceData.SqlPassword = (m_authenPage.SqlPassword != null) ? m_authenPage.SqlPassword.Copy() : null;
            sourceData.PortNumber = m_portPage.PortNumber;
            sourceData.SSLPortNumber = m_portPage.SSLPortNumber;

            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;
            m_commitThread.Start(this, new object[] { sourceData });
        }

        private void CommitCompleted(object sender, WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>.CompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_finalPage.Summary = String.Format(CultureInfo.CurrentCulture, Resources.COLLECTOR_CONFIG_FINAL_FAILED, e.Error.Message);
                m_finalPage.ShowErrorNotification();
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                if (e.Result.WarningMessages.Length == 0)
                {
                    sb.AppendLine(Resources.COLLECTOR_CONFIG_FINAL_SUCCEEDED);
                }
                else
                {
                    sb.AppendLine(Resources.COLLECTOR_CONFIG_FINAL_COMPLETED);
                    sb.AppendLine();
                    sb.AppendLine(Resources.COLLECTOR_CONFIG_WARNING);
                    foreach (string err in e.Result.WarningMessages)
                    {
                        sb.AppendFormat(Resources.INDENT_SPACE, err);
                    }
                    sb.AppendLine();
                    m_finalPage.ShowErrorNotification();
                }
                sb.AppendLine(Resources.COLLECTOR_CONFIG_FINAL_SETTING);
                sb.AppendLine(GetSummary(e.Result));
                m_finalPage.Summary = sb.ToString();
            }
            StepNext();
        }

        private void CommitProgressChanged(object sender, WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>.ProgressChangedEventArgs e)
        {
            foreach (CommitThread.ProgressData progress in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progress.ProgressMax;
                m_progressPage.ProgressValue = progress.ProgressValue;
                m_progressPage.ProgressStatus = progress.ProgressStatus;
            }
        }

        private class CommitThread : WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>
        {
            /// <summary>
            /// Three steps: the audit store database accounts, the settings, finishing.
            /// </summary>
            const int PROGRESS_MAX = 3;

            public struct SourceData
            {
                public Guid InstallId;
                public string SecuredInstall;
                public bool IsUseSqlAuthentication;
                public string LoginName;
                public SecureString SqlPassword;
                public int PortNumber;
                public int SSLPortNumber;
            }

            public struct ProgressData
            {
                public int ProgressValue;
                public int ProgressMax;
                public string ProgressStatus;
            }

            public struct ResultData
            {
                public String InstallName;
                public String[] WarningMessages;
            }

            protected override String Name
            {
                get { return "Commit the Collector configuration wizard thread"; }
            }

            protected override void Run(object[] arguments)
            {
                UpdateInterval = 0;
                SourceData sourceData = (SourceData)arguments[0];
                ResultData resultData = new ResultData();
                List<string> warnings = new List<string>();

                ProgressData progressData = new ProgressData();
                progressData.ProgressStatus = Resources.COLLECTOR_CONFIG_PROGRESS;
                progressData.ProgressMax = PROGRESS_MAX;
                progressData.ProgressValue = 0;

                if (!IsCancellationPending)
                {
                    progressData.ProgressValue++;
                    ReportProgress(progressData);

                    Installation install = GetInstallation(sourceData.SecuredInstall, sourceData.InstallId);
                    if (install == null)
                    {
                        throw new DirectAuditException(Resources.ERROR_INSTALL_NOT_FOUND);
                    }
                    resultData.InstallName = install.Name;
                    try
                    {
                        GrantAuditStoreDatabaseAccess(install, sourceData.LoginName, !sourceData.IsUseSqlAuthentication, warnings);
                    }
                    catch (DirectAuditException e)
                    {
                        warnings.Add(e.Message);
                        Log.Warning(e.Message);
                    }
                }

                if (!IsCancellationPending)
                {
                    progressData.ProgressValue++;
                    ReportProgress(progressData);

                    if (string.IsNullOrEmpty(sourceData.SecuredInstall))
                    {
                        CollectorSettings.InstallationId = sourceData.InstallId;
                    }
                    CollectorSettings.PortNumber = sourceData.PortNumber;
                    CollectorSettings.SSLPortNumber = sourceData.SSLPortNumber;
                    CollectorSettings.IsUseSqlAuthentication = sourceData.IsUseSqlAuthentication;
                    if (sourceData.IsUseSqlAuthentication)
                    {
                        CollectorSettings.SqlLoginName = sourceData.LoginName;
                        CollectorSettings.SqlPassword = ToPlainText(sourceData.SqlPassword);
                    }
                }

                progressData.ProgressValue++;
                ReportProgress(progressData);

                IsCancelled = IsCancellationPending;
                resultData.WarningMessages = warnings.ToArray();
                Result = resultData;
                if (sourceData.SqlPassword != null) { sourceData.SqlPassword.Dispose(); sourceData.SqlPassword = null; }
            }

            /// <summary>
            /// Adds the collector's login to the incoming collectors of every audit store database
            /// of the installation the user may manage; the others give a warning each.
            /// </summary>
            private static void GrantAuditStoreDatabaseAccess(Installation install, string loginName, bool isWindowsAuthentication, List<string> warnings)
            {
                Zalmevik.DirectAudit.Common.Logic.Api.AD.ManagementDatabase mgntDbAD = install.FindSiteManagementDatabase();
                if (mgntDbAD == null)
                {
                    foreach (Zalmevik.DirectAudit.Common.Logic.Api.AD.ManagementDatabase db in install.ManagementDatabases)
                    {
                        mgntDbAD = db;
                        break;
                    }
                }
                if (mgntDbAD == null)
                {
                    throw new DirectAuditException(Resources.ERROR_CONTROL_DATABASE_NOT_FOUND);
                }

                Connection connect = new Connection(mgntDbAD.ServerName, mgntDbAD.DatabaseName, mgntDbAD.AdditionalConnectionParameters);
                Zalmevik.DirectAudit.Common.Logic.Api.DB.Installation installDB = connect.LoadInstall();
                bool found = false;
                foreach (Zalmevik.DirectAudit.Common.Logic.Api.DB.AuditStore auditStore in installDB.AuditStores)
                {
                    foreach (Zalmevik.DirectAudit.Common.Logic.Api.DB.AuditStoreDatabase database in auditStore.AuditStoreDatabases)
                    {
                        found = true;
                        if (!database.AllowManageAccount)
                        {
                            warnings.Add(String.Format(CultureInfo.CurrentCulture, Resources.COLLECTOR_CONFIG_NO_COLLECTOR_ACCOUNT, database.Name));
                            continue;
                        }
                        try
                        {
                            database.AddCollectorAccount(loginName, isWindowsAuthentication);
                        }
                        catch (DirectAuditException e)
                        {
                            Log.Error("Error occurs when adding collector account {0} to {1}, error={2}", loginName, database.Name, e.Message);
                            warnings.Add(e.Message);
                        }
                    }
                }
                if (!found)
                {
                    warnings.Add(Resources.COLLECTOR_CONFIG_NO_AUDIT_DB);
                }
            }

            private static string ToPlainText(SecureString password)
            {
                if (password == null)
                {
                    return null;
                }
                IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(password);
                try
                {
                    return Marshal.PtrToStringUni(ptr);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }

        private void Wizard_Next(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            if (args.Cancel)
            {
                return;
            }

            if (args.WizardPage.NextPage == m_portPage)
            {
                m_portPage.UseCloudInstallation = m_installPage.Visible && m_installPage.UseCloudInstallation;
            }

            if (args.WizardPage.NextPage == m_summaryPage)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Resources.COLLECTOR_CONFIG_SUMMARY);
                sb.AppendLine(GetSummary(null));
                m_summaryPage.Summary = sb.ToString();
            }
        }

        private string GetSummary(CommitThread.ResultData? resultData)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(m_securedInstallation))
            {
                sb.AppendLine(Resources.COLLECTOR_CONFIG_SECURED_INSTALL);
                if (resultData != null && !string.IsNullOrEmpty(resultData.Value.InstallName))
                {
                    sb.AppendLine();
                    sb.AppendLine(Resources.COLLECTOR_CONFIG_INSTALL_NAME);
                    sb.AppendFormat(Resources.INDENT_SPACE, resultData.Value.InstallName);
                }
                sb.AppendLine();
            }
            else
            {
                sb.AppendLine(Resources.COLLECTOR_CONFIG_INSTALL_NAME);
                sb.AppendFormat(Resources.INDENT_SPACE, m_installPage.SelectedInstall.Value.Name);
                sb.AppendLine();
            }

            sb.AppendLine(Resources.COLLECTOR_CONFIG_AUTHENTICATION_TYPE);
            sb.AppendFormat(Resources.INDENT_SPACE, m_authenPage.IsWindowsAuthentication ? Resources.COLLECTOR_CONFIG_WIN_AUTHENTICATION : Resources.COLLECTOR_CONFIG_SQL_AUTHENTICATION);
            sb.AppendLine();

            sb.AppendLine(Resources.COLLECTOR_CONFIG_LOGIN_NAME);
            sb.AppendFormat(Resources.INDENT_SPACE, m_authenPage.LoginName);
            sb.AppendLine();

            sb.AppendLine(Resources.COLLECTOR_CONFIG_PORT_NUMBER);
            sb.AppendFormat(Resources.INDENT_SPACE, m_portPage.PortNumber);
            sb.AppendLine();

            return sb.ToString();
        }

        private static Installation GetInstallation(string securedInstallation, Guid installationId)
        {
            Installation inst = null;
            if (!string.IsNullOrEmpty(securedInstallation))
            {
                AdGuid securedInstallationGuid = new AdGuid(securedInstallation);
                using (var provider = new Provider())
                {
                    provider.Connect(securedInstallationGuid.DomainName);
                    inst = provider.FindSecuredInstallation(securedInstallationGuid.Guid);
                }
            }
            else if (installationId != Guid.Empty)
            {
                using (Provider provider = new Provider())
                {
                    provider.Connect(SystemInfo.GetDomainName());
                    foreach (Installation t in provider.FindInstallations(installationId))
                    {
                        inst = t;
                    }
                }
            }
            return inst;
        }

        private void Wizard_Finish(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            Close();
        }

        private void Wizard_Cancel(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (m_commitThread != null)
                {
                    m_commitThread.Dispose();
                }
                if (m_provider != null)
                {
                    m_provider.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.Title = "Zalmevik DirectAudit Collector Configuration Wizard";
            this.Cancel += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Next);
            this.Finish += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Finish);
            this.ResumeLayout(false);
        }
    }
}
