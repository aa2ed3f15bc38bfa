/*
 * Writes text lines to one open file at a time, opening a new timestamp-named file when none is
 * open or the current one has grown past its size limit. When it opens a file, it also deletes the
 * oldest matching files beyond a count limit. A single lock serialises Write, UpdateConfiguration
 * and Dispose. Write and UpdateConfiguration go through CheckFileRotate, CreateFile,
 * ConfigureFileDirectory and CheckFileDelete. Subclasses supply directory access rules and a hook
 * that reports each deletion.
 */
using Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// A thread-safe file writer to write text content to a file that is auto rotatable and deletable
    /// </summary>
    public class FileWriter : IDisposable
    {
        #region Public Methods
        /// <summary>
        /// Only stores the settings; no file or directory is touched until the first Write or
        /// UpdateConfiguration. A bufferSize of 0 selects an auto-flushing writer.
        /// </summary>
        public FileWriter(bool isEnabled, string fileNameFormat, string fileDirectory, string fileNamePrefix,
            int fileMaxSize, int fileMaxCount, int fileWriteTimeUpdate, int bufferSize=0)
        {
            m_isEnabled = isEnabled;
            m_fileNameFormat = fileNameFormat;
            m_fileDirectory = fileDirectory;
            m_fileMaxSize = fileMaxSize;
            m_fileMaxCount = fileMaxCount;
            m_fileNamePrefix = fileNamePrefix;
            m_bufferSize = bufferSize;
            m_fileWriteTimeUpdate = fileWriteTimeUpdate;
        }

        /// <summary>
        /// Compares the new values with the current ones before replacing them, then closes,
        /// rotates or prunes only as the changes require. fileDirectory must not be null because
        /// Equals is called on it.
        /// </summary>
        public void UpdateConfiguration(bool isEnabled, string fileDirectory, int fileMaxSize, int fileMaxCount, int fileWriteTimeUpdate)
        {
            Log.Verbose("Update configuration, enabled: {0}, file directory: {1}, file max size: {2}, file max count: {3}",
                isEnabled, fileDirectory, fileMaxSize, fileMaxCount);
            lock (m_locker)
            {
                ThrowIfDisposed();
                Log.Verbose("Current configuration, enabled: {0}, file directory: {1}, file max size: {2}, file max count: {3}, file write time update: {4}",
                    m_isEnabled, m_fileDirectory, m_fileMaxSize, m_fileMaxCount, m_fileWriteTimeUpdate);
                var isEnabledChanged = isEnabled != m_isEnabled;
                var directoryChanged = !fileDirectory.Equals(m_fileDirectory, StringComparison.OrdinalIgnoreCase);
                // Only a smaller positive limit forces a rotation check; for example, 10 MB to 5
                // MB triggers one, but 5 MB to 10 MB does not.
                var fileMaxSizeChanged = fileMaxSize > 0 && fileMaxSize < m_fileMaxSize;
                var fileMaxCountChanged = fileMaxCount > 0 && fileMaxCount != m_fileMaxCount;

                m_isEnabled = isEnabled;
                m_fileDirectory = fileDirectory;
                m_fileMaxSize = fileMaxSize;
                m_fileMaxCount = fileMaxCount;
                m_fileWriteTimeUpdate = fileWriteTimeUpdate;
                // A stopped stopwatch reports not running, so if the setting is later raised above
                // 0, the next write stamps the file at once.
                if (m_fileWriteTimeUpdate == 0)
                {
                    m_stopWatch.Stop();
                }
                // Existing file is invalid
                if (!isEnabled || directoryChanged)
                {
                    CloseFile();
                }
                // Need a new file or file is configured with a smaller max size to check
                if (isEnabled && (isEnabledChanged || directoryChanged || fileMaxSizeChanged))
                {
                    CheckFileRotate();
                }
                // Need to delete old file
                if (isEnabled && (isEnabledChanged || directoryChanged || fileMaxCountChanged))
                {
                    CheckFileDelete();
                }

            }
        }

        /// <summary>
        /// Lines are dropped silently when no writer could be opened, for example while disabled or
        /// with an empty directory. Errors from opening a file reach the caller.
        /// </summary>
        public void Write(string value)
        {
            lock (m_locker)
            {
                ThrowIfDisposed();
                // Ensure the file is configured correctly before writing
                CheckFileRotate();
                if (m_writer != null)
                {
                    m_writer.WriteLine(value);
                    if (m_fileWriteTimeUpdate > 0)
                    {
                        // Example: with 60000, writes within a minute of the last stamp leave
                        // LastWriteTimeUtc unchanged. A value of 1 stamps on every write.
                        if (m_fileWriteTimeUpdate == 1 || !m_stopWatch.IsRunning || m_stopWatch.ElapsedMilliseconds > m_fileWriteTimeUpdate)
                        {
                            //keep current file not timeout
                            m_fileInfo.LastWriteTimeUtc = DateTime.UtcNow;
                            m_stopWatch.Restart();
                        }
                      
                    }
                }
            }
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Length is checked before the next line is written, so a file can exceed the limit by the
        /// last line written. Example: with a limit of 1000, a file at 1020 bytes is replaced on
        /// the next write.
        /// </summary>
        private void CheckFileRotate()
        {
            if (m_writer == null || (m_fileMaxSize > 0 && m_writer.BaseStream.Length > m_fileMaxSize))
            {
                CreateFile();
            }
        }

        /// <summary>
        /// Always closes the current file first. Append mode reuses an existing file with the same
        /// tick name, and ReadWrite sharing lets other processes read the file while it is open.
        /// Pruning runs after opening so the new file counts toward the limit.
        /// </summary>
        private void CreateFile()
        {
            CloseFile();
            if (m_isEnabled && !string.IsNullOrEmpty(m_fileDirectory))
            {
                ConfigureFileDirectory(m_fileDirectory);

                var fileName = Path.Combine(m_fileDirectory, string.Format(m_fileNameFormat, DateTime.Now.Ticks.ToString()));
                try
                {
                    Log.Verbose("Open file {0} to write", fileName);
                    var stream = File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    if(m_bufferSize == 0)
                    {
                        m_writer = new StreamWriter(stream);
                        m_writer.AutoFlush = true;
                    }
                    else
                    {
                        // With an explicit buffer there is no auto-flush; data reaches disk when
                        // the buffer fills or the file is closed.
                        m_writer = new StreamWriter(stream, Encoding.Default, m_bufferSize);
                    }
                    m_fileInfo = new FileInfo(fileName);
                }
                catch (Exception error)
                {
                    Log.Verbose("Failed to open file {0} to write. Error: {1}", fileName, error);
                    throw;
                }
                CheckFileDelete();
            }
        }

        /// <summary>
        /// Considers only files whose name without extension is the prefix followed by an integer.
        /// Age comes from that number, not from file-system times. A file that fails to delete is
        /// still dropped from the set, so the loop ends but the directory may keep more files than
        /// the limit. Example: with a limit of 3 and five matching files, the two smallest numbers
        /// are deleted.
        /// </summary>
        private void CheckFileDelete()
        {
            if (m_isEnabled && m_fileMaxCount != 0 &&
                !string.IsNullOrEmpty(m_fileDirectory) && Directory.Exists(m_fileDirectory))
            {
                // Create a collection of data files and their created time in millicseonds
                var files = new Dictionary<string, long>();
                foreach (var fileAll in Directory.GetFiles(m_fileDirectory))
                {
                    long ticks;
                    var fileNoExtension = Path.GetFileNameWithoutExtension(fileAll);
                    if (!string.IsNullOrEmpty(m_fileNamePrefix) &&
                         fileNoExtension.StartsWith(m_fileNamePrefix) &&
                         long.TryParse(fileNoExtension.Substring(m_fileNamePrefix.Length), out ticks))
                    {
                        files.Add(fileAll, ticks);
                    }
                }
                while (files.Count > m_fileMaxCount)
                {
                    // Find the oldest file to delete
                    string oldestFile = files.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;
                    string fileName = Path.GetFileName(oldestFile);
                    try
                    {
                        Log.Verbose("Delete the data file {0}.", oldestFile);
                        File.Delete(oldestFile);
                        EventLogFileDelete(fileName);
                        files.Remove(oldestFile);
                    }
                    catch (Exception error)
                    {
                        EventLogFileDelete(fileName, error.Message);
                        Log.Warning("Failed to delete the data file {0}. Error: {1}", oldestFile, error);
                        files.Remove(oldestFile);
                    }
                }
            }
        }

        /// <summary>
        /// Default hook does nothing; AuditTrailFileWriter overrides it to write event log entries.
        /// </summary>
        protected virtual void EventLogFileDelete(string fileName, string errMessage = null) { }

        /// <summary>
        /// Closing flushes any buffered text. m_fileInfo is left in place but is only used while a
        /// writer is open.
        /// </summary>
        private void CloseFile()
        {
            if (m_writer != null)
            {
                m_writer.Close();

                m_writer = null;
            }
        }

        /// <summary>
        /// Runs each time a file is created, so the directory ACL is reapplied on every rotation.
        /// Errors are logged and rethrown to the Write or UpdateConfiguration caller.
        /// </summary>
        private void ConfigureFileDirectory(string fileDirectory)
        {
            Log.Verbose("Configure file directory {0}", fileDirectory);
            // Create the directory
            try
            {
                if (!Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }
            }
            catch(Exception error)
            {
                Log.Verbose("Failed to create file directory {0}. Error: {1}", fileDirectory, error);
                throw;
            }

            // Set the access control
            try
            {
                var accessRules = DirectoryAccessRules;
                if (accessRules != null && accessRules.Length > 0)
                {
                    var dirs = new DirectorySecurity();
                    // Blocks inheritance and discards inherited entries, so only the supplied
                    // rules remain on the directory.
                    dirs.SetAccessRuleProtection(true, false);
                    foreach (var rule in accessRules)
                    {
                        dirs.AddAccessRule(rule);
                    }
                    Directory.SetAccessControl(fileDirectory, dirs);
                }
            }
            catch(Exception error)
            {
                Log.Verbose("Failed to set access control on file directory {0}. Error: {1}", fileDirectory, error);
                throw;
            }
        }

        /// <summary>
        /// Null or empty leaves the directory's existing ACL unchanged.
        /// </summary>
        protected virtual FileSystemAccessRule[] DirectoryAccessRules
        {
            get { return null; }
        }

        protected bool IsEnabled
        {
            get
            {
                lock (m_locker)
                {
                    return m_isEnabled;
                }
            }
        }

        #endregion

        #region IDisposable Members

        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("Zalmevik.DirectAudit.Common.Logic.FileWriter");
            }
        }

        /// <summary>
        /// Runs once; after that Write and UpdateConfiguration throw ObjectDisposedException. With
        /// disposing false it does nothing because the class has no finalizer work.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (m_locker)
                {
                    if(!m_disposed)
                    {
                        if (m_writer != null)
                        {
                            m_writer.Dispose();
                            m_writer = null;
                        }

                        m_disposed = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Variables
        private bool m_disposed = false;
        private StreamWriter m_writer = null;
        private FileInfo m_fileInfo = null;
        private object m_locker = new object();

        private bool m_isEnabled;
        private string m_fileNameFormat;
        private string m_fileDirectory;
        private string m_fileNamePrefix;
        private int m_fileMaxSize;
        private int m_fileMaxCount;
        private int m_bufferSize;
        private int m_fileWriteTimeUpdate;
        private Stopwatch m_stopWatch = new Stopwatch();
        #endregion
    }
}
