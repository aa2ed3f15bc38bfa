/*
 * Puts an update status icon in the notification area and drives it from an update model. Show
 * claims a per-session named mutex, polling from a background task, and then builds the single
 * AutoUpdateNotify on the UI scheduler. The constructor wires the tray icon, its context menu and
 * the animated LoadingIcon to the model, then starts a silent check. From then on, status changes
 * pick the icon and tooltip, and download progress rewrites the tooltip. Left clicks either start
 * a check or offer to apply a ready update, depending on the current status.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ProxyClient.Properties;
using log4net;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
   public class AutoUpdateNotify
   {
      /// <summary>
      /// Holds the one instance created by Show. It is set only in the continuation on the UI
      /// scheduler and is never cleared.
      /// </summary>
      private static AutoUpdateNotify s_singleton = null;
      /// <summary>
      /// Non-null once Show has started, so later calls return at once. It goes back to null only
      /// when creating the controller fails, which lets Show be tried again.
      /// </summary>
      private static Mutex m_mutex = null;

      private readonly AutoUpdateModel m_model = null;
      private readonly NotifyIcon m_notifyIcon = null;
      private readonly LoadingIcon m_loadingIcon = null;
      /// <summary>
      /// Set while the apply question is open, so tray clicks that arrive in that time are ignored.
      /// </summary>
      private bool m_isWaitForConfirm = false;

      /// <summary>
      /// Both event subscriptions are made before the silent check starts, so the first status
      /// change of that check already reaches UpdateStatusChanged.
      /// </summary>
      public AutoUpdateNotify(AutoUpdater controller)
      {
         m_model = new AutoUpdateModel(controller);

         m_notifyIcon = new NotifyIcon();
         m_notifyIcon.Icon = Resources.Idel;
         m_notifyIcon.MouseClick += m_notifyIcon_Click;
         m_notifyIcon.Visible = true;

         m_loadingIcon = new LoadingIcon(m_notifyIcon);

         m_notifyIcon.ContextMenuStrip = new AutoUpdateContextMenuStrip(m_model);

         controller.DownloadUpdateProgressChanged += DownloadUpdateProgressChanged;
         m_model.UpdateStatusChanged += UpdateStatusChanged;

         // Check for update (silent)
         m_model.CheckForUpdateAsync();
      }

      /// <summary>
      /// Releases the animation timer when the instance is collected.
      /// </summary>
      ~AutoUpdateNotify()
      {
         m_loadingIcon.Dispose();
      }

      public static void Show()
      {
         if (m_mutex != null)
         {
            return;
         }

         // Adding the session id to the mutex name gives each logged-on session its own instance.
         // The Global prefix puts the name in the namespace shared across sessions.
         int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
         m_mutex = new Mutex(false, String.Format(@"Global\Zalmevik_Cloud_Management_Suite_Update$_{0}", sessionId));

         // Captured on the calling thread, so the mutex attempts and the continuation both run on
         // its synchronization context, and Show has to be called from the UI thread. A mutex is
         // owned by the thread that acquires it, so ownership stays with that thread rather than
         // with a pool thread.
         TaskScheduler taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
         Task.Run<AutoUpdater>(() =>
         {
            try
            {
               bool canShow = false;
               // The default task factory carries no cancellation token, so these attempts are
               // never cancelled.
               CancellationToken cancelToken = Task.Factory.CancellationToken;
               while (!canShow)
               {
                  // Each attempt waits only 1 ms for the mutex on the captured scheduler, while
                  // the background task blocks on Wait until the attempt ends. Any exception from
                  // the wait counts as not acquired.
                  Task.Factory.StartNew(() =>
                  {
                     try
                     {
                        canShow = m_mutex.WaitOne(1);
                     }
                     catch (Exception)
                     {
                        canShow = false;
                     }
                  }, cancelToken, TaskCreationOptions.None, taskScheduler).Wait();

                  // Sleep 5 seconds before trying again
                  System.Threading.Thread.Sleep(5000);
               }

               // Reached only once the mutex is held.
               return AutoUpdater.GetForMmcSnapin();
            }
            catch (Exception e)
            {
               // Returning null makes the continuation show nothing.
               Log.Warning("Failed to create update controller: {0}", e);
               m_mutex = null;
               return null;
            }
         }).ContinueWith((Task<AutoUpdater> task) =>
         {
            AutoUpdater controller = task.Result;
            // Stops a second instance and a failed controller creation from producing an icon.
            if (null != s_singleton || null == controller)
            {
               return;
            }
            s_singleton = new AutoUpdateNotify(controller);
         }, taskScheduler);
      }

      private void DownloadUpdateProgressChanged(object sender, AutoUpdater.DownloadProgressEventArgs e)
      {
         // Even in downloading, user still can click check for update, make sure this "progress bar update"
         // only take effect when updater is downloading
         if (m_model.UpdateStatus == AutoUpdateModel.Status.Downloading)
         {
            // Other statuses keep whatever text UpdateStatusChanged last set.
            m_notifyIcon.Text = String.Format(Resources.UPDATE_DISPLAY_DOWNING, e.ProgressPercentage);
         }
      }

      /// <summary>
      /// Stops the animation before a still icon is set, because the timer would otherwise
      /// overwrite the icon on its next tick. IsActivate is true while the timer is stopped, so the
      /// negated test means the animation is running.
      /// </summary>
      private void SetNotifyIcon(Icon icon)
      {
         if (!m_loadingIcon.IsActivate)
         {
            m_loadingIcon.Deactivate();
         }
         m_notifyIcon.Icon = icon;
      }

      /// <summary>
      /// Maps each model status to a tray icon and tooltip. Downloading, Checking and Updating
      /// start the animation instead of setting an icon, and Downloading leaves its text to the
      /// progress handler.
      /// </summary>
      private void UpdateStatusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         var status = m_model.UpdateStatus;
         switch (status)
         {
            case AutoUpdateModel.Status.Error:
               SetNotifyIcon(Resources.Error);
               if (m_model.ExceptionType == AutoUpdateModel.ErrorType.CheckError)
               {
                  m_notifyIcon.Text = Resources.UPDATE_DISPLAY_FAIL_TO_CHECK;
               }
               else if (m_model.ExceptionType == AutoUpdateModel.ErrorType.DownloadError)
               {
                  m_notifyIcon.Text = Resources.UPDATE_DISPLAY_FAIL_TO_DOWNLOAD;
               }
               else
               {
                  m_notifyIcon.Text = Resources.UPDATE_DISPLAY_ERROR;
               }
               // A web exception inside UpdateException replaces the model's message with one
               // naming the update location. The chosen message replaces the fixed status text
               // only if it is non-empty and under 64 characters, which keeps within what
               // NotifyIcon.Text accepts. For example, an 80-character message leaves the fixed
               // failure text in place.
               var errorMsg = m_model.ErrorMsg;
               if (null != m_model.UpdateException && null != m_model.UpdateException.InnerException
                  && null != m_model.UpdateException.InnerException as System.Net.WebException)
               {
                  // Special error for web exception
                  errorMsg = String.Format(Resources.UPDATE_DISPLAY_FAIL_TO_GET_UPDATE, m_model.UpdateLocation);
               }
               if (!String.IsNullOrEmpty(errorMsg) && errorMsg.Length < 64)
               {
                  m_notifyIcon.Text = errorMsg;
               }
               break;
            case AutoUpdateModel.Status.ReadyToApply:
               SetNotifyIcon(Resources.ReadyToUpdate);
               m_notifyIcon.Text = Resources.UPDATE_DISPLAY_READY_TO_APPLY;
               break;
            case AutoUpdateModel.Status.Downloading:
               m_loadingIcon.Activate();
               break;
            case AutoUpdateModel.Status.Checking:
               m_loadingIcon.Activate();
               m_notifyIcon.Text = Resources.UPDATE_DISPLAY_CHECKING_UPDATE;
               break;
            case AutoUpdateModel.Status.NoUpdateAvailable:
               SetNotifyIcon(Resources.NoUpdate);
               m_notifyIcon.Text = Resources.UPDATE_DETAIL_TITLE_UP_TO_DATE;
               break;
            case AutoUpdateModel.Status.Idle:
            // UpdateFound shows the same idle icon and click prompt as Idle, but clicks in that
            // status do nothing.
            case AutoUpdateModel.Status.UpdateFound:
               SetNotifyIcon(Resources.Idel);
               m_notifyIcon.Text = Resources.UPDATE_DISPLAY_CLICK_TO_CHECK_UPDATE;
               break;
            case AutoUpdateModel.Status.Updating:
               m_loadingIcon.Activate();
               m_notifyIcon.Text = Resources.UPDATE_DISPLAY_UPDATEING;
               break;
            case AutoUpdateModel.Status.UpdateFinished:
               SetNotifyIcon(Resources.NoUpdate);
               m_notifyIcon.Text = Resources.UPDATE_NOTIFY_UPDATE_FINISH;
               break;
         }
      }

      private void m_notifyIcon_Click(object sender, MouseEventArgs e)
      {
         // Right clicks are left to the context menu. Middle clicks, and clicks while the apply
         // question is open, are ignored.
         if (e.Button == MouseButtons.Right || m_isWaitForConfirm || e.Button == MouseButtons.Middle)
         {
            return;
         }

         switch (m_model.UpdateStatus)
         {
            case AutoUpdateModel.Status.Error:
               m_model.CheckForUpdateAsync();
               break;
            case AutoUpdateModel.Status.ReadyToApply:
               // The flag brackets the question so that another left click cannot open a second
               // question while one is shown. ApplyUpdate runs only on Yes.
               m_isWaitForConfirm = true;
               var dr = Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resources.UPDATE_DISPLAY_APPLY_UPDATE_QUESTION);
               m_isWaitForConfirm = false;
               if (dr == System.Windows.Forms.DialogResult.Yes)
               {
                  m_model.ApplyUpdate();
               }
               break;
            case AutoUpdateModel.Status.NoUpdateAvailable:
               m_model.CheckForUpdateAsync();
               break;
            case AutoUpdateModel.Status.Idle:
               // Click to check update
               m_model.CheckForUpdateAsync();
               break;
            // Statuses with work in progress, and the finished status, ignore clicks.
            case AutoUpdateModel.Status.Checking:
            case AutoUpdateModel.Status.UpdateFound:
            case AutoUpdateModel.Status.Downloading:
            case AutoUpdateModel.Status.Updating:
            case AutoUpdateModel.Status.UpdateFinished:
               break;
         }
      }

      /// <summary>
      /// Cycles eight loading icons onto the tray icon every 100 ms while enabled, so one full turn
      /// takes 800 ms. m_isActivate is true while the timer is stopped and false while it runs.
      /// Activate and Deactivate each act only from the opposite state, so repeated calls do
      /// nothing.
      /// </summary>
      private class LoadingIcon : IDisposable
      {
         private readonly NotifyIcon m_notifyIcon;
         private readonly System.Timers.Timer m_timer;
         private int m_index = 0;

         private bool m_isActivate = true;
         public bool IsActivate { get { return m_isActivate; } }

         private readonly Icon[] m_icons = new Icon[] { Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_1, Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_2,
         Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_3, Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_4,
         Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_5, Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_6,
         Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_7, Zalmevik.Cloud.Mobile.ProxyClient.Properties.Resources.Loading_8 };

         public LoadingIcon(NotifyIcon notifyIcon)
         {
            m_notifyIcon = notifyIcon;
            m_timer = new System.Timers.Timer();
            m_timer.Interval = 100;
            m_timer.Elapsed += Timers_Timer_Elapsed;
         }

         public void Dispose()
         {
            m_timer.Dispose();
         }

         /// <summary>
         /// Runs on a thread pool thread, because the timer has no synchronizing object. After the
         /// eighth icon (index 7) m_index becomes 8, and the next tick resets it to 0.
         /// </summary>
         private void Timers_Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
         {
            if (m_index == m_icons.Length)
            {
               m_index = 0;
            }
            m_notifyIcon.Icon = m_icons[m_index];
            m_index++;
         }

         public void Activate()
         {
            if (m_isActivate)
            {
               m_timer.Enabled = true;
               m_isActivate = false;
            }
         }

         public void Deactivate()
         {
            if (!m_isActivate)
            {
               m_timer.Enabled = false;
               m_isActivate = true;
            }
         }
      }
   }
}
