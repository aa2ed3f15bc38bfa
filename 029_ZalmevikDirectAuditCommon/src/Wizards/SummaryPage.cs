using System;
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    /// <summary>
    /// User Summary page
    /// </summary>
    public partial class SummaryPage : Zalmevik.Garratia.Windows.Wizard.WizardPage
    {
        /// <summary>
        /// Database display name
        /// </summary>
        private string m_database;

        /// <summary>
        /// Event for prompting the user for script settings
        /// </summary>
        public event EventHandler ShowScriptClicked;

        /// <summary>
        /// Constructor
        /// </summary>
        protected SummaryPage()
        {
            // Protected, so only a derived page can create a summary page.
            InitializeComponent();
        }

        /// <summary>
        /// Database name
        /// </summary>
        public string DatabaseName
        {
            set { m_database = value; }
            get { return m_database; }
        }

        /// <summary>
        /// Element visible
        /// </summary>
        public bool OptionVisible
        {
            get { return m_option.Visible; }
            set { m_option.Visible = value; }
        }

        /// <summary>
        /// Element text
        /// </summary>
        public string OptionText
        {
            get { return m_option.Text; }
            set { m_option.Text = value; }
        }

        /// <summary>
        /// Element checked
        /// </summary>
        public bool OptionChecked
        {
            // A hidden option always reads as unchecked, whatever state its box holds. The box
            // starts checked.
            get { return OptionVisible && m_option.Checked; }
            set { m_option.Checked = value; }
        }

        /// <summary>
        /// Button visible
        /// </summary>
        public bool ButtonVisible
        {
            get { return m_button.Visible; }
            set { m_button.Visible = value; }
        }

        /// <summary>
        /// Button text
        /// </summary>
        public string ButtonText
        {
            get { return m_button.Text; }
            set { m_button.Text = value; }
        }

        /// <summary>
        /// Custom execute as domain or user
        /// </summary>
        public string CustomExecuteAs { get; set; }

        /// <summary>
        /// Summary
        /// </summary>
        public string Summary
        {
            // Lines are joined with '\n', matching the split in the setter, so a value round-trips
            // unless it contains "\r\n".
            get { return string.Join("\n", m_summaryField.Lines); }

            set
            {
                // Null clears the field instead of being split.
                if (value == null)
                {
                    m_summaryField.Text = null;
                }
                else
                {
                    // Each '\n' starts a new line. A trailing '\n' adds one empty last line.
                    m_summaryField.Lines = value.Split('\n');
                }
            }
        }

        /// <summary>
        /// Open SQL script in notepad
        /// </summary>
        /// <param name="scriptFile">Script file</param>
        protected void OpenScript(string scriptFile)
        {
            // The file is passed to notepad as its argument. Process.Start returns without waiting
            // for notepad to close.
            System.Diagnostics.Process.Start("notepad.exe", scriptFile);
        }

        /// <summary>
        /// Script button clicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void m_scriptButton_Click(object sender, EventArgs e)
        {
            // Nothing happens on a click when no handler is attached.
            if (ShowScriptClicked != null)
            {
                ShowScriptClicked(sender, e);
            }
        }
    }
}
