namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginBooleanPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginBooleanPanel));
            this.m_value = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_value
            // 
            resources.ApplyResources(this.m_value, "m_value");
            this.m_value.Name = "m_value";
            this.m_value.UseVisualStyleBackColor = true;
            this.m_value.CheckedChanged += new System.EventHandler(this.m_value_CheckedChanged);
            // 
            // PluginBooleanPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_value);
            this.Name = "PluginBooleanPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox m_value;
    }
}
