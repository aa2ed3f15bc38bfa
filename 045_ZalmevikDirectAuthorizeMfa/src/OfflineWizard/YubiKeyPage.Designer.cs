namespace Zalmevik.DirectAuthorize.Mfa.OfflineWizard
{
    partial class YubiKeyPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(YubiKeyPage));
            this.label1 = new System.Windows.Forms.Label();
            this.m_slot1Option = new System.Windows.Forms.RadioButton();
            this.m_slot2Option = new System.Windows.Forms.RadioButton();
            this.m_checkBoxSlot1 = new System.Windows.Forms.CheckBox();
            this.m_checkBoxSlot2 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Insert a YubiKey™ device into an available USB port on your computer and select a slot to program.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(97, 13);
            this.m_headerTitle.Text = "YubiKey™ Setup";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.label2);
            this.m_mainPanel.Controls.Add(this.m_checkBoxSlot2);
            this.m_mainPanel.Controls.Add(this.m_checkBoxSlot1);
            this.m_mainPanel.Controls.Add(this.m_slot1Option);
            this.m_mainPanel.Controls.Add(this.m_slot2Option);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(181, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select the YubiKey™ slot to program:";
            // 
            // m_slot1Option
            // 
            this.m_slot1Option.AutoSize = true;
            this.m_slot1Option.Location = new System.Drawing.Point(4, 26);
            this.m_slot1Option.Margin = new System.Windows.Forms.Padding(3, 3, 3, 10);
            this.m_slot1Option.Name = "m_slot1Option";
            this.m_slot1Option.Size = new System.Drawing.Size(52, 17);
            this.m_slot1Option.TabIndex = 3;
            this.m_slot1Option.TabStop = true;
            this.m_slot1Option.Text = "&Slot 1";
            this.m_slot1Option.UseVisualStyleBackColor = true;
            this.m_slot1Option.CheckedChanged += new System.EventHandler(this.m_slot1Option_CheckedChanged);
            // 
            // m_slot2Option
            // 
            this.m_slot2Option.AutoSize = true;
            this.m_slot2Option.Location = new System.Drawing.Point(4, 78);
            this.m_slot2Option.Margin = new System.Windows.Forms.Padding(3, 3, 3, 10);
            this.m_slot2Option.Name = "m_slot2Option";
            this.m_slot2Option.Size = new System.Drawing.Size(52, 17);
            this.m_slot2Option.TabIndex = 4;
            this.m_slot2Option.TabStop = true;
            this.m_slot2Option.Text = "Sl&ot 2";
            this.m_slot2Option.UseVisualStyleBackColor = true;
            // 
            // m_checkBoxSlot1
            // 
            this.m_checkBoxSlot1.AutoSize = true;
            this.m_checkBoxSlot1.Location = new System.Drawing.Point(30, 49);
            this.m_checkBoxSlot1.Name = "m_checkBoxSlot1";
            this.m_checkBoxSlot1.Size = new System.Drawing.Size(133, 17);
            this.m_checkBoxSlot1.TabIndex = 5;
            this.m_checkBoxSlot1.Text = "&Require touch to verify";
            this.m_checkBoxSlot1.UseVisualStyleBackColor = true;
            // 
            // m_checkBoxSlot2
            // 
            this.m_checkBoxSlot2.AutoSize = true;
            this.m_checkBoxSlot2.Location = new System.Drawing.Point(30, 101);
            this.m_checkBoxSlot2.Name = "m_checkBoxSlot2";
            this.m_checkBoxSlot2.Size = new System.Drawing.Size(133, 17);
            this.m_checkBoxSlot2.TabIndex = 6;
            this.m_checkBoxSlot2.Text = "&Require touch to verify";
            this.m_checkBoxSlot2.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(0, 165);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(442, 51);
            this.label2.TabIndex = 7;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // YubiKeyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Insert a YubiKey™ device into an available USB port on your computer and select a slot to program.";
            this.Name = "YubiKeyPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "YubiKey™ Setup";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton m_slot1Option;
        private System.Windows.Forms.RadioButton m_slot2Option;
        private System.Windows.Forms.CheckBox m_checkBoxSlot2;
        private System.Windows.Forms.CheckBox m_checkBoxSlot1;
        private System.Windows.Forms.Label label2;
    }
}
