using System;
using System.Globalization;
using System.Windows.Forms;
using System.IO;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// Script file page
    /// </summary>
    public partial class ScriptFilePage : WizardPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ScriptFilePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True if the page is valid
        /// </summary>
        public override bool IsValid
        {
            // Trimmed text, so a location of only spaces leaves the page invalid.
            get { return !string.IsNullOrEmpty(ScriptLocation); }
        }

        /// <summary>
        /// Get the script location
        /// </summary>
        public string ScriptLocation
        {
            get { return m_scriptLocation.Text.Trim(); }
        }

        /// <summary>
        /// Load event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event arguments</param>
        private void ScriptFilePage_Load(object sender, EventArgs e)
        {
            // Each time the page loads, any text already in the box is replaced with the user's
            // documents folder.
            m_scriptLocation.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Browse event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void m_browseButton_Click(object sender, EventArgs e)
        {
            Log.Verbose("Path: {0}", m_scriptLocation.Text);

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Opens the browser at the typed path, whatever text is currently in the box.
                dialog.SelectedPath = m_scriptLocation.Text;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Only an OK result changes the location. A cancelled dialog leaves the typed
                    // text as it was.
                    m_scriptLocation.Text = dialog.SelectedPath;
                    Log.Verbose("Updated path: {0}", m_scriptLocation.Text);
                }
            }
        }

        /// <summary>
        /// Location changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event arguments</param>
        private void m_scriptLocation_TextChanged(object sender, EventArgs e)
        {
            // Lets the wizard re-check IsValid after every edit.
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Next event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">The event args</param>
        private void ScriptFilePage_Next(object sender, Wizard.WizardEventArgs args)
        {
            // Validate the directory
            if (!Directory.Exists(ScriptLocation) || !Path.IsPathRooted(ScriptLocation))
            {
                MessageBox.ShowWarning(string.Format(CultureInfo.CurrentCulture, Resources.ERROR_DIRECTORY_NOT_FOUND, ScriptLocation));
                // Cancelling keeps the wizard on this page so the location can be corrected.
                args.Cancel = true;
            }
        }
    }
}
