using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using Microsoft.SSPI;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Writes traces to files named by m_logFileNameFormat, one file per calendar day and, when a
    /// max size is set, a numbered sequence within the day. Every write path locks the instance and
    /// checks rotation before writing.
    /// </summary>
    public class FileTraceListener : TraceListener
    {
        // 
        // File path parameters
        // 
        private string m_logFolderPath = DEFAULT_LOG_FOLDER;
        private bool m_isLogFileOpened;
        private string m_productName;
        private string m_productVersion;
        private string m_logFilePath;
        private string m_logFileNameFormat;

        // 
        // File stream info
        // 
        private FileStream m_fileStream;
        private StreamWriter m_writer;

        // 
        // File properties
        // 
        private bool m_longHeaderInfo;
        /// <summary>
        /// Only the day, month and year stored at open time are compared, so rotation happens on
        /// the first write after local midnight, not at midnight itself.
        /// </summary>
        private bool m_rotateOnNewDay = true;  // If we will rotate log file on new day
        private int m_currentYear;
        private int m_currentMonth;
        private int m_currentDay;
        /// <summary>
        /// Sequence of the open file within the day, 0 to 999. It stays 0 when no max size is set.
        /// </summary>
        private int m_sequenceNumber;

        // 
        // Perfomance Properties
        // 
        private int m_memoryBufferSize;
        /// <summary>
        /// Zero or less disables size rotation and drops the sequence number from the file name.
        /// </summary>
        private long m_maxFileSize;

        // 
        // Constant
        // 
        private const string DEFAULT_LOG_FOLDER = @"C:\Logs";
        private const SourceLevels DEFAULT_LOG_LEVEL = SourceLevels.Information;
        private const int DEFAULT_BUFFER_SIZE = 0;
        private const int MAX_SEQUENCE_NUMBER = 999;

        /// <summary>
        /// This event fired on log rotated
        /// </summary>
        public event EventHandler LogFileRotated;

        /// <summary>
        /// Initializes a new instance of the FileTraceListener class using the specified product name, to be used for logging to file with specified 
        /// log file name format. A log file would continue growing untill manually rotated.
        /// </summary>
        /// <param name="logFileNameFormat"> the log file name format. A log file name can only have one format parameter {0};
        /// other parts of the log file name must be static and legal</param>
        public FileTraceListener(string logFileNameFormat)
            : this(String.Empty, logFileNameFormat, true, DEFAULT_BUFFER_SIZE, String.Empty)
        {
        }

        public FileTraceListener(string productName, string logFileNameFormat)
            : this(productName, logFileNameFormat, true, DEFAULT_BUFFER_SIZE, String.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileTraceListener class using the specified product name, to be used for logging to file with specified 
        /// log file name format. A log file would continue growing untill manually rotated.
        /// </summary>
        /// <param name="logFileNameFormat"> the log file name format. A log file name can only have one format parameter {0};
        /// other parts of the log file name must be static and legal</param>
        /// <param name="longHeaderInfo"> indicate if we should log user, os info, etc.
        public FileTraceListener(string productName, string logFileNameFormat, bool longHeaderInfo)
            : this(productName, logFileNameFormat, longHeaderInfo, DEFAULT_BUFFER_SIZE, String.Empty)
        {
        }

        public FileTraceListener(string productName, string logFileNameFormat, bool longHeaderInfo, string productVersion)
            : this(productName, logFileNameFormat, longHeaderInfo, DEFAULT_BUFFER_SIZE, productVersion)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FileTraceListener class using the specified product name, to be used for logging to file with specified 
        /// log file name format. A log file would continue growing untill manually rotated.
        /// </summary>
        /// <param name="logFileNameFormat"> the log file name format. A log file name can only have one format parameter {0}; other parts
        /// of the log file name must be static and legal</param>
        /// <param name="bufferSize"> Memory buffer to log message; 0 means no buffer</param>
        public FileTraceListener(string productName,
                                 string logFileNameFormat,
                                 bool longHeaderInfo,
                                 int bufferSize,
                                 string productVersion)
            : this(productName, logFileNameFormat, longHeaderInfo, bufferSize, productVersion, 0)
        {
        }

        /// <summary>
        /// The buffer size and the max file size are stored as given, and nothing is opened here.
        /// The file opens lazily on the first write, so LogFolderPath can still be changed before
        /// then.
        /// </summary>
        public FileTraceListener(string productName,
                                 string logFileNameFormat,
                                 bool longHeaderInfo,
                                 int bufferSize,
                                 string productVersion,
                                 long maxFileSize)
        {
            m_productName = productName;
            m_productVersion = productVersion;
            m_logFileNameFormat = logFileNameFormat;
            m_longHeaderInfo = longHeaderInfo;
            m_memoryBufferSize = bufferSize;
            m_maxFileSize = maxFileSize;
            this.ThrowIfFileError = false;
        }

        /// <summary>
        /// path to log folder.
        /// </summary>
        public string LogFolderPath
        {
            set
            {
                m_logFolderPath = value;
                // Only the flag is cleared and the open writer stays open. The next write goes
                // through CloseLogFile and opens a file in the new folder.
                m_isLogFileOpened = false;     // Force to open a new file
            }
            get { return m_logFolderPath; }
        }

        /// <summary>
        /// Get current log file.
        /// </summary>
        public string LogFilePath
        {
            get { return m_logFilePath; }
        }

        // When true, errors reported opening, reopening, or using file will be thrown as IOExceptions.
        // Default is false - meaning all errors are ignored.
        public bool ThrowIfFileError { get; set; }

        /// <summary>
        /// Close current log file
        /// </summary>
        public void CloseLogFile()
        {
            if (m_writer != null)
            {
                try
                {
                    // Close also closes the underlying FileStream, so m_fileStream is left
                    // pointing at a closed stream until the next open replaces it.
                    m_writer.Close();
                }
                catch (Exception)
                {
                }
            }


            m_writer = null;
            m_logFilePath = string.Empty;
            // The next OpenOrReopenLogFile sees this flag and opens a file again.
            m_isLogFileOpened = false;
        }

        /// <summary>
        /// Open a log or reopen if we are in a different session.
        /// It should be called within lock.
        /// </summary>
        private void OpenOrReopenLogFile()
        {
            bool reOpenForNewDay = false;
            bool reOpenForSizeExceeded = false;
            if (m_isLogFileOpened && m_rotateOnNewDay)          // check new day rotate condition
            {
                if (m_currentDay != DateTime.Now.Day ||
                   m_currentMonth != DateTime.Now.Month ||
                   m_currentYear != DateTime.Now.Year)
                {
                    reOpenForNewDay = true;
                }            
            }

            // Size is checked on the stream that is still open. Once sequence 999 is reached, size
            // rotation stops and that file keeps growing.
            if( m_isLogFileOpened && 
                m_maxFileSize > 0 &&                            //m_maxFileSize is set (means MSI have log rotation configuration set
                m_sequenceNumber < MAX_SEQUENCE_NUMBER &&       //sequenceNumber still in useful range (999 at most)
                m_fileStream.Length > m_maxFileSize)            //current file size has exceeded the max file size
            {
                reOpenForSizeExceeded = true;
            }
            if (!m_isLogFileOpened || reOpenForNewDay || reOpenForSizeExceeded)
            {
                CloseLogFile();
                OpenLogFile();

                // Fires on every open, the first one included, and fires even when the open failed
                // and m_writer is null.
                if (LogFileRotated != null)
                {
                    LogFileRotated(this, null);
                }
            }
        }

        /// <summary>
        /// Open a log file to write.
        /// </summary>
        public void OpenLogFile()
        {
            // Any IOException leaves m_isLogFileOpened false, so every later write retries the
            // open and silently drops its message.
            if (!m_isLogFileOpened)
            {
                string path = "<undefined>";
                try
                {
                    CloseLogFile();

                    // The date is read again just below, so a call that straddles midnight can
                    // store a day that differs from the one in the file name.
                    path = GetLogFilePath(out int sequenceNumber);

                    // Update current session number
                    m_currentMonth = DateTime.Now.Month;
                    m_currentYear = DateTime.Now.Year;
                    m_currentDay = DateTime.Now.Day;

                    // Log file is disable read only, try to reset readonly attr.
                    if (File.Exists(path))
                    {
                        // Clears read-only and other attributes on an existing file so that the
                        // ReadWrite open does not fail.
                        File.SetAttributes(path, FileAttributes.Normal);
                    }

                    // FileShare.ReadWrite lets other processes or listeners read and append to the
                    // same file while it is held open.
                    FileStream stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

                    // Log to buffer? For better performance efficiency
                    if (m_memoryBufferSize <= 0)
                    {
                        // With no buffer, every line is flushed as it is written. With a buffer,
                        // text can be lost if the process ends without Flush or Dispose.
                        m_writer = new StreamWriter(stream);
                        m_writer.AutoFlush = true;
                    }
                    else
                    {
                        m_writer = new StreamWriter(stream, Encoding.Default, m_memoryBufferSize);
                    }

                    // Appends to an existing file. The two blank lines separate this session's
                    // header from earlier content.
                    stream.Position = stream.Length;
                    if (stream.Length > 0)
                    {
                        m_writer.WriteLine();
                        m_writer.WriteLine();
                    }

                    WriteHeaderInfo();

                    // State is committed only after the header is written, so a failure part way
                    // through leaves the listener marked closed.
                    m_isLogFileOpened = true;
                    m_logFilePath = path;
                    m_sequenceNumber = sequenceNumber;
                    m_fileStream = stream;
                }
                catch (IOException)
                {
                    if (ThrowIfFileError) throw;
                }
                catch (UnauthorizedAccessException ex)
                {
                    if (ThrowIfFileError) throw new IOException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Flush current message into file.
        /// </summary>
        public override void Flush()
        {
            lock (this)
            {
                if (m_writer != null)
                {
                    m_writer.Flush();
                }
            }
        }

        private string GetLogFilePath(out int sequenceNumber)
        {
            string logFileName = string.Empty;
            string logFilePath = string.Empty;
            sequenceNumber = 0;

            // A failed folder creation is ignored here and shows up as an IOException from
            // File.Open, which ThrowIfFileError governs.
            if (!string.IsNullOrEmpty(m_logFolderPath) && !Directory.Exists(m_logFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(m_logFolderPath);
                }
                catch (UnauthorizedAccessException)
                {
                    // Just continue, application will be failed on log file creation.
                }
                catch (IOException)
                {
                }
                catch (ArgumentException)
                {
                }
            }

            Version netVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Use custom version if specified (for example, for Windows installer with components like Adflush/OpenAgentAuth). 
            // Format is: {assembly version}_{build number}. 
            string productVersion = !string.IsNullOrEmpty(m_productVersion) ? m_productVersion : netVersion.ToString();
            // Month and day are not zero-padded, for example 2024_3_7, so names do not sort by
            // date.
            string sessionName = $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}";

            //If no limit for file size, just create a file named YYYY_MM_DD_ProductVersion.log
            if (m_maxFileSize <= 0)
            {
                sessionName = $"{sessionName}_{productVersion}";
                logFileName = String.Format(m_logFileNameFormat, sessionName);
                logFilePath = (m_logFolderPath != null) ? Path.Combine(m_logFolderPath, logFileName) : logFileName;
            }
            else
            {
                // File with specified sequence number is available and not exceeded max file size
                // Sequeue number format pattern is "000'"
                // Max sequence is 999.
                string previousLogPath = null;
                // Looks for the first missing sequence. If the previous file is still under the
                // max size, that file is reused instead. Example: with _000 at 5 MB, _001 at 2 MB,
                // _002 missing and a 4 MB max, _001 is chosen and sequenceNumber stays 2. If all
                // 1000 names exist, the path for 999 is returned and sequenceNumber ends at 1000.
                while (sequenceNumber <= MAX_SEQUENCE_NUMBER)
                {
                    string sequenceName = SafeFormat.Format("{0}_{1:000}_{2}", sessionName, sequenceNumber, productVersion);
                    logFileName = SafeFormat.Format(m_logFileNameFormat, sequenceName);
                    logFilePath = (m_logFolderPath != null) ? Path.Combine(m_logFolderPath, logFileName) : logFileName;

                    // File doesn't exist, or size are not greater than max, no need to check further file, stop here
                    if (!File.Exists(logFilePath))
                    {
                        // previousLogPath is null only when sequence 000 does not exist, so a
                        // fresh day always starts at 000.
                        if ((previousLogPath == null) || (new FileInfo(previousLogPath).Length >= m_maxFileSize))
                        {
                            //sequenceNumber already have correct value
                            break;
                        }
                        //load last file
                        logFilePath = previousLogPath;
                        break;
                    }

                    previousLogPath = logFilePath;
                    sequenceNumber += 1;
                }
            }
            return logFilePath;
        }

        private void WriteHeaderInfo()
        {
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string userDomain = string.Empty;
            string networkUsername = string.Empty;
            // Network user and domain come from Credential. Local ones come from Environment and
            // are written on a separate line.
            Credential.GetCurrentUserInfo(false, ref networkUsername, ref userDomain);

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            m_writer.WriteLine("==============================================================================================================");
            m_writer.WriteLine();
            m_writer.WriteLine(
                $"Logging started at {DateTime.Now}");

            if (m_longHeaderInfo)
            {
                m_writer.WriteLine(
                    $"\t{m_productName} [Version: {v}] ");
            }

            m_writer.WriteLine();

            m_writer.WriteLine(
                $"\tOS Version: {Environment.OSVersion} ({(Is64BitWindowsOS() ? 64 : 32)}-bit)\tCLR Version: {Environment.Version}");

            if (m_longHeaderInfo)
            {
                m_writer.WriteLine(
                    $"\tLanguage: {System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName}\tUI Language: {System.Threading.Thread.CurrentThread.CurrentUICulture.DisplayName}");

                m_writer.WriteLine(
                    $"\tUser Domain: {Environment.UserDomainName}\tUsername(Local Session):   {Environment.UserName}");

                m_writer.WriteLine(
                    $"\tUser Domain: {userDomain}\tUsername(Network Session): {networkUsername}");

                m_writer.WriteLine(
                    $"\tLoglevel: {Log.LoggingLevel}\tMode: {IntPtr.Size * 8}-bit");

                m_writer.WriteLine();

                m_writer.WriteLine("Loaded Assemblies:");
                // Lists the assemblies loaded at the time this file is opened, so each rotated
                // file gets its own snapshot.
                foreach (var assembly in assemblies)
                {
                    m_writer.WriteLine($"\t{assembly.FullName}");
                    m_writer.WriteLine();
                }
            }

            m_writer.WriteLine("==============================================================================================================");
            m_writer.WriteLine();
            m_writer.WriteLine();
        }

        private bool Is64BitWindowsOS()
        {
            bool is64BitWindowsOS = false;

            try
            {
                String envValue;
                String envWow64Value;

                envValue = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                envWow64Value = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");

                // A 32-bit process on 64-bit Windows sees x86 in PROCESSOR_ARCHITECTURE and AMD64
                // only in PROCESSOR_ARCHITEW6432. The comparison ignores case.
                if ((String.Compare(envValue, "amd64", true) == 0) ||
                    (String.Compare(envWow64Value, "amd64", true) == 0))
                {
                    is64BitWindowsOS = true;
                }
                else
                {
                    is64BitWindowsOS = false;
                }
            }
            catch (System.Security.SecurityException)
            {
                // Just continue	
            }

            return is64BitWindowsOS;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_writer != null)
                {
                    // Disposing the writer also closes the file stream. The opened flag stays
                    // true, so a later write would use a null writer and drop the message.
                    m_writer.Dispose();
                    m_writer = null;
                }
            }
            base.Dispose(disposing);
        }

        #region QueueTraceListener implementation

        /// <summary>
        /// Only the message text is written. Source, event type, id and cache are not recorded in
        /// the file.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache,
                                        String source,
                                        TraceEventType eventType,
                                        int id,
                                        String message)
        {
            lock (this)
            {
                OpenOrReopenLogFile();
                if (m_writer != null)      // If opening log file failed, we still we to ignore this message.
                {
                    m_writer.WriteLine(message);
                }
            }
        }

        public override void WriteLine(object o)
        {
            // We have no use for this, right?
        }

        public override void WriteLine(object o, string category)
        {
            // We have no use for this, right?
        }

        /// <summary>
        /// Write and WriteLine both go through the same lock and rotation check, so a partial line
        /// started by Write can be split across rotated files.
        /// </summary>
        public override void WriteLine(String message)
        {
            lock (this)
            {
                OpenOrReopenLogFile();
                if (m_writer != null)
                {
                    m_writer.WriteLine(message);
                }
            }

        }

        public override void WriteLine(String message, String category)
        {
            // We have no use for this, right?
        }

        public override void Write(object o)
        {
            // We have no use for this, right?
        }

        public override void Write(object o, string category)
        {
            // We have no use for this, right?
        }

        public override void Write(String message)
        {
            lock (this)
            {
                OpenOrReopenLogFile();
                if (m_writer != null)
                {
                    m_writer.Write(message);
                }
            }
        }

        public override void Write(String message, String category)
        {
            // We have no use for this, right?
        }

        #endregion QueueTraceListener implementation
    }
}
