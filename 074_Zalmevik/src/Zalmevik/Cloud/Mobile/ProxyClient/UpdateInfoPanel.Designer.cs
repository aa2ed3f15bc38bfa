namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    partial class UpdateInfoPanel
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
            this.m_updateInfoTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_detailTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_versionLabel = new System.Windows.Forms.Label();
            this.m_publishedTest = new System.Windows.Forms.Label();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_versionText = new System.Windows.Forms.Label();
            this.m_sizeLabel = new System.Windows.Forms.Label();
            this.m_publishedLabel = new System.Windows.Forms.Label();
            this.m_sizeText = new System.Windows.Forms.Label();
            this.m_currentLabel = new System.Windows.Forms.Label();
            this.m_currentText = new System.Windows.Forms.Label();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_updateButton = new System.Windows.Forms.Button();
            this.m_updateInfoTableLayoutPanel.SuspendLayout();
            this.m_detailTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_updateInfoTableLayoutPanel
            // 
            this.m_updateInfoTableLayoutPanel.AutoSize = true;
            this.m_updateInfoTableLayoutPanel.ColumnCount = 3;
            this.m_updateInfoTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_updateInfoTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_updateInfoTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_updateInfoTableLayoutPanel.Controls.Add(this.m_detailTableLayoutPanel, 0, 0);
            this.m_updateInfoTableLayoutPanel.Controls.Add(this.m_closeButton, 2, 1);
            this.m_updateInfoTableLayoutPanel.Controls.Add(this.m_updateButton, 1, 1);
            this.m_updateInfoTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_updateInfoTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_updateInfoTableLayoutPanel.Name = "m_updateInfoTableLayoutPanel";
            this.m_updateInfoTableLayoutPanel.RowCount = 2;
            this.m_updateInfoTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_updateInfoTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_updateInfoTableLayoutPanel.Size = new System.Drawing.Size(360, 111);
            this.m_updateInfoTableLayoutPanel.TabIndex = 0;
            // 
            // m_detailTableLayoutPanel
            // 
            this.m_detailTableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_detailTableLayoutPanel.AutoSize = true;
            this.m_detailTableLayoutPanel.ColumnCount = 2;
            this.m_updateInfoTableLayoutPanel.SetColumnSpan(this.m_detailTableLayoutPanel, 3);
            this.m_detailTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_detailTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_detailTableLayoutPanel.Controls.Add(this.m_versionLabel, 0, 1);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_publishedTest, 1, 2);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_versionText, 1, 1);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_sizeLabel, 0, 3);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_publishedLabel, 0, 2);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_sizeText, 1, 3);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_currentLabel, 0, 0);
            this.m_detailTableLayoutPanel.Controls.Add(this.m_currentText, 1, 0);
            this.m_detailTableLayoutPanel.Location = new System.Drawing.Point(3, 3);
            this.m_detailTableLayoutPanel.Name = "m_detailTableLayoutPanel";
            this.m_detailTableLayoutPanel.RowCount = 4;
            this.m_detailTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_detailTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_detailTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_detailTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_detailTableLayoutPanel.Size = new System.Drawing.Size(354, 76);
            this.m_detailTableLayoutPanel.TabIndex = 0;
            // 
            // m_versionLabel
            // 
            this.m_versionLabel.AutoSize = true;
            this.m_versionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_versionLabel.Location = new System.Drawing.Point(3, 22);
            this.m_versionLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_versionLabel.Name = "m_versionLabel";
            this.m_versionLabel.Size = new System.Drawing.Size(82, 13);
            this.m_versionLabel.TabIndex = 2;
            this.m_versionLabel.Text = "Update version:";
            // 
            // m_publishedTest
            // 
            this.m_publishedTest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_publishedTest.AutoSize = true;
            this.m_publishedTest.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Published", true));
            this.m_publishedTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_publishedTest.ForeColor = System.Drawing.Color.Black;
            this.m_publishedTest.Location = new System.Drawing.Point(91, 41);
            this.m_publishedTest.Name = "m_publishedTest";
            this.m_publishedTest.Size = new System.Drawing.Size(119, 13);
            this.m_publishedTest.TabIndex = 5;
            this.m_publishedTest.Text = "Tuesday, April 23, 2013";
            // 
            // m_versionText
            // 
            this.m_versionText.AutoSize = true;
            this.m_versionText.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Version", true));
            this.m_versionText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_versionText.ForeColor = System.Drawing.Color.Black;
            this.m_versionText.Location = new System.Drawing.Point(91, 22);
            this.m_versionText.Margin = new System.Windows.Forms.Padding(3);
            this.m_versionText.Name = "m_versionText";
            this.m_versionText.Size = new System.Drawing.Size(36, 13);
            this.m_versionText.TabIndex = 3;
            this.m_versionText.Text = "x.x.x.x";
            // 
            // m_sizeLabel
            // 
            this.m_sizeLabel.AutoSize = true;
            this.m_sizeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_sizeLabel.Location = new System.Drawing.Point(3, 60);
            this.m_sizeLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_sizeLabel.Name = "m_sizeLabel";
            this.m_sizeLabel.Size = new System.Drawing.Size(30, 13);
            this.m_sizeLabel.TabIndex = 6;
            this.m_sizeLabel.Text = "Size:";
            // 
            // m_publishedLabel
            // 
            this.m_publishedLabel.AutoSize = true;
            this.m_publishedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_publishedLabel.Location = new System.Drawing.Point(3, 41);
            this.m_publishedLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_publishedLabel.Name = "m_publishedLabel";
            this.m_publishedLabel.Size = new System.Drawing.Size(56, 13);
            this.m_publishedLabel.TabIndex = 4;
            this.m_publishedLabel.Text = "Published:";
            // 
            // m_sizeText
            // 
            this.m_sizeText.AutoSize = true;
            this.m_sizeText.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Size", true));
            this.m_sizeText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_sizeText.ForeColor = System.Drawing.Color.Black;
            this.m_sizeText.Location = new System.Drawing.Point(91, 60);
            this.m_sizeText.Margin = new System.Windows.Forms.Padding(3);
            this.m_sizeText.Name = "m_sizeText";
            this.m_sizeText.Size = new System.Drawing.Size(53, 13);
            this.m_sizeText.TabIndex = 7;
            this.m_sizeText.Text = "30.98 MB";
            // 
            // m_currentLabel
            // 
            this.m_currentLabel.AutoSize = true;
            this.m_currentLabel.Location = new System.Drawing.Point(3, 3);
            this.m_currentLabel.Margin = new System.Windows.Forms.Padding(3);
            this.m_currentLabel.Name = "m_currentLabel";
            this.m_currentLabel.Size = new System.Drawing.Size(81, 13);
            this.m_currentLabel.TabIndex = 0;
            this.m_currentLabel.Text = "Current version:";
            // 
            // m_currentText
            // 
            this.m_currentText.AutoSize = true;
            this.m_currentText.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "CurrentVersion", true));
            this.m_currentText.Location = new System.Drawing.Point(91, 3);
            this.m_currentText.Margin = new System.Windows.Forms.Padding(3);
            this.m_currentText.Name = "m_currentText";
            this.m_currentText.Size = new System.Drawing.Size(36, 13);
            this.m_currentText.TabIndex = 1;
            this.m_currentText.Text = "x.x.x.x";
            // 
            // m_closeButton
            // 
            this.m_closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_closeButton.Location = new System.Drawing.Point(282, 85);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Size = new System.Drawing.Size(75, 23);
            this.m_closeButton.TabIndex = 1;
            this.m_closeButton.Text = "&Close";
            this.m_closeButton.UseVisualStyleBackColor = true;
            // 
            // m_updateButton
            // 
            this.m_updateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_updateButton.Location = new System.Drawing.Point(201, 85);
            this.m_updateButton.Name = "m_updateButton";
            this.m_updateButton.Size = new System.Drawing.Size(75, 23);
            this.m_updateButton.TabIndex = 0;
            this.m_updateButton.Text = "&Update";
            this.m_updateButton.UseVisualStyleBackColor = true;
            this.m_updateButton.Click += new System.EventHandler(this.m_updateButton_Click);
            // 
            // UpdateInfoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.m_updateInfoTableLayoutPanel);
            this.Name = "UpdateInfoPanel";
            this.Size = new System.Drawing.Size(360, 111);
            this.m_updateInfoTableLayoutPanel.ResumeLayout(false);
            this.m_updateInfoTableLayoutPanel.PerformLayout();
            this.m_detailTableLayoutPanel.ResumeLayout(false);
            this.m_detailTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.TableLayoutPanel m_updateInfoTableLayoutPanel;
        private System.Windows.Forms.Label m_versionLabel;
        private System.Windows.Forms.Label m_publishedLabel;
        private System.Windows.Forms.Label m_sizeLabel;
        private System.Windows.Forms.Label m_versionText;
        private System.Windows.Forms.Label m_publishedTest;
        private System.Windows.Forms.Label m_sizeText;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.Button m_updateButton;
        protected System.Windows.Forms.BindingSource m_bindingSource;
        private System.Windows.Forms.TableLayoutPanel m_detailTableLayoutPanel;
        private System.Windows.Forms.Label m_currentLabel;
        private System.Windows.Forms.Label m_currentText;

    }
}
