using System;
using System.DirectoryServices;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using System.Web;
using System.Reflection;
using System.Threading;

using Branding = Zalmevik.Garratia.Windows.Branding;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Specialized tracelistener for use with Zalmevik CIMS
    /// </summary>
    public class CimsTraceListener : TextWriterTraceListener
    {
        private const string LOG_FOLDER = "log";
        //
        // Value to describe the unexpected error
        //
        private const string UNEXPECTED_ERROR = "_error";

        //
        // Unexpected error caught, it will log extra log file into log folder.
        //
        private bool m_unexpected;

        public CimsTraceListener(Version version)
            : this(version, false)
        {

        }

        /// <summary>
        /// Parameter constructor
        /// </summary>
        /// <param name="version">CIMS version</param>
        /// <param name="unexpectedErrorTrace">Trace the error log into another log name with "_error"</param>
        public CimsTraceListener(Version version, bool unexpectedErrorTrace)
            : this(version,unexpectedErrorTrace, "Directory Control", "zalmevikdc", true)
        {

        }

        /// <summary>
        /// Constructor with product settings
        /// </summary>
        /// <param name="version">CIMS version</param>
        /// <param name="unexpectedErrorTrace">Unexpected error trace</param>
        /// <param name="productName">Product name</param>
        /// <param name="logFileNamePrefix">Log file name prefix</param>
        /// <param name="isUiSupported">Whether support UI</param>
        public CimsTraceListener(Version version, bool unexpectedErrorTrace, string productName, string logFileNamePrefix, bool isUiSupported)
        {
            m_unexpected = unexpectedErrorTrace;
            m_version = version;

            //Customize the display for different product lines -- but no effect for current support
            m_isUiSupported = isUiSupported;
            m_productName = productName;
            m_logFileNamePrefix = logFileNamePrefix;

            // The log file is opened and the header written during construction.
            Update(Trace.LogFolderPath);
        }

        /// <summary>
        /// Update trace listener context
        /// </summary>
        /// <param name="newPath">Log folder path</param>
        public void Update(string newPath)
        {
            string logPath = null;

            try
            {
                StreamWriter sw = null;
                
                logPath = GetLogFilePath(newPath);
                if (!String.IsNullOrEmpty(logPath))
                {
                    //Remove ReadOnly attribute
                    if (File.Exists(logPath))
                    {
                        // Clears the ReadOnly attribute first, since opening for write would fail
                        // on a read-only file.
                        File.SetAttributes(logPath, FileAttributes.Normal);
                    }

                    // Allow sharing
                    Stream fs = File.Open(logPath, FileMode.OpenOrCreate,
                        FileAccess.ReadWrite, FileShare.ReadWrite);

                    // Immediately append to end of file
                    sw = new StreamWriter(fs);
                    // Position is set to the end so earlier sessions of the same day are kept and
                    // new lines append.
                    fs.Position = fs.Length;

                    // Separate from the previous session's log.
                    if (fs.Length > 0)
                    {
                        sw.WriteLine("\r\n");
                    }

                    //
                    // Allow interlaced log read
                    //
                    sw.AutoFlush = true;

                    // Writer is swapped under the same lock the write overrides take, so no write
                    // sees a half-replaced writer.
                    lock (this)
                    {
                        Writer = sw;
                    }

                    //Write message to the log file
                    WriteHeaderInfo();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(Properties.Resources.ERROR_EMPTY_LOG_FILE_PATH);
                    // A message box is shown only outside an ASP.NET request and when UI is
                    // allowed, since a web process cannot show dialogs.
                    if (HttpContext.Current == null && m_isUiSupported)
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.ERROR_EMPTY_LOG_FILE_PATH, String.Format("{0} Support Log", Branding.Resources.CompanyName), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (IOException e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Can not open log file {0}\nReason: {1}", logPath, e));
                if (HttpContext.Current == null && m_isUiSupported)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("Cannot open or create log file '{0}', the support log will not be saved.\nReason: {1}", logPath, e.Message), String.Format("{0} Support Log", Branding.Resources.CompanyName), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                System.Diagnostics.Trace.WriteLine("Insufficient access rights to open log file.\n" + e.ToString());
                if (HttpContext.Current == null && m_isUiSupported)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("Insufficient access rights to open or create log file '{0}', the support log will not be saved.\nReason: {1}", logPath, e.Message),
                                    String.Format("{0} Support Log", Branding.Resources.CompanyName), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (ArgumentException e)
            {
                System.Diagnostics.Trace.WriteLine("Illegal charaters in the folder path.\n" + e.ToString());
                if (HttpContext.Current == null && m_isUiSupported)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format("Illegal charaters in the folder path '{0}', the support log will not be saved.\nReason: {1}", logPath, e.Message),
                                    String.Format("{0} Support Log", Branding.Resources.CompanyName), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Compose log file path
        /// </summary>
        /// <param name="logFolderPath">Log folder path</param>
        /// <returns></returns>
        private string GetLogFilePath(string logFolderPath)
        {
            string fileName = string.Empty;
            // An empty argument falls back to Paths.LogFolderPath.
            string folder = String.IsNullOrEmpty(logFolderPath) ? Paths.LogFolderPath : logFolderPath;
            if (!String.IsNullOrEmpty(folder))
            {
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Any failure to create the folder yields an empty file name, which Update
                    // reports as an empty log path.
                    folder = null;
                }
                catch (IOException)
                {
                    folder = null;
                }
                catch (ArgumentException)
                {
                    folder = null;
                }
            }

            if (!String.IsNullOrEmpty(folder))
            {
                // Prefix comes first as argument 5; for example prefix zalmevikdc, version 1.2 on
                // 2024-3-7 gives zalmevikdc_2024_3_7_1.2.log, with _error before .log when error
                // tracing is on. Month and day are not zero-padded.
                fileName = Path.Combine(folder, String.Format("{5}_{0}_{1}_{2}_{3}{4}.log",
                                       DateTime.Now.Year,
                                       DateTime.Now.Month,
                                       DateTime.Now.Day,
                                       m_version.ToString(),
                                       m_unexpected ? UNEXPECTED_ERROR : String.Empty,
                                       m_logFileNamePrefix));
            }
            return fileName;
        }

        /// <summary>
        /// Write header infomation into log file
        /// <remarks>Used to expose the header information into log file</remarks>
        /// </summary>
        private void WriteHeaderInfo()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Version assemblyVersion = assembly.GetName().Version;

            string userName = string.Empty;
            string userDomain = string.Empty;
            // Network session identity, which can differ from the local Environment user written
            // below.
            Credential.GetCurrentUserInfo(false, ref userName, ref userDomain);

            bool is64os = Validation.Is64BitWindowsOS();
            string osVersion = is64os ? "64-bit" : "32-bit";

            WriteLine("==============================================================================================================");

            WriteLine(String.Empty);
            WriteLine(String.Format("\t{2} {3} [Version: {0}] Logging started at {1}", assemblyVersion.ToString(), DateTime.Now.ToString(), Branding.Resources.CompanyName,m_productName));
            WriteLine(String.Empty);

            WriteLine(String.Format("\tOS Version: {0}({1})\tCLR Version: {2}", Environment.OSVersion.ToString(), osVersion, Environment.Version.ToString()));
            WriteLine(String.Format("\tLanguage: {0}\tUI Language: {1}", Thread.CurrentThread.CurrentCulture.DisplayName, Thread.CurrentThread.CurrentUICulture.DisplayName));
            WriteLine(String.Format("\tUser Domain: {0}\tUsername(Local Session):   {1}", Environment.UserDomainName, Environment.UserName));
            WriteLine(String.Format("\tUser Domain: {0}\tUsername(Network Session): {1}", userDomain, userName));
            // IntPtr.Size times 8 gives the process bitness, 32 or 64, independent of the OS
            // bitness above.
            WriteLine(String.Format("\tLoglevel: {0}\tMode: {1}-bit", Trace.TraceLevel.ToString(), IntPtr.Size * 8));
            WriteLine(String.Empty);
            WriteLine("==============================================================================================================");
            WriteLine(String.Empty);
            WriteLine(String.Empty);
        }

        #region Overrided methods

        /// <summary>
        /// OVerride base method to log user object
        /// </summary>
        /// <param name="o">User object</param>
        public override void WriteLine(object o)
        {
            // A null object throws here.
            WriteLine(o.ToString());
        }

        /// <summary>
        /// Override base method to log user object with category information
        /// </summary>
        /// <param name="o">Log object</param>
        /// <param name="category">Category</param>
        public override void WriteLine(object o, string category)
        {
            WriteLine(o.ToString(), category);
        }

        /// <summary>
        /// Override base function to log user message
        /// </summary>
        /// <param name="message"></param>
        public override void WriteLine(string message)
        {
            string threadName = Thread.CurrentThread.Name ?? "<Unnamed thread>";
            DateTime now = DateTime.Now;
            string time = now.ToString();
            string msgToWrite = String.Format("[ {0} | {1} ] {2}", threadName, time, message);

            // Also sent to the other registered listeners, so this listener is not the only sink
            // for its own output.
            System.Diagnostics.Trace.WriteLine(msgToWrite);

            //
            // There will be two context context trace listeners in the process space,
            // So, trace the standard log information actively
            //
            lock (this)
            {
                // Use the customized write line, TraceEvent will pass it here
                base.WriteLine(msgToWrite);
            }
        }

        /// <summary>
        /// Override base function to log user messge with category
        /// </summary>
        /// <param name="message">Message object</param>
        /// <param name="category">Log category</param>
        public override void WriteLine(string message, string category)
        {
            string newMessage = String.Format("[ {0} ] {1}", category, message);
            WriteLine(newMessage);
        }

        /// <summary>
        /// Override base method to log user object
        /// </summary>
        /// <param name="o">User object</param>
        public override void Write(object o)
        {
            Write(o.ToString());
        }

        /// <summary>
        /// Override base method to log user object with category information
        /// </summary>
        /// <param name="o">Log object</param>
        /// <param name="category">Category</param>
        public override void Write(object o, string category)
        {
            Write(o.ToString(), category);
        }

        /// <summary>
        /// Override base function to log user message
        /// </summary>
        /// <param name="message"></param>
        public override void Write(string message)
        {
            string threadName = Thread.CurrentThread.Name ?? "<Unnamed thread>";
            DateTime now = DateTime.Now;
            string time = now.ToString();
            string msgToWrite = String.Format("[ {0} | {1} ] {2}", threadName, time, message);

            System.Diagnostics.Trace.Write(msgToWrite);

            //
            // There will be two context context trace listeners in the process space,
            // So, trace the standard log information actively
            //
            lock (this)
            {
                // Use the customized write line, TraceEvent will pass it here
                base.Write(msgToWrite);
            }
        }

        /// <summary>
        /// Override base function to log user messge with category
        /// </summary>
        /// <param name="message">Message object</param>
        /// <param name="category">Log category</param>
        public override void Write(string message, string category)
        {
            string newMessage = String.Format("[ {0} ] {1}", category, message);
            Write(newMessage);
        }

        /// <summary>
        /// Override base function to log trace event
        /// </summary>
        /// <param name="eventCache">Trace event cache context</param>
        /// <param name="source">The traced source</param>
        /// <param name="eventType">The trace event type</param>
        /// <param name="id">Id</param>
        /// <param name="message">Message</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Category labels are padded to the same width so log columns line up.
            switch (eventType)
            {
                case TraceEventType.Critical:
                    WriteLine(message, "Critical   ");
                    break;

                case TraceEventType.Error:
                    WriteLine(message, "Error      ");
                    break;

                case TraceEventType.Warning:
                    WriteLine(message, "Warning    ");
                    break;

                case TraceEventType.Information:
                    WriteLine(message, "Information");
                    break;

                case TraceEventType.Verbose:
                    WriteLine(message, "Verbose    ");
                    break;

                default:
                    WriteLine(message);
                    break;
            }
        }
        #endregion

        #region Private definitions

        /// <summary>
        /// Folder name taken from the branding resources
        /// </summary>
        private static string ZALMEVIK_FOLDER = Branding.Resources.DirectManage;

        private bool m_isUiSupported = true;
        private string m_productName = "Directory Control";
        private string m_logFileNamePrefix = "zalmevikdc";
        private Version m_version = new Version();
        #endregion
    }
}
