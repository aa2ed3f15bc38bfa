/*
 * Lets the user pick a DirectAudit installation either from a list loaded through the provider or
 * from the cloud configuration that the client helper reports. The Load handler fills the list,
 * reads the cloud configuration, and decides which radio button starts checked. SelectedInstall
 * picks its source by radio state, and IsValid depends on it. The list, radio and load handlers
 * call StateChangedHandler so the wizard re-checks validity after each change.
 */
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
    public partial class CollectorInstallationPage : Cfw.Windows.Wizard.WizardPage
    {
        #region Members
        Provider m_provider;
        private Guid m_preSelectInstallation = Guid.Empty;
        /// <summary>
        /// Stays null unless Load finds an enabled cloud configuration with a non-blank name, so
        /// SelectedInstall is null in the cloud branch until then.
        /// </summary>
        private InstallData? m_cloudInstallation = null;
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CollectorInstallationPage(Provider provider)
        {
            InitializeComponent();

            m_provider = provider;            
        }

        /// <summary>
        /// Constructor with a pre-selected installation
        /// </summary>
        public CollectorInstallationPage(Provider provider, Guid preSelectInstallation) : this(provider)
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
            get { return SelectedInstall.HasValue; }
        }
        #endregion


        #region Properties
        /// <summary>
        /// Installation data about the selected installation
        /// </summary>
        internal InstallData? SelectedInstall
        {
            get
            {
                // When the manual radio is not checked (cloud checked or neither), the cloud
                // installation is returned, which may be null.
                if (m_selectADInstallation.Checked)
                    return m_installList.SelectedInstall;
                else
                    return m_cloudInstallation;
            }
        }

        internal bool UseCloudInstallation
        {
            get
            {
                return m_selectCloudInstallation.Checked;
            }
        }

        #endregion

        private void CollectorInstallationPage_Load(object sender, EventArgs e)
        {
            // A non-empty pre-selected id takes precedence over the stored collector setting.
            m_installList.LoadInstallations(m_provider, 
                m_preSelectInstallation != Guid.Empty ? m_preSelectInstallation : CollectorSettings.InstallationId);

            DirectAuditConfiguration daConfig = null;
            // When not joined, daConfig stays null and the page falls into the manual branch.
            if (ZalmevikClientHelper.IsCJoined)
            {
                daConfig = ZalmevikClientHelper.DAConfiguration;
            }

            if (daConfig == null || !daConfig.Enabled || string.IsNullOrWhiteSpace(daConfig.InstallationName))
            {
                m_selectADInstallation.Checked = true;
                m_selectCloudInstallation.Enabled = false;
            }
            else
            {
                // Both buttons may start unchecked, so the wizard state is refreshed once the
                // cloud data is set.
                m_selectCloudInstallation.Checked = true;
                m_cloudDAInstallationName.Text = daConfig.InstallationName;
                // Built from the configuration's id and name.
                m_cloudInstallation = new InstallData(daConfig.InstallationId, daConfig.InstallationName);
                StateChangedHandler(this, EventArgs.Empty);
            }
        }

        private void m_installList_ItemSelectionChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Only this radio's CheckedChanged is wired, but toggling between the two buttons changes
        /// this one either way, so both directions trigger revalidation.
        /// </summary>
        private void m_selectADInstallation_CheckedChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

    }
}
