using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Zalmevik.DirectControl.Util.UI;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Static dialog helpers. Every method logs first and shows nothing when called on a thread
    /// whose name begins with "Zalmevik worker thread"; the methods that return a result return
    /// DialogResult.Ignore in that case.
    /// </summary>
    public class MessageBox
    {
        static MessageBox()
        {
            // Runs GetCaption once so that CAPTION holds the product name before any dialog uses
            // it.
            GetCaption();
        }

        // Moved to the code to disallow derived classes to change the class member.
        private static string CAPTION = Zalmevik.Garratia.Windows.Branding.Resources.CompanyName;

        private static string m_caption = String.Empty;
        /// <summary>
        /// Get caption from assembly.
        /// </summary>
        /// <returns>Caption</returns>
        public static string GetCaption()
        {
            object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(false);
            foreach (object attr in attrs)
            {
                if (attr is System.Reflection.AssemblyProductAttribute)
                {
                    m_caption = (attr as System.Reflection.AssemblyProductAttribute).Product;
                    break;
                }
            }
            // The assembly product name replaces the branding company name only when it contains
            // something other than whitespace; otherwise the company name stays as the caption.
            if (!String.IsNullOrEmpty(m_caption) && (m_caption.Trim().Length > 0))
            {
                CAPTION = m_caption;
            }
            return CAPTION;
        }

        [Conditional("DEBUG")]
        private static void AssertNotWorkerThread()
        {
            System.Diagnostics.Debug.Assert(!IsWorkerThread());
        }

        private static bool IsWorkerThread()
        {
            string name = Thread.CurrentThread.Name;
            // Worker detection relies only on the thread name prefix. A thread left unnamed, or
            // one named differently, is treated as able to show UI.
            if (name != null && name.StartsWith("Zalmevik worker thread"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Display a dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <param name="detail">Detail error information</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowUnexpectedError(string text, string detail)
        {
            Trace.Error("Unexpected error dialog box: " + text);
            DialogResult result = DialogResult.Ignore;
            if (!IsWorkerThread())
            {
                UnexpectedErrorDialogBox errorDialog = new UnexpectedErrorDialogBox(text + "\r\n" + detail);
                errorDialog.ShowDialog();
                result= errorDialog.DialogResult;
            }
            return result;
        }

        /// <summary>
        /// Display a dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <param name="e">An exception containing full error informaiton.</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowUnexpectedError(string text, Exception e)
        {
            Trace.Error("Unexpected error dialog box: " + text);
            Trace.UnexpectedError(e);
            DialogResult result = DialogResult.Ignore;
            if (!IsWorkerThread())
            {
                // The dialog gets the caller's text followed by the full exception text, including
                // the stack trace.
                UnexpectedErrorDialogBox errorDialog = new UnexpectedErrorDialogBox(text + "\r\n" + e.ToString());
                errorDialog.ShowDialog();
                result = errorDialog.DialogResult;
            }
            return result;
        }

        /// <summary>
        /// Display a dialogbox with error information in the exception.
        /// </summary>
        /// <param name="e">An exception containing full error informaiton.</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowUnexpectedError(Exception e)
        {
            Trace.UnexpectedError(e);
            string text = e.ToString();
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                UnexpectedErrorDialogBox errorDialog = new UnexpectedErrorDialogBox(text);
                errorDialog.ShowDialog();
                result = errorDialog.DialogResult;
            }

            return result;
        }


        /// <summary>
        /// Display error dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>

        public static void ShowError(string text)
        {
            Trace.Error("Error dialog box: {0}", text);
            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Display error dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <param name="e">An exception containing full error informaiton.</param>
        public static void ShowError(string text, Exception e)
        {
            // The user sees only e.Message, while the trace gets the whole exception object.
            string error = string.Format("{0}\nReason: {1}", text, e.Message);
            Trace.Error("Error dialog box: " + text, e);
            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(error, CAPTION, MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Display warning dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        public static void ShowWarning(string text)
        {
            Trace.Warning("Warning dialog box: {0}", text);
            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Display warning dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <param name="e">An exception containing full error informaiton.</param>
        public static void ShowWarning(string text, Exception e)
        {
            string warning = string.Format("{0}\nReason: {1}", text, e.Message);
            Trace.Warning("Warning dialog box: " + text, e);
            if (!IsWorkerThread())      
            {
                System.Windows.Forms.MessageBox.Show(warning, CAPTION, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Display information dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        public static void ShowInformation(string text)
        {
            Trace.Information("Information dialog box: {0}", text);
            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Display information dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <param name="e">An exception containing full error informaiton.</param>
        public static void ShowInformation(string text, Exception e)
        {
            string info = string.Format("{0}\nReason: {1}", text, e.Message);
            Trace.Information("Information dialog box: " + text, e);
            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(info, CAPTION, MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Display question dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowQuestion(string text)
        {
            DialogResult result = DialogResult.Ignore;
            if (!IsWorkerThread())
            {
                // With Yes/No buttons only Yes or No can come back from the user; Ignore means no
                // dialog was shown.
                result = System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
            }
            Trace.Information("Question dialog box: " + text);
            Trace.Information("Result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Display question dialogbox with the given text and caption and show help button.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowQuestion(string text, string helpTopic)
        {
            DialogResult result = DialogResult.Ignore;
            if (!IsWorkerThread())
            {
                // No is the default button, and the Help button opens helpTopic inside
                // Help.HelpPath.
                result = System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, 0, Help.HelpPath,
                        System.Windows.Forms.HelpNavigator.Topic, helpTopic);
            }
            Trace.Information("Question dialog box: " + text);
            Trace.Information("Result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Display warning question dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowWarningQuestion(string text)
        {
            Trace.Information("Warning question dialog box: " + text);
            DialogResult result = DialogResult.Ignore;
            if (!IsWorkerThread())
            {
                result = System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            }
            Trace.Information("Warning question dialog box: " + text);
            Trace.Information("Result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Display warning question dialogbox with the given text and caption.
        /// </summary>
        /// <param name="text">Text to be displayed in the dialog box.</param>
        /// <returns>The DialogResult value of the message box.</returns>
        public static DialogResult ShowWarningQuestionWithCancel(string text)
        {
            Trace.Information("Warning question dialog box:" + text);
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                // Cancel is the default button, so pressing Enter does not accept the action.
                result = System.Windows.Forms.MessageBox.Show(text, CAPTION, MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
            }

            Trace.Information("Warning question dialog box:" + text);
            Trace.Information("Result:" + result.ToString());
            return result;
        }

        /// <summary>
        /// General global handler for all kinds or exceptions
        /// </summary>
        /// <param name="e">Exception</param>
        /// <returns></returns>
        public static DialogResult ShowGlobalExceptionDialog(Exception e)
        {
            // Thread aborts are only logged so that no dialog appears while a thread is shutting
            // down.
            if (e is System.Threading.ThreadAbortException)
            {
                Trace.Warning("Thread is aborted.", e);
            }
            else if (e is System.UnauthorizedAccessException)
            {
                Trace.Warning("Unauthorized access error", e);
                MessageBox.ShowWarning("Insufficient access rights to complete this action. Please contact administrator.");
            }
            else if (e is System.ApplicationException)
            {
                // TargetInvocationException is checked inside the ApplicationException branch
                // because it derives from ApplicationException; the inner exception is handled
                // instead so that the real cause is classified.
                if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
                {
                    MessageBox.ShowGlobalExceptionDialog(e.InnerException);
                }
                else
                {
                    Trace.Warning("Application error", e);
                    MessageBox.ShowError(e.Message);
                }
            }
            else if (e is System.Runtime.InteropServices.COMException)
            {
                int errorCode = (e as System.Runtime.InteropServices.COMException).ErrorCode;
                // These three HRESULT codes share the same "server is not operational" message;
                // any code not listed below falls through to the unexpected-error dialog.
                if (errorCode == unchecked((int)0x8007203a) ||
                    errorCode == unchecked((int)0x8007200f) ||
                    errorCode == unchecked((int)0x80070037))
                {
                    Trace.Warning("The server is not operational.", e);
                    MessageBox.ShowError("The server is not operational.");
                }
                else if (errorCode == unchecked((int)0x8007200e) ||
                    errorCode == unchecked((int)0x800704c9) ||
                    errorCode == unchecked((int)0x8007054b))
                {
                    Trace.Warning("LDAP error occurred", e);
                    MessageBox.ShowError(e.Message);
                }
                else if (errorCode == unchecked((int)0x8007203b))
                {
                    Trace.Warning("A local error has occoured", e);
                    // Message and hint are joined with no separator, so the hint follows the last
                    // character of e.Message directly.
                    string warning = string.Format("{0}{1}", e.Message, "Maybe the clocks on the client and server machines are skewed.");
                    MessageBox.ShowError(warning);
                }
                else
                {
                    MessageBox.ShowUnexpectedError(e);
                }
            }
            else if (e is System.ComponentModel.WarningException)
            {
                if (e.InnerException != null)
                {
                    MessageBox.ShowWarning(e.Message, e.InnerException);
                }
                else
                {
                    MessageBox.ShowWarning(e.Message);
                }
            }
            else if (e is System.Configuration.ConfigurationErrorsException)
            {
                // The inner message is added only when the inner exception is itself a
                // ConfigurationErrorsException; otherwise a trailing empty second sentence appears
                // after ". ".
                string message = string.Format("{0}. {1}\n\n" + "Please quit the console now and restart after configuration is fixed.", e.Message,
                    e.InnerException is System.Configuration.ConfigurationErrorsException ? e.InnerException.Message : string.Empty);
                Trace.Warning(message);
                MessageBox.ShowError(message);
            }
            else
            {
                MessageBox.ShowUnexpectedError(e);
            }

            // Always Ignore, whatever the user chose in any dialog shown above.
            return DialogResult.Ignore;
		}
    }
}
