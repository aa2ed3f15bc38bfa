namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  /// <summary>
  /// Defines a message recorded during a commit operation for a particular feature.
  /// </summary>
	public interface ICommitFeatureMessage
  {
    /// <summary>
    /// The type of message that was recorded.
    /// </summary>
    CommitFeatureMessageType MessageType { get; }
    
    /// <summary>
    /// The specific error code.
    /// </summary>
    int ErrorCode { get; }
    
    /// <summary>
    /// The textual message (error message or other status message) that was recorded.
    /// </summary>
    string Text { get; }
  }
}
