namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
  partial class ProgressPage
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressPage));
      this.m_layout = new System.Windows.Forms.TableLayoutPanel();
      this.m_errorMessage = new System.Windows.Forms.Label();
      this.m_progressValue = new System.Windows.Forms.ProgressBar();
      this.m_progressStatus = new System.Windows.Forms.Label();
      this.m_failedIcon = new System.Windows.Forms.PictureBox();
      this.m_detailsLayout = new System.Windows.Forms.TableLayoutPanel();
      this.m_detailsButton = new System.Windows.Forms.Button();
      this.m_errorDetails = new System.Windows.Forms.TextBox();
      this.panel3.SuspendLayout();
      this.panel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
      this.m_headerPanel.SuspendLayout();
      this.m_mainPanel.SuspendLayout();
      this.m_layout.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_failedIcon)).BeginInit();
      this.m_detailsLayout.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel3
      // 
      this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
      // 
      // panel2
      // 
      this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
      // 
      // m_headerDescription
      // 
      this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
      resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
      // 
      // m_headerIcon
      // 
      this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
      // 
      // m_headerTitle
      // 
      this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
      resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
      // 
      // m_headerPanel
      // 
      this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
      // 
      // m_mainPanel
      // 
      this.m_mainPanel.Controls.Add(this.m_layout);
      this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
      // 
      // m_layout
      // 
      resources.ApplyResources(this.m_layout, "m_layout");
      this.m_layout.Controls.Add(this.m_errorMessage, 1, 2);
      this.m_layout.Controls.Add(this.m_progressValue, 0, 1);
      this.m_layout.Controls.Add(this.m_progressStatus, 0, 0);
      this.m_layout.Controls.Add(this.m_failedIcon, 0, 2);
      this.m_layout.Controls.Add(this.m_detailsLayout, 1, 3);
      this.m_layout.Name = "m_layout";
      // 
      // m_errorMessage
      // 
      resources.ApplyResources(this.m_errorMessage, "m_errorMessage");
      this.m_errorMessage.Name = "m_errorMessage";
      // 
      // m_progressValue
      // 
      resources.ApplyResources(this.m_progressValue, "m_progressValue");
      this.m_layout.SetColumnSpan(this.m_progressValue, 3);
      this.m_progressValue.Name = "m_progressValue";
      // 
      // m_progressStatus
      // 
      resources.ApplyResources(this.m_progressStatus, "m_progressStatus");
      this.m_layout.SetColumnSpan(this.m_progressStatus, 3);
      this.m_progressStatus.Name = "m_progressStatus";
      // 
      // m_failedIcon
      // 
      resources.ApplyResources(this.m_failedIcon, "m_failedIcon");
      this.m_failedIcon.Name = "m_failedIcon";
      this.m_failedIcon.TabStop = false;
      // 
      // m_detailsLayout
      // 
      resources.ApplyResources(this.m_detailsLayout, "m_detailsLayout");
      this.m_detailsLayout.Controls.Add(this.m_detailsButton, 0, 0);
      this.m_detailsLayout.Controls.Add(this.m_errorDetails, 0, 1);
      this.m_detailsLayout.Name = "m_detailsLayout";
      // 
      // m_detailsButton
      // 
      resources.ApplyResources(this.m_detailsButton, "m_detailsButton");
      this.m_detailsButton.Name = "m_detailsButton";
      this.m_detailsButton.UseVisualStyleBackColor = true;
      this.m_detailsButton.Click += new System.EventHandler(this.m_detailsButton_Click);
      // 
      // m_errorDetails
      // 
      resources.ApplyResources(this.m_errorDetails, "m_errorDetails");
      this.m_errorDetails.Name = "m_errorDetails";
      this.m_errorDetails.ReadOnly = true;
      // 
      // ProgressPage
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "ProgressPage";
      this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this.panel3.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
      this.m_headerPanel.ResumeLayout(false);
      this.m_headerPanel.PerformLayout();
      this.m_mainPanel.ResumeLayout(false);
      this.m_layout.ResumeLayout(false);
      this.m_layout.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_failedIcon)).EndInit();
      this.m_detailsLayout.ResumeLayout(false);
      this.m_detailsLayout.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel m_layout;
    private System.Windows.Forms.Label m_errorMessage;
    private System.Windows.Forms.ProgressBar m_progressValue;
    private System.Windows.Forms.Label m_progressStatus;
    private System.Windows.Forms.PictureBox m_failedIcon;
    private System.Windows.Forms.TableLayoutPanel m_detailsLayout;
    private System.Windows.Forms.Button m_detailsButton;
    private System.Windows.Forms.TextBox m_errorDetails;
  }
}
