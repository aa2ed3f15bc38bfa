using InstallerBootstrapperUI.View;

namespace InstallerBootstrapperUI.View.Pages
{
    /// <summary>
    ///     Page shown to user when process has finished.
    /// </summary>
    public class FinishPage : SidePanelPage
    {
        public FinishPage()
        {
            // These are string keys translated later by SetUiStrings; suspending layout batches
            // the three changes.
            SuspendLayout();
            m_btnNext.Text = @"WixUIFinish";
            Title = @"UserExitTitle";
            Description = @"UserExitDescription1";
            ResumeLayout(false);
        }
    }
}
