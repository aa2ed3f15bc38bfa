/*
 * Contract for installing or uninstalling a set of WindowsFeature items: each call returns an
 * ICommitResult, and progress is raised through the ProgressChanged event.
 */
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
  public delegate void CommitProgressChangedEventHandler(object sender, CommitProgressChangedEventArgs e);

  public interface ICommitWindowsFeatures
  {
    event CommitProgressChangedEventHandler ProgressChanged;

    ICommitResult Install(IEnumerable<WindowsFeature> features, bool isEstimate, string source = null);

    ICommitResult Uninstall(IEnumerable<WindowsFeature> features, bool isEstimate);
  }
}
