namespace Zalmevik.DirectAuthorize.Agent.Config
{
    partial class ChangeMfaDialog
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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_loginProxy = new System.Windows.Forms.TextBox();
            this.m_loginAuthServer = new System.Windows.Forms.TextBox();
            this.m_serverLabel = new System.Windows.Forms.Label();
            this.m_proxyLabel = new System.Windows.Forms.Label();
            this.m_mfaEnabled = new System.Windows.Forms.CheckBox();
            this.m_userPanel = new System.Windows.Forms.Panel();
            this.m_mfaUserList = new Zalmevik.DirectAuthorize.Mfa.MfaUserList();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_browseServerButton = new System.Windows.Forms.Button();
            this.m_mainLayout.SuspendLayout();
            this.m_userPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.ColumnCount = 3;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.m_mainLayout.Controls.Add(this.m_loginProxy, 1, 2);
            this.m_mainLayout.Controls.Add(this.m_loginAuthServer, 1, 1);
            this.m_mainLayout.Controls.Add(this.m_serverLabel, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_proxyLabel, 0, 2);
            this.m_mainLayout.Controls.Add(this.m_mfaEnabled, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_userPanel, 0, 3);
            this.m_mainLayout.Controls.Add(this.m_okButton, 1, 4);
            this.m_mainLayout.Controls.Add(this.m_cancelButton, 2, 4);
            this.m_mainLayout.Controls.Add(this.m_browseServerButton, 2, 1);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(9, 9);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 5;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.Size = new System.Drawing.Size(423, 342);
            this.m_mainLayout.TabIndex = 0;
            // 
            // m_loginProxy
            // 
            this.m_mainLayout.SetColumnSpan(this.m_loginProxy, 2);
            this.m_loginProxy.Location = new System.Drawing.Point(137, 61);
            this.m_loginProxy.Name = "m_loginProxy";
            this.m_loginProxy.Size = new System.Drawing.Size(281, 20);
            this.m_loginProxy.TabIndex = 6;
            // 
            // m_loginAuthServer
            // 
            this.m_loginAuthServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_loginAuthServer.Location = new System.Drawing.Point(137, 34);
            this.m_loginAuthServer.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.m_loginAuthServer.Name = "m_loginAuthServer";
            this.m_loginAuthServer.ReadOnly = true;
            this.m_loginAuthServer.Size = new System.Drawing.Size(196, 20);
            this.m_loginAuthServer.TabIndex = 3;
            // 
            // m_serverLabel
            // 
            this.m_serverLabel.AutoSize = true;
            this.m_serverLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_serverLabel.Location = new System.Drawing.Point(18, 35);
            this.m_serverLabel.Margin = new System.Windows.Forms.Padding(18, 6, 3, 6);
            this.m_serverLabel.Name = "m_serverLabel";
            this.m_serverLabel.Size = new System.Drawing.Size(110, 13);
            this.m_serverLabel.TabIndex = 2;
            this.m_serverLabel.Text = "Authentication &server:";
            // 
            // m_proxyLabel
            // 
            this.m_proxyLabel.AutoSize = true;
            this.m_proxyLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_proxyLabel.Location = new System.Drawing.Point(18, 64);
            this.m_proxyLabel.Margin = new System.Windows.Forms.Padding(18, 6, 3, 6);
            this.m_proxyLabel.Name = "m_proxyLabel";
            this.m_proxyLabel.Size = new System.Drawing.Size(68, 13);
            this.m_proxyLabel.TabIndex = 5;
            this.m_proxyLabel.Text = "&Proxy server:";
            // 
            // m_mfaEnabled
            // 
            this.m_mfaEnabled.AutoSize = true;
            this.m_mainLayout.SetColumnSpan(this.m_mfaEnabled, 3);
            this.m_mfaEnabled.Location = new System.Drawing.Point(3, 6);
            this.m_mfaEnabled.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.m_mfaEnabled.Name = "m_mfaEnabled";
            this.m_mfaEnabled.Size = new System.Drawing.Size(183, 17);
            this.m_mfaEnabled.TabIndex = 1;
            this.m_mfaEnabled.Text = "&Enable multi-factor authentication";
            this.m_mfaEnabled.UseVisualStyleBackColor = true;
            this.m_mfaEnabled.CheckedChanged += new System.EventHandler(this.m_mfaEnabled_CheckedChanged);
            // 
            // m_userPanel
            // 
            this.m_mainLayout.SetColumnSpan(this.m_userPanel, 3);
            this.m_userPanel.Controls.Add(this.m_mfaUserList);
            this.m_userPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_userPanel.Location = new System.Drawing.Point(3, 87);
            this.m_userPanel.Name = "m_userPanel";
            this.m_userPanel.Size = new System.Drawing.Size(417, 223);
            this.m_userPanel.TabIndex = 10;
            // 
            // m_mfaUserList
            // 
            this.m_mfaUserList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_mfaUserList.IsLoading = false;
            this.m_mfaUserList.Location = new System.Drawing.Point(11, 3);
            this.m_mfaUserList.Margin = new System.Windows.Forms.Padding(18, 3, 3, 3);
            this.m_mfaUserList.Name = "m_mfaUserList";
            this.m_mfaUserList.Size = new System.Drawing.Size(405, 215);
            this.m_mfaUserList.TabIndex = 11;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(258, 316);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 20;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(345, 316);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 21;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_browseServerButton
            // 
            this.m_browseServerButton.Location = new System.Drawing.Point(339, 32);
            this.m_browseServerButton.Name = "m_browseServerButton";
            this.m_browseServerButton.Size = new System.Drawing.Size(75, 23);
            this.m_browseServerButton.TabIndex = 4;
            this.m_browseServerButton.Text = "&Browse...";
            this.m_browseServerButton.UseVisualStyleBackColor = true;
            this.m_browseServerButton.Click += new System.EventHandler(this.m_browseServerButton_Click);
            // 
            // ChangeMfaDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(441, 360);
            this.Controls.Add(this.m_mainLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeMfaDialog";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.Text = "Change Login Settings";
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.m_userPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.CheckBox m_mfaEnabled;
        private System.Windows.Forms.Label m_serverLabel;
        private System.Windows.Forms.Label m_proxyLabel;
        private System.Windows.Forms.Panel m_userPanel;
        private Zalmevik.DirectAuthorize.Mfa.MfaUserList m_mfaUserList;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.TextBox m_loginAuthServer;
        private System.Windows.Forms.TextBox m_loginProxy;
        private System.Windows.Forms.Button m_browseServerButton;
    }
}
