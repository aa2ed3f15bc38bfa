/*
 * Runs one background task as a wizard step, driven by ProgressPageBase through the TaskStart,
 * TaskProgressUpdate and TaskComplete overrides. TaskStart resets the progress bar, status text
 * and error controls left over from an earlier run. Progress updates replace the status text and,
 * when a total iteration count is configured, set the bar to a percentage. When the task faults,
 * its exception is logged and mapped to a localized message with optional expandable details. The
 * page counts as valid only once the task has completed.
 */
using System;
using System.Drawing;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
  public partial class ProgressPage : ProgressPageBase
  {
    public ProgressPage()
    {
      InitializeComponent();
      m_failedIcon.Image = SystemIcons.Error.ToBitmap();
    }

    public override bool IsValid
    {
      get
      {
        return Completed;
      }
    }

    protected override void TaskStart()
    {
      base.TaskStart();

      // With a known iteration total the bar fills in blocks by percentage; without one it shows a
      // marquee.
      if (PageConfig.TotalProgressIterations > 0)
      {
        m_progressValue.Style = ProgressBarStyle.Blocks;
      }
      else
      {
        m_progressValue.Style = ProgressBarStyle.Blocks;
        m_progressValue.Style = ProgressBarStyle.Marquee;
      }

      m_failedIcon.Visible = false;
      m_detailsLayout.Visible = false;

      m_progressValue.Visible = true;
      // Clearing the value, status and error texts makes a retry start from an empty display.
      UI.SetValue(m_progressValue, 0);
      m_progressStatus.Visible = true;
      UI.SetValue(m_progressStatus, String.Empty);
      UI.SetValue(m_errorMessage, null);
      UI.SetValue(m_errorDetails, null);
    }

    protected override void TaskProgressUpdate(ProgressObject progress)
    {
      base.TaskProgressUpdate(progress);

      if (progress.Status != null)
      {
        // Update the progress status text
        UI.SetValue(m_progressStatus, progress.Status);
      }

      if (progress.Iteration.HasValue && PageConfig.TotalProgressIterations > 0)
      {
        // Percentage of the configured total, for example iteration 3 of 12 gives 100 * 3 / 12 =
        // 25. The guard above skips this step when the total is zero, so there is no division by
        // zero.
        UI.SetValue(m_progressValue, 100 * progress.Iteration.Value / PageConfig.TotalProgressIterations);
      }
    }

    protected override void TaskComplete(Task task)
    {
      base.TaskComplete(task);

      // Progress controls are hidden whatever the outcome; error controls become visible only
      // through ShowError on a faulted task.
      m_progressStatus.Visible = false;
      m_progressValue.Visible = false;

      if (task.IsFaulted)
      {
        Log.Warning(task.Exception.ToString());

        HandleExceptionFromTask(task.Exception);
      }
    }

    /// <summary>
    /// Display detailed error information for exceptions in task
    /// </summary>
    private bool HandleExceptionFromTask(Exception exception)
    {
      // Each HandleException call gets a handler typed to one exception class, and || stops at the
      // first call that returns true, so the order of the chain decides which handler wins. The
      // final Exception handler comes last. An AggregateException is unwrapped to its first inner
      // exception and handled recursively. A CloudServiceException with an inner exception
      // recurses into that inner exception. Without one, it shows the proxy-start message with its
      // full text as details.
      return exception.HandleException((AggregateException ex) => HandleExceptionFromTask(ex.InnerException == null ? null : ex.InnerExceptions.FirstOrDefault()))
        || exception.HandleException((SyncFromCloudException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_SYNC_FROM_CLOUD)))
        || exception.HandleException((SyncToCloudException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_SYNC_TO_CLOUD)))
        || exception.HandleException((CloudCommunicationException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_CONNECT_TO_CLOUD)))
        || exception.HandleException((CloudOperationTimeoutException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_TIMEOUT)))
        || exception.HandleException((WebProxyAuthenticationException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_WEB_PROXY_AUTHENTICATION)))
        || exception.HandleException((ZalmevikException ex) => ShowError(ex.Message))
        || exception.HandleException((SetCloudSettingsException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_SET_CLOUD_SETTINGS)))
        || exception.HandleException((GetCloudSettingsException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_GET_CLOUD_SETTINGS)))
        || exception.HandleException((CloudServiceException ex) => ex.InnerException == null ? ShowError(Resx.GetString(() => Properties.Resources.ERROR_PROXY_START_FAILED), ex.ToString()) : HandleExceptionFromTask(ex.InnerException))
        || exception.HandleException((ActiveDirectoryOperationException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_AD_OPERATION_EXCEPTION), ex.Message))
        || exception.HandleException((ActiveDirectoryServerDownException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_AD_SERVER_DOWN_EXCEPTION), ex.Message))
        || exception.HandleException((System.ServiceProcess.TimeoutException ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_PROXY_SERVICE_TIMEOUT), ex.Message))
        || exception.HandleException((Exception ex) => ShowError(Resx.GetString(() => Properties.Resources.ERROR_PROXY_START_FAILED), ex.ToString()));
    }

    /// <summary>
    /// Always returns true so that it ends the handler chain. The details area appears only when
    /// the details text is not blank, and it starts collapsed with the collapsed button label.
    /// </summary>
    private bool ShowError(string errorMessage, string errorDetails = null)
    {
      m_failedIcon.Visible = true;
      m_errorMessage.Visible = true;
      m_errorMessage.Text = errorMessage;
      m_detailsLayout.Visible = !String.IsNullOrWhiteSpace(errorDetails);

      m_errorDetails.Text = errorDetails;
      m_detailsButton.Text = Resx.GetString(() => Properties.Resources.SETUP_ERROR_DETAILS_BUTTON);
      m_errorDetails.Visible = false;

      return true;
    }

    private void m_detailsButton_Click(object sender, EventArgs e)
    {
      // Toggles the details text box and swaps the button label between its collapsed and expanded
      // resource strings.
      if (m_errorDetails.Visible)
      {
        m_detailsButton.Text = Resx.GetString(() => Properties.Resources.SETUP_ERROR_DETAILS_BUTTON);
        m_errorDetails.Visible = false;
      }
      else
      {
        m_detailsButton.Text = Resx.GetString(() => Properties.Resources.SETUP_ERROR_DETAILS_BUTTON_EXPANDED);
        m_errorDetails.Visible = true;
      }
    }
  }
}
