namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
  partial class ProxyServerUserControl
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
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxyServerUserControl));
      this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
      this.m_proxyCredentialsButton = new System.Windows.Forms.Button();
      this.m_proxyAddressLabel = new System.Windows.Forms.Label();
      this.m_proxyPortLabel = new System.Windows.Forms.Label();
      this.m_loginProxyPort = new System.Windows.Forms.NumericUpDown();
      this.m_loginProxyAddress = new System.Windows.Forms.TextBox();
      this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.m_mainLayout.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_loginProxyPort)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
      this.SuspendLayout();
      // 
      // m_mainLayout
      // 
      resources.ApplyResources(this.m_mainLayout, "m_mainLayout");
      this.m_mainLayout.Controls.Add(this.m_proxyCredentialsButton, 0, 1);
      this.m_mainLayout.Controls.Add(this.m_proxyAddressLabel, 0, 0);
      this.m_mainLayout.Controls.Add(this.m_proxyPortLabel, 2, 0);
      this.m_mainLayout.Controls.Add(this.m_loginProxyPort, 3, 0);
      this.m_mainLayout.Controls.Add(this.m_loginProxyAddress, 1, 0);
      this.m_mainLayout.Name = "m_mainLayout";
      // 
      // m_proxyCredentialsButton
      // 
      this.m_mainLayout.SetColumnSpan(this.m_proxyCredentialsButton, 2);
      resources.ApplyResources(this.m_proxyCredentialsButton, "m_proxyCredentialsButton");
      this.m_proxyCredentialsButton.Name = "m_proxyCredentialsButton";
      this.m_proxyCredentialsButton.UseVisualStyleBackColor = true;
      this.m_proxyCredentialsButton.Click += new System.EventHandler(this.m_proxyCredentialsButton_Click);
      // 
      // m_proxyAddressLabel
      // 
      resources.ApplyResources(this.m_proxyAddressLabel, "m_proxyAddressLabel");
      this.m_proxyAddressLabel.Name = "m_proxyAddressLabel";
      // 
      // m_proxyPortLabel
      // 
      resources.ApplyResources(this.m_proxyPortLabel, "m_proxyPortLabel");
      this.m_proxyPortLabel.Name = "m_proxyPortLabel";
      // 
      // m_loginProxyPort
      // 
      resources.ApplyResources(this.m_loginProxyPort, "m_loginProxyPort");
      this.m_loginProxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this.m_loginProxyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.m_loginProxyPort.Name = "m_loginProxyPort";
      this.m_loginProxyPort.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
      // 
      // m_loginProxyAddress
      // 
      resources.ApplyResources(this.m_loginProxyAddress, "m_loginProxyAddress");
      this.m_loginProxyAddress.Name = "m_loginProxyAddress";
      // 
      // ProxyServerUserControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_mainLayout);
      this.Name = "ProxyServerUserControl";
      this.m_mainLayout.ResumeLayout(false);
      this.m_mainLayout.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_loginProxyPort)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.TableLayoutPanel m_mainLayout;
    private System.Windows.Forms.Button m_proxyCredentialsButton;
    private System.Windows.Forms.Label m_proxyAddressLabel;
    private System.Windows.Forms.Label m_proxyPortLabel;
    private System.Windows.Forms.NumericUpDown m_loginProxyPort;
    private System.Windows.Forms.TextBox m_loginProxyAddress;
    private System.Windows.Forms.BindingSource m_bindingSource;
  }
}
