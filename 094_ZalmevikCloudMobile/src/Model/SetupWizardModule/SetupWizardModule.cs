/*
 * Two setup wizard modules, each handing its pages to the wizard with itself as the page model; on
 * each progress page a worker casts that model back, does the directory work, then raises Succeed.
 * SetupUserMonitor first loads the current forest's domains, sorted, into per-domain settings that
 * its page edits. Its worker then grants deleted-object search rights on every enabled domain in
 * parallel. SetupDisplaySpecifier asks whether the display specifier check passes: if not, only a
 * pass-through worker runs; otherwise its page collects credentials and its worker extends the
 * display specifier.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System;
using Zalmevik.Garratia;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
using Zalmevik.Cloud.Mobile.ProxyClient;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Zalmevik.Cloud.Mobile.Properties;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;

namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{
    /// <summary>
    /// Holds the domain list shared between the user monitor page and its worker through the
    /// explicitly implemented Domains property.
    /// </summary>
    internal class SetupUserMonitor : ISetupWizardModule, IUserMonitorModel, System.ComponentModel.INotifyPropertyChanged
    {
        public event EventHandler Succeed;
        public event EventHandler<WizardFailureEventArgs> Failed;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public IList<IWizardPage> GetPages()
        {
            return new List<IWizardPage>
                {
                    new WizardPage<UserMonitorPage> {Rank = 1350, Model = this},
                    new WizardProgressPage<Worker>  {Rank = 1499, Model = this}
                };
        }

        #region Properties

        /// <summary>
        /// Backing store for Domains; null before Initialize runs and after a failed lookup.
        /// </summary>
        private IEnumerable<UserMonitorPerDomainSettings> m_domains;

        #endregion

        #region Private 

        void OnSucceed()
        {
            if (Succeed != null) Succeed(this, EventArgs.Empty);
        }

        void OnFailed(string message, string details)
        {
            if (Failed != null)
            {
                Failed(this, new WizardFailureEventArgs
                {
                    ErrorMessage = message,
                    ErrorDetails = details
                });
            }
        }

        #endregion


        #region IUserMonitorMonitorModel Members

        /// <summary>
        /// Must complete before the worker runs, since the worker reads whatever Domains holds at
        /// that point.
        /// </summary>
        async Task IUserMonitorModel.Initialize()
        {
            try
            {
                // The forest lookup runs off the calling thread. The domain list is built in full
                // inside this task, so Domains keeps the same settings objects on every enumeration.
                await Task.Run(() =>
                {
                    ((IUserMonitorModel)this).Domains = ADHelper.GetCurrentForestDomains().OrderBy(x => x).Select(d => new UserMonitorPerDomainSettings() { Domain = d }).ToList();
                });
            }
            catch (Exception e)
            {
                // With Domains null the worker skips all delegation but still raises Succeed, so a
                // failed lookup does not stop the wizard.
                Log.Error(@"Failed to get domains: {0}", e);
                ((IUserMonitorModel)this).Domains = null;
            }
        }

        #region Task worker

        class Worker : IWizardProgressWorker
        {
            #region IWizardRunWorker Members

            public int TotalIterations => 1;

            /// <summary>
            /// Runs once per enabled domain, with that domain's own credentials.
            /// </summary>
            async Task GrantRightsToSearchDeletedObjects(UserMonitorPerDomainSettings domainInfo)
            {
                // The using wraps the try, so the helper is disposed both after success and after
                // the rethrow below.
                using (var helper = new DelegationHelper(domainInfo.Domain, domainInfo.Username, domainInfo.Password))
                {
                    try
                    {
                        // Ownership is taken only for domains still in Pending status; other
                        // statuses go straight to granting rights.
                        if (domainInfo.Status == UserMonitorValidationStatus.Pending)
                        {
                            // Change the owner of the deleted objects container.
                            Log.Information(@"Changing owner of deleted objects container for domain {0}", domainInfo.Domain);
                            await helper.TakeOwnershipOfDeletedObjects();
                        }

                        Log.Information(@"Delegating permission on deleted objects container for domain {0}", domainInfo.Domain);
                        await helper.GrantRightsToSearchDeletedObjects();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(@"Cannot delegate permission on Deleted Objects container, Exception: {0}", ex);
                        // The localized message is formatted with the domain name, and the
                        // original exception is kept as the inner exception.
                        throw new ZalmevikException(string.Format(Resx.GetString(() => Resources.UNABLE_TO_DELEGATE_PERMISSION_ON_DELETED_OBJECTS_CONTAINER), domainInfo.Domain), ex);
                    }
                }
            }

            public void Run(ISetupWizardWorkerContext context, object data)
            {
                // The same object is cast twice: the concrete type reaches the private OnSucceed,
                // the interface reaches the explicitly implemented Domains.
                var model = (SetupUserMonitor)data;
               
                var pageModel = (IUserMonitorModel)data;
                if (pageModel.Domains != null)
                {
                    if (pageModel.Domains.Any(p => p.Enabled))
                    {
                        // TotalIterations is 1, so this single report at iteration 0 is the only
                        // progress step.
                        context.ReportProgress(new ProgressObject { Iteration = 0, Status = Resx.GetString(() => Resources.PROGRESS_USER_MONITOR) });

                        // Each enabled domain gets its own task and this call blocks until all
                        // finish; if any throws, WaitAll throws an AggregateException and
                        // OnSucceed below is not reached.
                        Task.WaitAll(pageModel.Domains.Where(d => d.Enabled).Select(GrantRightsToSearchDeletedObjects).ToArray());
                    }
                }

                model.OnSucceed();
            }


            #endregion

        }

        #endregion


        /// <summary>
        /// Assignments go through SetField with the PropertyChanged event and the backing field by
        /// ref, the same pattern the display specifier properties use.
        /// </summary>
        IEnumerable<UserMonitorPerDomainSettings> IUserMonitorModel.Domains { get { return m_domains; } set { PropertyChanged.ForModel<IUserMonitorModel>().SetField(m => m.Domains, value, ref m_domains); } }
        #endregion
    }


    internal class SetupDisplaySpecifier : ISetupWizardModule, IDisplaySpecifierModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Both flags start true, so if the page leaves them untouched the worker extends the
        /// display specifier as the current user.
        /// </summary>
        bool m_userEnabled = true;
        bool m_useCurrentUser = true;
        string m_username, m_password;

        public event EventHandler Succeed;
        public event EventHandler<WizardFailureEventArgs> Failed;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public IList<IWizardPage> GetPages()
        {
            // A false result, including one from a check that threw, yields only the pass-through
            // worker and no credentials page.
            if (!CheckIfRequired())
            {
                // just pass through because no need to extend display specifier
                return new List<IWizardPage>
                {
                    new WizardProgressPage<DefaultWorker>
                    {
                        Rank = 1499,
                        Model = this
                    }
                };
            }

            return new List<IWizardPage>
                {
                    new WizardPage<DisplaySpecifierPage> {Rank = 1300, Model = this},
                    new WizardProgressPage<Worker>  {Rank = 1499, Model = this}
                };
        }

        #region Properties

        bool IDisplaySpecifierModel.UserEnabled { get { return m_userEnabled; } set { PropertyChanged.ForModel<IDisplaySpecifierModel>().SetField(m => m.UserEnabled, value, ref m_userEnabled); } }
        bool IDisplaySpecifierModel.UseCurrentUser { get { return m_useCurrentUser; } set { PropertyChanged.ForModel<IDisplaySpecifierModel>().SetField(m => m.UseCurrentUser, value, ref m_useCurrentUser); } }
        string IDisplaySpecifierModel.UserName { get { return m_username; } set { PropertyChanged.ForModel<IDisplaySpecifierModel>().SetField(m => m.UserName, value, ref m_username); } }
        string IDisplaySpecifierModel.Password { get { return m_password; } set { PropertyChanged.ForModel<IDisplaySpecifierModel>().SetField(m => m.Password, value, ref m_password); } }

        #endregion

        #region Private 

        /// <summary>
        /// Any exception from the check is logged and treated as false, so errors lead to the
        /// pass-through path.
        /// </summary>
        private static bool CheckIfRequired()
        {
            try
            {
                return DisplaySpecifier.CheckIfExtended();
            }
            catch (Exception e)
            {
                Log.Error(@"Failed to check display specifier: {0}", e);
                return false;
            }
        }

        void OnSucceed()
        {
            if (Succeed != null) Succeed(this, EventArgs.Empty);
        }

        void OnFailed(string message, string details)
        {
            if (Failed != null)
            {
                Failed(this, new WizardFailureEventArgs
                {
                    ErrorMessage = message,
                    ErrorDetails = details
                });
            }
        }

        #endregion


        #region Task worker

        /// <summary>
        /// Does no directory work; it only raises Succeed so the wizard can move past this module.
        /// </summary>
        class DefaultWorker : IWizardProgressWorker
        {
            #region IWizardRunWorker Members

            public int TotalIterations => 1;

            /// <summary>
            /// data is the module itself, since GetPages sets Model to this.
            /// </summary>
            public void Run(ISetupWizardWorkerContext context, object data)
            {
                (data as SetupDisplaySpecifier).OnSucceed();
            }

            #endregion
        }

        class Worker : IWizardProgressWorker
        {
            #region IWizardRunWorker Members

            public int TotalIterations => 1;

            public void Run(ISetupWizardWorkerContext context, object data)
            {
                // Both casts target the same object: the class for OnSucceed, the interface for
                // the explicitly implemented settings.
                var model = data as SetupDisplaySpecifier;
                var pageModel = data as IDisplaySpecifierModel;

                // With UserEnabled false nothing is changed and no progress is reported, but
                // Succeed is still raised.
                if (pageModel.UserEnabled)
                {
                    context.ReportProgress(new ProgressObject { Iteration = 0, Status = Resx.GetString(() => Resources.PROGRESS_MODIFYING_DISPLAY_SEPCIFIER) });

                    // When UseCurrentUser is set, both username and password are passed as null,
                    // so any name or password typed on the page is ignored.
                    var username = pageModel.UseCurrentUser ? null : pageModel.UserName;
                    var password = pageModel.UseCurrentUser ? null : pageModel.Password;
                    // An exception here propagates out of Run and OnSucceed is not reached.
                    DisplaySpecifier.Extend(username, password);
                }

                model.OnSucceed();
            }


            #endregion

        }

        #endregion
    }
}
