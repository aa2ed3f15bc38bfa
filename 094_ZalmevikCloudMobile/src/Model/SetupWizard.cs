/*
 * A single shared model, exported through MEF, that decides whether proxy setup has to run, builds
 * the list of setup steps and tracks their results. From those results it reports overall success
 * and the oldest failure still open. Initialize sets Required from ReRegister and the stored proxy
 * id, and when setup is needed it builds a new module list and moves the event handlers from the
 * old modules to the new ones. Each module's Succeed and Failed events update the shared success
 * and error lists, from which Success and FailureMessage are recomputed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Mobile.Model
{
    [Export(typeof(ISetupWizardModel)), PartCreationPolicy(CreationPolicy.Shared)]
    class SetupWizard : ISetupWizardModel, INotifyPropertyChanged
    {
        #region ISetupWizard

        public event PropertyChangedEventHandler PropertyChanged;
        public bool ReRegister { get; set; }

        bool ISetupWizardModel.Required => m_required;

        bool ISetupWizardModel.Success => m_success;

        IList<ISetupWizardModule> ISetupWizardModel.Modules => m_modules;

        WizardFailureEventArgs ISetupWizardModel.FailureMessage => m_failureMessage;

        public void Initialize()
        {
            // Setup is required when re-registration is requested or no proxy id is stored, and
            // Success starts as the opposite, so an already registered proxy reports success
            // without running any module.
            var proxyRequired = ReRegister || string.IsNullOrEmpty(Settings.ProxyId);
            ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.Required, proxyRequired, ref m_required);
            ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.Success, !proxyRequired, ref m_success);
            if (!m_required) //proxy registered.
            {
                return; //nothing to do
            }
            // Results from an earlier run are cleared so that the success count is compared only
            // against the new module list.
            m_succeededModules.Clear();
            m_errors.Clear();
            var modules = new List<ISetupWizardModule>();
            modules.Add(new SetupWizardModule.SetupProxyByCode(!ReRegister));
            if (Configuration.IsADIntegrated)
            {
                modules.Add(new SetupWizardModule.SetupDisplaySpecifier());
                modules.Add(new SetupWizardModule.SetupUserMonitor());
            }

            // Handlers are detached from the previous modules so that events they raise later
            // cannot change this model's state.
            var configFormModules = m_modules;
            if (configFormModules != null)
            {
                foreach (var module in configFormModules)
                {
                    module.Succeed -= module_Succeed;
                    module.Failed -= module_Failed;
                }
            }
            foreach (var module in modules)
            {
                module.Succeed += module_Succeed;
                module.Failed += module_Failed;
            }
            ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField<IList<ISetupWizardModule>>(m => m.Modules, modules, ref m_modules);
        }

        /// <summary>
        /// Always returns true, so closing is never blocked, but any reason other than Finished
        /// forces Success to false.
        /// </summary>
        public bool ValidateFormClosing(WizardClosingReason reason)
        {
            if (reason != WizardClosingReason.Finished)
            {
                ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.Success, false, ref m_success);
            }
            return true;
        }
        #endregion

        #region private
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The sender is removed before it is re-added so that repeated success events count it
        /// only once, and any earlier errors it had are dropped. Success is true only when the
        /// success count equals the module count, for example 3 of 3.
        /// </summary>
        void module_Succeed(object sender, EventArgs e)
        {
            if (!(sender is ISetupWizardModule module))
            {
                return;
            }

            m_succeededModules.Remove(module);
            var removed = m_errors.RemoveAll(error => error.Item1 == module);
            m_succeededModules.Add(module);
            ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.Success, m_succeededModules.Count == m_modules.Count, ref m_success);
            // FailureMessage changes only when this module had an error, and it becomes the
            // earliest remaining error, or null when none remain.
            if (removed > 0)
            {
                ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.FailureMessage, m_errors.Select(err => err.Item2).FirstOrDefault(), ref m_failureMessage);   
            }
        }

        /// <summary>
        /// A new failure replaces the module's previous error and is appended at the end. For
        /// example, if A fails and then B fails, A's message is shown, and once A succeeds, B's
        /// message is shown.
        /// </summary>
        void module_Failed(object sender, WizardFailureEventArgs e)
        {
            if (!(sender is ISetupWizardModule module))
            {
                return;
            }

            m_succeededModules.Remove(module);
            m_errors.RemoveAll(error => error.Item1 == module);
            m_errors.Add(Tuple.Create(module, e));
            ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.Success, m_succeededModules.Count == m_modules.Count, ref m_success);
            ExtensionMethods.ForModel<ISetupWizardModel>(PropertyChanged).SetField(m => m.FailureMessage, m_errors.Select(err => err.Item2).FirstOrDefault(), ref m_failureMessage);
        }

        private bool m_required;
        private bool m_success;
        private IList<ISetupWizardModule> m_modules;
        /// <summary>
        /// List order matters: the first entry in the error list is the failure that gets reported.
        /// </summary>
        private List<ISetupWizardModule> m_succeededModules = new List<ISetupWizardModule>();
        private List<Tuple<ISetupWizardModule, WizardFailureEventArgs>> m_errors = new List<Tuple<ISetupWizardModule, WizardFailureEventArgs>>();
        private WizardFailureEventArgs m_failureMessage;
        #endregion
    }
}
