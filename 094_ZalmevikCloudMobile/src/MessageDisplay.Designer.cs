namespace Zalmevik.Cloud.Mobile
{
    partial class MessageDisplay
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_icon = new System.Windows.Forms.PictureBox();
            this.m_button = new System.Windows.Forms.Button();
            this.m_tip = new System.Windows.Forms.ToolTip(this.components);
            this.m_layout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_icon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_layout
            // 
            this.m_layout.ColumnCount = 2;
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layout.Controls.Add(this.m_icon, 0, 0);
            this.m_layout.Controls.Add(this.m_button, 1, 0);
            this.m_layout.Location = new System.Drawing.Point(3, 3);
            this.m_layout.Margin = new System.Windows.Forms.Padding(0);
            this.m_layout.Name = "m_layout";
            this.m_layout.RowCount = 1;
            this.m_layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_layout.Size = new System.Drawing.Size(347, 38);
            this.m_layout.TabIndex = 0;
            // 
            // m_icon
            // 
            this.m_icon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_icon.Location = new System.Drawing.Point(3, 11);
            this.m_icon.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.m_icon.Name = "m_icon";
            this.m_icon.Size = new System.Drawing.Size(16, 16);
            this.m_icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_icon.TabIndex = 0;
            this.m_icon.TabStop = false;
            // 
            // m_button
            // 
            this.m_button.AutoSize = true;
            this.m_button.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_button.FlatAppearance.BorderSize = 0;
            this.m_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_button.Location = new System.Drawing.Point(19, 0);
            this.m_button.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.m_button.Name = "m_button";
            this.m_button.Size = new System.Drawing.Size(6, 6);
            this.m_button.TabIndex = 0;
            this.m_button.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_button.UseVisualStyleBackColor = true;
            // 
            // MessageDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Name = "MessageDisplay";
            this.Size = new System.Drawing.Size(350, 41);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_icon)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_layout;
        private System.Windows.Forms.PictureBox m_icon;
        private System.Windows.Forms.Button m_button;
        private System.Windows.Forms.ToolTip m_tip;
    }
}
