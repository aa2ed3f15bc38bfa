using Zalmevik.Garratia;
using System.Diagnostics;
using System.Threading;

namespace Zalmevik.DirectAudit.Common.Logic
{
  /// <summary>
  /// This is class for executing a command on command line
  /// sometimes we need trigger an command from win32 API, this class help 
  /// </summary>
  public class CmdExecutor
  {
    /// <summary>
    /// Execute a command on command line
    /// </summary>
    /// <param name="inCommand">command to be executed</param>
    public static void ExecuteSync(object inCommand)
    {
      // Takes object so it can serve as a ParameterizedThreadStart. Non-string or empty input is
      // logged and ignored.
      string command = inCommand as string;
      if (string.IsNullOrEmpty(command))
      {
        Log.Error("Invalid input");
        return;
      }

      try
      {
        // "cmd /c" runs the command and exits, so the output stream ends when it finishes.
        ProcessStartInfo info = new ProcessStartInfo("cmd", "/c " + command);
        info.RedirectStandardOutput = true;
        // Redirecting standard output requires UseShellExecute to be false.
        info.UseShellExecute = false;
        info.CreateNoWindow = true;

        Process p = new Process();
        p.StartInfo = info;
        // execute the command
        p.Start();

        // get output from command line
        string output = p.StandardOutput.ReadToEnd();
        // ReadToEnd blocks until the command closes its output; only standard output is captured.
        Log.Trace("cmd execution result: '{0}'", output);
      }
      catch (System.Exception e)
      {
        Log.Error("cmd execution exception: {0}", e.Message);
      }
    }

    /// <summary>
    /// Execute a command on command line in an working thread.
    /// </summary>
    /// <param name="command">command to be executed</param>
    public static void ExecuteAsync(object command)
    {
      // execute command in a working thread
      try
      {
        // ExecuteSync catches its own exceptions, so the worker thread never throws unhandled.
        Thread workingThread = new Thread(ExecuteSync);
        // Background thread, so a running command does not keep the process alive on exit.
        workingThread.IsBackground = true;
        workingThread.Priority = ThreadPriority.Normal;
        workingThread.Start(command);
      }
      catch (System.Exception e)
      {
        Log.Error("cmd execution exception: {0}", e.Message);
      }
    }
  }
}
