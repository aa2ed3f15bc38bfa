namespace Zalmevik.DirectAudit.Common.Dialogs
{
    partial class AddAuditEventParamDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddAuditEventParamDialog));
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox_paramName1 = new System.Windows.Forms.ComboBox();
            this.txtBox_paramValue1 = new System.Windows.Forms.TextBox();
            this.comboBox_paramName2 = new System.Windows.Forms.ComboBox();
            this.txtBox_paramValue2 = new System.Windows.Forms.TextBox();
            this.comboBox_paramName3 = new System.Windows.Forms.ComboBox();
            this.txtBox_paramValue3 = new System.Windows.Forms.TextBox();
            this.comboBox_paramName4 = new System.Windows.Forms.ComboBox();
            this.txtBox_paramValue4 = new System.Windows.Forms.TextBox();
            this.txtBox_paramValue5 = new System.Windows.Forms.TextBox();
            this.comboBox_paramName5 = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // m_btnClose
            // 
            resources.ApplyResources(this.m_btnClose, "m_btnClose");
            this.m_btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnClose.Name = "m_btnClose";
            this.m_btnClose.UseVisualStyleBackColor = true;
            this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboBox_paramName1
            // 
            this.LoadData(this.comboBox_paramName1);
            this.comboBox_paramName1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_paramName1.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_paramName1, "comboBox_paramName1");
            this.comboBox_paramName1.Name = "comboBox_paramName1";
            this.comboBox_paramName1.Sorted = true;
            this.comboBox_paramName1.SelectedIndexChanged += new System.EventHandler(this.comboBox_paramName_SelectedIndexChanged);            
            // 
            // txtBox_paramValue1
            // 
            resources.ApplyResources(this.txtBox_paramValue1, "txtBox_paramValue1");
            this.txtBox_paramValue1.Name = "txtBox_paramValue1";
            // 
            // comboBox_paramName2
            // 
            this.LoadData(this.comboBox_paramName2);
            this.comboBox_paramName2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_paramName2.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_paramName2, "comboBox_paramName2");
            this.comboBox_paramName2.Name = "comboBox_paramName2";
            this.comboBox_paramName2.SelectedIndexChanged += new System.EventHandler(this.comboBox_paramName_SelectedIndexChanged);
            // 
            // txtBox_paramValue2
            // 
            resources.ApplyResources(this.txtBox_paramValue2, "txtBox_paramValue2");
            this.txtBox_paramValue2.Name = "txtBox_paramValue2";
            // 
            // comboBox_paramName3
            // 
            this.LoadData(this.comboBox_paramName3);
            this.comboBox_paramName3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_paramName3.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_paramName3, "comboBox_paramName3");
            this.comboBox_paramName3.Name = "comboBox_paramName3";
            this.comboBox_paramName3.SelectedIndexChanged += new System.EventHandler(this.comboBox_paramName_SelectedIndexChanged);
            // 
            // txtBox_paramValue3
            // 
            resources.ApplyResources(this.txtBox_paramValue3, "txtBox_paramValue3");
            this.txtBox_paramValue3.Name = "txtBox_paramValue3";
            // 
            // comboBox_paramName4
            // 
            this.LoadData(this.comboBox_paramName4);
            this.comboBox_paramName4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_paramName4.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_paramName4, "comboBox_paramName4");
            this.comboBox_paramName4.Name = "comboBox_paramName4";
            this.comboBox_paramName4.SelectedIndexChanged += new System.EventHandler(this.comboBox_paramName_SelectedIndexChanged);
            // 
            // txtBox_paramValue4
            // 
            resources.ApplyResources(this.txtBox_paramValue4, "txtBox_paramValue4");
            this.txtBox_paramValue4.Name = "txtBox_paramValue4";
            // 
            // txtBox_paramValue5
            // 
            resources.ApplyResources(this.txtBox_paramValue5, "txtBox_paramValue5");
            this.txtBox_paramValue5.Name = "txtBox_paramValue5";
            // 
            // comboBox_paramName5
            // 
            this.LoadData(this.comboBox_paramName5);
            this.comboBox_paramName5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_paramName5.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_paramName5, "comboBox_paramName5");
            this.comboBox_paramName5.Name = "comboBox_paramName5";
            this.comboBox_paramName5.SelectedIndexChanged += new System.EventHandler(this.comboBox_paramName_SelectedIndexChanged);
            // 
            // AddAuditEventParamDialog
            // 
            this.AcceptButton = this.m_btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnClose;
            this.Controls.Add(this.comboBox_paramName5);
            this.Controls.Add(this.txtBox_paramValue5);
            this.Controls.Add(this.txtBox_paramValue4);
            this.Controls.Add(this.comboBox_paramName4);
            this.Controls.Add(this.txtBox_paramValue3);
            this.Controls.Add(this.comboBox_paramName3);
            this.Controls.Add(this.txtBox_paramValue2);
            this.Controls.Add(this.comboBox_paramName2);
            this.Controls.Add(this.txtBox_paramValue1);
            this.Controls.Add(this.comboBox_paramName1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_btnClose);
            this.Controls.Add(this.m_btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddAuditEventParamDialog";            
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnClose;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox_paramName1;
        private System.Windows.Forms.TextBox txtBox_paramValue1;
        private System.Windows.Forms.ComboBox comboBox_paramName2;
        private System.Windows.Forms.TextBox txtBox_paramValue2;
        private System.Windows.Forms.ComboBox comboBox_paramName3;
        private System.Windows.Forms.TextBox txtBox_paramValue3;
        private System.Windows.Forms.ComboBox comboBox_paramName4;
        private System.Windows.Forms.TextBox txtBox_paramValue4;
        private System.Windows.Forms.TextBox txtBox_paramValue5;
        private System.Windows.Forms.ComboBox comboBox_paramName5;
    }
}
