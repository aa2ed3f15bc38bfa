using System;
using Zalmevik.Garratia;

namespace Zalmevik.Platform.Diagnostics.Logging
{
    /// <summary>
    /// The collector's log file: a daily (and, with a maximum size, numbered) file in the log
    /// directory, written line by line.
    /// </summary>
    public sealed class LogFileWriter : IDisposable
    {
        private readonly FileTraceListener m_file;

        public LogFileWriter(string productName, string directory, long maxFileSize)
        {
            m_file = new FileTraceListener(productName, productName.Replace(' ', '_') + "_{0}.log", false, 0, string.Empty, maxFileSize);
            m_file.LogFolderPath = directory;
        }

        /// <summary>
        /// Path of the file being written, once the first line is written.
        /// </summary>
        public string Path
        {
            get { return m_file.LogFilePath; }
        }

        public void WriteLine(string line)
        {
            m_file.WriteLine(line);
            m_file.Flush();
        }

        public void Dispose()
        {
            m_file.Dispose();
        }
    }
}
