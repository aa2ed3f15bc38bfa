namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  /// <summary>
  /// Defines the reasons that the commit operation was skipped for a feature.
  /// </summary>
	public enum CommitFeatureResultSkipReason
  {
    /// <summary>
    /// Not skipped.
    /// </summary>
    NotSkipped = 0,

    /// <summary>
    /// Skipped due to already being in the desired state.
    /// </summary>
    AlreadyInDesiredState = 1,

    /// <summary>
    /// Skipped due to one or more dependent features having failed to commit
    /// prior to this one.
    /// </summary>
    DependencyFailed = 2,

    /// <summary>
    /// Skipped due to one or more dependent features requiring a reboot (or going through an intermediary
    /// commit operation) prior to this one.
    /// </summary>
    DependencyRequiresReboot = 3,
  }
}
