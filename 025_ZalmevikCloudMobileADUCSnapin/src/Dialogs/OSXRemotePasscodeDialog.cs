/*
 * Modal dialog that asks for a six-digit passcode twice. Pressing OK closes the dialog only when
 * validation passes; otherwise it shows an error and stays open. Callers read the values through
 * the properties after an OK result.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    public partial class OSXRemotePasscodeDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        public OSXRemotePasscodeDialog(string name)
        {
            InitializeComponent();
            // The caller's name becomes the window caption.
            this.Text = name;
        }

        /// <summary>
        /// OK button
        /// </summary>
        private void m_okButton_Click(object sender, EventArgs e)
        {
            string errMsg = string.Empty;
            if (string.IsNullOrEmpty(this.m_passcode.Text))
            {
                errMsg = Resources.ERROR_OSX_REMOTE_PASSCODE_NULL;
            }
            else if (this.m_passcode.Text.Length != 6 || !this.m_passcode.Text.All(c => char.IsDigit(c)))
            {
                // "12345" fails the length check and "12a456" fails the digit check. char.IsDigit
                // also accepts Unicode decimal digits from other scripts.
                errMsg = Resources.ERROR_OSX_REMOTE_PASSCODE_LENGTH;
            }
            else if (!this.m_passcode.Text.Equals(this.m_rePasscode.Text))
            {
                // Only reached when the first box is valid. The comparison is exact and ordinal.
                errMsg = Resources.ERROR_OSX_REMOTE_PASSCODE_MATCH;
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(errMsg);
                return;
            }

            // Setting DialogResult ends the modal loop and returns OK to the caller.
            this.DialogResult = DialogResult.OK;
        }


        /// <summary>
        /// Return passcode
        /// </summary>
        public string Passcode
        {
            get { return m_passcode.Text; }
            set { m_passcode.Text = value; }
        }
        /// <summary>
        /// Return re-typed passcode
        /// </summary>
        public string RePasscode
        {
            get { return m_rePasscode.Text; }
            set { m_rePasscode.Text = value; }
        }
    }
}
