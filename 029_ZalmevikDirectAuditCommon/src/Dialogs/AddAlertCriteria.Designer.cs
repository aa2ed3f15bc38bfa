namespace Zalmevik.DirectAudit.Common.Dialogs
{
    partial class AddAlertCriteria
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddAlertCriteria));
            this.label1 = new System.Windows.Forms.Label();
            this.m_attrBox = new System.Windows.Forms.ComboBox();
            this.m_criteriaGroupbox = new System.Windows.Forms.GroupBox();
            this.m_criteriaTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_decription = new System.Windows.Forms.Label();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_criteriaGroupbox.SuspendLayout();
            this.m_criteriaTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_attrBox
            // 
            resources.ApplyResources(this.m_attrBox, "m_attrBox");
            this.m_attrBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_attrBox.FormattingEnabled = true;
            this.m_attrBox.Name = "m_attrBox";
            this.m_attrBox.SelectedIndexChanged += new System.EventHandler(this.m_attrBox_SelectedIndexChanged);
            // 
            // m_criteriaGroupbox
            // 
            resources.ApplyResources(this.m_criteriaGroupbox, "m_criteriaGroupbox");
            this.m_criteriaGroupbox.Controls.Add(this.m_criteriaTableLayoutPanel);
            this.m_criteriaGroupbox.Name = "m_criteriaGroupbox";
            this.m_criteriaGroupbox.TabStop = false;
            // 
            // m_criteriaTableLayoutPanel
            // 
            resources.ApplyResources(this.m_criteriaTableLayoutPanel, "m_criteriaTableLayoutPanel");
            this.m_criteriaTableLayoutPanel.Controls.Add(this.m_decription, 0, 1);
            this.m_criteriaTableLayoutPanel.Name = "m_criteriaTableLayoutPanel";
            // 
            // m_decription
            // 
            resources.ApplyResources(this.m_decription, "m_decription");
            this.m_decription.Name = "m_decription";

            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnCancel
            // 
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // AddAlertCriteria
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_criteriaGroupbox);
            this.Controls.Add(this.m_attrBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddAlertCriteria";
            this.Load += new System.EventHandler(this.AddAlertCriteria_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.AddAlertCriteria_HelpRequested);
            this.m_criteriaGroupbox.ResumeLayout(false);
            this.m_criteriaTableLayoutPanel.ResumeLayout(false);
            this.m_criteriaTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_attrBox;
        private System.Windows.Forms.GroupBox m_criteriaGroupbox;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.TableLayoutPanel m_criteriaTableLayoutPanel;        
        private System.Windows.Forms.Label m_decription;
    }
}
