/*
 * Supports the wizards that add an audit database. A task base class checks that the SQL Server
 * service account, given as a binary SID, has the required SPNs in AD. It tells the user through a
 * caller-supplied callback and adds any missing SPNs, and on access denied it returns a script
 * instead. The static helper covers the UI side: saving that script, routing a warning to the
 * wizard's thread, asking about a database upgrade, and opening a script in Notepad offset from
 * where it first appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;
using DBResources = Zalmevik.DirectAudit.Common.Properties.Resources;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Wizards
{
    public abstract class AddDatabaseTaskBase : Logic.Task
    {
        /// <summary>
        /// Valid is true only when the account loaded and no required SPN was missing; it stays
        /// false when SPNs had to be added, when requiredSPNs is empty, or when the SID is not an
        /// account SID. SPNFixFailed and FixSPNScript are set only on access denied.
        /// </summary>
        public class CheckServiceAccountSPNResult
        {
            public string ErrorMessage { get; set; }

            public string FixSPNScript { get; set; }

            public bool SPNFixFailed { get; set; }

            public bool Valid { get; set; }
        }

        protected AddDatabaseTaskBase(ProgressFunc progFunc) : base(progFunc)
        {
        }

        protected static CheckServiceAccountSPNResult CheckServiceAccountSPN(Connection connection, string[] requiredSPNs, byte[] serviceAccountSid, AddDatabaseShowMessageBox showMessageBox)
        {
            CheckServiceAccountSPNResult result = new CheckServiceAccountSPNResult();
            // An empty list skips all AD work and returns the default result.
            if (requiredSPNs.Length != 0)
            {
                string dn = null;
                // The SID is parsed from the start of the byte array; bytes that don't form a
                // valid binary SID throw here, outside the try.
                SecurityIdentifier sid = new SecurityIdentifier(serviceAccountSid, 0);
                try
                {
                    if (sid.IsAccountSid())
                    {
                        Log.Verbose("Loading AD object by Sid '{0}'", sid.Value);
                        using (SqlInstanceServiceAccount serviceAccount = Zalmevik.DirectAudit.Common.Logic.Api.AD.SqlInstanceServiceAccount.Load(connection, sid))
                        {
                            dn = serviceAccount.DistinguishedName;
                            // find the missing SPNs
                            IList<string> missingSpns = serviceAccount.CheckMissingSPNs(requiredSPNs);
                            string[] missingSpnsArray = new string[missingSpns.Count];
                            missingSpns.CopyTo(missingSpnsArray, 0);
                            Log.Verbose("Required SQL Server SPN for AD object '{0}': {1}", dn, Log.ArrayToString(missingSpnsArray));
                            result.Valid = missingSpns.Count == 0;
                            if (!result.Valid)
                            {
                                string spnList = string.Join("\r\n", missingSpnsArray);
                                // Two or more missing SPNs select the plural prompt, one selects
                                // the singular; both get the list joined by CRLF.
                                string message = missingSpnsArray.Length > 1
                                                        ? Resources.ADD_AUDIT_STORE_DB_FIXSPNS_CONFIRM
                                                        : Resources.ADD_AUDIT_STORE_DB_FIXSPN_CONFIRM;
                                // The user is told before the change; the callback's result is not
                                // read, so AddSPNs runs once it returns.
                                showMessageBox(string.Format(CultureInfo.CurrentCulture, message, spnList));
                                Log.Verbose("Adding SQL Server SPN for AD object '{0}' : {1}", dn, Log.ArrayToString(missingSpnsArray));
                                // make sure the SPNS are there
                                serviceAccount.AddSPNs(missingSpns);
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // access denied this could happen if user does not have permission to make changes to the SPNs
                    Log.Error("Failed to fix SQL Server SPN, error={0}", ex.Message);
                    result.SPNFixFailed = true;
                    // dn is set only after the account loads, so an earlier failure builds the
                    // script from the raw SID and a failure in AddSPNs builds it from the
                    // distinguished name; the script covers all required SPNs, not just the
                    // missing ones.
                    result.FixSPNScript = string.IsNullOrEmpty(dn) ?
                        Logic.Api.AD.SqlInstanceServiceAccount.GenerateFixSPNScript(serviceAccountSid, requiredSPNs) :
                        Logic.Api.AD.SqlInstanceServiceAccount.GenerateFixSPNScript(dn, requiredSPNs);
                    result.ErrorMessage = "Permission denied";
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and rethrown with its original stack trace.
                    Log.Error("Failed to fix SQL Server SPN, error={0}", ex.Message);
                    throw;
                }
            }
            return result;
        }
    }

    public class AddDatabaseWizardHelper
    {
        /// <summary>
        /// Pixel offset added to both the x and y position of the Notepad window.
        /// </summary>
        private const int WINDOW_MOVE_SIZE = 25;

        private static class NativeMethods
        {
            // Window moving API
            [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
            public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
        }

        /// <summary>
        /// Returns true only when the user agreed, picked a file and the script was written;
        /// declining either prompt returns false with a null file name. An existing file is
        /// overwritten, and write errors propagate.
        /// </summary>
        public static bool GenerateFixSPNScript(Zalmevik.Garratia.Windows.Wizard.Wizard wizard, string scriptContent, out string scriptFileName)
        {
            scriptFileName = null;
            bool userCanceled = false;
            if (MessageBox.ShowWarningQuestion(Resources.ADD_DB_FIXSPN_GENERATE_SCRIPT) == DialogResult.Yes)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = Resources.ADD_DB_FIXSPN_GENERATE_SCRIPT_TITLE;
                saveFileDialog.Filter = Resources.ADD_DB_FIXSPN_GENERATE_SCRIPT_FILTER;
                if (saveFileDialog.ShowDialog(wizard) == DialogResult.OK)
                {
                    // save script to file
                    Log.Verbose("Filename: {0}", saveFileDialog.FileName);
                    scriptFileName = saveFileDialog.FileName;
                    using (StreamWriter writer = new StreamWriter(scriptFileName, false))
                    {
                        writer.Write(scriptContent);
                    }
                    userCanceled = true;
                }
            }
            return userCanceled;
        }

        public static void InvokeShowMessageBox(Zalmevik.Garratia.Windows.Wizard.Wizard wizard, AddDatabaseShowMessageBox addDatabaseShowMessageBox, string message)
        {
            // Off the UI thread the given delegate runs synchronously on the wizard's thread with
            // the message; on the UI thread a warning is shown directly and the delegate is not
            // called.
            if (wizard.InvokeRequired)
            {
                wizard.Invoke(addDatabaseShowMessageBox, message);
            }
            else
            {
                MessageBox.ShowWarning(message);
            }
        }

        public static void ShowDatabaseUpgradeMessage(DatabaseVersion databaseVersion, out bool upgradeDatabase)
        {
            upgradeDatabase = false;
            // Answering No throws, so on a normal return upgradeDatabase is false only when no
            // upgrade was offered.
            if (IsDatabaseUpgradeAvailable(databaseVersion))
            {
                DialogResult resultQuestion = MessageBox.ShowQuestion(DBResources.ADD_DB_UPGRADE_DATABASE);
                upgradeDatabase = resultQuestion == DialogResult.Yes;
                if (!upgradeDatabase)
                {
                    throw new IncompatibleDatabaseVersionException(DBResources.ERROR_DATABASE_VERSION_INCOMPATIBLE);
                }
            }
        }

        public static bool IsDatabaseUpgradeAvailable(DatabaseVersion databaseVersion)
        {
            // A null version counts as no upgrade, and only a Generation difference counts.
            return databaseVersion != null && databaseVersion.HasDifference(DatabaseVersionDifferenceType.Generation);
        }

        public static void OpenScriptAndMove(string scriptFile)
        {
            try
            {
                Process currentProcess = Process.Start("notepad.exe", scriptFile);

                // Wait until the app input queue is idle, at this point the window will have been created.
                currentProcess.WaitForInputIdle();
                IntPtr hWnd = currentProcess.MainWindowHandle;

                // Size is kept and the window shifts down and right, e.g. a 600x400 window at
                // (100, 80) moves to (125, 105), still 600x400.
                Rectangle r = WindowsApi.GetWindowRectangle(hWnd.ToInt32());
                int width = r.Right - r.Left;
                int height = r.Bottom - r.Top;
                int xPos = r.Left;
                int yPos = r.Top;


                NativeMethods.MoveWindow(hWnd, xPos + WINDOW_MOVE_SIZE, yPos + WINDOW_MOVE_SIZE, width, height, true);
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException, such as from WaitForInputIdle, is only traced;
                // other exceptions propagate.
                Log.Trace("Failed to Open Script and Move: {0}", ex.Message);
            }
        }
    }
}
