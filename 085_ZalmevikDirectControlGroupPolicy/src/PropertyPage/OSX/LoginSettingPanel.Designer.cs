namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    partial class LoginSettingPanel
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.m_homeSharePoint = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_homeSharePoint
            // 
            this.m_homeSharePoint.AutoSize = true;
            this.m_homeSharePoint.Location = new System.Drawing.Point(3, 4);
            this.m_homeSharePoint.Name = "m_homeSharePoint";
            this.m_homeSharePoint.Size = new System.Drawing.Size(170, 17);
            this.m_homeSharePoint.TabIndex = 1;
            this.m_homeSharePoint.Text = "Add &network home share point";
            this.m_homeSharePoint.UseVisualStyleBackColor = true;
            this.m_homeSharePoint.CheckedChanged += new System.EventHandler(this.m_homeSharePoint_CheckedChanged);
            // 
            // LoginSettingPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_homeSharePoint);
            this.Name = "LoginSettingPanel";
            this.Size = new System.Drawing.Size(176, 24);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox m_homeSharePoint;
    }
}
