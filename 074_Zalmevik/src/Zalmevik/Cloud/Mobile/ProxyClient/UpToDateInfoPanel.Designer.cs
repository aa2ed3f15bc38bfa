namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    partial class UpToDateInfoPanel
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
            this.m_upToDateTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_titleLabel = new System.Windows.Forms.Label();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_checkUpdateButton = new System.Windows.Forms.Button();
            this.m_InfoTextBox = new System.Windows.Forms.RichTextBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_upToDateTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_upToDateTableLayoutPanel
            // 
            this.m_upToDateTableLayoutPanel.AutoSize = true;
            this.m_upToDateTableLayoutPanel.ColumnCount = 3;
            this.m_upToDateTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_upToDateTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_upToDateTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_upToDateTableLayoutPanel.Controls.Add(this.m_titleLabel, 0, 0);
            this.m_upToDateTableLayoutPanel.Controls.Add(this.m_closeButton, 2, 2);
            this.m_upToDateTableLayoutPanel.Controls.Add(this.m_checkUpdateButton, 1, 2);
            this.m_upToDateTableLayoutPanel.Controls.Add(this.m_InfoTextBox, 0, 1);
            this.m_upToDateTableLayoutPanel.Controls.Add(this.m_cancelButton, 0, 2);
            this.m_upToDateTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_upToDateTableLayoutPanel.Name = "m_upToDateTableLayoutPanel";
            this.m_upToDateTableLayoutPanel.RowCount = 3;
            this.m_upToDateTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_upToDateTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_upToDateTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_upToDateTableLayoutPanel.Size = new System.Drawing.Size(360, 111);
            this.m_upToDateTableLayoutPanel.TabIndex = 0;
            // 
            // m_titleLabel
            // 
            this.m_titleLabel.AutoSize = true;
            this.m_upToDateTableLayoutPanel.SetColumnSpan(this.m_titleLabel, 2);
            this.m_titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_titleLabel.ForeColor = System.Drawing.Color.Black;
            this.m_titleLabel.Location = new System.Drawing.Point(3, 3);
            this.m_titleLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.m_titleLabel.Name = "m_titleLabel";
            this.m_titleLabel.Size = new System.Drawing.Size(97, 13);
            this.m_titleLabel.TabIndex = 0;
            this.m_titleLabel.Text = "Update Information";
            // 
            // m_closeButton
            // 
            this.m_closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_closeButton.Location = new System.Drawing.Point(282, 85);
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.Size = new System.Drawing.Size(75, 23);
            this.m_closeButton.TabIndex = 4;
            this.m_closeButton.Text = "&Close";
            this.m_closeButton.UseVisualStyleBackColor = true;
            // 
            // m_checkUpdateButton
            // 
            this.m_checkUpdateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_checkUpdateButton.AutoSize = true;
            this.m_checkUpdateButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_checkUpdateButton.Location = new System.Drawing.Point(170, 85);
            this.m_checkUpdateButton.Name = "m_checkUpdateButton";
            this.m_checkUpdateButton.Size = new System.Drawing.Size(106, 23);
            this.m_checkUpdateButton.TabIndex = 3;
            this.m_checkUpdateButton.Text = "Check for &Updates";
            this.m_checkUpdateButton.UseVisualStyleBackColor = true;
            this.m_checkUpdateButton.Click += new System.EventHandler(this.m_checkUpdateButton_Click);
            // 
            // m_InfoTextBox
            // 
            this.m_upToDateTableLayoutPanel.SetColumnSpan(this.m_InfoTextBox, 3);
            this.m_InfoTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "UpdateInfo", true));
            this.m_InfoTextBox.Location = new System.Drawing.Point(3, 19);
            this.m_InfoTextBox.Name = "m_InfoTextBox";
            this.m_InfoTextBox.ReadOnly = true;
            this.m_InfoTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.m_InfoTextBox.Size = new System.Drawing.Size(354, 50);
            this.m_InfoTextBox.TabIndex = 1;
            this.m_InfoTextBox.Text = "This software is up to date.";
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_cancelButton.Location = new System.Drawing.Point(3, 85);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(74, 23);
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "C&ancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // UpToDateInfoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.m_upToDateTableLayoutPanel);
            this.Name = "UpToDateInfoPanel";
            this.Size = new System.Drawing.Size(363, 114);
            this.m_upToDateTableLayoutPanel.ResumeLayout(false);
            this.m_upToDateTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_upToDateTableLayoutPanel;

        private System.Windows.Forms.Label m_titleLabel;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.Button m_checkUpdateButton;
        private System.Windows.Forms.RichTextBox m_InfoTextBox;
        private System.Windows.Forms.Button m_cancelButton;
        protected System.Windows.Forms.BindingSource m_bindingSource;
    }
}
