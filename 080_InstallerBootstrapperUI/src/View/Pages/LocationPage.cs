using System;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View.Pages
{
    /// <summary>
    ///     Page containing installation location information.
    /// </summary>
    public partial class LocationPage : BannerPanelUI
    {
        /// <summary>
        /// Kept so Reset can restore the starting path.
        /// </summary>
        private readonly string m_defaultInstallDirectory;

        /// <param name="defaultInstallDirectory">Initial install directory path.</param>
        public LocationPage(string defaultInstallDirectory)
        {
            InitializeComponent();

            // Must come before the text is set: assigning a non-blank default raises TextChanged,
            // which enables Next again. A null, empty or whitespace default leaves it disabled.
            m_btnNext.Enabled = false;
            m_defaultInstallDirectory = defaultInstallDirectory;
            m_location.Text = defaultInstallDirectory;
        }

        /// <summary>
        ///     Installation directory provided by the user.
        /// </summary>
        public string InstallDirectory
        {
            get { return m_location.Text; }
        }

        /// <summary>
        ///     Handles the browse button clicking to launch a folder selection dialog.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void HandleBrowseClick(object sender, EventArgs e)
        {
            // The dialog opens at whatever path is currently typed.
            m_folderBrowserDiaglog.SelectedPath = InstallDirectory;

            if (m_folderBrowserDiaglog.ShowDialog() == DialogResult.OK)
            {
                // Cancelling the dialog leaves the typed path unchanged.
                m_location.Text = m_folderBrowserDiaglog.SelectedPath;
            }
        }

        /// <summary>
        ///     Handles the reset button clicking.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void HandleResetClick(object sender, EventArgs e)
        {
            m_location.Text = m_defaultInstallDirectory;
        }

        /// <summary>
        ///     Handles the textbox changing to toggle the next button enable.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void HandleTextChanged(object sender, EventArgs e)
        {
            // Only blank or whitespace text disables Next; the path is not checked for existence
            // or validity.
            m_btnNext.Enabled = !string.IsNullOrWhiteSpace(m_location.Text);
        }
    }
}
