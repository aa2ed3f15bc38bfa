/*
 * Streams chosen log files to the cloud in compressed blocks, one pull at a time, on a background
 * task. PullLogsAsync claims the single slot by storing the request id under the lock, then starts
 * PullLogsTask. That task reads the queued files line by line, can keep only lines whose leading
 * timestamp falls in the date range, and hands each full block to PullBytes for gzip compression
 * and upload as in-progress data. A final RPC reports Complete or Canceled, and a finally block
 * frees the slot. CancelPull, IsBusy and LastId share the same lock and static state.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.Interfaces;
using System.Linq;
namespace Zalmevik.Cloud.Core.ADProxy
{
    public static class LogPuller
    {
        private static ILog s_logger = LogManager.GetLogger("LogPuller");
        private static object s_lock = new object();
        /// <summary>
        /// A non-empty value marks a pull in progress and is the only busy flag: PullLogsAsync sets
        /// it and the task clears it when it ends.
        /// </summary>
        private static string s_lastId = String.Empty;
        /// <summary>
        /// Replaced on each new pull. Every pull gets a fresh source, so cancelling an old one does
        /// not affect later pulls.
        /// </summary>
        private static CancellationTokenSource s_cancelToken = null;

        public static bool IsBusy
        {
            get
            {
                lock (s_lock)
                {
                    return !String.IsNullOrEmpty(s_lastId);
                }
            }
        }

        public static string LastId
        {
            get
            {
                lock (s_lock)
                {
                    return s_lastId;
                }
            }
        }

        public static void CancelPull()
        {
            lock (s_lock)
            {
                if (s_cancelToken != null)
                {
                    // Only sets the flag. The task notices it at its next loop check, drops any
                    // unsent partial block and reports Canceled.
                    s_cancelToken.Cancel();
                }
            }
        }

        /// <summary>
        /// With per-line checking the state only moves forward from BeforeRange; without it the
        /// pull starts InRange and every line is kept.
        /// </summary>
        private enum LogPullState
        {
            BeforeRange,
            InRange,
            AfterRange
        };

        public static void PullLogsAsync(string id, Queue<string> logsToPull, DateTime startDate,
            DateTime endDate, int maxBlockInMegs, bool perLineDateCheck)
        {
            s_logger.DebugFormat("Pull request: Id: {0}, number of logs: {1}", id, logsToPull.Count());

            lock (s_lock)
            {
                // Only one pull may run at a time; a second request gets an exception naming the
                // id already in progress.
                if (!String.IsNullOrEmpty(s_lastId))
                {
                    s_logger.ErrorFormat("Already pulling logs for id: {0}, rejecting request with id: {1}.", s_lastId, id);
                    throw new ApplicationException(string.Format("Proxy is already pulling logs for request with id '{0}'.", s_lastId));
                }

                s_lastId = id;
                s_cancelToken = new CancellationTokenSource();

                // The task start is not tied to the pull's own token, so cancellation works only
                // through the checks inside PullLogsTask. The caller's queue is handed over and
                // emptied by the task as files are read.
                Zalmevik.Dravonex.Core.Threading.StartTask(() =>
                {
                    PullLogsTask(id, logsToPull, startDate, endDate, maxBlockInMegs, perLineDateCheck);
                },
                TaskCreationOptions.PreferFairness, CancellationToken.None);
            }
        }

        private static void PullLogsTask(string id, Queue<string> logsToPull,
            DateTime startDate, DateTime endDate, int maxBlockInMegs, bool perLineDateCheck)
        {
            const int block_multiply_2_meg = 1024 * 1024;
            // Each block holds maxBlockInMegs mebibytes; for example 4 gives 4 * 1,048,576 =
            // 4,194,304 bytes.
            int maxBlockSize = block_multiply_2_meg * maxBlockInMegs;

            LogPullState myState = perLineDateCheck ? LogPullState.BeforeRange : LogPullState.InRange;

            StreamWriter buffer = new StreamWriter(new MemoryStream());
            CancellationToken cancelToken;
            lock (s_lock)
            {
                // The token is copied under the lock so that a CancelPull, which takes the same
                // lock, acts on this pull's source.
                cancelToken = s_cancelToken.Token;
            }

            try
            {
                s_logger.DebugFormat("Pull logs task started: Id: {0}, maxBlockInMegs: {1}, perLineDateCheck: {2}, startDate: {3}, endDate: {4}",
                    id, maxBlockInMegs, perLineDateCheck, startDate, endDate);

                // Reaching AfterRange stops the whole pull, so files later in the queue are never
                // read once a line past endDate has been seen.
                while ((myState != LogPullState.AfterRange) && (logsToPull.Count > 0) && !cancelToken.IsCancellationRequested)
                {
                    string log = logsToPull.Dequeue();

                    try
                    {
                        s_logger.DebugFormat("Pulling log: {0}", log);
                        FileInfo info = new FileInfo(log);

                        // FileShare.ReadWrite lets the file be read while another process still
                        // has it open for writing.
                        using (StreamReader reader = new StreamReader(info.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        {
                            while ((myState != LogPullState.AfterRange) && (!reader.EndOfStream) && !cancelToken.IsCancellationRequested)
                            {
                                // The inner loop fills the current block; the outer loop sends it
                                // when full and continues with the same file. The size check reads
                                // the memory stream, so text still held in the writer's own buffer
                                // is not counted yet.
                                while ((myState != LogPullState.AfterRange) && (!reader.EndOfStream) && (buffer.BaseStream.Length < maxBlockSize) && !cancelToken.IsCancellationRequested)
                                {
                                    string line = reader.ReadLine();

                                    if (perLineDateCheck)
                                    {
                                        // The date/time stamp of the line is at the start, up to the first comma
                                        DateTime lineTimestamp;
                                        // A line with no comma, a comma at position 0 or an
                                        // unparsable prefix leaves the state unchanged. Undated
                                        // lines such as stack traces therefore follow the state of
                                        // the last dated line.
                                        int index = line.IndexOf(',');
                                        if (index > 0)
                                        {
                                            string dtString = line.Substring(0, index);

                                            // A leading marker of exactly this text is removed
                                            // before the date is parsed.
                                            if (dtString.StartsWith("LINT: "))
                                            {
                                                dtString = dtString.Substring(6);
                                            }

                                            if (DateTime.TryParse(dtString, out lineTimestamp))
                                            {
                                                // A timestamp before startDate never changes the
                                                // state: before the range it stays BeforeRange, and
                                                // once in range it stays InRange. A timestamp after
                                                // endDate moves to AfterRange, and that line is not
                                                // written.
                                                if (lineTimestamp >= startDate)
                                                {
                                                    myState = (lineTimestamp <= endDate) ? LogPullState.InRange : LogPullState.AfterRange;
                                                }
                                            }
                                        }
                                    }

                                    if (myState == LogPullState.InRange)
                                    {
                                        buffer.WriteLine(line);
                                    }
                                }

                                // A full block is flushed, sent and replaced with a fresh writer;
                                // closing the old writer also disposes its memory stream.
                                if (buffer.BaseStream.Length >= maxBlockSize)
                                {
                                    buffer.Flush();
                                    PullBytes(id, buffer.BaseStream);
                                    buffer.Close();
                                    buffer = new StreamWriter(new MemoryStream());
                                }
                            }
                        }
                    }
                    catch (DirectoryNotFoundException x)
                    {
                        // log might have rolled over since the request file was created, ignore (likely stale data or we already processed it)
                        s_logger.ErrorFormat("DirectoryNotFoundException pulling log '{0}', likely does not exist; error: {1}", log, x.Message);
                    }
                    catch (IOException x)
                    {
                        // write interaction log is kept locked while in use
                        s_logger.ErrorFormat("IOException pulling log '{0}', likely still in use; error: {1}", log, x.Message);
                    }
                    catch (Exception x)
                    {
                        // These per-file handlers also catch failures from sending a block inside
                        // this file's loop, so such an error is logged and the pull moves on to
                        // the next file.
                        s_logger.ErrorFormat("Exception pulling log: {0}, error: {1}", log, x);
                    }
                }

                // The last partial block is sent only when the pull was not cancelled; a cancelled
                // pull discards it.
                if (buffer.BaseStream.Length > 0 && !cancelToken.IsCancellationRequested)
                {
                    buffer.Flush();
                    PullBytes(id, buffer.BaseStream);
                    buffer.Close();
                    buffer = null;
                }

                const string logComplete = "Pull complete, id: {0}, sending finished with state: {1}";
                PullLogState resultState = cancelToken.IsCancellationRequested ? PullLogState.Canceled : PullLogState.Complete;
                s_logger.DebugFormat(logComplete, id, resultState);
                // The end marker carries no data; its state tells the cloud whether the pull
                // completed or was cancelled.
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                {
                    channel.PullLogData(Settings.ProxyGuid, id, resultState, null);
                });

            }
            catch (Exception x)
            {
                // Reached for failures outside the per-file handlers, such as sending the last
                // block or the end marker.
                s_logger.ErrorFormat("Exception pulling logs; pull aborted: {0}", x);
                // send back empty log and abort status to let cloud know to bail job
                // and not wait for time-out
                try
                {
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                    {
                        channel.PullLogData(Settings.ProxyGuid, id, PullLogState.Canceled, null);
                    });
                }
                catch
                {
                    // ignore any failures to tell cloud about failures - otherwise could send multiple finish states
                }
            }
            finally
            {
                if (buffer != null)
                {
                    buffer.Close();
                }

                // Clearing the id frees the slot even after an error, so IsBusy turns false and a
                // new pull may start.
                lock (s_lock)
                {
                    s_lastId = String.Empty;
                }
            }

            s_logger.DebugFormat("Pull logs task completed: Id: {0}", id);
        }

        private static void PullBytes(string id, Stream buffer)
        {
            s_logger.DebugFormat("Log data to cloud: "
                + "{0} uncompressed bytes", buffer.Length);

            // compress the bytes for transport
            buffer.Position = 0;

            byte[] sendData = null;
            // The caller has already flushed the writer, so after the rewind above the stream
            // holds the whole block from its start.
            using (MemoryStream compressed = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives the gzip stream's disposal. That
                // disposal writes the gzip trailer, which is why ToArray comes after the inner
                // using block.
                using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                {
                    buffer.CopyTo(gzip);
                }

                sendData = compressed.ToArray();
            }

            s_logger.DebugFormat("Send compressed log data to cloud: {0} bytes",
                sendData.Length);

            // Each block goes out as InProgress with the compressed bytes; only the final call in
            // PullLogsTask sends a closing state.
            ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
            {
                channel.PullLogData(Settings.ProxyGuid, id, PullLogState.InProgress, sendData);
            });
        }
    }
}
