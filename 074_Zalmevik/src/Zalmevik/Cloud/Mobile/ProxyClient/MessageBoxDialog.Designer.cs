namespace Zalmevik.Cloud.Mobile.ProxyClient
{
   partial class MessageBoxDialog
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxDialog));
         this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
         this.m_okButton = new System.Windows.Forms.Button();
         this.m_descPanel = new System.Windows.Forms.TableLayoutPanel();
         this.m_infoPanel = new System.Windows.Forms.TableLayoutPanel();
         this.m_iconPictureBox = new System.Windows.Forms.PictureBox();
         this.m_messageLabel = new System.Windows.Forms.Label();
         ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
         this.m_descPanel.SuspendLayout();
         this.m_infoPanel.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.m_iconPictureBox)).BeginInit();
         this.SuspendLayout();
         // 
         // m_okButton
         // 
         resources.ApplyResources(this.m_okButton, "m_okButton");
         this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.m_okButton.Name = "m_okButton";
         this.m_okButton.UseVisualStyleBackColor = true;
         // 
         // m_descPanel
         // 
         resources.ApplyResources(this.m_descPanel, "m_descPanel");
         this.m_descPanel.Controls.Add(this.m_infoPanel, 0, 0);
         this.m_descPanel.Controls.Add(this.m_okButton, 1, 1);
         this.m_descPanel.Name = "m_descPanel";
         // 
         // m_infoPanel
         // 
         resources.ApplyResources(this.m_infoPanel, "m_infoPanel");
         this.m_descPanel.SetColumnSpan(this.m_infoPanel, 2);
         this.m_infoPanel.Controls.Add(this.m_iconPictureBox, 0, 0);
         this.m_infoPanel.Controls.Add(this.m_messageLabel, 1, 0);
         this.m_infoPanel.Name = "m_infoPanel";
         // 
         // m_iconPictureBox
         // 
         resources.ApplyResources(this.m_iconPictureBox, "m_iconPictureBox");
         this.m_iconPictureBox.Name = "m_iconPictureBox";
         this.m_iconPictureBox.TabStop = false;
         // 
         // m_messageLabel
         // 
         resources.ApplyResources(this.m_messageLabel, "m_messageLabel");
         this.m_messageLabel.Name = "m_messageLabel";
         this.m_messageLabel.UseMnemonic = false;
         // 
         // MessageBoxDialog
         // 
         this.AcceptButton = this.m_okButton;
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.m_descPanel);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "MessageBoxDialog";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.TopMost = true;
         ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
         this.m_descPanel.ResumeLayout(false);
         this.m_descPanel.PerformLayout();
         this.m_infoPanel.ResumeLayout(false);
         this.m_infoPanel.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.m_iconPictureBox)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      private System.Windows.Forms.Button m_okButton;
      private System.Windows.Forms.TableLayoutPanel m_descPanel;
      private System.Windows.Forms.BindingSource m_bindingSource;
      private System.Windows.Forms.TableLayoutPanel m_infoPanel;
      private System.Windows.Forms.PictureBox m_iconPictureBox;
      private System.Windows.Forms.Label m_messageLabel;
   }
}
