using System.Windows.Forms;
using Properties = Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    using CheckBox = System.Windows.Forms.CheckBox;
    partial class LoginItemsDialog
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

        #region Designer generated code

        private Label m_label;
        private TextBox m_itemTextBox;
        private CheckBox m_hiddenCheckBox;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyPage.OSX.LoginItemsDialog));
            this.m_label = new System.Windows.Forms.Label();
            this.m_itemTextBox = new System.Windows.Forms.TextBox();
            this.m_hiddenCheckBox = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // m_itemTextBox
            // 
            resources.ApplyResources(this.m_itemTextBox, "m_itemTextBox");
            this.m_itemTextBox.Name = "m_itemTextBox";
            // 
            // m_hiddenCheckBox
            // 
            resources.ApplyResources(this.m_hiddenCheckBox, "m_hiddenCheckBox");
            this.m_hiddenCheckBox.Name = "m_hiddenCheckBox";
            this.m_hiddenCheckBox.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_itemTextBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_label, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // LoginItemsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.m_hiddenCheckBox);
            this.Name = "LoginItemsDialog";
            this.Controls.SetChildIndex(this.m_hiddenCheckBox, 0);
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private TableLayoutPanel tableLayoutPanel1;
    }
}
