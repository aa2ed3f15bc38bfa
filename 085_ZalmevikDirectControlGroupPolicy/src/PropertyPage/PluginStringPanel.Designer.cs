namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginStringPanel
    {
        /// <summary> 
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel m_valuePanel;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.TextBox m_value;

        /// <summary> 
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 구성 요소 디자이너에서 생성한 코드

        /// <summary> 
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginStringPanel));
            this.m_valuePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_label = new System.Windows.Forms.Label();
            this.m_value = new System.Windows.Forms.TextBox();
            this.m_valuePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_valuePanel
            // 
            resources.ApplyResources(this.m_valuePanel, "m_valuePanel");
            this.m_valuePanel.Controls.Add(this.m_label);
            this.m_valuePanel.Controls.Add(this.m_value);
            this.m_valuePanel.Name = "m_valuePanel";
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // m_value
            // 
            resources.ApplyResources(this.m_value, "m_value");
            this.m_value.Name = "m_value";
            this.m_value.TextChanged += new System.EventHandler(this.m_value_TextChanged);
            // 
            // PluginStringPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_valuePanel);
            this.Name = "PluginStringPanel";
            this.m_valuePanel.ResumeLayout(false);
            this.m_valuePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
