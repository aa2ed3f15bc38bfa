using System.ComponentModel;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View.Pages
{
    partial class MaintenanceTypePage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnChange = new System.Windows.Forms.Button();
            this.m_btnRepair = new System.Windows.Forms.Button();
            this.m_btnRemove = new System.Windows.Forms.Button();
            this.m_lbChangeDescription = new System.Windows.Forms.Label();
            this.m_lbRepairDescription = new System.Windows.Forms.Label();
            this.m_lbRemoveDescription = new System.Windows.Forms.Label();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_title
            // 
            this.m_title.Size = new System.Drawing.Size(302, 17);
            this.m_title.Text = "MaintenanceTypeDlgTitleWithoutChange";
            // 
            // m_description
            // 
            this.m_description.Size = new System.Drawing.Size(162, 13);
            this.m_description.Text = "MaintenanceTypeDlgDescription";
            // 
            // m_btnChange
            // 
            this.m_btnChange.Location = new System.Drawing.Point(3, 3);
            this.m_btnChange.Name = "m_btnChange";
            this.m_btnChange.Size = new System.Drawing.Size(75, 23);
            this.m_btnChange.TabIndex = 1;
            this.m_btnChange.Text = "MaintenanceTypeDlgChangeButton";
            this.m_btnChange.UseVisualStyleBackColor = true;
            // 
            // m_btnRepair
            // 
            this.m_btnRepair.Location = new System.Drawing.Point(3, 69);
            this.m_btnRepair.Name = "m_btnRepair";
            this.m_btnRepair.Size = new System.Drawing.Size(75, 23);
            this.m_btnRepair.TabIndex = 1;
            this.m_btnRepair.Text = "MaintenanceTypeDlgRepairButton";
            this.m_btnRepair.UseVisualStyleBackColor = true;
            // 
            // m_btnRemove
            // 
            this.m_btnRemove.Location = new System.Drawing.Point(3, 135);
            this.m_btnRemove.Name = "m_btnRemove";
            this.m_btnRemove.Size = new System.Drawing.Size(75, 23);
            this.m_btnRemove.TabIndex = 2;
            this.m_btnRemove.Text = "MaintenanceTypeDlgRemoveButton";
            this.m_btnRemove.UseVisualStyleBackColor = true;
            // 
            // m_lbChangeDescription
            // 
            this.m_lbChangeDescription.Location = new System.Drawing.Point(3, 29);
            this.m_lbChangeDescription.Name = "m_lbChangeDescription";
            this.m_lbChangeDescription.Size = new System.Drawing.Size(406, 37);
            this.m_lbChangeDescription.TabIndex = 10;
            this.m_lbChangeDescription.Text = "MaintenanceTypeDlgChangeText";
            // 
            // m_lbRepairDescription
            // 
            this.m_lbRepairDescription.Location = new System.Drawing.Point(3, 95);
            this.m_lbRepairDescription.Name = "m_lbRepairDescription";
            this.m_lbRepairDescription.Size = new System.Drawing.Size(406, 37);
            this.m_lbRepairDescription.TabIndex = 10;
            this.m_lbRepairDescription.Text = "MaintenanceTypeDlgRepairText";
            // 
            // m_lbRemoveDescription
            // 
            this.m_lbRemoveDescription.Location = new System.Drawing.Point(3, 161);
            this.m_lbRemoveDescription.Name = "m_lbRemoveDescription";
            this.m_lbRemoveDescription.Size = new System.Drawing.Size(403, 44);
            this.m_lbRemoveDescription.TabIndex = 11;
            this.m_lbRemoveDescription.Text = "MaintenanceTypeDlgRemoveText";
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.m_btnChange);
            this.flowLayoutPanel.Controls.Add(this.m_lbChangeDescription);
            this.flowLayoutPanel.Controls.Add(this.m_btnRepair);
            this.flowLayoutPanel.Controls.Add(this.m_lbRepairDescription);
            this.flowLayoutPanel.Controls.Add(this.m_btnRemove);
            this.flowLayoutPanel.Controls.Add(this.m_lbRemoveDescription);
            this.flowLayoutPanel.Location = new System.Drawing.Point(53, 91);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(414, 204);
            this.flowLayoutPanel.TabIndex = 12;
            // 
            // MaintenanceTypePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel);
            this.Description = "MaintenanceTypeDlgDescription";
            this.Name = "MaintenanceTypePage";
            this.Title = "MaintenanceTypeDlgTitleWithoutChange";
            this.Controls.SetChildIndex(this.flowLayoutPanel, 0);
            this.Controls.SetChildIndex(this.m_btnBack, 0);
            this.Controls.SetChildIndex(this.m_btnNext, 0);
            this.Controls.SetChildIndex(this.m_btnCancel, 0);
            this.flowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        private Button m_btnChange;
        private Button m_btnRepair;
        private Button m_btnRemove;
        private Label m_lbChangeDescription;
        private Label m_lbRepairDescription;
        private Label m_lbRemoveDescription;
        private FlowLayoutPanel flowLayoutPanel;
    }
}
