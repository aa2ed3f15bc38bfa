using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.PropertyPages.Options
{
    /// <summary>
    /// The log options page the console and the service pages share: a warning about the
    /// setting, the logging level and the log folder. The pages that derive from it read the
    /// values in LoadData and store them in ApplyData.
    /// </summary>
    public class LogSettingPage : Zalmevik.Garratia.Windows.PropertyPage.PropertyPage
    {
        private readonly Label m_warning = new Label();
        private readonly Label m_levelLabel = new Label();
        private readonly ComboBox m_level = new ComboBox();
        private readonly Label m_pathLabel = new Label();
        private readonly TextBox m_path = new TextBox();
        private readonly Button m_browse = new Button();

        public LogSettingPage()
        {
            m_warning.SetBounds(12, 12, 330, 40);
            m_levelLabel.SetBounds(12, 62, 330, 16);
            m_levelLabel.Text = "Logging level:";
            m_level.SetBounds(12, 80, 200, 21);
            m_level.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (LoggingLevel level in Enum.GetValues(typeof(LoggingLevel)))
            {
                m_level.Items.Add(level);
            }
            m_pathLabel.SetBounds(12, 112, 330, 16);
            m_pathLabel.Text = "Log folder:";
            m_path.SetBounds(12, 130, 250, 20);
            m_browse.SetBounds(268, 128, 75, 23);
            m_browse.Text = "Browse...";
            m_browse.Click += BrowseClick;
            m_level.SelectedIndexChanged += (sender, e) => ActivateApply(true);
            m_path.TextChanged += (sender, e) => ActivateApply(true);
            Controls.AddRange(new Control[] { m_warning, m_levelLabel, m_level, m_pathLabel, m_path, m_browse });
        }

        /// <summary>
        /// The warning shown above the settings.
        /// </summary>
        public string WarningMessage
        {
            get { return m_warning.Text; }
            set { m_warning.Text = value; }
        }

        public LoggingLevel LoggingLevel
        {
            get { return m_level.SelectedItem == null ? LoggingLevel.All : (LoggingLevel)m_level.SelectedItem; }
            set { m_level.SelectedItem = value; }
        }

        /// <summary>
        /// On a server core installation there is no folder browser: the folder is typed in.
        /// </summary>
        public bool IsServerCore
        {
            get { return !m_browse.Enabled; }
            set { m_browse.Enabled = !value; }
        }

        public string LogPath
        {
            get { return m_path.Text; }
            set { m_path.Text = value; }
        }

        private void BrowseClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = m_path.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    m_path.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
