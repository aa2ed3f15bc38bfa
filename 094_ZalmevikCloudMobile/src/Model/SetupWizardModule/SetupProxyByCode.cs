/*
 * Runs the setup wizard for the local proxy. It registers the proxy with the cloud service or with
 * an on-premises server, can apply a manual web proxy, can grant directory container permissions
 * for mobile enrollment, and then starts the proxy service. One object is the model for every
 * page: it implements each page-model interface, and GetPages passes itself as Model to every page
 * and progress worker. Workers report through OnSucceed and OnFailed, which share a locked error
 * list, so a later success can still surface an earlier failure that was not resolved. Changes to
 * the service URL or to any web proxy field set IsAutoRestartTest so the connection test runs
 * again.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Linq.Expressions;

namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{

    /// <summary>
    /// Two interfaces each declare adminUser, adminPassword and ServiceUrl. They are implemented
    /// explicitly over separate fields, so cloud and on-premises values never share storage.
    /// </summary>
    internal class SetupProxyByCode
        : ISetupWizardModule
        , IConnectionTestModel
        , INotifyPropertyChanged
        , IMobileSettingModel
        , IReservationCodePageModel
        , IOnPremAdminAccountPageModel
        , IWebProxyPageModel
    {
        /// <summary>
        /// Raised right away by OnFailed. OnSucceed also raises it when a failure from another
        /// worker is still recorded.
        /// </summary>
        public event EventHandler<WizardFailureEventArgs> Failed;
        public event EventHandler Succeed;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fixed at construction. It decides whether the constructor loads proxy values from
        /// Settings and whether GetPages adds the web proxy page.
        /// </summary>
        private readonly bool m_hasWebProxyPage;

        /// <summary>
        /// Stays null until something assigns IConnectionTestModel.Succeeded.
        /// </summary>
        private bool? m_connectionTestSucceeded;
        private IDictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>> m_connectionTestResults;
        private string m_connectionTestFailureMessage;
        private Exception m_connectionTestFailureException;
        private string m_adminUser;
        private string m_adminPass;
        private string m_serviceUrl;

        /// <summary>
        /// Backing fields for the on-premises admin account page, kept apart from the cloud fields
        /// above.
        /// </summary>
        private string m_opadminUser;
        private string m_opadminPass;
        private string m_opserviceUrl;

        private bool m_mobileEnabled;
        /// <summary>
        /// Backs IMobileSettingModel.RequiredToShow, which GetProxySettingsFromCloud fills after
        /// registration.
        /// </summary>
        private bool m_equiredToShow;
        private IList<string> m_enrollmentContainer;

        /// <summary>
        /// Web proxy page values. The constructor loads them from Settings when that page is
        /// included, and ExecutePostEvent writes them back.
        /// </summary>
        private bool m_enabled;
        private string m_address;
        private int m_port;
        private string m_username;
        private string m_password;

        /// <summary>
        /// Starts true. In this class, OnPropertyChanged only ever sets it back to true when a
        /// tested setting changes; no code here clears it.
        /// </summary>
        private bool m_isAutoRestartTest = true;

        private static readonly string[] ENROLL_GROUP_CURRENT_DOMAIN_MAP_DEFAULT = new[] { "Domain Users|CN=Computers" };

        public SetupProxyByCode(bool includeWebProxyPage)
        {
            // Subscribed first, so every later setter call made through SetField with
            // PropertyChanged reaches OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;
            m_hasWebProxyPage = includeWebProxyPage;
            if (m_hasWebProxyPage)
            {
                // If reading any setting throws, the catch resets all five fields. The page then
                // starts disabled with empty values instead of a partial mix of loaded and default
                // values.
                try
                {
                    m_enabled = Settings.UseManualWebProxy;
                    m_address = Settings.WebProxyHost;
                    m_port = Settings.WebProxyPort;
                    m_username = Settings.WebProxyUsername;
                    m_password = Settings.WebProxyPassword;
                }
                catch
                {
                    m_enabled = false;
                    m_address = null;
                    m_port = 0;
                    m_username = null;
                    m_password = null;
                }
            }
        }

        /// <summary>
        /// Builds the page list by mode. Example: on-premises, no web proxy page, not AD-integrated
        /// gives three entries: the admin account page (1000), RegisterWorker (1500) and
        /// StartProxyServiceWorker (2500). Cloud mode with the proxy page and AD integration gives
        /// seven entries.
        /// </summary>
        public IList<IWizardPage> GetPages()
        {
            List<IWizardPage> list = new List<IWizardPage>();
            // Both first pages use Rank 1000. Exactly one of them is added, depending on the mode.
            if (Configuration.IsOnPremMode)
            {
                list.Add(new WizardPage<OnPremAdminAccountPage> { Rank = 1000, Model = this });
            }
            else
            {
                list.Add(new WizardPage<ReservationCodePage> { Rank = 1000, Model = this });
            }

            if (m_hasWebProxyPage)
            {
                // Only this page has a PostEvent. ExecutePostEvent receives the page data and
                // saves the proxy values to Settings.
                list.Add(new WizardPage<WebProxyPage>
                {
                    Rank = 1200,
                    Model = this,
                    PostEvent = ExecutePostEvent
                });
            }

            // The connection test is added only in cloud mode, so on-premises setup goes from
            // credentials (or the proxy page) straight to registration.
            if (Configuration.IsOnPremMode == false)
            {
                list.Add(new WizardProgressPage<ConnectionTestWorker, ConnectionTestPage> { Rank = 1400, Model = this });
            }

            // Back navigation is turned off for the registration step.
            list.Add(new WizardProgressPage<RegisterWorker> { Rank = 1500, AllowBack = false, Model = this });
            if (Configuration.IsADIntegrated)
            {
                // The mobile setting page and its worker are added together, only when
                // AD-integrated. GetProxySettingsFromCloud in RegisterWorker fills the model the
                // page shows.
                list.Add(new WizardPage<MobileSettingPage> { Rank = 2000, Model = this });
                list.Add(new WizardProgressPage<SetupMobileWorker> { Rank = 2500, Model = this });
            }
            // Shares Rank 2500 with SetupMobileWorker; in list order the mobile worker comes
            // first.
            list.Add(new WizardProgressPage<StartProxyServiceWorker> { Rank = 2500, Model = this });

            return list;
        }

        /// <summary>
        /// Holds one entry per reported failure, pairing the worker with its failure arguments. A
        /// worker's entries are removed only when that same worker later calls OnSucceed.
        /// </summary>
        private readonly List<Tuple<IWizardProgressWorker, WizardFailureEventArgs>> m_errors = new List<Tuple<IWizardProgressWorker, WizardFailureEventArgs>>();
        private readonly object m_errorsLock = new object();
        /// <summary>
        /// Drops the sender's own earlier failures, then takes the oldest remaining one. Example:
        /// RegisterWorker records a settings failure, then SetupMobileWorker succeeds.
        /// RegisterWorker's entry is still present, so Failed is raised with it instead of Succeed.
        /// </summary>
        private void OnSucceed(IWizardProgressWorker sender)
        {
            WizardFailureEventArgs error = null;
            lock (m_errorsLock)
            {
                m_errors.RemoveAll(err => err.Item1 == sender);
                error = m_errors.Select(err => err.Item2).FirstOrDefault();
            }

            // Succeed fires only when no failure from any worker remains recorded.
            if (error == null && Succeed != null)
            {
                Succeed(this, EventArgs.Empty);
            }
            else if (error != null && Failed != null)
            {
                Failed(this, error);
            }
        }

        /// <summary>
        /// Records the failure before raising Failed. The entry then blocks Succeed for every later
        /// worker until the same worker succeeds again.
        /// </summary>
        private void OnFailed(IWizardProgressWorker sender, string message, string details = null)
        {
            WizardFailureEventArgs error = new WizardFailureEventArgs
            {
                ErrorMessage = message,
                ErrorDetails = details
            };
            lock (m_errorsLock)
            {
                m_errors.Add(Tuple.Create(sender, error));
            }
            if (Failed != null)
            {
                Failed(this, error);
            }
        }

        /// <summary>
        /// Each call compares the changed property name with one listed property and runs its
        /// action on a match. Admin credential changes are not listed, so they leave
        /// IsAutoRestartTest alone.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If any of the setting used by the Connection test is changed, flag the test is dirty so we'll do it again
            this.HandlePropertyChanged<IReservationCodePageModel, string>(e.PropertyName, m => m.ServiceUrl, url => { IsAutoRestartTest = true; });

            this.HandlePropertyChanged<IWebProxyPageModel, string>(e.PropertyName, m => m.Address, c => { IsAutoRestartTest = true; });
            this.HandlePropertyChanged<IWebProxyPageModel, string>(e.PropertyName, m => m.Password, c => { IsAutoRestartTest = true; });
            this.HandlePropertyChanged<IWebProxyPageModel, bool>(e.PropertyName, m => m.UserEnabled, c => { IsAutoRestartTest = true; });
            this.HandlePropertyChanged<IWebProxyPageModel, int>(e.PropertyName, m => m.Port, c => { IsAutoRestartTest = true; });
            this.HandlePropertyChanged<IWebProxyPageModel, string>(e.PropertyName, m => m.UserName, c => { IsAutoRestartTest = true; });
        }

        /// <summary>
        /// Casts the page data to the proxy model and copies it into Settings. Null host, user name
        /// or password become empty strings; the port is written unchanged.
        /// Settings.RefreshWebProxySettings runs last, after all five values are set. Any exception
        /// is logged, shown in an error box and turned into false.
        /// </summary>
        public bool ExecutePostEvent(object data)
        {
            IWebProxyPageModel expect = data as IWebProxyPageModel;
            try
            {
                Settings.UseManualWebProxy = expect.UserEnabled;
                Settings.WebProxyHost = expect.Address ?? string.Empty;
                Settings.WebProxyPort = expect.Port;
                Settings.WebProxyUsername = expect.UserName ?? string.Empty;
                Settings.WebProxyPassword = expect.Password ?? string.Empty;
                Settings.RefreshWebProxySettings(null, null, null);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to set web proxy: {0}", ex);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_WEB_PROXY_SETTING));
                return false;
            }
        }

        /// <summary>
        /// A null or empty container throws a ZalmevikException inside the try; the general catch
        /// logs it and rethrows it unchanged. Access denied is rethrown as a ZalmevikException with
        /// a localized message, so callers can show it through ex.Message.
        /// </summary>
        private static void GrantPermissionOfContainer(string container)
        {
            try
            {
                if (string.IsNullOrEmpty(container))
                {
                    throw new ZalmevikException(Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_DEVICE_CONTAINER_EMPTY));
                }

                // The proxy identity is the machine name plus the computer SID. This matches the
                // identity GetProxySettingsFromCloud uses to check which containers need
                // permission.
                Proxy currentProxy = new Proxy(Environment.MachineName, Core.ProxyLib.Account.GetComputerSid());
                // When delegation returns false, nothing is logged and the method returns
                // normally.
                if (EnrollmentGroupHelper.DelegateContainerPermissionToProxy(container, currentProxy))
                {
                    Log.Verbose(Resx.GetString(() => Cloud.Mobile.Properties.Resources.COMPLETE_DEVICE_CONTAINER_DELEGATE_PERMISSION), container);
                }
            }
            catch (UnauthorizedAccessException eDenied)
            {
                Log.Error("Access denied during grant permission of {0}\nDetails: {1}", container, eDenied);
                throw new ZalmevikException(string.Format(Resx.GetString(() => Cloud.Mobile.Properties.Resources.DELEGATE_CONTAINER_PERMISSION_ACCESS_DENIED), container), eDenied);
            }
            catch (Exception ex)
            {
                Log.Error("Error during grant permission of {0}\nDetails: {1}", container, ex);

                throw;
            }
        }

        #region IConnectionTestModel

        /// <summary>
        /// Every setter hands SetField the backing field by ref, the property as an expression and
        /// the PropertyChanged handler, which includes OnPropertyChanged from the constructor.
        /// </summary>
        bool? IConnectionTestModel.Succeeded
        {
            get { return m_connectionTestSucceeded; }
            set { ExtensionMethods.ForModel<IConnectionTestModel>(PropertyChanged).SetField(m => m.Succeeded, value, ref m_connectionTestSucceeded); }
        }

        IDictionary<ConnectionTestRoutine, IEnumerable<ConnectionTestResult>> IConnectionTestModel.Results
        {
            get { return m_connectionTestResults; }
            set { ExtensionMethods.ForModel<IConnectionTestModel>(PropertyChanged).SetField(m => m.Results, value, ref m_connectionTestResults); }
        }

        /// <summary>
        /// FailureMessage, FailureException and IsAutoRestartTest are public rather than explicit,
        /// so they can be used without casting to IConnectionTestModel.
        /// </summary>
        public string FailureMessage
        {
            get { return m_connectionTestFailureMessage; }
            set { ExtensionMethods.ForModel<IConnectionTestModel>(PropertyChanged).SetField(m => m.FailureMessage, value, ref m_connectionTestFailureMessage); }
        }

        public Exception FailureException
        {
            get { return m_connectionTestFailureException; }
            set { ExtensionMethods.ForModel<IConnectionTestModel>(PropertyChanged).SetField(m => m.FailureException, value, ref m_connectionTestFailureException); }
        }

        public bool IsAutoRestartTest
        {
            get { return m_isAutoRestartTest; }
            set { ExtensionMethods.ForModel<IConnectionTestModel>(PropertyChanged).SetField(m => m.IsAutoRestartTest, value, ref m_isAutoRestartTest); }
        }

        #endregion

        #region IReservationCodePageModel

        /// <summary>
        /// The cloud admin credentials. RegisterWorker copies them into the registration request
        /// when not in on-premises mode.
        /// </summary>
        string IReservationCodePageModel.adminUser
        {
            get { return m_adminUser; }
            set { ExtensionMethods.ForModel<IReservationCodePageModel>(PropertyChanged).SetField(m => m.adminUser, value, ref m_adminUser); }
        }

        string IReservationCodePageModel.adminPassword
        {
            get { return m_adminPass; }
            set { ExtensionMethods.ForModel<IReservationCodePageModel>(PropertyChanged).SetField(m => m.adminPassword, value, ref m_adminPass); }
        }

        /// <summary>
        /// A change here sets IsAutoRestartTest through OnPropertyChanged.
        /// </summary>
        string IReservationCodePageModel.ServiceUrl
        {
            get { return m_serviceUrl; }
            set { ExtensionMethods.ForModel<IReservationCodePageModel>(PropertyChanged).SetField(m => m.ServiceUrl, value, ref m_serviceUrl); }
        }

        #endregion //IReservationCodePageModel

        #region IOnPremAdminAccountPageModel

        /// <summary>
        /// The on-premises admin credentials. RegisterWorker's request callback uses them and
        /// returns before reading the cloud ones.
        /// </summary>
        string IOnPremAdminAccountPageModel.adminUser
        {
            get { return m_opadminUser; }
            set { ExtensionMethods.ForModel<IOnPremAdminAccountPageModel>(PropertyChanged).SetField(m => m.adminUser, value, ref m_opadminUser); }
        }

        string IOnPremAdminAccountPageModel.adminPassword
        {
            get { return m_opadminPass; }
            set { ExtensionMethods.ForModel<IOnPremAdminAccountPageModel>(PropertyChanged).SetField(m => m.adminPassword, value, ref m_opadminPass); }
        }

        /// <summary>
        /// RegisterWorker turns this value into Settings.RegistrationUrl.
        /// </summary>
        string IOnPremAdminAccountPageModel.ServiceUrl
        {
            get { return m_opserviceUrl; }
            set { ExtensionMethods.ForModel<IOnPremAdminAccountPageModel>(PropertyChanged).SetField(m => m.ServiceUrl, value, ref m_opserviceUrl); }
        }

        #endregion //IOnPremAdminAccountPageModel

        #region IMobileSettingModel
        /// <summary>
        /// Written by GetProxySettingsFromCloud and copied into UserEnabled there, so the mobile
        /// option starts enabled exactly when it is required.
        /// </summary>
        bool IMobileSettingModel.RequiredToShow
        {
            get { return m_equiredToShow; }
            set { ExtensionMethods.ForModel<IMobileSettingModel>(PropertyChanged).SetField(m => m.RequiredToShow, value, ref m_equiredToShow); }
        }

        bool IMobileSettingModel.UserEnabled
        {
            get { return m_mobileEnabled; }
            set { ExtensionMethods.ForModel<IMobileSettingModel>(PropertyChanged).SetField(m => m.UserEnabled, value, ref m_mobileEnabled); }
        }

        /// <summary>
        /// Replaced from policy after registration. SetupMobileWorker grants permission for each
        /// entry in order.
        /// </summary>
        IList<string> IMobileSettingModel.EnrollmentContainers
        {
            get { return m_enrollmentContainer; }
            set { ExtensionMethods.ForModel<IMobileSettingModel>(PropertyChanged).SetField(m => m.EnrollmentContainers, value, ref m_enrollmentContainer); }
        }
        #endregion

        #region IWebProxyPageModel
        /// <summary>
        /// Saved to Settings.UseManualWebProxy by ExecutePostEvent. A change also sets
        /// IsAutoRestartTest.
        /// </summary>
        bool IWebProxyPageModel.UserEnabled
        {
            get { return m_enabled; }
            set { ExtensionMethods.ForModel<IWebProxyPageModel>(PropertyChanged).SetField(m => m.UserEnabled, value, ref m_enabled); }
        }

        string IWebProxyPageModel.Address
        {
            get { return m_address; }
            set { ExtensionMethods.ForModel<IWebProxyPageModel>(PropertyChanged).SetField(m => m.Address, value, ref m_address); }
        }

        int IWebProxyPageModel.Port
        {
            get { return m_port; }
            set { ExtensionMethods.ForModel<IWebProxyPageModel>(PropertyChanged).SetField(m => m.Port, value, ref m_port); }
        }

        string IWebProxyPageModel.UserName
        {
            get { return m_username; }
            set { ExtensionMethods.ForModel<IWebProxyPageModel>(PropertyChanged).SetField(m => m.UserName, value, ref m_username); }
        }

        string IWebProxyPageModel.Password
        {
            get { return m_password; }
            set { ExtensionMethods.ForModel<IWebProxyPageModel>(PropertyChanged).SetField(m => m.Password, value, ref m_password); }
        }
        #endregion

        /// <summary>
        /// Runs three progress steps, iterations 0 to 2: stop the service, register, then
        /// initialize settings. Only the third step is inside the try, so exceptions from stopping,
        /// the forest check or registration leave Run unhandled.
        /// </summary>
        private class RegisterWorker
            : IWizardProgressWorker
        {
            public int TotalIterations { get { return 3; } }
            public void Run(ISetupWizardWorkerContext context, object data)
            {
                // When data is this class, all four casts refer to the same object, each seen
                // through a different interface.
                SetupProxyByCode page = data as SetupProxyByCode;
                IOnPremAdminAccountPageModel opRegistration = data as IOnPremAdminAccountPageModel;
                IReservationCodePageModel registration = data as IReservationCodePageModel;
                IMobileSettingModel mobileSettings = data as IMobileSettingModel;

                string title = Resx.GetString(() => Cloud.Mobile.Properties.Resources.WIZARD_PROGRESS_HEADER_TITLE);
                string description = Resx.GetString(() => Cloud.Mobile.Properties.Resources.WIZARD_PROGRESS_HEADER_DESCRIPTION);

                context.ReportProgress(new ProgressObject
                {
                    Title = title,
                    Description = description,
                    Iteration = 0,
                    Status = Resx.GetString(() => Cloud.Mobile.Properties.Resources.PROGRESS_SERVICE_STOPPING)
                });
                // Cancellation is checked inside the stop callback and again after Stop returns,
                // before registration starts.
                ProxyService.Stop(() =>
                {
                    context.ThrowIfCancel();
                });

                context.ThrowIfCancel();

                context.ReportProgress(new ProgressObject
                {
                    Title = title,
                    Description = description,
                    Iteration = 1,
                    Status = Resx.GetString(() => Cloud.Mobile.Properties.Resources.PROGRESS_REGISTERING)
                });

                if (Configuration.IsOnPremMode)
                {
                    // OP registration url is given by user
                    Settings.RegistrationUrl = opRegistration.ServiceUrl.StartsWith("https://")
                        ? opRegistration.ServiceUrl
                        : $"https://{opRegistration.ServiceUrl}/";
                }

                Forest currentForest = null;
                // The user's forest and the computer's forest are compared by name, ordinally and
                // ignoring case. "A" and "a" pass, and two null names also count as equal. A
                // mismatch throws with the computer forest's name and stops Run before
                // registering.
                if (Configuration.IsADIntegrated)
                {
                    currentForest = ADHelper.GetCurrentForest();
                    Forest computerForest = Domain.GetComputerDomain()?.Forest;
                    Log.Warning("User forest: {0}, Computer forest: {1}", currentForest?.Name, computerForest?.Name);
                    if (!StringComparer.OrdinalIgnoreCase.Equals(currentForest?.Name, computerForest?.Name))  // can be null === null
                    {
                        throw new ZalmevikException(Resx.FormatString(() => Cloud.Mobile.Properties.Resources.ERROR_AD_FOREST_DIFFERENT_USER_AND_COMPUTER, computerForest?.Name));
                    }
                }


                // The callback fills the request. Forest name and root domain GUID are sent only
                // when a forest was read, which happens only when AD-integrated. Credentials come
                // from the on-premises or cloud model depending on the mode.
                ProxyService.Register(request =>
                {
                    if (currentForest != null)
                    {
                        request.ForestName = currentForest.Name;
                        request.ForestUuid = ADHelper.GetDomainNativeGuid(currentForest.RootDomain.Name);
                    }

                    // On-Prem customer path
                    if (Configuration.IsOnPremMode)
                    {
                        request.TenantAdminUser = opRegistration.adminUser;
                        request.TenantAdminPass = opRegistration.adminPassword;
                        return;
                    }
                    request.TenantAdminUser = registration.adminUser;
                    request.TenantAdminPass = registration.adminPassword;

                });

                context.ThrowIfCancel();

                // Success is reported right after registration, before settings are initialized.
                // This clears this worker's earlier failures, and the catch blocks below can still
                // record a new one in the same run.
                page.OnSucceed(this);

                // clear client certificate cache because new certificate created
                ServiceCallHelper.ClearClientCert();
                // Exceptions from the settings step are turned into localized messages and passed
                // to OnFailed instead of leaving Run. The catch order selects the first matching
                // type, with the general handler last.
                try
                {
                    context.ReportProgress(new ProgressObject
                    {
                        Title = title,
                        Description = description,
                        Iteration = 2,
                        Status = Resx.GetString(() => Cloud.Mobile.Properties.Resources.PROGRESS_SETTINGS_INITIALIZING)
                    });
                    if (Configuration.IsADIntegrated)
                    {
                        GetProxySettingsFromCloud(mobileSettings);
                    }
                }
                catch (SyncFromCloudException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_SYNC_FROM_CLOUD));
                }
                catch (SyncToCloudException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_SYNC_TO_CLOUD));
                }
                catch (CloudCommunicationException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_CONNECT_TO_CLOUD));
                }
                catch (CloudOperationTimeoutException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_TIMEOUT));
                }
                catch (ZalmevikException ex)
                {
                    page.OnFailed(this, ex.Message);
                }
                catch (SetCloudSettingsException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_SET_CLOUD_SETTINGS));
                }
                catch (GetCloudSettingsException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_GET_CLOUD_SETTINGS));
                }
                catch (Exception ex)
                {
                    // Only this handler passes details, using the full exception text.
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_PROXY_START_FAILED), ex.ToString());
                }
            }

            /// <summary>
            /// Syncs from the cloud, then takes the enrollment containers from policy. If the GP
            /// mode string differs from the name of GpMode.Disabled, the page is required when at
            /// least one container needs a permission for this machine's proxy; otherwise it is not
            /// required.
            /// </summary>
            private static void GetProxySettingsFromCloud(IMobileSettingModel mobileSettings)
            {
                Log.Verbose("Get proxy settings from cloud");
                SettingsHelper.SyncFromCloud();
                mobileSettings.EnrollmentContainers = Cloud.iOS.Proxy.iOSSettings.EnrollmentContainersFromPolicy;

                if (Cloud.iOS.Proxy.iOSSettings.GpMode != GpMode.Disabled.ToString())
                {
                    Proxy currentProxy = new Proxy(Environment.MachineName, Core.ProxyLib.Account.GetComputerSid());
                    mobileSettings.RequiredToShow = mobileSettings.EnrollmentContainers.Where(e => EnrollmentGroupHelper.RequiredContainerPermission(e, currentProxy)).Any();
                }
                else
                {
                    mobileSettings.RequiredToShow = false;  //disable setting UI if distributing policy is disabled
                }
                mobileSettings.UserEnabled = mobileSettings.RequiredToShow;
            }
        }

        /// <summary>
        /// Runs one step. It grants permissions only when the user enabled mobile setup and a
        /// container list exists; otherwise it reports success straight away.
        /// </summary>
        private class SetupMobileWorker
            : IWizardProgressWorker
        {
            public int TotalIterations { get { return 1; } }
            public void Run(ISetupWizardWorkerContext context, object data)
            {
                SetupProxyByCode page = data as SetupProxyByCode;
                IMobileSettingModel mobileSettings = data as IMobileSettingModel;
                try
                {
                    if (mobileSettings.UserEnabled && mobileSettings.EnrollmentContainers != null)
                    {
                        // Containers are granted in list order. The first exception ends the loop,
                        // so later containers get no grant. An empty entry fails through
                        // GrantPermissionOfContainer's empty check and is reported with that
                        // message.
                        foreach (string container in mobileSettings.EnrollmentContainers)
                        {
                            GrantPermissionOfContainer(container);
                        }

                        // Cancellation is checked once after the whole loop, not between
                        // containers.
                        context.ThrowIfCancel();
                    }

                    page.OnSucceed(this);
                }
                catch (OperationCanceledException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.OPERATION_CANCELED));
                }
                catch (SyncToCloudException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_SYNC_TO_CLOUD));
                }
                catch (CloudCommunicationException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_CONNECT_TO_CLOUD));
                }
                catch (CloudOperationTimeoutException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_TIMEOUT));
                }
                catch (ZalmevikException ex)
                {
                    page.OnFailed(this, ex.Message);
                }
                catch (SetCloudSettingsException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_SET_CLOUD_SETTINGS));
                }
                catch (GetCloudSettingsException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_GET_CLOUD_SETTINGS));
                }
                catch (Exception ex)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_PROXY_START_FAILED), ex.ToString());
                }
            }
        }

        /// <summary>
        /// Starts the proxy service, then waits for the local proxy. A wait that returns false is
        /// reported as a cloud connection error. Progress is reported with only an iteration and a
        /// status, without a title or description.
        /// </summary>
        private class StartProxyServiceWorker
            : IWizardProgressWorker
        {
            public int TotalIterations { get { return 1; } }
            public void Run(ISetupWizardWorkerContext context, object data)
            {
                SetupProxyByCode page = data as SetupProxyByCode;

                try
                {
                    context.ReportProgress(new ProgressObject
                    {
                        Iteration = 0,
                        Status = Resx.GetString(() => Cloud.Mobile.Properties.Resources.PROGRESS_SERVICE_STARTING)
                    });
                    ProxyService.Start(() =>
                    {
                        context.ThrowIfCancel();
                    });

                    // The cancel check is passed to the wait as well, so cancelling while waiting
                    // reaches the OperationCanceledException handler.
                    if (ProxyService.WaitForLocalProxy(() => context.ThrowIfCancel()))
                    {
                        page.OnSucceed(this);
                    }
                    else
                    {
                        page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_CONNECT_TO_CLOUD));
                    }
                }
                catch (OperationCanceledException)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.OPERATION_CANCELED));
                }
                catch (ZalmevikException ex)
                {
                    page.OnFailed(this, ex.Message);
                }
                catch (Exception ex)
                {
                    page.OnFailed(this, Resx.GetString(() => Cloud.Mobile.Properties.Resources.ERROR_PROXY_START_FAILED), ex.ToString());
                }
            }
        }
    }
}
