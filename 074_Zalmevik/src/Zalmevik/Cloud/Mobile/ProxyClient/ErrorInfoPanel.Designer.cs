namespace Zalmevik.Cloud.Mobile.ProxyClient
{
   partial class ErrorInfoPanel
   {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.m_errorTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.m_titleLabel = new System.Windows.Forms.Label();
         this.m_closeButton = new System.Windows.Forms.Button();
         this.m_retryButton = new System.Windows.Forms.Button();
         this.m_errorTextBox = new System.Windows.Forms.RichTextBox();
         this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
         this.m_detail = new System.Windows.Forms.Button();
         this.m_cancelButton = new System.Windows.Forms.Button();
         this.m_errorTableLayoutPanel.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
         this.SuspendLayout();
         // 
         // m_errorTableLayoutPanel
         // 
         this.m_errorTableLayoutPanel.AutoSize = true;
         this.m_errorTableLayoutPanel.ColumnCount = 4;
         this.m_errorTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.m_errorTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.m_errorTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.m_errorTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.m_errorTableLayoutPanel.Controls.Add(this.m_titleLabel, 0, 0);
         this.m_errorTableLayoutPanel.Controls.Add(this.m_closeButton, 3, 2);
         this.m_errorTableLayoutPanel.Controls.Add(this.m_retryButton, 2, 2);
         this.m_errorTableLayoutPanel.Controls.Add(this.m_errorTextBox, 0, 1);
         this.m_errorTableLayoutPanel.Controls.Add(this.m_detail, 0, 2);
         this.m_errorTableLayoutPanel.Controls.Add(this.m_cancelButton, 1, 2);
         this.m_errorTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
         this.m_errorTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
         this.m_errorTableLayoutPanel.Name = "m_errorTableLayoutPanel";
         this.m_errorTableLayoutPanel.RowCount = 3;
         this.m_errorTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.m_errorTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.m_errorTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.m_errorTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
         this.m_errorTableLayoutPanel.Size = new System.Drawing.Size(360, 111);
         this.m_errorTableLayoutPanel.TabIndex = 0;
         // 
         // m_titleLabel
         // 
         this.m_titleLabel.AutoSize = true;
         this.m_errorTableLayoutPanel.SetColumnSpan(this.m_titleLabel, 3);
         this.m_titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.m_titleLabel.ForeColor = System.Drawing.Color.Black;
         this.m_titleLabel.Location = new System.Drawing.Point(3, 0);
         this.m_titleLabel.Name = "m_titleLabel";
         this.m_titleLabel.Size = new System.Drawing.Size(81, 13);
         this.m_titleLabel.TabIndex = 0;
         this.m_titleLabel.Text = "Error Infomation";
         // 
         // m_closeButton
         // 
         this.m_closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.m_closeButton.Location = new System.Drawing.Point(282, 85);
         this.m_closeButton.Name = "m_closeButton";
         this.m_closeButton.Size = new System.Drawing.Size(75, 23);
         this.m_closeButton.TabIndex = 5;
         this.m_closeButton.Text = "&Close";
         this.m_closeButton.UseVisualStyleBackColor = true;
         // 
         // m_retryButton
         // 
         this.m_retryButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.m_retryButton.Location = new System.Drawing.Point(201, 85);
         this.m_retryButton.Name = "m_retryButton";
         this.m_retryButton.Size = new System.Drawing.Size(75, 23);
         this.m_retryButton.TabIndex = 4;
         this.m_retryButton.Text = "&Retry";
         this.m_retryButton.UseVisualStyleBackColor = true;
         this.m_retryButton.Click += new System.EventHandler(this.m_retryButton_Click);
         // 
         // m_errorTextBox
         // 
         this.m_errorTableLayoutPanel.SetColumnSpan(this.m_errorTextBox, 4);
         this.m_errorTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ErrorMsg", true));
         this.m_errorTextBox.Location = new System.Drawing.Point(3, 16);
         this.m_errorTextBox.Name = "m_errorTextBox";
         this.m_errorTextBox.ReadOnly = true;
         this.m_errorTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
         this.m_errorTextBox.Size = new System.Drawing.Size(354, 50);
         this.m_errorTextBox.TabIndex = 1;
         this.m_errorTextBox.Text = "";
         // 
         // m_detail
         // 
         this.m_detail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.m_detail.Location = new System.Drawing.Point(3, 85);
         this.m_detail.Name = "m_detail";
         this.m_detail.Size = new System.Drawing.Size(75, 23);
         this.m_detail.TabIndex = 2;
         this.m_detail.Text = "&Details...";
         this.m_detail.UseVisualStyleBackColor = true;
         this.m_detail.Click += new System.EventHandler(this.m_detail_Click);
         // 
         // m_cancelButton
         // 
         this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.m_cancelButton.Location = new System.Drawing.Point(84, 85);
         this.m_cancelButton.Name = "m_cancelButton";
         this.m_cancelButton.Size = new System.Drawing.Size(74, 23);
         this.m_cancelButton.TabIndex = 3;
         this.m_cancelButton.Text = "C&ancel";
         this.m_cancelButton.UseVisualStyleBackColor = true;
         this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
         // 
         // ErrorInfoPanel
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.AutoSize = true;
         this.Controls.Add(this.m_errorTableLayoutPanel);
         this.Name = "ErrorInfoPanel";
         this.Size = new System.Drawing.Size(360, 111);
         this.m_errorTableLayoutPanel.ResumeLayout(false);
         this.m_errorTableLayoutPanel.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      private System.Windows.Forms.TableLayoutPanel m_errorTableLayoutPanel;
      private System.Windows.Forms.Label m_titleLabel;
      private System.Windows.Forms.Button m_closeButton;
      private System.Windows.Forms.Button m_retryButton;
      private System.Windows.Forms.RichTextBox m_errorTextBox;
      protected System.Windows.Forms.BindingSource m_bindingSource;
      private System.Windows.Forms.Button m_detail;
      private System.Windows.Forms.Button m_cancelButton;
   }
}
