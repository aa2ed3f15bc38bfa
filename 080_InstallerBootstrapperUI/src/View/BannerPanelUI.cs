using System.Windows.Forms;

namespace InstallerBootstrapperUI.View
{
    /// <summary>
    ///     A <see cref="PageBase" /> containing a banner at the top.
    /// </summary>
    public partial class BannerPanelUI : PageBase
    {
        public BannerPanelUI()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the title keeps its inherited font family but is
            // drawn at 10 point bold.
            m_title.Font = new System.Drawing.Font(
                m_title.Font.Name,
                10,
                System.Drawing.FontStyle.Bold,
                System.Drawing.GraphicsUnit.Point,
                0);
        }

        /// <summary>
        ///     Contains the title of the page.
        /// </summary>
        public string Title
        {
            get { return m_title.Text; }
            // The value is shown as given, so a string key stays a key until SetUiStrings runs.
            set { m_title.Text = value; }
        }

        /// <summary>
        ///     Contains the description of the page.
        /// </summary>
        public string Description
        {
            get { return m_description.Text; }
            set { m_description.Text = value; }
        }
    }
}
