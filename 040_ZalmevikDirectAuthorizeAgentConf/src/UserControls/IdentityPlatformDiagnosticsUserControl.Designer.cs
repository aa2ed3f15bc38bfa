namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    partial class IdentityPlatformDiagnosticsUserControl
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
            this.m_diagnosticsButton = new System.Windows.Forms.Button();
            this.m_diagnosticsDescriptionLabel = new System.Windows.Forms.Label();
            this.m_mainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.AutoSize = true;
            this.m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_mainLayout.ColumnCount = 1;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.Controls.Add(this.m_diagnosticsButton, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_diagnosticsDescriptionLabel, 0, 0);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(0, 0);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 2;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.Size = new System.Drawing.Size(400, 60);
            this.m_mainLayout.TabIndex = 1;
            // 
            // m_diagnosticsButton
            // 
            this.m_diagnosticsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_diagnosticsButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_diagnosticsButton.Location = new System.Drawing.Point(317, 35);
            this.m_diagnosticsButton.Name = "m_diagnosticsButton";
            this.m_diagnosticsButton.Size = new System.Drawing.Size(80, 23);
            this.m_diagnosticsButton.TabIndex = 2;
            this.m_diagnosticsButton.Text = "&Diagnostics...";
            this.m_diagnosticsButton.UseVisualStyleBackColor = true;
            this.m_diagnosticsButton.Click += new System.EventHandler(this.m_diagnosticsButton_Click);
            // 
            // m_diagnosticsDescriptionLabel
            // 
            this.m_diagnosticsDescriptionLabel.AutoSize = true;
            this.m_diagnosticsDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_diagnosticsDescriptionLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_diagnosticsDescriptionLabel.Location = new System.Drawing.Point(3, 3);
            this.m_diagnosticsDescriptionLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_diagnosticsDescriptionLabel.MaximumSize = new System.Drawing.Size(394, 0);
            this.m_diagnosticsDescriptionLabel.Name = "m_diagnosticsDescriptionLabel";
            this.m_diagnosticsDescriptionLabel.Size = new System.Drawing.Size(394, 26);
            this.m_diagnosticsDescriptionLabel.TabIndex = 1;
            this.m_diagnosticsDescriptionLabel.Text = "You can run diagnostics to determine if the system is configured correctly and com" +
    "munication with the required components is working.";
            // 
            // IdentityPlatformDiagnosticsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_mainLayout);
            this.Name = "IdentityPlatformDiagnosticsUserControl";
            this.Size = new System.Drawing.Size(400, 60);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.Button m_diagnosticsButton;
        private System.Windows.Forms.Label m_diagnosticsDescriptionLabel;
    }
}
