namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  /// <summary>
  /// Exit code for the commit objects interface.  For this interface, this is a meta exit code
  /// that summarizes the more detailed error code returned at the end of output.
  /// </summary>
  public enum CommitResultExitCode : int
  {
    /// <summary>
    /// Success.
    /// </summary>
    Success = 0,

    /// <summary>
    /// Success, but requires a restart.
    /// </summary>
    SuccessRestartRequired = 3010,
    
    /// <summary>
    /// Command-line args were invalid.
    /// </summary>
    InvalidArgs = 4,
    
    /// <summary>
    /// The commit operation failed.
    /// </summary>
    Failed = 1000,

    /// <summary>
    /// The commit operation failed and a restart is needed.
    /// </summary>
    FailedRestartRequired = 1001,

    /// <summary>
    /// No change was needed, nothing to commit.
    /// </summary>
    NoChangeNeeded = 1003,
  }
}
