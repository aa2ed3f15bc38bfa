/*
 * Static front end for the program's dialogs. Each Show method logs the text through Log at a
 * level matching its kind, then shows either a standard Windows Forms message box or, for
 * unexpected errors, an UnexpectedErrorDialogBox, captioned with the shared Caption. Overloads
 * without an owner pass a null owner to the full overload. When the calling thread's name marks it
 * as a worker, nothing is displayed, and methods that return a result give DialogResult.Ignore.
 * ShowGlobalExceptionDialog sorts an exception by type, and COM errors by error code, into one of
 * these methods.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

using Zalmevik.Garratia.Windows.Branding;
using Zalmevik.Garratia.Windows.Properties;

namespace Zalmevik.Garratia.Windows
{
    public static class MessageBox
    {
        /// <summary>
        /// Shared by every dialog here and by UnexpectedErrorDialogBox; it starts as the branding
        /// company name, and a change through Caption applies to all later calls.
        /// </summary>
        static string m_gCaption = Zalmevik.Garratia.Windows.Branding.Resources.CompanyName;

        public static string Caption
        {
            get { return m_gCaption; }
            set { m_gCaption = value; }
        }

        /// <summary>
        /// Conditional on DEBUG, so calls to it are compiled out of other builds; in DEBUG it fails
        /// an assertion when called on a worker thread.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertNotWorkerThread()
        {
            bool isWorker = IsWorkerThread();
            Debug.Assert(!isWorker, "Dialog box displayed on worker thread.");
        }

        /// <summary>
        /// A thread counts as a worker only by its name starting with the fixed prefix; an unnamed
        /// thread, whose Name is null, is never a worker.
        /// </summary>
        private static bool IsWorkerThread()
        {
            string currentName = Thread.CurrentThread.Name;
            if (currentName != null && currentName.StartsWith("Zalmevik worker thread"))
                return true;

            return false;
        }

        #region Unexepected Errors

        public static DialogResult ShowUnexpectedError(string text, string detail)
        {
            return ShowUnexpectedError(null, text, detail);
        }

        /// <summary>
        /// The log entry is written even on a worker thread, where no dialog appears and Ignore is
        /// returned; otherwise the result is whatever DialogResult the error dialog closed with.
        /// </summary>
        public static DialogResult ShowUnexpectedError(IWin32Window owner, string text, string detail)
        {
            Log.Critical("Unexpected error dialog box: {0}", text);
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                // Text and detail are joined with CRLF so the detail starts on its own line in the
                // dialog's text box.
                UnexpectedErrorDialogBox dlg = new UnexpectedErrorDialogBox(text + "\r\n" + detail);
                dlg.ShowDialog(owner);
                result = dlg.DialogResult;
            }

            return result;
        }

        public static DialogResult ShowUnexpectedError(string text, Exception e)
        {
            return ShowUnexpectedError(null, text, e);
        }

        public static DialogResult ShowUnexpectedError(IWin32Window owner, string text, Exception e)
        {
            Log.Critical("Unexpected error dialog box: {0}\n{1}", text, e);
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                // e.ToString() carries the exception type, message and stack trace, so the detail
                // shown and saved includes the stack.
                UnexpectedErrorDialogBox dlg = new UnexpectedErrorDialogBox(text + "\r\n" + e.ToString());
                dlg.ShowDialog(owner);
                result = dlg.DialogResult;
            }

            return result;
        }

        public static DialogResult ShowUnexpectedError(Exception e)
        {
            return ShowUnexpectedError((IWin32Window)null, e);
        }

        public static DialogResult ShowUnexpectedError(IWin32Window owner, Exception e)
        {
            Log.Critical("Unexpected error: {0}", e);
            // Only the exception's full text is shown, with no caller text in front of it.
            string text = e.ToString();
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                UnexpectedErrorDialogBox dlg = new UnexpectedErrorDialogBox(text);
                dlg.ShowDialog(owner);
                result = dlg.DialogResult;
            }

            return result;
        }

        #endregion
        #region Error Messages

        public static void ShowError(string text)
        {
            ShowError(null, text);
        }
        
        /// <summary>
        /// Errors log at Verbose, while warnings, information and questions log at Trace, and
        /// unexpected errors at Critical.
        /// </summary>
        public static void ShowError(IWin32Window owner, string text)
        {
            Log.Verbose("Error dialog box: {0}", text);

            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(owner, text, m_gCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public static void ShowError(string text, Exception e)
        {
            ShowError(null, text, e);
        }

        /// <summary>
        /// Only e.Message goes into the dialog, while the whole exception is logged. Example: text
        /// "Save failed" with message "Disk full" shows "Save failed", a newline, then "Reason:
        /// Disk full".
        /// </summary>
        public static void ShowError(IWin32Window owner, string text, Exception e)
        {
            string message = String.Format("{0}\nReason: {1}", text, e.Message);
            Log.Verbose("Error dialog box: {0}: {1}", text, e);

            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(owner, message, m_gCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        #endregion

        #region Warning Messages

        public static void ShowWarning(string text)
        {
            ShowWarning(null, text);
        }

        public static void ShowWarning(IWin32Window owner, string text)
        {
            Log.Trace("Warning dialog box: {0}", text);

            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(owner, text, m_gCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        public static void ShowWarning(string text, Exception e)
        {
            ShowWarning(null, text, e);
        }

        public static void ShowWarning(IWin32Window owner, string text, Exception e)
        {
            string message = String.Format("{0}\nReason: {1}", text, e.Message);
            Log.Trace("Warning dialog box: {0}", text, e);

            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(owner, message, m_gCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        #endregion

        #region Information Messages

        public static void ShowInformation(string text)
        {
            ShowInformation(null, text);
        }

        public static void ShowInformation(IWin32Window owner, string text)
        {
            Log.Trace("Information dialog box: {0}", text);

            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(owner, text, m_gCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        public static void ShowInformation(string text, Exception e)
        {
            ShowInformation(null, text, e);
        }

        public static void ShowInformation(IWin32Window owner, string text, Exception e)
        {
            string message = String.Format("{0}\nReason: {1}", text, e.Message);
            Log.Trace("Information dialog box: {0}", text, e);

            if (!IsWorkerThread())
            {
                System.Windows.Forms.MessageBox.Show(owner, message, m_gCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        #endregion

        #region Question Messages

        public static DialogResult ShowQuestion(string text)
        {
            return ShowQuestion(null, text);
        }

        /// <summary>
        /// The result is logged after the dialog closes; on a worker thread both the logged and the
        /// returned result are Ignore, neither Yes nor No, so a test for Yes fails.
        /// </summary>
        public static DialogResult ShowQuestion(IWin32Window owner, string text)
        {
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                result = System.Windows.Forms.MessageBox.Show(owner, text, m_gCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }

            Log.Trace("Question dialog box: {0}", text);
            Log.Trace("Result: {0}", result.ToString());
            return result;
        }

        public static DialogResult ShowQuestion(string text, string helpPath, string helpTopic)
        {
            return ShowQuestion(null, text, helpPath, helpTopic);
        }

        public static DialogResult ShowQuestion(IWin32Window owner, string text, string helpPath, string helpTopic)
        {
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                // Button2 makes No the default, and passing a help file path adds a Help button
                // that opens helpTopic in that file.
                result = System.Windows.Forms.MessageBox.Show(owner, text, m_gCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2, 0, helpPath, HelpNavigator.Topic, helpTopic);
            }

            Log.Trace("Question dialog box: {0}", text);
            Log.Trace("Result: {0}", result.ToString());
            return result;
        }

        #endregion

        #region Warning Question Messages

        public static DialogResult ShowWarningQuestion(string text)
        {
            return ShowWarningQuestion(null, text, MessageBoxButtons.YesNo);
        }

        public static DialogResult ShowWarningQuestion(IWin32Window owner, string text)
        {
            return ShowWarningQuestion(owner, text, MessageBoxButtons.YesNo);
        }

        public static DialogResult ShowWarningQuestion(string text, MessageBoxButtons buttons)
        {
            return ShowWarningQuestion(null, text, buttons);
        }

        /// <summary>
        /// Button2 is the default, so pressing Enter picks the second button, such as No for YesNo
        /// or Cancel for OKCancel.
        /// </summary>
        public static DialogResult ShowWarningQuestion(IWin32Window owner, string text, MessageBoxButtons buttons)
        {
            Log.Trace("Warning question dialog box: {0}", text);
            DialogResult result = DialogResult.Ignore;

            if (!IsWorkerThread())
            {
                result = System.Windows.Forms.MessageBox.Show(owner, text, m_gCaption, buttons, 
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            }

            Log.Trace("Warning question dialog box: {0}", text);
            Log.Trace("Result: {0}", result.ToString());
            return result;
        }

        #endregion

        #region Global Exception Handler

        // Handle exception thrown by application thread
        public static DialogResult ShowGlobalExceptionDialog(Exception e)
        {
            return ShowGlobalExceptionDialog(null, e);
        }
        /// <summary>
        /// Every branch reports through the other methods here, and the method returns Ignore
        /// whatever the user clicked. A thread abort is only logged, with no dialog.
        /// </summary>
        public static DialogResult ShowGlobalExceptionDialog(IWin32Window owner, Exception e)
        {
            if (e is System.Threading.ThreadAbortException)
            {
                Log.Verbose("Thread is aborted.", e);
            }
            else if (e is UnauthorizedAccessException)
            {
                Log.Verbose("Unauthorized access error", e);
                ShowWarning(owner, "Insufficient access rights to complete this action. Please contact administrator.");
            }
            else if (e is ApplicationException)
            {
                // TargetInvocationException derives from ApplicationException, so it is tested
                // inside this branch; its inner exception goes back through the same dispatch,
                // once per nested wrapper.
                if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
                {
                    // This is ApplicationException due to InvokeMember, display the inner exception
                    ShowGlobalExceptionDialog(owner, e.InnerException);
                }
                else
                {
                    Log.Verbose("Application error", e);
                    ShowError(owner, e.Message);
                }
            }
            else if (e is System.Runtime.InteropServices.COMException)
            {
                // ErrorCode holds the HRESULT; the unchecked casts turn the hex literals, which
                // exceed int's range, into the matching negative int values. Codes are grouped by
                // the message the user sees, and any other code falls back to the unexpected error
                // dialog.
                int err = ((System.Runtime.InteropServices.COMException)e).ErrorCode;
                if (err == unchecked((int) 0x8007203A) ||
                    err == unchecked((int) 0x8007200F) ||
                    err == unchecked((int) 0x80070037) ||
                    err == unchecked((int) 0x80072746))
                {
                    Log.Verbose("The server is not operational.", e);
                    ShowError(owner, "The server is not operational.");
                }
                else if (err == unchecked((int) 0x8007200E) ||
                         err == unchecked((int) 0x800704C9))
                {
                    Log.Verbose("LDAP error occurred", e);
                    ShowError(owner, e.Message);
                }
                else if (err == unchecked((int) 0x8007054B))
                {
                    Log.Verbose("The specified domain did not exist", e);
                    ShowError(owner, "The specified domain either does not exist or could not be contacted.");
                }
                else if (err == unchecked((int) 0x8007203B))
                {
                    Log.Verbose("A local error has occoured", e);
                    ShowError(owner, "A local error has occurred. Maybe the clocks on the client and server machines are skewed.");
                }
                else
                {
                    ShowUnexpectedError(owner, e);
                }
            }
            else if (e is WarningException)
            {
                // We may be displaying a wrapped warning exception
                if (e.InnerException != null)
                    ShowWarning(owner, e.Message, e.InnerException);
                else
                    ShowWarning(owner, e.Message);
            }
            else
            {
                // Anything not matched above, including a plain Exception, opens the unexpected
                // error dialog with the full exception text.
                ShowUnexpectedError(owner, e);
            }

            return DialogResult.Ignore;
        }

        #endregion
    }
}
