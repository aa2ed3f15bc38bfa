namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
  partial class AuthenticationCacheUserControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
      this.m_refreshButton = new System.Windows.Forms.Button();
      this.m_cacheDescriptionLabel = new System.Windows.Forms.Label();
      this.m_mainLayout.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_mainLayout
      // 
      this.m_mainLayout.AutoSize = true;
      this.m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_mainLayout.ColumnCount = 1;
      this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.m_mainLayout.Controls.Add(this.m_refreshButton, 0, 1);
      this.m_mainLayout.Controls.Add(this.m_cacheDescriptionLabel, 0, 0);
      this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_mainLayout.Location = new System.Drawing.Point(0, 0);
      this.m_mainLayout.Name = "m_mainLayout";
      this.m_mainLayout.RowCount = 2;
      this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_mainLayout.Size = new System.Drawing.Size(400, 75);
      this.m_mainLayout.TabIndex = 0;
      // 
      // m_refreshButton
      // 
      this.m_refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_refreshButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.m_refreshButton.Location = new System.Drawing.Point(317, 52);
      this.m_refreshButton.Name = "m_refreshButton";
      this.m_refreshButton.Size = new System.Drawing.Size(80, 23);
      this.m_refreshButton.TabIndex = 4;
      this.m_refreshButton.Text = "&Refresh";
      this.m_refreshButton.UseVisualStyleBackColor = true;
      this.m_refreshButton.Click += new System.EventHandler(this.RefreshCacheButtonClick);
      // 
      // m_cacheDescriptionLabel
      // 
      this.m_cacheDescriptionLabel.AutoSize = true;
      this.m_cacheDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_cacheDescriptionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.m_cacheDescriptionLabel.Location = new System.Drawing.Point(3, 3);
      this.m_cacheDescriptionLabel.Margin = new System.Windows.Forms.Padding(3);
      this.m_cacheDescriptionLabel.MaximumSize = new System.Drawing.Size(394, 0);
      this.m_cacheDescriptionLabel.Name = "m_cacheDescriptionLabel";
      this.m_cacheDescriptionLabel.Size = new System.Drawing.Size(394, 43);
      this.m_cacheDescriptionLabel.TabIndex = 3;
      this.m_cacheDescriptionLabel.Text = "Authorization information is cached to improve performance and permit off-line operation.  You can refresh the cache to ensure the agent is using the most current authorization information.";
      // 
      // AuthenticationCacheUserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.m_mainLayout);
      this.Name = "AuthenticationCacheUserControl";
      this.Size = new System.Drawing.Size(400, 75);
      this.m_mainLayout.ResumeLayout(false);
      this.m_mainLayout.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel m_mainLayout;
    private System.Windows.Forms.Label m_cacheDescriptionLabel;
    private System.Windows.Forms.Button m_refreshButton;
  }
}
