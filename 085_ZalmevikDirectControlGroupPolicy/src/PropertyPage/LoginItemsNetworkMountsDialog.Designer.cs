namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class LoginItemsNetworkMountsDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginItemsNetworkMountsDialog));
            this.m_urlTextBox = new System.Windows.Forms.TextBox();
            this.m_label2 = new System.Windows.Forms.Label();
            this.m_label3 = new System.Windows.Forms.Label();
            this.m_protocolComboBox = new System.Windows.Forms.ComboBox();
            this.m_label4 = new System.Windows.Forms.Label();
            this.m_volumeTextBox = new System.Windows.Forms.TextBox();
            this.m_hiddenCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_urlTextBox
            // 
            resources.ApplyResources(this.m_urlTextBox, "m_urlTextBox");
            this.m_urlTextBox.Name = "m_urlTextBox";
            // 
            // m_label2
            // 
            resources.ApplyResources(this.m_label2, "m_label2");
            this.m_label2.Name = "m_label2";
            // 
            // m_label3
            // 
            resources.ApplyResources(this.m_label3, "m_label3");
            this.m_label3.Name = "m_label3";
            // 
            // m_protocolComboBox
            // 
            this.m_protocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_protocolComboBox.FormattingEnabled = true;
            this.m_protocolComboBox.Items.AddRange(new object[] {
            resources.GetString("m_protocolComboBox.Items"),
            resources.GetString("m_protocolComboBox.Items1"),
            resources.GetString("m_protocolComboBox.Items2")});
            resources.ApplyResources(this.m_protocolComboBox, "m_protocolComboBox");
            this.m_protocolComboBox.Name = "m_protocolComboBox";
            // 
            // m_label4
            // 
            resources.ApplyResources(this.m_label4, "m_label4");
            this.m_label4.Name = "m_label4";
            // 
            // m_volumeTextBox
            // 
            resources.ApplyResources(this.m_volumeTextBox, "m_volumeTextBox");
            this.m_volumeTextBox.Name = "m_volumeTextBox";
            // 
            // m_hiddenCheckBox
            // 
            resources.ApplyResources(this.m_hiddenCheckBox, "m_hiddenCheckBox");
            this.m_hiddenCheckBox.Name = "m_hiddenCheckBox";
            this.m_hiddenCheckBox.UseVisualStyleBackColor = true;
            // 
            // LoginItemsNetworkMountsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_hiddenCheckBox);
            this.Controls.Add(this.m_volumeTextBox);
            this.Controls.Add(this.m_label4);
            this.Controls.Add(this.m_protocolComboBox);
            this.Controls.Add(this.m_label3);
            this.Controls.Add(this.m_label2);
            this.Controls.Add(this.m_urlTextBox);
            this.Name = "LoginItemsNetworkMountsDialog";
            this.Controls.SetChildIndex(this.m_urlTextBox, 0);
            this.Controls.SetChildIndex(this.m_label2, 0);
            this.Controls.SetChildIndex(this.m_label3, 0);
            this.Controls.SetChildIndex(this.m_protocolComboBox, 0);
            this.Controls.SetChildIndex(this.m_label4, 0);
            this.Controls.SetChildIndex(this.m_volumeTextBox, 0);
            this.Controls.SetChildIndex(this.m_hiddenCheckBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox m_urlTextBox;
        private System.Windows.Forms.Label m_label2;
        private System.Windows.Forms.Label m_label3;
        private System.Windows.Forms.ComboBox m_protocolComboBox;
        private System.Windows.Forms.Label m_label4;
        private System.Windows.Forms.TextBox m_volumeTextBox;
        private System.Windows.Forms.CheckBox m_hiddenCheckBox;
    }
}
