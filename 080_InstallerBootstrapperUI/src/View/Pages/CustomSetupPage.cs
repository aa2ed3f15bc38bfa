/*
 * Lets the user choose features and an install folder, and restores both on Reset. The
 * constructor's directory, plus the XML and installed-feature set last passed to UpdateView, are
 * kept as the defaults Reset returns to. The path label also stores the chosen directory, which
 * InstallDirectory reads back. Until UpdateView has run, Reset restores only the path.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View.Pages
{
    public partial class CustomSetupPage : BannerPanelUI
    {
        /// <summary>
        /// Default folder restored by Reset; it is set once, in the constructor.
        /// </summary>
        private string m_defaultInstallDirectory;
        private XDocument m_defaultMsiResourceXml;
        /// <summary>
        /// Null until UpdateView runs; while null, Reset leaves the feature tree alone.
        /// </summary>
        private HashSet<string> m_defaultInstalledFeatures;

        public CustomSetupPage(string defaultInstallDirectory)
        {
            InitializeComponent();

            this.m_defaultInstallDirectory = defaultInstallDirectory;
            // The label is the only store of the current path.
            this.m_lblInstallPath.Text = defaultInstallDirectory;
        }

        public void UpdateView(IUiString uiStringHelper, XDocument msiResourceXML, HashSet<string> installedFeatures)
        {
            this.m_defaultMsiResourceXml = msiResourceXML;
            this.m_defaultInstalledFeatures = installedFeatures;
            this.m_featureSelection.UpdateView(uiStringHelper, msiResourceXML, installedFeatures);
        }

        public List<string> SelectedFeatures { get { return m_featureSelection.SelectedFeatures; } }
        public string InstallDirectory { get { return this.m_lblInstallPath.Text; } }

        #region Click handlers
        private void OnClickBrowseButton(object sender, System.EventArgs e)
        {
            // If the dialog is cancelled, the previously shown path stays.
            if (this.m_folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.m_lblInstallPath.Text = this.m_folderBrowserDialog.SelectedPath;
            }
        }

        private void OnClickReset(object sender, System.EventArgs e)
        {
            this.m_lblInstallPath.Text = m_defaultInstallDirectory;
            // Also skipped when UpdateView was given null arguments.
            if (m_defaultInstalledFeatures != null && m_defaultMsiResourceXml != null)
            {
                this.m_featureSelection.UpdateTreeView(this.m_defaultInstalledFeatures, this.m_defaultMsiResourceXml);
            }
        }
        #endregion // Click handlers
    }
}
