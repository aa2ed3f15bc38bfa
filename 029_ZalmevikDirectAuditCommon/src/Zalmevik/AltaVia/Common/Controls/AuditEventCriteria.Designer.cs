namespace Zalmevik.DirectAudit.Common.Controls
{
    partial class AuditEventCriteria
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

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboBox_eventLevel = new System.Windows.Forms.ComboBox();
            this.cb_eventTime = new System.Windows.Forms.CheckBox();
            this.m_machineName = new System.Windows.Forms.TextBox();
            this.m_userName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cb_eventLevel = new System.Windows.Forms.CheckBox();
            this.cb_eventType = new System.Windows.Forms.CheckBox();
            this.cb_eventParams = new System.Windows.Forms.CheckBox();
            this.txtBox_eventParams = new System.Windows.Forms.TextBox();
            this.comboBox_eventRole = new System.Windows.Forms.ComboBox();
            this.txtBox_eventTypes = new System.Windows.Forms.TextBox();
            this.btn_eventType = new System.Windows.Forms.Button();
            this.cb_eventRole = new System.Windows.Forms.CheckBox();
            this.btn_eventParams = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(6, 77);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(354, 158);
            this.panel1.TabIndex = 49;
            // 
            // comboBox_eventLevel
            // 
            this.comboBox_eventLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_eventLevel.FormattingEnabled = true;
            this.comboBox_eventLevel.Items.AddRange(new object[] {
            "Failed",
            "Succeeded"});
            this.comboBox_eventLevel.Location = new System.Drawing.Point(86, 262);
            this.comboBox_eventLevel.Name = "comboBox_eventLevel";
            this.comboBox_eventLevel.Size = new System.Drawing.Size(241, 21);
            this.comboBox_eventLevel.TabIndex = 62;
            this.comboBox_eventLevel.SelectedIndexChanged += new System.EventHandler(this.comboBox_eventLevel_SelectedIndexChanged);
            // 
            // cb_eventTime
            // 
            this.cb_eventTime.AutoSize = true;
            this.cb_eventTime.Location = new System.Drawing.Point(6, 54);
            this.cb_eventTime.Name = "cb_eventTime";
            this.cb_eventTime.Size = new System.Drawing.Size(79, 17);
            this.cb_eventTime.TabIndex = 42;
            this.cb_eventTime.Text = "Event &time:";
            this.cb_eventTime.UseVisualStyleBackColor = true;
            this.cb_eventTime.CheckedChanged += new System.EventHandler(this.cb_eventTime_CheckedChanged);
            // 
            // m_machineName
            // 
            this.m_machineName.Location = new System.Drawing.Point(67, 28);
            this.m_machineName.Name = "m_machineName";
            this.m_machineName.Size = new System.Drawing.Size(283, 20);
            this.m_machineName.TabIndex = 41;
            this.m_machineName.Text = "<All Machines>";
            this.m_machineName.TextChanged += new System.EventHandler(this.m_machineName_TextChanged);
            // 
            // m_userName
            // 
            this.m_userName.Location = new System.Drawing.Point(67, 3);
            this.m_userName.Name = "m_userName";
            this.m_userName.Size = new System.Drawing.Size(283, 20);
            this.m_userName.TabIndex = 40;
            this.m_userName.Text = "<All Users>";
            this.m_userName.TextChanged += new System.EventHandler(this.m_userName_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 31);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(51, 13);
            this.label3.TabIndex = 39;
            this.label3.Text = "&Machine:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 38;
            this.label2.Text = "&User:";
            // 
            // cb_eventLevel
            // 
            this.cb_eventLevel.AutoSize = true;
            this.cb_eventLevel.Location = new System.Drawing.Point(3, 264);
            this.cb_eventLevel.Name = "cb_eventLevel";
            this.cb_eventLevel.Size = new System.Drawing.Size(59, 17);
            this.cb_eventLevel.TabIndex = 61;
            this.cb_eventLevel.Text = "Re&sult:";
            this.cb_eventLevel.UseVisualStyleBackColor = true;
            this.cb_eventLevel.CheckedChanged += new System.EventHandler(this.cb_accessGranted_CheckedChanged);
            // 
            // cb_eventType
            // 
            this.cb_eventType.AutoSize = true;
            this.cb_eventType.Location = new System.Drawing.Point(3, 241);
            this.cb_eventType.Name = "cb_eventType";
            this.cb_eventType.Size = new System.Drawing.Size(53, 17);
            this.cb_eventType.TabIndex = 55;
            this.cb_eventType.Text = "T&ype:";
            this.cb_eventType.UseVisualStyleBackColor = true;
            this.cb_eventType.CheckedChanged += new System.EventHandler(this.cb_eventType_CheckedChanged);
            // 
            // cb_eventParams
            // 
            this.cb_eventParams.AutoSize = true;
            this.cb_eventParams.Location = new System.Drawing.Point(3, 310);
            this.cb_eventParams.Name = "cb_eventParams";
            this.cb_eventParams.Size = new System.Drawing.Size(77, 17);
            this.cb_eventParams.TabIndex = 58;
            this.cb_eventParams.Text = "&Parameter:";
            this.cb_eventParams.UseVisualStyleBackColor = true;
            this.cb_eventParams.CheckedChanged += new System.EventHandler(this.cb_eventParams_CheckedChanged);
            // 
            // txtBox_eventParams
            // 
            this.txtBox_eventParams.Location = new System.Drawing.Point(86, 308);
            this.txtBox_eventParams.Name = "txtBox_eventParams";
            this.txtBox_eventParams.Size = new System.Drawing.Size(241, 20);
            this.txtBox_eventParams.TabIndex = 59;
            this.txtBox_eventParams.TextChanged += new System.EventHandler(this.txtBox_eventParams_TextChanged);
            // 
            // comboBox_eventRole
            // 
            this.comboBox_eventRole.FormattingEnabled = true;
            this.comboBox_eventRole.Location = new System.Drawing.Point(86, 285);
            this.comboBox_eventRole.Name = "comboBox_eventRole";
            this.comboBox_eventRole.Size = new System.Drawing.Size(241, 21);
            this.comboBox_eventRole.DropDownHeight = 32 * this.comboBox_eventRole.ItemHeight;
            this.comboBox_eventRole.Sorted = true;
            this.comboBox_eventRole.TabIndex = 64;
            this.comboBox_eventRole.SelectedIndexChanged += new System.EventHandler(this.comboBox_eventRole_SelectedIndexChanged);
            this.comboBox_eventRole.TextUpdate += new System.EventHandler(this.comboBox_eventRole_TextUpdate);
            // 
            // txtBox_eventTypes
            // 
            this.txtBox_eventTypes.Location = new System.Drawing.Point(86, 239);
            this.txtBox_eventTypes.Name = "txtBox_eventTypes";
            this.txtBox_eventTypes.Size = new System.Drawing.Size(241, 20);
            this.txtBox_eventTypes.TabIndex = 56;
            this.txtBox_eventTypes.TextChanged += new System.EventHandler(this.txtBox_eventTypes_TextChanged);
            // 
            // btn_eventType
            // 
            this.btn_eventType.Enabled = false;
            this.btn_eventType.Location = new System.Drawing.Point(333, 238);
            this.btn_eventType.Name = "btn_eventType";
            this.btn_eventType.Size = new System.Drawing.Size(17, 20);
            this.btn_eventType.TabIndex = 57;
            this.btn_eventType.Text = ">";
            this.btn_eventType.UseVisualStyleBackColor = true;
            this.btn_eventType.Click += new System.EventHandler(this.btn_eventType_Click);
            // 
            // cb_eventRole
            // 
            this.cb_eventRole.AutoSize = true;
            this.cb_eventRole.Location = new System.Drawing.Point(3, 287);
            this.cb_eventRole.Name = "cb_eventRole";
            this.cb_eventRole.Size = new System.Drawing.Size(51, 17);
            this.cb_eventRole.TabIndex = 63;
            this.cb_eventRole.Text = "&Role:";
            this.cb_eventRole.UseVisualStyleBackColor = true;
            this.cb_eventRole.CheckedChanged += new System.EventHandler(this.cb_eventRole_CheckedChanged);
            // 
            // btn_eventParams
            // 
            this.btn_eventParams.Enabled = false;
            this.btn_eventParams.Location = new System.Drawing.Point(333, 307);
            this.btn_eventParams.Name = "btn_eventParams";
            this.btn_eventParams.Size = new System.Drawing.Size(17, 20);
            this.btn_eventParams.TabIndex = 60;
            this.btn_eventParams.Text = ">";
            this.btn_eventParams.UseVisualStyleBackColor = true;
            this.btn_eventParams.Click += new System.EventHandler(this.btn_eventParams_Click);
            // 
            // AuditEventCriteria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cb_eventTime);
            this.Controls.Add(this.m_machineName);
            this.Controls.Add(this.m_userName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.comboBox_eventRole);
            this.Controls.Add(this.txtBox_eventTypes);
            this.Controls.Add(this.btn_eventType);
            this.Controls.Add(this.cb_eventLevel);
            this.Controls.Add(this.comboBox_eventLevel);
            this.Controls.Add(this.cb_eventRole);
            this.Controls.Add(this.cb_eventType);
            this.Controls.Add(this.cb_eventParams);
            this.Controls.Add(this.txtBox_eventParams);
            this.Controls.Add(this.btn_eventParams);
            this.Name = "AuditEventCriteria";
            this.Size = new System.Drawing.Size(366, 334);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox comboBox_eventLevel;
        private System.Windows.Forms.CheckBox cb_eventTime;
        private System.Windows.Forms.TextBox m_machineName;
        private System.Windows.Forms.TextBox m_userName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cb_eventLevel;
        private System.Windows.Forms.CheckBox cb_eventType;
        private System.Windows.Forms.CheckBox cb_eventParams;
        private System.Windows.Forms.TextBox txtBox_eventParams;
        private System.Windows.Forms.Button btn_eventParams;
        private System.Windows.Forms.CheckBox cb_eventRole;
        private System.Windows.Forms.Button btn_eventType;
        private System.Windows.Forms.TextBox txtBox_eventTypes;
        private System.Windows.Forms.ComboBox comboBox_eventRole;
    }
}
