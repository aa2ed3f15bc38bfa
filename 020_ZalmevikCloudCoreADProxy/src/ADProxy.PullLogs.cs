/*
 * Works out which log files to send to the cloud for a time window and hands them to LogPuller.
 * Folders come from the root log4net FileAppenders, then from the configured connector client
 * paths. Each entry's file name is used as a prefix to match files in its directory that were
 * written since startDate, taken oldest first. PullLogs returns true only when at least one file
 * was queued. PullLogsCancel stops the current pull through LogPuller and reports its id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using Zalmevik.Cloud.Core.Interfaces;
using Newtonsoft.Json;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public partial class ADProxy
    {
        private void AddConnectorClientLogFolderPaths(List<string> logFolderPaths)
        {
            m_logger.DebugFormat("AddConnectorClientLogFolderPaths: Settings.ConnectorClientLogFolderPaths={0}", string.Join("|", Settings.ConnectorClientLogFolderPaths));
            logFolderPaths.AddRange(Settings.ConnectorClientLogFolderPaths);
            m_logger.DebugFormat("AddConnectorClientLogFolderPaths: logFolderPaths={0}", string.Join("|", logFolderPaths));
        }

        public bool PullLogs(string id, DateTime startDate, DateTime endDate, int maxBlockInMegs, bool perLineDateCheck)
        {
            m_logger.DebugFormat("PullLogsRequest({0}): startDate: {1}, endDate: {2}", id, startDate, endDate);

            // The setting is checked before any file work, so a disabled proxy always throws to
            // the caller.
            if (!Settings.AllowLogPullsToCloud)
            {
                throw new ApplicationException(string.Format("id:({0}): Proxy does not allow log pulls.", id));
            }

            // Only appenders attached to the root logger are considered; ones on named loggers are
            // not found.
            var logger = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root;

            List<string> logFolderPath = new List<string> { };
            foreach (var appender in logger.Appenders.OfType<log4net.Appender.FileAppender>().ToList())
            {
                if (appender == null)
                {
                    throw new ApplicationException(string.Format("id:({0}): Proxy not configured to log to files (no log4net FileAppenders).", id));
                }
                logFolderPath.Add(appender.File);
            }

            // Connector paths are treated like appender files, so each must end in a file name; a
            // path ending in a separator gives an empty prefix and throws below.
            AddConnectorClientLogFolderPaths(logFolderPath);

            Queue<string> fqLogFiles = new Queue<string> { };

            foreach (var logFilePath in logFolderPath)
            {
                string logFilePrefix = Path.GetFileName(logFilePath);
                if (string.IsNullOrWhiteSpace(logFilePrefix))
                {
                    throw new ApplicationException(string.Format("id:({0}): Proxy log file definition is missing.", id));
                }

                // A relative path is resolved against the process's current directory.
                string logDir = Path.GetDirectoryName(Path.GetFullPath(logFilePath));
                if (string.IsNullOrWhiteSpace(logDir) || !Directory.Exists(logDir))
                {
                    throw new ApplicationException(string.Format("id:({0}): Proxy logs directory '{1}' does not exist.", id, string.IsNullOrWhiteSpace(logDir) ? "<null>" : logDir));
                }

                m_logger.DebugFormat("PullLogsRequest({0}): LogDir: {1}, Logfile: {2}", id, logDir, logFilePrefix);

                DirectoryInfo info = new DirectoryInfo(logDir);
                // Matches names like "proxy.log.1". LastWriteTimeUtc is compared by ticks, so
                // startDate is treated as UTC whatever its Kind.
                var files = info.GetFiles(logFilePrefix + ".*").Where(f => f.LastWriteTimeUtc >= startDate).OrderBy(f => f.LastWriteTimeUtc);
                foreach (var file in files)
                {
                    // Dedupes files reached through more than one entry that points at the same
                    // directory and prefix.
                    if (!fqLogFiles.Contains(file.FullName))
                    {
                        fqLogFiles.Enqueue(file.FullName);
                        // The first file written after endDate is still queued, since it may hold
                        // lines from inside the window, and then the folder stops. E.g. files at
                        // 10:00, 11:00 and 12:00 with endDate 10:30 queue 10:00 and 11:00.
                        if (file.LastWriteTimeUtc > endDate)
                        {
                            // Note: There might be more files added in this time (depending on the resolution of up to what digit in the Ticks we want to dedupe)
                            //       Wait for next time to get them, if valid
                            break;
                        }
                    }
                }
            }

            m_logger.DebugFormat("PullLogsRequest({0}): logs files to pull: {1}", id, fqLogFiles.Count);

            if (fqLogFiles.Count > 0)
            {
                // The queue is handed over and true is returned at once; the transfer's outcome is
                // not seen here.
                LogPuller.PullLogsAsync(id, fqLogFiles, startDate, endDate, maxBlockInMegs, perLineDateCheck);
            }

            return (fqLogFiles.Count > 0);
        }

        public string PullLogsCancel()
        {
            // The id is read before cancelling, so the caller gets the id of the pull being
            // stopped, which may be null.
            string id = LogPuller.LastId;

            m_logger.DebugFormat("PullLogsCancel({0}): Canceling current log pull (if not null).", id);

            LogPuller.CancelPull();

            return id;
        }
    }
}
