using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerBootstrapperUI.View.Pages
{
    /// <summary>
    ///     Page to indicate current progression.
    /// </summary>
    public partial class ProgressPage : BannerPanelUI
    {
        public ProgressPage()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Represents the percentage of progress the page indicates.
        /// </summary>
        public int ProgressPercentage
        {
            get { return m_progressBar.Value; }
            // The designer keeps the bar's default 0 to 100 range; a value outside it throws
            // ArgumentOutOfRangeException.
            set { m_progressBar.Value = value; }
        }

        /// <summary>
        ///     Describes the current process happening in the page.
        /// </summary>
        public string StatusDescription
        {
            get { return m_lbDescription.Text; }
            // Shown as given; it is not looked up as a string key.
            set { m_lbDescription.Text = value; }
        }

        /// <summary>
        ///     Current status string.
        /// </summary>
        public string StatusString
        {
            get { return m_lbStatus.Text; }
            set { m_lbStatus.Text = value; }
        }
    }
}
