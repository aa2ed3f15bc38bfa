/*
 * Shows a message box with a "do not show again" check box and remembers that choice in a per-user
 * registry value. The static ShowDialog builds the form, then ToShowDialog reads the value named
 * by valueName. A stored 1 or a missing value lets the form display, and anything else skips it.
 * When the form closes with the box checked, the FormClosing handler writes the value, so later
 * calls with the same valueName return without showing. OnShown and the button handlers only write
 * trace output.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.Util.UI
{
    public partial class DoNotShowAgainDialog : Form
    {
        public enum MessageBoxType
        {
            Error,
            Question,
            Waring,
            Information,
            WarningQuestion
        }

        /// <summary>
        /// Registry value name used both by the read in ToShowDialog and by the write on closing;
        /// dialogs that pass the same name share one suppression flag.
        /// </summary>
        string m_valueName;
        MessageBoxType m_type;

        private DoNotShowAgainDialog(string message, string valueName, MessageBoxType type, string checkBoxCaption = null)
        {
            InitializeComponent();

            Text = MessageBox.GetCaption();
            m_description.Text = message;
            m_valueName = valueName;
            m_type = type;
            // A null or empty caption keeps the check box text that the designer resources set.
            if (!string.IsNullOrEmpty(checkBoxCaption))
            {
                m_notShowOption.Text = checkBoxCaption;
            }

            // Picks icon and buttons by type: Error, Information and Waring show only OK, while
            // Question and WarningQuestion show Yes and No. The designer gives each of these
            // buttons a DialogResult, so clicking one closes the form with that result.
            switch (m_type)
            {
                case MessageBoxType.Error:
                    m_pictureBox.Image = SystemIcons.Warning.ToBitmap();
                    m_okButton.Visible = true;
                    break;
                case MessageBoxType.Information:
                    m_pictureBox.Image = SystemIcons.Information.ToBitmap();
                    m_okButton.Visible = true;
                    break;
                case MessageBoxType.Question:
                    m_pictureBox.Image = SystemIcons.Question.ToBitmap();
                    m_yesButton.Visible = m_noButton.Visible = true;
                    break;
                case MessageBoxType.Waring:
                    m_pictureBox.Image = SystemIcons.Exclamation.ToBitmap();
                    m_okButton.Visible = true;
                    break;
                case MessageBoxType.WarningQuestion:
                    m_pictureBox.Image = SystemIcons.Exclamation.ToBitmap();
                    m_yesButton.Visible = m_noButton.Visible = true;
                    break;
            }
        }

        public static DialogResult ShowDialog(string message, string valueName, MessageBoxType type, string checkBoxCaption = null)
        {
            using (var dialog = new DoNotShowAgainDialog(message, valueName, type, checkBoxCaption))
            {
                // When the dialog is suppressed, the form is never displayed and callers get
                // DialogResult.None rather than Yes, No or OK, so a question caller must decide
                // what None means.
                return dialog.ToShowDialog() ? dialog.ShowDialog() : DialogResult.None;
            }
        }

        private bool ToShowDialog()
        {
            RegistryKey key = null;

            try
            {
                key = Registry.GetCurrentUserRegistryKey(true);

                if (key != null)
                {
                    // The default of 1 makes a never-written value count as "show"; once the box
                    // has been checked, the stored 0 fails this test.
                    return (int) key.GetValue(m_valueName, 1) == 1;
                }
            }
            catch (System.Security.SecurityException ex)
            {
                Trace.Error("Cannot read registry value '{0}'", m_valueName, ex);
            }
            finally
            {
                if (key != null)
                    key.Dispose();
            }

            // Reached when no key is returned or reading it raised a SecurityException, so the
            // dialog leans toward being shown.
            return true;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            
            switch (m_type)
            {
                case MessageBoxType.Error:
                    Trace.Error("Error dialog box: {0}", m_description);
                    break;
                case MessageBoxType.Information:
                    Trace.Information("Information dialog box: {0}", m_description);
                    break;
                case MessageBoxType.Question:
                    Trace.Information("Question dialog box: {0}", m_description);
                    break;
                case MessageBoxType.Waring:
                    Trace.Warning("Warning dialog box: {0}", m_description);
                    break;
                case MessageBoxType.WarningQuestion:
                    Trace.Warning("Warning question dialog box: {0}", m_description);
                    break;
            }
        }

        private void DoNotShowAgainDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a checked box writes anything, so leaving it unchecked never clears an earlier
            // suppression.
            if (m_notShowOption.Checked)
            {
                RegistryKey key = null;

                try
                {
                    key = Registry.GetCurrentUserRegistryKey(true);

                    if (key != null)
                    {
                        // Negating the checked state stores false, which the DWord kind turns into
                        // 0, the value ToShowDialog treats as suppressed.
                        key.SetValue(m_valueName, !m_notShowOption.Checked, RegistryValueKind.DWord);
                    }
                }
                catch (System.Security.SecurityException ex)
                {
                    Trace.Warning("Cannot write registry value '{0}'", m_valueName, ex);
                }
                finally
                {
                    if (key != null)
                        key.Dispose();
                }
            }
        }

        private void YesButtonClick(object sender, EventArgs e)
        {
            // Logging only; the button's DialogResult set in the designer is what closes the form.
            Trace.Information("Result: ", DialogResult.Yes);
        }

        private void NoButtonClick(object sender, EventArgs e)
        {
            Trace.Information("Result: ", DialogResult.No);
        }
    }
}
