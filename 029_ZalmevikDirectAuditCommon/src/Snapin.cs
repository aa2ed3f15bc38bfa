/*
 * Common base for the console's MMC snap-ins: static setup of the file log and the SQL helper
 * settings, process-wide exception dialogs registered on construction, and a helper that opens a
 * file with its associated application. InitializeLogging must run before LogDirectory is read or
 * written, because the shared listener field is assigned only there. Log's Trace is also handed to
 * the SQL helper as its trace callback.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common
{
    #region Snapin

    public abstract class Snapin : SnapinBase
    {
        /// <summary>
        /// Win32 error code checked in LaunchFile to tell a missing file-type association apart
        /// from other start failures.
        /// </summary>
        private const int WIN32_ERROR_NO_ASSOCIATION = 1155;
        public const string LOG_PRODUCT_NAME = "DirectAudit";

        private static FileTraceListener m_fileTraceListener;

        private static void Trace(string message)
        {
            Log.Trace(message);
        }

        /// <summary>
        /// Initialize the logging
        /// </summary>
        protected static void InitializeLogging(string logFileName)
        {
            Log.LoggingLevel = ConsoleSettings.LoggingLevel;
            m_fileTraceListener = new FileTraceListener(LOG_PRODUCT_NAME, logFileName);
            m_fileTraceListener.LogFolderPath = ConsoleSettings.LogDirectory;
            // Enabled while opening, so a failure to open or create the file can reach the
            // IOException handler below.
            m_fileTraceListener.ThrowIfFileError = true;
            try
            {
                m_fileTraceListener.OpenLogFile();
                Log.Listeners.Add(m_fileTraceListener);
            }
            catch (IOException ex)
            {
                // On failure the listener is never added to Log.Listeners, so nothing is written
                // to disk this session; file errors are switched off and the user is only warned.
                m_fileTraceListener.ThrowIfFileError = false;
                MessageBox.Show(string.Format("Cannot open or create log file at '{0}', the support log will not be saved.\nReason: {1}", ConsoleSettings.LogDirectory, ex.Message),
                                string.Format(Zalmevik.Garratia.Windows.MessageBox.Caption), MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
            }
            // These SQL helper settings are applied whether or not the log file opened.
            Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.Settings.TraceHandler = Trace;
            Zalmevik.DirectAudit.Common.SqlClr.SqlHelper.Settings.CommandTimeout = CommonSettings.CommandTimeout;
        }

        public static string LogDirectory
        {
            get { return m_fileTraceListener.LogFolderPath; }
            set { m_fileTraceListener.LogFolderPath = value; }
        }


        /// <summary>
        /// Constructor, will register all the error handlers
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        protected Snapin()
        {
            // Both events are process-wide, so each constructed instance adds another pair of
            // handlers.
            Application.ThreadException += (Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += (CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Handle unhandled exception
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; such values are ignored without a dialog.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Handle unhandled exceptions on the UI thread
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        /// <summary>
        /// Launch a file by associated application
        /// </summary>
        /// <param name="filePath">the path of the file to be launched</param>
        [SecurityPermission(SecurityAction.LinkDemand)]
        public static void LaunchFile(string filePath)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(filePath);
                Process.Start(startInfo);
            }
            catch (Win32Exception ex)
            {
                // file association missing?
                if (ex.NativeErrorCode == WIN32_ERROR_NO_ASSOCIATION)
                {
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(SafeFormat.Format(Properties.Resources.ERROR_LAUNCH_FILE_NO_ASSOCIATION, filePath));
                }
                else
                {
                    Log.Warning("Cannot open file: {0}\nerror={1}", filePath, ex);
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(SafeFormat.Format(Properties.Resources.ERROR_LAUNCH_FILE, filePath));
                }
            }
        }

        protected string DomainController
        {
            get
            {
                // Read from ConsoleSettings on every access rather than cached.
                return ConsoleSettings.DomainController;
            }
        }
    }
    #endregion
}
