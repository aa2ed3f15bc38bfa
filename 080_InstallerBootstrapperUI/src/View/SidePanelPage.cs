using System.Windows.Forms;

namespace InstallerBootstrapperUI.View
{
    /// <summary>
    ///     A <see cref="PageBase" /> containing a side panel.
    /// </summary>
    public partial class SidePanelPage : PageBase
    {
        public SidePanelPage()
        {
            InitializeComponent();

            // Same as the banner title but at 12 point regular; it must follow InitializeComponent
            // to take effect.
            m_title.Font = new System.Drawing.Font(m_title.Font.Name, 12, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, 0);
        }

        /// <summary>
        ///     Contains the title of the page.
        /// </summary>
        public string Title
        {
            get { return m_title.Text; }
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
