namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
  partial class PageBase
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageBase));
      this.m_separator = new System.Windows.Forms.Label();
      this.panel3.SuspendLayout();
      this.panel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
      this.m_headerPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel3
      // 
      this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
      resources.ApplyResources(this.panel3, "panel3");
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
      // 
      // m_headerPanel
      // 
      this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
      resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
      // 
      // m_mainPanel
      // 
      this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
      // 
      // m_separator
      // 
      resources.ApplyResources(this.m_separator, "m_separator");
      this.m_separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.m_separator.Name = "m_separator";
      // 
      // PageBase
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_separator);
      this.Name = "PageBase";
      this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
      this.Controls.SetChildIndex(this.m_mainPanel, 0);
      this.Controls.SetChildIndex(this.panel3, 0);
      this.Controls.SetChildIndex(this.m_separator, 0);
      this.panel3.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
      this.m_headerPanel.ResumeLayout(false);
      this.m_headerPanel.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Label m_separator;
  }
}
