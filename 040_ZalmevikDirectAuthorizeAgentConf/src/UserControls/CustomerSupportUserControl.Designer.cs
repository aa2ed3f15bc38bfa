namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    partial class CustomerSupportUserControl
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
            this.m_supportDescriptionLabel = new System.Windows.Forms.Label();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_ViewLogButton = new System.Windows.Forms.Button();
            this.m_SaveAsLogButton = new System.Windows.Forms.Button();
            this.m_logOptionsButton = new System.Windows.Forms.Button();
            this.m_mainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_supportDescriptionLabel
            // 
            this.m_supportDescriptionLabel.AutoSize = true;
            this.m_mainLayout.SetColumnSpan(this.m_supportDescriptionLabel, 3);
            this.m_supportDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_supportDescriptionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_supportDescriptionLabel.Location = new System.Drawing.Point(3, 3);
            this.m_supportDescriptionLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_supportDescriptionLabel.Name = "m_supportDescriptionLabel";
            this.m_supportDescriptionLabel.Size = new System.Drawing.Size(350, 26);
            this.m_supportDescriptionLabel.TabIndex = 1;
            this.m_supportDescriptionLabel.Text = "You can request support by sending an email together with the collected informati" +
    "on to Zalmevik Support Team.";
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.ColumnCount = 3;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.Controls.Add(this.m_supportDescriptionLabel, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_ViewLogButton, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_SaveAsLogButton, 2, 1);
            this.m_mainLayout.Controls.Add(this.m_logOptionsButton, 1, 1);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(0, 0);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 2;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.Size = new System.Drawing.Size(400, 85);
            this.m_mainLayout.TabIndex = 2;
            // 
            // m_ViewLogButton
            // 
            this.m_ViewLogButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ViewLogButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_ViewLogButton.Location = new System.Drawing.Point(160, 59);
            this.m_ViewLogButton.Name = "m_ViewLogButton";
            this.m_ViewLogButton.Size = new System.Drawing.Size(75, 23);
            this.m_ViewLogButton.TabIndex = 4;
            this.m_ViewLogButton.Text = "&View Log...";
            this.m_ViewLogButton.UseVisualStyleBackColor = true;
            this.m_ViewLogButton.Click += new System.EventHandler(this.ViewLogClick);
            //
            // m_SaveAsLogButton
            // 
            this.m_SaveAsLogButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_SaveAsLogButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_SaveAsLogButton.Location = new System.Drawing.Point(322, 59);
            this.m_SaveAsLogButton.Name = "m_SaveAsLogButton";
            this.m_SaveAsLogButton.Size = new System.Drawing.Size(75, 23);
            this.m_SaveAsLogButton.TabIndex = 2;
            this.m_SaveAsLogButton.Text = "Save &As...";
            this.m_SaveAsLogButton.UseVisualStyleBackColor = true;
            this.m_SaveAsLogButton.Click += new System.EventHandler(this.SaveAsLogButtonClick);
            // 
            // m_logOptionsButton
            // 
            this.m_logOptionsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_logOptionsButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_logOptionsButton.Location = new System.Drawing.Point(241, 59);
            this.m_logOptionsButton.Name = "m_logOptionsButton";
            this.m_logOptionsButton.Size = new System.Drawing.Size(75, 23);
            this.m_logOptionsButton.TabIndex = 3;
            this.m_logOptionsButton.Text = "&Options...";
            this.m_logOptionsButton.UseVisualStyleBackColor = true;
            this.m_logOptionsButton.Click += new System.EventHandler(this.m_logOptionsButton_Click);
            // 
            // CustomerSupportUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_mainLayout);
            this.Name = "CustomerSupportUserControl";
            this.Size = new System.Drawing.Size(400, 85);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_supportDescriptionLabel;
        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.Button m_SaveAsLogButton;
        private System.Windows.Forms.Button m_ViewLogButton;
        private System.Windows.Forms.Button m_logOptionsButton;
        
    }
}
