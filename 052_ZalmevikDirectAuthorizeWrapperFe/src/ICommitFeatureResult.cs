using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  /// <summary>
  /// Defines the result of commit for a specific feature.
  /// </summary>
	public interface ICommitFeatureResult
  {
    /// <summary>
    /// The unambiguous name of the feature (not a display name).  This will be the same
    /// as the ID of the feature in the Windows Features list.
    /// </summary>
    string Name { get; }
    
    /// <summary>
    /// The friendly display name/short description of the feature.  Typically corresponds to the
    /// Display Name entry in the Windows Features list.
    /// </summary>
    string DisplayName { get; }
    
    /// <summary>
    /// true if the feature was committed without an error.  false if any error happened.  If false,
    /// analysis of the SkipReason and Messages properties can reveal more information if needed.
    /// </summary>
    bool IsSuccess { get; }
    
    /// <summary>
    /// true if the feature requires a reboot to complete a commit operation.
    /// </summary>
    bool IsRestartNeeded { get; }
    
    /// <summary>
    /// The reason the commit action for a feature was skipped, or NotSkipped.
    /// </summary>
    CommitFeatureResultSkipReason SkipReason { get; }
    
    /// <summary>
    /// A list of zero or more messages emitted by this feature's commit operation.
    /// </summary>
    IList<ICommitFeatureMessage> Messages { get; }
  }
}
