using System;
using Cfw = Zalmevik.Garratia;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Configuration.Wizards
{
    /// <summary>
    /// A page allowing the user to select a DirectAudit installation.
    /// EventArgs is InstallData
    /// </summary>
    public partial class InstallationPage : Cfw.Windows.Wizard.WizardPage
    {
        #region Members
        Provider m_provider;
        private Guid m_preSelectInstallation = Guid.Empty;
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public InstallationPage(Provider provider)
        {
            InitializeComponent();
            m_provider = provider;
        }

        /// <summary>
        /// Constructor with a pre-selected installation
        /// </summary>
        public InstallationPage(Provider provider, Guid preSelectInstallation) : this(provider)
        {
            this.m_preSelectInstallation = preSelectInstallation;
        }
        #endregion


        #region Events
        /// <summary>
        /// Page is valid if user selected a DA installation
        /// </summary>
        public override bool IsValid
        {
            // Comparing the nullable struct with null checks HasValue, the same rule the collector
            // page uses.
            get { return SelectedInstall != null; }
        }
        #endregion


        #region Properties
        /// <summary>
        /// Installation data about the selected installation
        /// </summary>
        internal InstallData? SelectedInstall
        {
            get { return m_installList.SelectedInstall; }
        }
        #endregion


        private void InstallationPage_Load(object sender, EventArgs e)
        {
            // An explicitly passed id wins; Guid.Empty falls back to the saved collector setting.
            m_installList.LoadInstallations(m_provider,
                m_preSelectInstallation != Guid.Empty ? m_preSelectInstallation : CollectorSettings.InstallationId);
        }

        /// <summary>
        /// Lets the wizard recheck IsValid whenever the list selection changes.
        /// </summary>
        private void m_installList_ItemSelectionChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

    }
}
