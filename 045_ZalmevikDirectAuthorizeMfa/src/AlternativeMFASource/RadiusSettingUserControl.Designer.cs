namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    partial class RadiusSettingUserControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_radiusEnabled = new System.Windows.Forms.CheckBox();
            this.m_radiusServer = new System.Windows.Forms.MaskedTextBox();
            this.m_radiusServerLabel = new System.Windows.Forms.Label();
            this.m_radiusServerPort = new System.Windows.Forms.NumericUpDown();
            this.m_recvTimeout = new System.Windows.Forms.NumericUpDown();
            this.m_recvTimeoutLabel = new System.Windows.Forms.Label();
            this.m_presharedSecretLabel = new System.Windows.Forms.Label();
            this.m_presharedSecret = new System.Windows.Forms.TextBox();
            this.m_radiusServerPortLabel = new System.Windows.Forms.Label();
            this.groupPolicyNoticeLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_radiusServerPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_recvTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.m_radiusEnabled, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_radiusServer, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_radiusServerLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_radiusServerPort, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_recvTimeout, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_recvTimeoutLabel, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_presharedSecretLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_presharedSecret, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_radiusServerPortLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.groupPolicyNoticeLabel, 0, 5);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(374, 314);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_radiusEnabled
            // 
            this.m_radiusEnabled.AutoSize = true;
            this.m_radiusEnabled.Location = new System.Drawing.Point(3, 3);
            this.m_radiusEnabled.Name = "m_radiusEnabled";
            this.m_radiusEnabled.Size = new System.Drawing.Size(65, 17);
            this.m_radiusEnabled.TabIndex = 0;
            this.m_radiusEnabled.Text = "Enabled";
            this.m_radiusEnabled.UseVisualStyleBackColor = true;
            this.m_radiusEnabled.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // m_radiusServerIP
            // 
            this.m_radiusServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_radiusServer.Location = new System.Drawing.Point(146, 26);
            this.m_radiusServer.Name = "m_radiusServerIP";
            this.m_radiusServer.Size = new System.Drawing.Size(225, 20);
            this.m_radiusServer.TabIndex = 2;
            this.m_radiusServer.TextChanged += new System.EventHandler(this.radiusServerIP_TextChanged);
            // 
            // m_radiusServerLabel
            // 
            this.m_radiusServerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_radiusServerLabel.AutoSize = true;
            this.m_radiusServerLabel.Location = new System.Drawing.Point(3, 29);
            this.m_radiusServerLabel.Name = "m_radiusServerLabel";
            this.m_radiusServerLabel.Size = new System.Drawing.Size(137, 13);
            this.m_radiusServerLabel.TabIndex = 1;
            this.m_radiusServerLabel.Text = "RADIUS Server";
            // 
            // m_radiusServerPort
            // 
            this.m_radiusServerPort.Location = new System.Drawing.Point(146, 52);
            this.m_radiusServerPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_radiusServerPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_radiusServerPort.Name = "m_radiusServerPort";
            this.m_radiusServerPort.Size = new System.Drawing.Size(120, 20);
            this.m_radiusServerPort.TabIndex = 4;
            this.m_radiusServerPort.Value = new decimal(new int[] {
            1812,
            0,
            0,
            0});
            this.m_radiusServerPort.TextChanged += new System.EventHandler(this.m_radiusServerPort_TextChanged);
            this.m_radiusServerPort.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
            // 
            // m_recvTimeout
            // 
            this.m_recvTimeout.Location = new System.Drawing.Point(146, 104);
            this.m_recvTimeout.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
            this.m_recvTimeout.Name = "m_recvTimeout";
            this.m_recvTimeout.Size = new System.Drawing.Size(120, 20);
            this.m_recvTimeout.TabIndex = 8;
            this.m_recvTimeout.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.m_recvTimeout.TextChanged += new System.EventHandler(this.m_recvTimeout_TextChanged);
            this.m_recvTimeout.ValueChanged += new System.EventHandler(this.numericUpDown2_ValueChanged);
            // 
            // m_recvTimeoutLabel
            // 
            this.m_recvTimeoutLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_recvTimeoutLabel.AutoSize = true;
            this.m_recvTimeoutLabel.Location = new System.Drawing.Point(3, 107);
            this.m_recvTimeoutLabel.Name = "m_recvTimeoutLabel";
            this.m_recvTimeoutLabel.Size = new System.Drawing.Size(137, 13);
            this.m_recvTimeoutLabel.TabIndex = 7;
            this.m_recvTimeoutLabel.Text = "Receive Timeout (seconds)";
            // 
            // m_presharedSecretLabel
            // 
            this.m_presharedSecretLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_presharedSecretLabel.AutoSize = true;
            this.m_presharedSecretLabel.Location = new System.Drawing.Point(3, 81);
            this.m_presharedSecretLabel.Name = "m_presharedSecretLabel";
            this.m_presharedSecretLabel.Size = new System.Drawing.Size(137, 13);
            this.m_presharedSecretLabel.TabIndex = 5;
            this.m_presharedSecretLabel.Text = "Pre-shared secret";
            // 
            // m_presharedSecret
            // 
            this.m_presharedSecret.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_presharedSecret.Location = new System.Drawing.Point(146, 78);
            this.m_presharedSecret.Name = "m_presharedSecret";
            this.m_presharedSecret.PasswordChar = '*';
            this.m_presharedSecret.Size = new System.Drawing.Size(225, 20);
            this.m_presharedSecret.TabIndex = 6;
            this.m_presharedSecret.TextChanged += new System.EventHandler(this.presharedSecret_TextChanged);
            // 
            // m_radiusServerPortLabel
            // 
            this.m_radiusServerPortLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_radiusServerPortLabel.AutoSize = true;
            this.m_radiusServerPortLabel.Location = new System.Drawing.Point(3, 55);
            this.m_radiusServerPortLabel.Name = "m_radiusServerPortLabel";
            this.m_radiusServerPortLabel.Size = new System.Drawing.Size(137, 13);
            this.m_radiusServerPortLabel.TabIndex = 3;
            this.m_radiusServerPortLabel.Text = "RADIUS Server Port";
            // 
            // groupPolicyNoticeLabel
            // 
            this.groupPolicyNoticeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupPolicyNoticeLabel.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.groupPolicyNoticeLabel, 2);
            this.groupPolicyNoticeLabel.Location = new System.Drawing.Point(3, 301);
            this.groupPolicyNoticeLabel.Name = "groupPolicyNoticeLabel";
            this.groupPolicyNoticeLabel.Size = new System.Drawing.Size(193, 13);
            this.groupPolicyNoticeLabel.TabIndex = 9;
            this.groupPolicyNoticeLabel.Text = "Settings are configured by Group Policy";
            // 
            // RadiusSettingUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "RadiusSettingUserControl";
            this.Size = new System.Drawing.Size(380, 320);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_radiusServerPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_recvTimeout)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label m_radiusServerLabel;
        private System.Windows.Forms.CheckBox m_radiusEnabled;
        private System.Windows.Forms.MaskedTextBox m_radiusServer;
        private System.Windows.Forms.Label m_radiusServerPortLabel;
        private System.Windows.Forms.NumericUpDown m_radiusServerPort;
        private System.Windows.Forms.Label m_presharedSecretLabel;
        private System.Windows.Forms.NumericUpDown m_recvTimeout;
        private System.Windows.Forms.Label m_recvTimeoutLabel;
        private System.Windows.Forms.TextBox m_presharedSecret;
        private System.Windows.Forms.Label groupPolicyNoticeLabel;
    }
}
