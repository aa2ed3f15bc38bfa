using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  /// <summary>
  /// Defines the result of a commit operation (generic).  This is a "meta" status over the results for the commit
  /// as well, and lists each feature's result (via ICommitFeatureResult objects) along with a cumulative view of those
  /// results to aid in reporting and analysis of commit failures.
  /// </summary>
  public interface ICommitResult
  {
    /// <summary>
    /// true if the commit operation for all features was successful (either no needed changes or changes completed
    /// successfully).  false if a commit was required and failed to commit.
    /// </summary>
    bool IsSuccess { get; }

    /// <summary>
    /// Whether any features require a restart to complete changes as part of the commit operation.
    /// </summary>
    CommitResultRestartState RestartNeeded { get; }

    /// <summary>
    /// One or more summary exit codes for the whole commit. Success is 0 and SuccessRestartRequired
    /// is 3010, so callers that only test for zero will treat a restart-required success as a
    /// failure. NoChangeNeeded (1003) also indicates that nothing failed.
    /// </summary>
    IList<CommitResultExitCode> ExitCodes { get; }
    
    /// <summary>
    /// A list of zero or more feature-specific result objects that encapsulate the detailed result of a commit operation
    /// for each feature.
    /// </summary>
    IList<ICommitFeatureResult> FeatureResults { get; }
    
    /// <summary>
    /// A list of zero or more warnings returned by the commit operation (not specific to a particular feature,
    /// otherwise a warning should be in the result object for the corresponding feature).
    /// </summary>
    IList<CommitWarning> Warnings { get; }
    
    /// <summary>
    /// A list of zero or more errors returned by the commit operation (not specific to a particular feature, otherwise
    /// an error should be in the result object for the corresponding feature).  When any errors are present,
    /// IsSuccess must be set to false.
    /// </summary>
    IList<CommitError> Errors { get; }

    /// <summary>
    /// General text messages for the whole commit. Messages about a particular feature belong in
    /// that feature's own result object.
    /// </summary>
    IList<string> Messages { get; }
  }
}
