/*
 * Shows one connection-test step: a description line, a three-way outcome shown by which of three
 * link labels is visible, an optional result line and a read-only log box. All three outcome links
 * and the arrow image call ExpandCollapse, which toggles the log box and swaps the arrow between
 * right and down.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public partial class ConnectionTestResultPanel : UserControl
    {
        private System.Collections.Generic.List<Exception> m_exceptions = new System.Collections.Generic.List<Exception>();

        public ConnectionTestResultPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Description text
        /// </summary>
        public string Description
        {
            get
            {
                return m_nameLabel.Text;
            }
            set
            {
                m_nameLabel.Text = value;
            }
        }

        /// <summary>
        /// Log message
        /// </summary>
        public string LogMessage
        {
            get
            {
                return m_progress.Text;
            }
            set
            {
                m_progress.Text = value;
            }
        }

        /// <summary>
        /// Result message
        /// </summary>
        public string ResultMessage
        {
            get
            {
                return m_result.Text;
            }
            set
            {
                m_result.Text = value;
                // Null, empty or whitespace-only text hides the label, so no blank row is left in
                // the layout.
                m_result.Visible = !string.IsNullOrWhiteSpace(value);
            }
        }

        /// <summary>
        /// Result
        /// </summary>
        public bool? Success
        {
            get
            {
                // The state lives only in label visibility, and Control.Visible reads false while
                // the control or a parent is hidden, so this returns null whenever the panel is
                // not on screen.
                if (m_successLabel.Visible) return true;
                if (m_failureLabel.Visible) return false;

                // not complete yet
                return null;
            }
            set
            {
                // True shows only the success link, false only the failure link, and null only the
                // info link, so exactly one of the three is visible after any set.
                m_successLabel.Visible = value.HasValue && value.Value;
                m_failureLabel.Visible = value.HasValue && !value.Value;
                m_infoLabel.Visible = !value.HasValue;
            }
        }

        /// <summary>
        /// link to view the log
        /// </summary>
        private void LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExpandCollapse();
        }

        private void ExpandClickd(object sender, EventArgs e)
        {
            ExpandCollapse();
        }
        
        private void ExpandCollapse()
        {
            // XOR with true flips the current value: a hidden log box becomes shown and a shown
            // one becomes hidden.
            m_progress.Visible ^= true;
            m_expand.Image = m_progress.Visible ? Properties.Resources.NAVIGATE_DOWN : Properties.Resources.NAVIGATE_RIGHT;
        }
    }
}
