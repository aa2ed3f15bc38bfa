/*
 * Tri-state restart answer for ICommitResult.RestartNeeded; Maybe, being first, is the enum's
 * default value.
 */
namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  public enum CommitResultRestartState
  {
    Maybe,
    No,
    Yes
  }
}
