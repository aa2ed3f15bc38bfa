namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class ApplicationShortcutSSProfileDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationShortcutSSProfileDialog));
            this.m_input2 = new System.Windows.Forms.TextBox();
            this.m_input2Label = new System.Windows.Forms.Label();
            this.m_input1 = new System.Windows.Forms.TextBox();
            this.m_input1Label = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_input2
            // 
            resources.ApplyResources(this.m_input2, "m_input2");
            this.m_input2.Name = "m_input2";
            // 
            // m_input2Label
            // 
            resources.ApplyResources(this.m_input2Label, "m_input2Label");
            this.m_input2Label.Name = "m_input2Label";
            // 
            // m_input1
            // 
            resources.ApplyResources(this.m_input1, "m_input1");
            this.m_input1.Name = "m_input1";
            // 
            // m_input1Label
            // 
            resources.ApplyResources(this.m_input1Label, "m_input1Label");
            this.m_input1Label.Name = "m_input1Label";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ApplicationShortcutSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_input2);
            this.Controls.Add(this.m_input2Label);
            this.Controls.Add(this.m_input1);
            this.Controls.Add(this.m_input1Label);
            this.Name = "ApplicationShortcutSSProfileDialog";
            this.Controls.SetChildIndex(this.m_input1Label, 0);
            this.Controls.SetChildIndex(this.m_input1, 0);
            this.Controls.SetChildIndex(this.m_input2Label, 0);
            this.Controls.SetChildIndex(this.m_input2, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox m_input2;
        private System.Windows.Forms.TextBox m_input1;
        private System.Windows.Forms.Label m_input2Label;
        private System.Windows.Forms.Label m_input1Label;
        private System.Windows.Forms.Label label1;
    }
}
