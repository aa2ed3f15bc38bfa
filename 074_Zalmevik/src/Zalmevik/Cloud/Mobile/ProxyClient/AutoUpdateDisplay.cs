/*
 * Shows the auto-update state as a small icon and a flat button, and lets a click drive the next
 * update step. SetVisible connects to the update service on a background task, retrying until the
 * proxy is found. Back on the UI thread it wraps the updater in a model, attaches a context menu,
 * subscribes to status changes and starts a first check. Status and download-progress events may
 * arrive on other threads, so they are marshalled back with BeginInvoke before any control is
 * touched.
 */
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    public class AutoUpdateDisplay : UserControl
    {
        /// <summary>
        /// Null until the SetVisible continuation creates it; SetVisible uses it as a guard, and
        /// the status and click handlers read it.
        /// </summary>
        AutoUpdateModel m_model;

        private IContainer components = null;
        private TableLayoutPanel m_layout;
        private PictureBox m_icon;
        private Button m_button;
        private ToolTip m_tip;

        public AutoUpdateDisplay()
        {
            InitializeComponent();
        }

        Image UpdateIcon
        {
            set { m_icon.Image = value; }
        }

        string UpdateText
        {
            set { m_button.Text = value; }
        }

        /// <summary>
        /// Returns at once if the control is already visible or a model exists. The continuation is
        /// scheduled on the caller's synchronization context, so this must be called from the UI
        /// thread. A second call made before the first continuation runs starts its own retry loop,
        /// but only the first continuation to run builds the model.
        /// </summary>
        public void SetVisible()
        {
            if (Visible || m_model != null) return;
            
            Task.Run(async () =>
             {
                 // Only ProxyNotFoundException is caught and retried, after waiting the
                 // AutoUpdate.UIRetryTimeout setting in milliseconds (5000 if unset); on success
                 // the updater becomes the task result read as t.Result below.
                 while (true)
                 {
                     try
                     {
                         var au = AutoUpdater.GetForProxyUI();
                         // Subscribed before the model exists; progress events that arrive before
                         // then are dropped by the handler's null check.
                         au.DownloadUpdateProgressChanged += DownloadProgressChanged;
                         return au;
                     }
                     catch (ProxyNotFoundException e)
                     {
                        // UI update process will try to connect to proxy service every some seconds until get it.
                        Log.Warning("Error initializing auto-update: {0}", e);
                     }
                     await Task.Delay(Settings.GetInt("AutoUpdate.UIRetryTimeout", 5000)); //retry in 5 seconds
                 } 
             }).ContinueWith(t =>
             {
                 if (m_model == null)
                 {
                     m_model = new AutoUpdateModel(t.Result);
                     m_button.ContextMenuStrip = new AutoUpdateContextMenuStrip(m_model);
                     m_model.UpdateStatusChanged += UpdateStatusChanged;
                     // The status handler is attached before the first check starts, so the first
                     // status change is not missed.
                     m_model.CheckForUpdateAsync();
                     Visible = true;
                 }
             }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Progress is shown only while the model is in Downloading. For example, a
        /// ProgressPercentage of 42 is formatted into the UPDATE_DISPLAY_DOWNING resource string
        /// and set as both the button text and the tooltip.
        /// </summary>
        private void DownloadProgressChanged(object sender, AutoUpdater.DownloadProgressEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { DownloadProgressChanged(sender, e); }));
                return;
            }

            if (m_model != null && m_model.UpdateStatus == AutoUpdateModel.Status.Downloading)
            {
                var progress = string.Format(Properties.Resources.UPDATE_DISPLAY_DOWNING, e.ProgressPercentage);
                UpdateText = progress;
                m_tip.SetToolTip(m_button, progress);
            } 
        }

        /// <summary>
        /// Runs on every raise of UpdateStatusChanged, whatever its PropertyName, and maps the
        /// model's status to icon, button text and tooltip.
        /// </summary>
        private void UpdateStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { UpdateStatusChanged(sender, e); }));
                return;
            }

            Log.Trace("Auto-update status: {0}", m_model.UpdateStatus);
            switch (m_model.UpdateStatus)
            {
                // The button text depends on ExceptionType. The tooltip shows ErrorMsg unless the
                // inner exception is a WebException, in which case it names the UpdateLocation.
                case AutoUpdateModel.Status.Error:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_ERROR;
                    if (m_model.ExceptionType == AutoUpdateModel.ErrorType.CheckError)
                    {
                        UpdateText = Properties.Resources.UPDATE_DISPLAY_FAIL_TO_CHECK;
                    }
                    else if (m_model.ExceptionType == AutoUpdateModel.ErrorType.DownloadError)
                    {
                        UpdateText = Properties.Resources.UPDATE_DISPLAY_FAIL_TO_DOWNLOAD;
                    }
                    else
                    {
                        UpdateText = Properties.Resources.UPDATE_DISPLAY_ERROR;
                    } //End Of If

                    var e1 = m_model.UpdateException;
                    string msg = m_model.ErrorMsg;
                    if (e1 != null
                        && e1.InnerException != null
                        && e1.InnerException is System.Net.WebException
                        )
                    {
                        msg = string.Format(Properties.Resources.UPDATE_DISPLAY_FAIL_TO_GET_UPDATE, m_model.UpdateLocation);
                    } //End Of If

                    m_tip.SetToolTip(m_button, msg);
                    break;

                case AutoUpdateModel.Status.ReadyToApply:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_READY_TO_UPDATE;
                    UpdateText = Properties.Resources.UPDATE_DISPLAY_READY_TO_APPLY;
                    m_tip.SetToolTip(m_button, Properties.Resources.UPDATE_DISPLAY_READY_TO_APPLY);
                    break;
                // Only the icon changes here; the text and tooltip are filled in by
                // DownloadProgressChanged.
                case AutoUpdateModel.Status.Downloading:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_LOADING;
                    break;

                case AutoUpdateModel.Status.Checking:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_LOADING;
                    UpdateText = Properties.Resources.UPDATE_DISPLAY_CHECKING_UPDATE;
                    m_tip.SetToolTip(m_button, Properties.Resources.UPDATE_DISPLAY_CHECKING_UPDATE);
                    break;

                case AutoUpdateModel.Status.NoUpdateAvailable:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_NOUPDATE;
                    UpdateText = Properties.Resources.UPDATE_DETAIL_TITLE_UP_TO_DATE;
                    m_tip.SetToolTip(m_button, Properties.Resources.UPDATE_DETAIL_TITLE_UP_TO_DATE);
                    break;

                case AutoUpdateModel.Status.Idle:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_IDEL;
                    UpdateText = Properties.Resources.UPDATE_DISPLAY_CLICK_TO_CHECK_UPDATE;
                    m_tip.SetToolTip(m_button, Properties.Resources.UPDATE_DISPLAY_CLICK_TO_CHECK_UPDATE);
                    break;

                case AutoUpdateModel.Status.Updating:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_LOADING;
                    UpdateText = Properties.Resources.UPDATE_DISPLAY_UPDATEING;
                    m_tip.SetToolTip(m_button, Properties.Resources.UPDATE_DISPLAY_UPDATEING);

                    // When a self-update progress window is required and the control sits on a
                    // form, that form is hidden and a CustomUpdateUI for the same model is shown
                    // with this control as its owner.
                    if (!AutoUpdater.IsSelfUpdateProgressWindowRequired()) break;

                    //For self-update via UI, display a custom progress update UI
                    var form = this.FindForm();
                    if (form == null) break;
                    form.Visible = false;

                    var UI = new CustomUpdateUI.CustomUpdateUI(m_model);
                    UI.Show(this);
                    break;

                case AutoUpdateModel.Status.UpdateFinished:
                    UpdateIcon = Properties.Resources.UPDATE_DISPLAY_ICON_NOUPDATE;
                    UpdateText = Properties.Resources.UPDATE_DISPLAY_UPDATE_FINISH;
                    m_tip.SetToolTip(m_button, Properties.Resources.UPDATE_DISPLAY_UPDATE_FINISH);
                    break;
            }
        }

        /// <summary>
        /// Error, NoUpdateAvailable and Idle start a new check, and ReadyToApply asks for
        /// confirmation before ApplyUpdate; any other status ignores the click.
        /// </summary>
        private void m_button_Click(object sender, EventArgs e)
        {
            switch (m_model.UpdateStatus)
            {
                case AutoUpdateModel.Status.Error:
                    m_model.CheckForUpdateAsync();
                    break;

                case AutoUpdateModel.Status.ReadyToApply:
                    if (Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Properties.Resources.UPDATE_DISPLAY_APPLY_UPDATE_QUESTION) == DialogResult.Yes)
                    {
                        m_model.ApplyUpdate();
                    }
                    break;

                case AutoUpdateModel.Status.NoUpdateAvailable:
                    m_model.CheckForUpdateAsync();
                    break;

                case AutoUpdateModel.Status.Idle:
                    m_model.CheckForUpdateAsync();
                    break;
            }
        }

        /// <summary>
        /// Disposing components also releases the tooltip, which was created in that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a one-row, two-column table with the 16x16 icon in column 0 and the auto-sized
        /// flat button in column 1, starting with the idle icon and click-to-check text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_icon = new System.Windows.Forms.PictureBox();
            this.m_button = new System.Windows.Forms.Button();
            this.m_tip = new System.Windows.Forms.ToolTip(this.components);
            this.m_layout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_icon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_layout
            // 
            this.m_layout.ColumnCount = 2;
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layout.Controls.Add(this.m_icon, 0, 0);
            this.m_layout.Controls.Add(this.m_button, 1, 0);
            this.m_layout.Location = new System.Drawing.Point(3, 3);
            this.m_layout.Margin = new System.Windows.Forms.Padding(0);
            this.m_layout.Name = "m_layout";
            this.m_layout.RowCount = 1;
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layout.Size = new System.Drawing.Size(360, 23);
            this.m_layout.TabIndex = 0;
            // 
            // m_icon
            // 
            this.m_icon.Image = Properties.Resources.UPDATE_DISPLAY_ICON_IDEL;
            this.m_icon.Location = new System.Drawing.Point(3, 3);
            this.m_icon.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.m_icon.Name = "m_icon";
            this.m_icon.Size = new System.Drawing.Size(16, 16);
            this.m_icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_icon.TabIndex = 0;
            this.m_icon.TabStop = false;
            // 
            // m_button
            // 
            this.m_button.AutoSize = true;
            this.m_button.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_button.FlatAppearance.BorderSize = 0;
            this.m_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_button.Location = new System.Drawing.Point(19, 0);
            this.m_button.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.m_button.Name = "m_button";
            this.m_button.Size = new System.Drawing.Size(338, 23);
            this.m_button.TabIndex = 0;
            this.m_button.Text = "Click to check for update.";
            this.m_button.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_tip.SetToolTip(this.m_button, "Click to check for update.");
            this.m_button.UseVisualStyleBackColor = true;
            this.m_button.Click += new System.EventHandler(this.m_button_Click);
            // 
            // AutoUpdateDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Name = "AutoUpdateDisplay";
            this.Size = new System.Drawing.Size(360, 26);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_icon)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
