/*
 * Shows the update state in detail by swapping one of three reusable panels into its detail area.
 * The constructor subscribes to the model's status changes and wires each panel's buttons to
 * handlers that close, apply, cancel or re-check through the shared model. On each UpdateStatus
 * change, marshalled to the UI thread, the title label and panel are chosen from the new status. A
 * close by the user only hides the form, so the same instance and its subscription can be shown
 * again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    public class UpdateDetailsDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        private readonly UpdateInfoPanel m_updateInfoPanel;
        private readonly UpToDateInfoPanel m_upToDatePanel;
        private readonly ErrorInfoPanel m_errorInfoPanel;
        private readonly AutoUpdateModel m_model;

        private IContainer components = null;
        private TableLayoutPanel m_dialogTableLayoutPanel;
        private Label m_discriptionLabel;
        private TableLayoutPanel m_detailTableLayoutPanel;

        /// <summary>
        /// Clears the one-cell detail table and puts the given panel in cell (0, 0); the panels are
        /// kept in fields and reused across status changes.
        /// </summary>
        private Control DetailPanel
        {
            set
            {
                m_detailTableLayoutPanel.Controls.Clear();
                m_detailTableLayoutPanel.Controls.Add(value, 0, 0);
            }
        }

        public UpdateDetailsDialog(AutoUpdateModel model)
        {
            InitializeComponent();
            m_model = model;
            m_model.UpdateStatusChanged += UpdateStatusChanged;

            m_updateInfoPanel = new UpdateInfoPanel(m_model);
            m_updateInfoPanel.SetCloseButtonClickEvent(CloseButton_Click);
            m_updateInfoPanel.SetUpdateButtonClickEvent(UpdateButton_Click);

            m_upToDatePanel = new UpToDateInfoPanel(m_model);
            m_upToDatePanel.SetCancelButtonClickEvent(CancelButton_Click);
            m_upToDatePanel.SetCheckUpdateButtonClickEvent(CheckForUpdate_Click);
            m_upToDatePanel.SetCloseButtonClickEvent(CloseButton_Click);

            m_errorInfoPanel = new ErrorInfoPanel(m_model);
            m_errorInfoPanel.SetRetryButtonClickEvent(CheckForUpdate_Click);
            m_errorInfoPanel.SetCancelButtonClickEvent(CancelButton_Click);
            m_errorInfoPanel.SetCloseButtonClickEvent(CloseButton_Click);
        }

        private void UpdateStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { UpdateStatusChanged(sender, e); }));
                return;
            }

            // Only the UpdateStatus property is handled. Statuses without a case, such as Idle or
            // UpdateFinished, keep the current title and panel.
            switch (e.PropertyName)
            {
                case "UpdateStatus":
                    switch (m_model.UpdateStatus)
                    {
                        case AutoUpdateModel.Status.Error:
                            DetailPanel = m_errorInfoPanel;
                            m_discriptionLabel.Text = Properties.Resources.UPDATE_DETAIL_TITLE_ERROR;
                            break;

                        case AutoUpdateModel.Status.Downloading:
                            m_discriptionLabel.Text = Properties.Resources.UPDATE_DETAIL_TITLE_DOWNLOADING_UPDATE;
                            DetailPanel = m_updateInfoPanel;
                            break;

                        case AutoUpdateModel.Status.ReadyToApply:
                            m_discriptionLabel.Text = Properties.Resources.UPDATE_DETAIL_TITLE_APPLY_UPDATE;
                            DetailPanel = m_updateInfoPanel;
                            break;
                        case AutoUpdateModel.Status.Checking:
                            m_discriptionLabel.Text = Properties.Resources.UPDATE_DETAIL_TITLE_CHECKING_UPDATE;
                            // Checking clears UpdateInfo and NoUpdateAvailable sets it to the
                            // up-to-date title, so the model holds no stale text during a check
                            // and holds that title once the check is done.
                            m_model.UpdateInfo = "";
                            DetailPanel = m_upToDatePanel;
                            break;
                        case AutoUpdateModel.Status.NoUpdateAvailable:
                            m_discriptionLabel.Text = Properties.Resources.UPDATE_DETAIL_TITLE_UP_TO_DATE;
                            m_model.UpdateInfo = Properties.Resources.UPDATE_DETAIL_TITLE_UP_TO_DATE;
                            DetailPanel = m_upToDatePanel;
                            break;
                        // The dialog is hidden once the update itself starts.
                        case AutoUpdateModel.Status.Updating:
                            Hide();
                            break;
                    } //End Of Switch

                    break;
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            m_model.ApplyUpdate();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            m_model.CancelAsync();
        }

        /// <summary>
        /// Any running operation is cancelled before the new check begins; both the error panel's
        /// retry button and the up-to-date panel's check button use this handler.
        /// </summary>
        private void CheckForUpdate_Click(object sender, EventArgs e)
        {
            m_model.CancelAsync();
            m_model.CheckForUpdateAsync();
        }

        /// <summary>
        /// Only a user close is turned into a hide; closes for other reasons, such as application
        /// exit, proceed normally.
        /// </summary>
        private void UpdateDetailsDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }

            Hide();
            e.Cancel = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the bold title label in row 0 over the detail table in row 1 of a single-column
        /// layout. The form is a fixed, topmost dialog centred on its parent, and FormClosing is
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_dialogTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_detailTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_discriptionLabel = new System.Windows.Forms.Label();
            this.m_dialogTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_dialogTableLayoutPanel
            // 
            this.m_dialogTableLayoutPanel.AutoSize = true;
            this.m_dialogTableLayoutPanel.ColumnCount = 1;
            this.m_dialogTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_dialogTableLayoutPanel.Controls.Add(this.m_detailTableLayoutPanel, 0, 1);
            this.m_dialogTableLayoutPanel.Controls.Add(this.m_discriptionLabel, 0, 0);
            this.m_dialogTableLayoutPanel.Location = new System.Drawing.Point(5, 9);
            this.m_dialogTableLayoutPanel.Name = "m_dialogTableLayoutPanel";
            this.m_dialogTableLayoutPanel.RowCount = 2;
            this.m_dialogTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_dialogTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_dialogTableLayoutPanel.Size = new System.Drawing.Size(360, 23);
            this.m_dialogTableLayoutPanel.TabIndex = 0;
            // 
            // m_detailTableLayoutPanel
            // 
            this.m_detailTableLayoutPanel.AutoSize = true;
            this.m_detailTableLayoutPanel.ColumnCount = 1;
            this.m_detailTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_detailTableLayoutPanel.Location = new System.Drawing.Point(0, 23);
            this.m_detailTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_detailTableLayoutPanel.Name = "m_detailTableLayoutPanel";
            this.m_detailTableLayoutPanel.RowCount = 1;
            this.m_detailTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_detailTableLayoutPanel.Size = new System.Drawing.Size(0, 0);
            this.m_detailTableLayoutPanel.TabIndex = 2;
            // 
            // m_discriptionLabel
            // 
            this.m_discriptionLabel.AutoSize = true;
            this.m_discriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.m_discriptionLabel.Location = new System.Drawing.Point(3, 3);
            this.m_discriptionLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_discriptionLabel.Name = "m_discriptionLabel";
            this.m_discriptionLabel.Size = new System.Drawing.Size(228, 17);
            this.m_discriptionLabel.TabIndex = 0;
            this.m_discriptionLabel.Text = "Ready to check for an update.";
            // 
            // UpdateDetailsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 165);
            this.Controls.Add(this.m_dialogTableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateDetailsDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update Details";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateDetailsDialog_FormClosing);
            this.m_dialogTableLayoutPanel.ResumeLayout(false);
            this.m_dialogTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
