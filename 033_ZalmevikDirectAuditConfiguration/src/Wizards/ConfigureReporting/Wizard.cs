/*
 * Runs a Windows Forms wizard that points the local audit management server at an installation's
 * management database and stores the chosen authentication in AuditServerSettings. InitializePages
 * reads the secured-installation setting once; when it is set, the installation page is hidden and
 * the authentication page is pre-filled, otherwise the user picks an installation. Wizard_Next
 * refreshes the authentication page before it shows and checks credentials or domain trust before
 * the summary page. Showing the progress page starts CommitThread with a SourceData snapshot; the
 * worker resolves the installation, grants database access, registers this host and saves
 * settings, and CommitCompleted then writes the final page. GetInstallation and
 * GetManagementDatabase are shared by the form and the worker.
 */
extern alias gateway;
using System;
using Zalmevik.Garratia.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.Wizards;
using Zalmevik.DirectAudit.Configuration.Properties;
using gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;
using Connection = Zalmevik.DirectAudit.Common.Logic.Api.Connection;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureReporting
{
    /// <summary>
    /// Form whose page chain is built in InitializePages; whether m_securedInstallation is empty
    /// decides every later branch between user-picked and secured installations.
    /// </summary>
    public class Wizard : Zalmevik.Garratia.Windows.Wizard.Wizard
    {
        #region Member Variables
        InstallationPage m_installPage;
        AuthenticationPage m_authenPage;
        Zalmevik.Garratia.Windows.Wizard.WizardSummaryPage m_summaryPage;
        Zalmevik.Garratia.Windows.Wizard.WizardProgressPage m_progressPage;
        Zalmevik.DirectAudit.Common.Wizards.WizardFinalPage m_finalPage;

        /// <summary>
        /// Created anew each time the progress page becomes active, and kept only so Dispose can
        /// release it.
        /// </summary>
        CommitThread m_commitThread;
        /// <summary>
        /// Connected to the local computer's domain and handed to the installation page; disposed
        /// in Dispose.
        /// </summary>
        private Provider m_provider;
        /// <summary>
        /// Read once from AuditServerSettings; null or empty means a normal installation, otherwise
        /// it is parsed by AdGuid in GetInstallation into a domain name and a guid.
        /// </summary>
        private string m_securedInstallation;
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// InitializePages can throw DirectAuditException, so a caller may see construction fail
        /// before the form is shown.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public Wizard()
        {
            // Runs first so the designer code has attached the Next, Cancel, Finish and
            // HelpRequested handlers before pages exist.
            InitializeComponent();
            InitializePages();
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void InitializePages()
        {
            // The provider must be connected before the installation page gets it, because that
            // page receives it already connected.
            m_provider = new Provider();
            m_provider.Connect(SystemInfo.GetDomainName());
            m_securedInstallation = AuditServerSettings.SecuredInstallation;
            // The stored InstallationId is passed along with the provider, so the installation
            // page can start from the previous choice.
            m_installPage = new InstallationPage(m_provider, AuditServerSettings.InstallationId);
            m_authenPage = new AuthenticationPage();
            m_summaryPage = new Zalmevik.Garratia.Windows.Wizard.WizardSummaryPage();
            m_progressPage = new Zalmevik.Garratia.Windows.Wizard.WizardProgressPage();
            m_finalPage = new Zalmevik.DirectAudit.Common.Wizards.WizardFinalPage();

            m_installPage.Description = Resources.REPORTING_CONFIG_INSTALL_DESC;
            m_summaryPage.Title = Resources.REPORTING_CONFIG_SUMMARY_TITLE;
            m_summaryPage.Description = Resources.REPORTING_CONFIG_SUMMARY_DESC;
            m_progressPage.Title = Resources.REPORTING_CONFIG_PROGRESS_TITLE;
            // Starting the commit is tied to the progress page becoming active rather than to a
            // button, so it runs once the summary page is left.
            m_progressPage.PageActive += m_progressPage_PageActive;
            m_finalPage.Title = Resources.REPORTING_CONFIG_FINAL_TITLE;
            // Normal installation: the wizard refuses to open when the provider finds no
            // installation, since the user would have nothing to pick.
            if (string.IsNullOrEmpty(m_securedInstallation))
            {
                Log.Verbose("Not a secured installation.");
                if (!m_provider.HasInstallation)
                {
                    throw new DirectAuditException(Resources.ERROR_NO_INSTALL_FOUND);
                }
            }
            else
            {
                // From here on FirstWizardPage becomes the authentication page.
                m_installPage.Visible = false; // Won't show the installation page if it is a secured installation

                // Stays true when the SID is missing or any lookup fails; those cases are only
                // logged, so Windows authentication is offered by default.
                bool windowsAuthenticationEnabled = true;
                ManagementDatabase mgntDb = null;
                // Guid.Empty is enough here because GetInstallation uses the secured string first
                // whenever it is set.
                Installation secureInst = GetInstallation(m_securedInstallation, Guid.Empty);
                if (secureInst != null)
                {
                    // FindSiteManagementDatabase gives the directory entry for server and database
                    // names, while GetManagementDatabase below loads the database-side entry that
                    // carries the service account SID.
                    mgntDb = secureInst.FindSiteManagementDatabase();
                    if (mgntDb != null)
                    {
                        try
                        {
                            SecurityIdentifier domainSid = GetManagementDatabase(secureInst).ServiceAccountDomainSid;
                            if (domainSid != null)
                            {
                                //We need this check because after the Management Engine gets added, it won't pick up new domain (in MA config user is still from the original domain)
                                windowsAuthenticationEnabled = Validation.IsTrustingDomain(SystemInfo.GetDomainName(), domainSid);
                            }
                            else
                            {
                                Log.Warning("No SID for the domain of the SQL server service account is retrieved. Domain trust cannot be validated.");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("Failed to validate if Audit Management Server can use windows authentication to authenticate with the Management database, error={0}", e.Message);
                        }

                    }
                    else
                    {
                        // A secured installation with no site management database stops the wizard
                        // from opening.
                        throw new DirectAuditException(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_NO_MANAGEMENT_DB_FOUND, secureInst.Name));
                    }
                }

                // When the secured installation is not found, mgntDb is null, so the fields are
                // blank and the test-connection button is hidden.
                m_authenPage.ServerName = (mgntDb != null) ? mgntDb.ServerName : string.Empty;
                m_authenPage.DatabaseName = (mgntDb != null) ? mgntDb.DatabaseName : string.Empty;
                m_authenPage.AdditionalConnectionParameters = (mgntDb != null) ? mgntDb.AdditionalConnectionParameters : null;
                m_authenPage.WindowsAuthenticationEnabled = windowsAuthenticationEnabled;
                m_authenPage.ShowTestConnection = (mgntDb != null);

            }
            // The chain is set the same in both modes; a hidden installation page is only skipped
            // by starting at the authentication page.
            this.FirstWizardPage = (m_installPage.Visible) ? m_installPage : m_authenPage;
            m_installPage.NextPage = m_authenPage;
            m_authenPage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            // Clears the back link of the progress page, which is where the commit starts.
            m_progressPage.PreviousPage = null;
        }

        /// <summary>
        /// Snapshots the page values into a SourceData so the worker reads no controls while it
        /// runs.
        /// </summary>
        private void m_progressPage_PageActive(object sender, WizardEventArgs args)
        {
            CommitThread.SourceData sourceData = new CommitThread.SourceData();

            // In secured mode the id is Guid.Empty and the secured string identifies the
            // installation; otherwise a selection is assumed, since Value on an empty nullable
            // throws.
            sourceData.InstallId = string.IsNullOrEmpty(m_securedInstallation) ? m_installPage.SelectedInstall.Value.InstallId : Guid.Empty;
            sourceData.SecuredInstall = m_securedInstallation;
            sourceData.IsUseSqlAuthentication = !m_authenPage.IsWindowsAuthentication;
            sourceData.LoginName = m_authenPage.LoginName;
            // The worker gets its own copy of the password, which Run disposes at the end, leaving
            // the page's SecureString untouched.
            sourceData.SqlPassword = (m_authenPage.SqlPassword != null) ? m_authenPage.SqlPassword.Copy() : null;

            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;

            // Run reads its SourceData back from arguments[0], so this array must keep it at index
            // 0.
            m_commitThread.Start(this, new object[] { sourceData });
        }

        /// <summary>
        /// An error from Run, such as the insufficient-permissions or install-not-found exceptions,
        /// takes the failure branch; otherwise the summary is built from ResultData.
        /// </summary>
        private void CommitCompleted(object sender, Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>.CompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_finalPage.Summary = String.Format(CultureInfo.CurrentCulture, Resources.REPORTING_CONFIG_FINAL_FAILED, e.Error.Message);
                // The error icon is shown on the final page for a failed run.
                m_finalPage.ShowErrorNotification(); // Need to highlit this notification icon, can't use hide notification icon for sucess since 1) it will signal user can close safely. 2) validation page is at the next to the last page, user can decide stay in the wizard and fail the successful completion
            }
            else
            {
                StringBuilder m_sb = new StringBuilder();

                // Run always sets WarningMessages from a list, so a warning-free run gives an
                // empty array and the plain success text.
                if (e.Result.WarningMessages.Length == 0) //will be 0-length array if no errors
                {
                    m_sb.AppendLine(Resources.REPORTING_CONFIG_FINAL_SUCCEEDED);
                }
                else
                {
                    m_sb.AppendLine(Resources.REPORTING_CONFIG_FINAL_COMPLETED);
                    m_sb.AppendLine();
                    m_sb.AppendLine(Resources.REPORTING_CONFIG_WARNING);

                    foreach (string err in e.Result.WarningMessages)
                    {
                        // Each warning goes through the INDENT_SPACE format, the same layout
                        // GetSummary uses for values.
                        m_sb.AppendFormat(Resources.INDENT_SPACE, err);
                    }
                    m_sb.AppendLine();
                    // Finishing with warnings also shows the error icon, as a failed run does.
                    m_finalPage.ShowErrorNotification();
                }

                if (e.Result.Messages.Length != 0)
                {
                    foreach (string msg in e.Result.Messages)
                    {
                        m_sb.AppendLine(msg);
                    }
                    m_sb.AppendLine();
                }
                m_sb.AppendLine(Resources.REPORTING_CONFIG_FINAL_SETTING);
                // Passing the result lets GetSummary add the installation name in secured mode,
                // which only the worker learned.
                m_sb.AppendLine(GetSummary(e.Result));
                m_finalPage.Summary = m_sb.ToString();
            }

            // Moves on to the final page whether the run failed or not, since the progress page
            // cannot go back.
            StepNext();
        }

        /// <summary>
        /// One event can carry several progress objects; each is applied in order, so the bar ends
        /// on the last one.
        /// </summary>
        private void CommitProgressChanged(object sender, Zalmevik.Garratia.Windows.Threading.WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>.ProgressChangedEventArgs e)
        {
            foreach (CommitThread.ProgressData progress in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progress.ProgressMax;
                m_progressPage.ProgressValue = progress.ProgressValue;
                m_progressPage.ProgressStatus = progress.ProgressStatus;
            }
        }

        /// <summary>
        /// Worker that does the commit off the UI thread, reporting three steps and handing back a
        /// ResultData or an exception.
        /// </summary>
        private class CommitThread : WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>
        {
            /// <summary>
            /// Run adds one to ProgressValue at each of three points, so an uncancelled run reports
            /// 1, 2 and 3 of 3.
            /// </summary>
            const int PROGRESS_MAX = 3;

            /// <summary>
            /// Inputs copied from the pages; InstallId is Guid.Empty when SecuredInstall is set.
            /// </summary>
            public struct SourceData
            {
                public Guid InstallId;
                public string SecuredInstall;
                public bool IsUseSqlAuthentication;
                public string LoginName;
                public SecureString SqlPassword;
            }

            public struct ProgressData
            {
                public int ProgressValue;
                public int ProgressMax;
                public string ProgressStatus;
            }

            /// <summary>
            /// InstallName is left null when no installation is found; both arrays are always set
            /// at the end of a run that does not throw.
            /// </summary>
            public struct ResultData
            {
                public String InstallName;
                public String[] WarningMessages;
                public String[] Messages;
            }

            protected override String Name
            {
                get { return "Commit the Reporting configuration wizard thread"; }
            }


            /// <summary>
            /// Step one resolves the installation, checks authentication, grants access and
            /// registers this host; step two saves the installation id; step three stores the
            /// result. Non-fatal problems become warnings, and only a missing installation or an
            /// authorization failure ends the run with an error.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                UpdateInterval = 0;

                // Unboxes the struct built in m_progressPage_PageActive; any other type at index 0
                // throws InvalidCastException.
                SourceData sourceData = (SourceData)arguments[0];
                ResultData resultData = new ResultData();

                // Collects non-fatal problems; they reach the final page through
                // ResultData.WarningMessages.
                List<string> warnings = new List<string>();
                List<string> messages = new List<string>(); // Not used a.t.m

                // Starts at 0 of PROGRESS_MAX, with one status text for every step.
                ProgressData progressData = new ProgressData();
                progressData.ProgressStatus = Resources.REPORTING_CONFIG_PROGRESS;
                progressData.ProgressMax = PROGRESS_MAX;
                progressData.ProgressValue = 0;

                // Check for cancel.
                if (!IsCancellationPending)
                {
                    // We'll indicate we are done with this task.
                    progressData.ProgressValue++;
                    // Reported before the directory lookups, so the bar moves even while they
                    // block.
                    ReportProgress(progressData);

                    // Declared outside the try so the null check after the catch blocks can see
                    // whether the lookup succeeded.
                    Installation install = null;
                    try
                    {
                        // Get the install based on the installation ID.

                        install = GetInstallation(sourceData.SecuredInstall, sourceData.InstallId);
                        // A null install skips the whole body and reaches the check below, which
                        // throws.
                        if (install != null)
                        {
                            Log.Verbose("Installation location: {0}", install.Location);
                            resultData.InstallName = install.Name;
                            try
                            {
                                Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase mgntDb = GetManagementDatabase(install);
                                if (mgntDb != null)
                                {
                                    Log.Verbose("Management database for installation {0} is {1} running on {2}", install.Name, mgntDb.DatabaseName, mgntDb.ServerName);
                                    string str;
                                    // SQL authentication chosen on a server that has it disabled
                                    // only adds a warning; the settings are still saved below.
                                    if (sourceData.IsUseSqlAuthentication && !mgntDb.SqlServerAuthenticationEnabled)
                                    {
                                        str = Resources.WARN_SQL_AUTHENTICATION_DISABLED;
                                        warnings.Add(str);
                                        Log.Warning(str);
                                    }

                                    // Stays true for SQL authentication and for a missing SID, so
                                    // the permission check and host registration still run in
                                    // those cases.
                                    bool canUseWindowsAuthentication = true;
                                    if (!sourceData.IsUseSqlAuthentication)
                                    {
                                        SecurityIdentifier domainSid = mgntDb.ServiceAccountDomainSid;
                                        if (domainSid != null)
                                        {
                                            canUseWindowsAuthentication = Validation.IsTrustingDomain(SystemInfo.GetDomainName(), domainSid);
                                        }
                                        else
                                        {
                                            Log.Warning("No SID for the domain of the SQL server service account is retrieved. Domain trust cannot be validated.");
                                        }
                                    }

                                    if (canUseWindowsAuthentication)
                                    {
                                        // A separate provider, connected to the local domain, is
                                        // used for the permission check on the worker thread.
                                        Provider provider = new Provider();
                                        provider.Connect(SystemInfo.GetDomainName());
                                        // Check if the login has permissions on the audit database(s)
                                        if (!Validation.CheckManagementDatabasePermission(provider, mgntDb, sourceData.LoginName, !sourceData.IsUseSqlAuthentication))
                                        {
                                            // Access is granted only when the check fails; the
                                            // list is passed by ref so the helper's warnings land
                                            // in the same result.
                                            GrantManagementDatabasePermission(mgntDb, sourceData.LoginName, sourceData.SqlPassword, sourceData.IsUseSqlAuthentication, ref warnings);
                                        }

                                        // asm.log does not contain the IP, so we can only register the hostname 
                                        try
                                        {
                                            // Resolves the host name of localhost through DNS, and
                                            // a stored procedure call then records it; any failure
                                            // here is only logged.
                                            string hostName = System.Net.Dns.GetHostEntry("localhost").HostName;
                                            StoredProcedure<AuditManagementServerSet, AuditManagementServerSet.Input, AuditManagementServerSet.Output, AuditManagementServerSet.Variables>.ExecuteNonQuery(mgntDb.ConnectionString, new AuditManagementServerSet.Input(hostName));
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning("Failed to register Audit Management Server in database. {0}", ex.Message);
                                        }

                                    }
                                    else
                                    {
                                        // Without domain trust, granting and registration are
                                        // skipped, but the chosen authentication is still saved
                                        // below.
                                        string str2 = String.Format(CultureInfo.CurrentCulture, Resources.REPORTING_CONFIG_CANNOT_USE_WIN_AUTHENTICATION);
                                        warnings.Add(str2);
                                        Log.Warning(str2);
                                    }
                                }

                                // Runs whenever no exception was raised, even when no
                                // database-side entry matched; SQL login and password are written
                                // only for SQL authentication.
                                AuditServerSettings.IsUseSqlAuthentication = sourceData.IsUseSqlAuthentication;
                                if (sourceData.IsUseSqlAuthentication)
                                {
                                    AuditServerSettings.SqlLoginName = sourceData.LoginName;
                                    AuditServerSettings.SqlPassword = sourceData.SqlPassword;
                                }
                            }
                            catch (UnauthorizedException)
                            {
                                //User does not have security permissions - rethrow the exception
                                throw;
                            }
                            catch (DirectAuditException e)
                            {
                                // A DirectAuditException while checking or granting access becomes
                                // a warning, and the run goes on.
                                string str3 = String.Format(CultureInfo.CurrentCulture, Resources.ERROR_VERIFY_REPORTING_PERMISSION, e.Message);
                                warnings.Add(str3);
                                Log.Warning(str3);
                            }
                        }
                    }
                    catch (UnauthorizedException)
                    {
                        // An UnauthorizedException from either try block ends up here and becomes
                        // the run's error, shown by CommitCompleted.
                        throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSIONS_TO_CONFIGURE_AUDITMANAGEMENTSERVICE);
                    }
                    catch (DirectAuditException e)
                    {
                        string str;

                        // Errors from the lookup itself become a warning, but install then stays
                        // null, so the check below still ends the run with
                        // ERROR_INSTALL_NOT_FOUND.
                        str = String.Format(CultureInfo.CurrentCulture, Resources.ERROR_VERIFY_INSTALLATION, e.Message);
                        warnings.Add(str);
                        Log.Warning(str);
                    }

                    if (install == null)
                    {
                        //install does not exist, this should never occur
                        throw new DirectAuditException(Resources.ERROR_INSTALL_NOT_FOUND);
                    }



                }
                // We'll indicate we are done with this task.
                if (!IsCancellationPending)
                {
                    // Step two is skipped when cancelled, so the installation id is not saved in
                    // that case.
                    progressData.ProgressValue++;
                    ReportProgress(progressData);

                    if (string.IsNullOrEmpty(sourceData.SecuredInstall))
                    {
                        // Save the install ID to the registry.
                        AuditServerSettings.InstallationId = sourceData.InstallId;
                    }
                }

                // And that we are again about to do another task.
                progressData.ProgressValue++;
                ReportProgress(progressData);

                // Save the warning messag and messages
                IsCancelled = IsCancellationPending;
                resultData.Messages = messages.ToArray();
                resultData.WarningMessages = warnings.ToArray();
                Result = resultData;
                // Disposes the copy made for this run.
                if (sourceData.SqlPassword != null) { sourceData.SqlPassword.Dispose(); sourceData.SqlPassword = null; }
            }

            /// <summary>
            /// Creating a SQL login is attempted only when managing accounts is allowed, SQL
            /// authentication was chosen and the server allows it. A failure there is only logged;
            /// adding the account is tried either way, and its failure is reported as a warning.
            /// </summary>
            private static void GrantManagementDatabasePermission(Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase database, string loginName, SecureString securePassword, bool isUseSqlAuthentication, ref List<string> warnings)
            {
                // Without the right to manage accounts, nothing is tried and one warning explains
                // why.
                if (database.AllowManageAccount)
                {
                    if (isUseSqlAuthentication)
                    {
                        try
                        {
                            // Skips login creation silently when the server has SQL authentication
                            // disabled; Run has already warned about that case.
                            if (database.SqlServerAuthenticationEnabled) // if SQL authentication disabled, cannot create sql login
                                database.CreateSqlLogin(loginName, securePassword);
                        }
                        catch (DirectAuditException e)
                        {
                            Log.Error("Error occurs when creating sql login: {0}, error:{1}", loginName, e.Message);
                        }
                    }

                    try
                    {
                        database.AddUserAccount(loginName);
                    }
                    catch (DirectAuditException e)
                    {
                        Log.Error("Error occurs when adding Audit Management Server account {0} (sql authentication: {1}), error={2}", loginName, isUseSqlAuthentication, e.Message);
                        string str = String.Format(CultureInfo.CurrentCulture, Resources.ERROR_ADD_AUDITSERVER_ACCOUNT, e.Message);
                        warnings.Add(str);
                        Log.Warning(str);
                    }
                }
                else
                {
                    string str = Resources.ERROR_INSUFFICIENT_PERMISSION_ADD_AUDITSERVER_ACCOUNT;
                    warnings.Add(str);
                    Log.Warning(str);
                }
            }
        }

        /// <summary>
        /// Acts on the page being left by looking at its NextPage: before the authentication page
        /// it refreshes that page's server details, and before the summary page it checks the
        /// chosen login.
        /// </summary>
        private void Wizard_Next(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            // Another handler has already blocked the move, so no checks or prompts are done.
            if (args.Cancel)
            {
                return;
            }

            if (args.WizardPage.NextPage == m_authenPage)
            {
                try
                {
                    bool windowsAuthenticationEnabled = true;
                    ManagementDatabase mgntDb = null;
                    // The selected id is used only when the installation page is visible and has a
                    // selection; in secured mode the secured string wins anyway.
                    Installation secureInst = GetInstallation(m_securedInstallation, m_installPage.Visible && m_installPage.SelectedInstall.HasValue ? m_installPage.SelectedInstall.Value.InstallId : Guid.Empty);

                    if (secureInst != null)
                    {
                        mgntDb = secureInst.FindSiteManagementDatabase();
                        if (mgntDb != null)
                        {
                            try
                            {
                                SecurityIdentifier domainSid = GetManagementDatabase(secureInst).ServiceAccountDomainSid;
                                if (domainSid != null)
                                {
                                    //We need this check because after the Management Engine gets added, it won't pick up new domain (in MA config user is still from the original domain)
                                    windowsAuthenticationEnabled = Validation.IsTrustingDomain(SystemInfo.GetDomainName(), domainSid);
                                }
                                else
                                {
                                    Log.Warning("No SID for the domain of the SQL server service account is retrieved. Domain trust cannot be validated.");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error("Failed to validate if Audit Management Server can use windows authentication to authenticate with the Management database, error={0}", e.Message);
                            }
                        }
                        else
                        {
                            throw new DirectAuditException(String.Format(CultureInfo.CurrentCulture, Resources.ERROR_NO_MANAGEMENT_DB_FOUND, secureInst.Name));
                        }

                        // Reached only with a non-null mgntDb, because the null case throws just
                        // above.
                        m_authenPage.ServerName = mgntDb.ServerName;
                        m_authenPage.DatabaseName = mgntDb.DatabaseName;
                        m_authenPage.AdditionalConnectionParameters = mgntDb.AdditionalConnectionParameters;
                        m_authenPage.WindowsAuthenticationEnabled = windowsAuthenticationEnabled;
                        m_authenPage.ShowTestConnection = true;
                    }
                }
                catch (Exception e)
                {
                    // Failures here are only logged and the move goes ahead, leaving the
                    // authentication page with its earlier values.
                    Log.Error("Failed to validate if Management Engine can use windows authentication to authenticate with the Management database, error={0}", e.Message);
                }
            }

            if (args.WizardPage.NextPage == m_summaryPage)
            {
                try
                {
                    // SQL authentication is checked by a real connection; its SqlException is
                    // handled by the catch below.
                    if (!m_authenPage.IsWindowsAuthentication)
                    {
                        // This method will throw SQL exception to be caught
                        m_authenPage.TestSqlConnection();
                    }
                    else
                    {
                        Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase mgntDb = null;
                        Installation secureInst = GetInstallation(m_securedInstallation, m_installPage.Visible && m_installPage.SelectedInstall.HasValue ? m_installPage.SelectedInstall.Value.InstallId : Guid.Empty);
                        if (secureInst != null)
                        {
                            try
                            {
                                // Any failure loading the database-side entry is ignored, which
                                // leaves mgntDb null and lets the move go ahead without a trust
                                // check.
                                mgntDb = GetManagementDatabase(secureInst);
                            }
                            catch { }
                            if (mgntDb != null)
                            {
                                SecurityIdentifier domainSid = mgntDb.ServiceAccountDomainSid;
                                if (domainSid != null)
                                {
                                    // An untrusted domain blocks Windows authentication here; Run
                                    // only warns in the same case.
                                    if (!Validation.IsTrustingDomain(SystemInfo.GetDomainName(), domainSid))
                                    {
                                        Zalmevik.Garratia.Windows.MessageBox.ShowInformation(Resources.REPORTING_CONFIG_CANNOT_USE_WIN_AUTHENTICATION);
                                        args.Cancel = true;
                                        return;
                                    }
                                }
                                else
                                {
                                    // A missing SID blocks the move here, while Run treats it as
                                    // usable.
                                    Log.Warning("No SID for the domain of the SQL server service account is retrieved. Domain trust cannot be validated.");
                                    Zalmevik.Garratia.Windows.MessageBox.ShowInformation(Resources.REPORTING_CONFIG_CANNOT_USE_WIN_AUTHENTICATION);
                                    args.Cancel = true;
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    // The error number picks the message: 18456 gives the invalid-login text, 4060
                    // the access-denied text, and anything else the generic text with the
                    // exception message.
                    args.Cancel = true;
                    Zalmevik.Garratia.Windows.MessageBox.ShowInformation(exception.Number == 18456 ? Resources.REPORTING_CONFIG_SQL_LOGIN_INVALID_LOGIN
                        : exception.Number == 4060 ? Resources.REPORTING_CONFIG_SQL_LOGIN_ACCESS_DENIED
                        : String.Format(Resources.REPORTING_CONFIG_SQL_EXCEPTION_QUIT, exception.Message));
                }

                // Also runs after a SQL error, so the summary is refreshed even when the move was
                // cancelled; only the returns above skip it.
                StringBuilder m_sb = new StringBuilder();
                m_sb.AppendLine(Resources.REPORTING_CONFIG_SUMMARY);
                m_sb.AppendLine(GetSummary(null));
                m_summaryPage.Summary = m_sb.ToString();
            }
        }

        /// <summary>
        /// Resolves an installation in one of two ways; a non-empty secured string always wins over
        /// the guid. It returns null when both are empty or nothing matches. Each lookup uses its
        /// own provider, disposed at the end of the call.
        /// </summary>
        private static Installation GetInstallation(string securedInstallation, Guid installationId)
        {
            Installation secureInst = null;
            if (!string.IsNullOrEmpty(securedInstallation))
            {
                // AdGuid gives both the domain to connect to and the guid of the secured
                // installation.
                AdGuid securedInstallationGuid = new AdGuid(securedInstallation);
                using (var provider = new Provider())
                {
                    provider.Connect(securedInstallationGuid.DomainName);
                    secureInst = provider.FindSecuredInstallation(securedInstallationGuid.Guid);
                }
            }
            else if (installationId != Guid.Empty)
            {
                using (Provider provider = new Provider())
                {
                    provider.Connect(SystemInfo.GetDomainName());
                    // Keeps the last installation found for the id, so with two matches the second
                    // is returned.
                    foreach (Installation t in provider.FindInstallations(installationId))
                    {
                        secureInst = t;
                    }
                }
            }
            return secureInst;
        }

        /// <summary>
        /// Called with null for the summary page and with the worker's result for the final page.
        /// </summary>
        private string GetSummary(CommitThread.ResultData? resultData)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(m_securedInstallation))
            {
                sb.AppendLine(Resources.REPORTING_CONFIG_SECURED_INSTALL);
                // In secured mode the installation name appears only when a result carries it, so
                // the summary page shows none.
                if (resultData != null && !string.IsNullOrEmpty(resultData.Value.InstallName))
                {
                    sb.AppendLine();
                    sb.AppendLine(Resources.REPORTING_CONFIG_INSTALL_NAME);
                    sb.AppendFormat(Resources.INDENT_SPACE, resultData.Value.InstallName);
                }

                sb.AppendLine();
            }
            else
            {
                sb.AppendLine(Resources.REPORTING_CONFIG_INSTALL_NAME);
                // Assumes a selection exists on the installation page, as
                // m_progressPage_PageActive does.
                sb.AppendFormat(Resources.INDENT_SPACE, m_installPage.SelectedInstall.Value.Name);
                sb.AppendLine();
            }

            sb.AppendLine(Resources.REPORTING_CONFIG_AUTHENTICATION_TYPE);
            sb.AppendFormat(Resources.INDENT_SPACE, m_authenPage.IsWindowsAuthentication ? Resources.REPORTING_CONFIG_WIN_AUTHENTICATION : Resources.REPORTING_CONFIG_SQL_AUTHENTICATION);
            sb.AppendLine();

            sb.AppendLine(Resources.REPORTING_CONFIG_LOGIN_NAME);
            sb.AppendFormat(Resources.INDENT_SPACE, m_authenPage.LoginName);
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// True only when this computer's account name equals the installation's ReportingEngine,
        /// ignoring case; any lookup failure is wrapped in a DirectAuditException.
        /// </summary>
        private bool IsAuthorizedToHostReportingEngine(Installation installation)
        {
            try
            { //Check if I'm authorized to host Management server
                return String.Equals(SystemInfo.GetComputerAccountName(), installation.ReportingEngine, System.StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                throw new DirectAuditException("Failed to retrieve Guid of this computer from AD.", e);
            }
        }

        /// <summary>
        /// Reporting counts as enabled only when both the server and database names are non-empty.
        /// </summary>
        private static bool IsReportingEnabled(Installation installation)
        {
            if (installation == null)
            {
                throw new ArgumentNullException("installation");
            }

            return !string.IsNullOrEmpty(installation.ReportingDatabaseServer) && !string.IsNullOrEmpty(installation.ReportingDatabaseName);
        }

        /// <summary>
        /// Picks the site management database from the directory, or else the first one listed, and
        /// throws when there is none. It then connects to that database and returns the loaded
        /// entry whose server and database names match, or null.
        /// </summary>
        private static Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase GetManagementDatabase(Installation install)
        {
            Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase mgntDb = null;

            Log.Verbose("GetManagementDatabase.FindSiteManagementDatabase installation:{0}", install.Name);
            Zalmevik.DirectAudit.Common.Logic.Api.AD.ManagementDatabase mgntDbAD = install.FindSiteManagementDatabase();

            if (mgntDbAD == null)
            {
                Log.Verbose("Site Audit Server not found, pick any one of the Audit Server");
                foreach (Zalmevik.DirectAudit.Common.Logic.Api.AD.ManagementDatabase mgntDBAD in install.ManagementDatabases)
                {
                    mgntDbAD = mgntDBAD;
                    break;
                }
            }

            if (mgntDbAD == null)
            {
                // If it is null, then something must have gone wrong when the syn tool ran
                throw new DirectAuditException(Zalmevik.DirectAudit.Configuration.Properties.Resources.ERROR_CONTROL_DATABASE_NOT_FOUND);
            }

            Log.Verbose("GetManagementDatabase.mgntDb ServerName:{0}, dbName:{1}, ConnectionParameters:{2}", mgntDbAD.ServerName, mgntDbAD.DatabaseName, mgntDbAD.AdditionalConnectionParameters);

            Connection connect = new Connection(mgntDbAD.ServerName, mgntDbAD.DatabaseName, mgntDbAD.AdditionalConnectionParameters);
            Zalmevik.DirectAudit.Common.Logic.Api.DB.Installation installDB = connect.LoadInstall();

            foreach (Zalmevik.DirectAudit.Common.Logic.Api.DB.ManagementDatabase ite in installDB.ManagementDatabases)
            {
                // Matching ignores case, so a directory entry SRV and AuditDb matches a loaded
                // entry srv and auditdb.
                if (ite.ServerName.Equals(mgntDbAD.ServerName, System.StringComparison.OrdinalIgnoreCase) && ite.DatabaseName.Equals(mgntDbAD.DatabaseName, System.StringComparison.OrdinalIgnoreCase))
                {
                    mgntDb = ite;
                    break;
                }
            }
            return mgntDb;
        }

        private void Wizard_Finish(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            Close();
        }

        private void Wizard_Cancel(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
            Close();
        }

        /// <summary>
        /// Gives help topics only for the installation and authentication pages; on other pages the
        /// event is left unhandled.
        /// </summary>
        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            string targetHelpFile = string.Empty;
            if (CurrentWizardPage == m_installPage)
            {
                targetHelpFile = @"DA-AdGd_W_AuditMgmt_Config.html";
            }
            if (CurrentWizardPage == m_authenPage)
            {
                targetHelpFile = @"DA_MgmtServer_W_Authentication.html";
            }
            if (!string.IsNullOrEmpty(targetHelpFile))
            {
                HelpUtils.ShowHelp(this, targetHelpFile);
                hlpevent.Handled = true;
            }
        }

        /// <summary>
        /// The worker and provider exist only when the progress page or InitializePages created
        /// them, hence the null checks.
        /// </summary>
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Attaches the Next handler that holds the checks in Wizard_Next, along with the Cancel,
        /// Finish and help handlers; InitializePages runs after it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Zalmevik DirectAudit Management Server Configuration Wizard";
            this.Cancel += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Cancel);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Next);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Wizard_HelpRequested);
            this.Finish += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.Wizard_Finish);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

    }
}
