/*
 * Relays a child process's standard input, output and error over three named pipes while waiting
 * for the process to finish, then returns its exit code. WaitForExit connects the client ends of
 * all three pipes, starts one BackgroundWorker per stream, asks the agent client to resume the
 * process's thread, blocks on the process handle, reads the exit code and closes the handle before
 * telling the agent the run ended. The output and error workers set a ManualResetEvent when they
 * stop. WaitForExit's finally block waits on those events, bounded by the agent timeout, before it
 * disposes the workers and closes the pipes.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using StreamReader = System.IO.StreamReader;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Zalmevik.DirectAuthorize.RunAsRole.Common
{
    internal class WaitApplication
    {
        private const int PROCESS_SYNCHRONIZE = 0x100000;
        private const int PROCESS_QUERY_INFORMATION = 0x0400;
        /// <summary>
        /// Passed to WaitForSingleObject, -1 means wait with no time limit.
        /// </summary>
        private const int NO_TIME_OUT = -1;
        private const int TIME_INTERVAL = 100; // milliseconds
        public const string RedirectPipeName = "Redirect_{0}";
        /// <summary>
        /// Both events start unset and are only set in the finally blocks of the output and error
        /// workers, so waiting on them tells WaitForExit that relaying has ended or failed.
        /// </summary>
        private readonly ManualResetEvent outputDone = new ManualResetEvent(false);
        private readonly ManualResetEvent errDone = new ManualResetEvent(false);

        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern int WaitForSingleObject(IntPtr handle, int timeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal extern static Boolean CloseHandle(IntPtr handle);

        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool GetExitCodeProcess(IntPtr hProcess, out int lpExitCode);

        int ProcessId { get; set; }

        int ThreadId { get; set; }

        IntPtr ProcessHandle { get; set; }

        string StdinPipeName { get; set; }

        string StdoutPipeName { get; set; }

        string StderrPipeName { get; set; }

        /// <summary>
        /// The process handle is owned by this instance from here on, because WaitForExit closes
        /// it.
        /// </summary>
        public WaitApplication(IntPtr processHandle, int processId, int threadId, string stdinPipeName, string stdoutPipeName, string stderrPipeName)
        {
            ProcessId = processId;
            ThreadId = threadId;
            ProcessHandle = processHandle;

            StdinPipeName = stdinPipeName;
            StdoutPipeName = stdoutPipeName;
            StderrPipeName = stderrPipeName;
        }

        /// <summary>
        /// Returns the process's exit code, or 0 if the handle is zero or GetExitCodeProcess fails;
        /// throws ZalmevikException if the thread cannot be resumed.
        /// </summary>
        public int WaitForExit()
        {
            int exitCode = 0;
            NamedPipeClientStream stdinPipe = null, stdoutPipe = null, stderrPipe = null;

            BackgroundWorker outputWorker = null, inputWorker = null, errWorker = null;
            try
            {
                // Connect pipe first
                stdinPipe = new NamedPipeClientStream(StdinPipeName);
                stdoutPipe = new NamedPipeClientStream(StdoutPipeName);
                stderrPipe = new NamedPipeClientStream(StderrPipeName);
                // Each Connect is given the full agent timeout in turn, so three slow servers can
                // take up to three timeouts; a timeout throws, and the outer finally closes
                // whichever pipes were created.
                stdinPipe.Connect((int)AgentSettings.ConnectAgentTimeout.TotalMilliseconds);
                stdoutPipe.Connect((int)AgentSettings.ConnectAgentTimeout.TotalMilliseconds);
                stderrPipe.Connect((int)AgentSettings.ConnectAgentTimeout.TotalMilliseconds);

                outputWorker = new BackgroundWorker();
                outputWorker.WorkerSupportsCancellation = true;
                outputWorker.DoWork += new DoWorkEventHandler(outputWorker_DoWork);
                // The pipe travels to the handler as DoWorkEventArgs.Argument, so each worker
                // touches only its own stream.
                outputWorker.RunWorkerAsync(stdoutPipe);

                inputWorker = new BackgroundWorker();
                inputWorker.WorkerSupportsCancellation = true;
                inputWorker.DoWork += new DoWorkEventHandler(inputWorker_DoWork);
                inputWorker.RunWorkerAsync(stdinPipe);

                errWorker = new BackgroundWorker();
                errWorker.WorkerSupportsCancellation = true;
                errWorker.DoWork += new DoWorkEventHandler(errWorker_DoWork);
                errWorker.RunWorkerAsync(stderrPipe);
                // Resuming happens only after all three relays are running, so the process does
                // not run before its streams are being read and written.
                if (Client.ResumeApplication(ThreadId))
                {
                    try
                    {
                        if (ProcessHandle != IntPtr.Zero)
                        {
                            // Blocks until the process ends; output keeps flowing meanwhile on the
                            // worker threads.
                            WaitForSingleObject(ProcessHandle, NO_TIME_OUT);

                            int returnValue;
                            if (GetExitCodeProcess(ProcessHandle, out returnValue))
                            {
                                Log.Verbose("Get process exit code = {0}", returnValue);
                                exitCode = returnValue;
                            }
                            else
                            {
                                // GetLastWin32Error is read straight after the failed call, before
                                // anything else can overwrite it.
                                Log.Error("Failed to get process exit code, error={0}", Marshal.GetLastWin32Error());
                            }

                        }
                        else
                            Log.Error("Failed to open process by id, error={0}", Marshal.GetLastWin32Error());
                    }
                    finally
                    {
                        // Closing in finally releases the handle even if waiting or reading the
                        // exit code throws.
                        if (ProcessHandle != IntPtr.Zero)
                        {
                            CloseHandle(ProcessHandle);
                        }
                    }
                    // The agent is told the run ended only on the path where the resume succeeded.
                    Client.EndRunApplication(ProcessId);
                }
                else
                {
                    Log.Error("Failed to resume the application by ThreadId={0}", ThreadId);
                    throw new ZalmevikException("Failed to resume the application.");
                }
            }
            finally
            {
                // The output and error workers are given the agent timeout to finish relaying; closing
                // the pipes below then makes any blocked reads or writes throw, which ends their loops.
                if (outputWorker != null)
                    outputDone.WaitOne(AgentSettings.ConnectAgentTimeout);
                if (errWorker != null)
                    errDone.WaitOne(AgentSettings.ConnectAgentTimeout);
                if (outputWorker != null)
                    outputWorker.Dispose();
                if (inputWorker != null)
                    inputWorker.Dispose();
                if (errWorker != null)
                    errWorker.Dispose();
                // The input worker has no completion event and may still be blocked in
                // Console.ReadLine, so nothing waits for it before its pipe is closed.
                if (stdinPipe != null)
                {
                    stdinPipe.Close();
                    stdinPipe.Dispose();
                }
                if (stdoutPipe != null)
                {
                    stdoutPipe.Close();
                    stdoutPipe.Dispose();
                }
                if (stderrPipe != null)
                {
                    stderrPipe.Close();
                    stderrPipe.Dispose();
                }
            }
            return exitCode;
        }

        private void inputWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var pipeStream = e.Argument as NamedPipeClientStream;
                while (true)
                {
                    try
                    {
                        // When the console has no standard input, OpenStandardInput gives
                        // Stream.Null and the loop pauses 100 ms before reading.
                        if (Console.OpenStandardInput() == Stream.Null)
                            Thread.Sleep(TIME_INTERVAL);
                        string line = Console.ReadLine();
                        if (line == null)
                            break;
                        // ReadLine strips the line break, so one is added back; at end of input
                        // relaying stops.
                        byte[] bytes = Encoding.UTF8.GetBytes(line + Environment.NewLine);
                        pipeStream.Write(bytes, 0, bytes.Length);
                        pipeStream.Flush(); // Make the bytes are sent in time

                        // Sleep(0) gives up the rest of the time slice so the other relay threads
                        // get to run.
                        Thread.Sleep(0);
                    }
                    catch (IOException)
                    {
                        // An IOException is treated as temporary: the loop pauses 100 ms and reads
                        // again. Other exceptions, such as ObjectDisposedException once the pipe
                        // is closed, escape to the outer catch and end the worker.
                        Thread.Sleep(TIME_INTERVAL);
                    }
                }
            }
            catch (Exception ex)
            {
                // Ending by exception is the normal way for this worker to stop, so it is logged
                // only at verbose level.
                Log.Verbose("End of redirecting input: {0}", ex);
            }
        }

        private void outputWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var pipeStream = e.Argument as NamedPipeClientStream;
                // The connection is checked again before each character, so a disconnected pipe
                // ends the loop cleanly.
                while (pipeStream.IsConnected && pipeStream.CanRead)
                {
                    // ReadChar decodes a whole character, UTF-8 by default, so a multi-byte
                    // sequence is read in full before it is written. Each character is printed at
                    // once, so a prompt without a line break still shows. End of stream throws
                    // EndOfStreamException, which ends the loop.
                    var buf = new BinaryReader(pipeStream);
                    Console.Write(buf.ReadChar());
                    Thread.Sleep(0);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("End of redirecting output: {0}", ex);
            }
            finally
            {
                // Setting the event in finally releases WaitForExit's wait however the loop ended.
                outputDone.Set();
            }
        }

        private void errWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var pipeStream = e.Argument as NamedPipeClientStream;
                // One StreamReader is kept for the whole loop so text it has buffered but not yet
                // returned is not lost between lines.
                var buf = new StreamReader(pipeStream);
                while (pipeStream.IsConnected && pipeStream.CanRead)
                {
                    // ReadLine returns null at end of stream. Null and empty lines are both
                    // skipped, so blank lines from the process are not relayed.
                    var line = buf.ReadLine();
                    if(!string.IsNullOrEmpty(line))
                    {
                        // Each relayed error line is preceded by an empty line; a line "x" reaches
                        // the console as a line break followed by "x" and another line break.
                        Console.Error.WriteLine();
                        Console.Error.WriteLine(line);
                    }
                    Thread.Sleep(0);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("End of redirecting error: {0}", ex);
            }
            finally
            {
                // Set in finally for the same reason as outputDone, so the error wait in
                // WaitForExit can return early.
                errDone.Set();
            }
        }
    }
}
