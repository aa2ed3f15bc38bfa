namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginAllowSafariPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginAllowSafariPanel));
            this.label1 = new System.Windows.Forms.Label();
            this.m_acceptCookies = new System.Windows.Forms.ComboBox();
            this.m_javascript = new System.Windows.Forms.CheckBox();
            this.m_blockPopups = new System.Windows.Forms.CheckBox();
            this.m_fraudWarning = new System.Windows.Forms.CheckBox();
            this.m_autofill = new System.Windows.Forms.CheckBox();
            this.m_allowSafari = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_acceptCookies
            // 
            this.m_acceptCookies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_acceptCookies.FormattingEnabled = true;
            this.m_acceptCookies.Items.AddRange(new object[] {
            resources.GetString("m_acceptCookies.Items"),
            resources.GetString("m_acceptCookies.Items1"),
            resources.GetString("m_acceptCookies.Items2")});
            resources.ApplyResources(this.m_acceptCookies, "m_acceptCookies");
            this.m_acceptCookies.Name = "m_acceptCookies";
            this.m_acceptCookies.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_javascript
            // 
            resources.ApplyResources(this.m_javascript, "m_javascript");
            this.m_javascript.Checked = true;
            this.m_javascript.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_javascript.Name = "m_javascript";
            this.m_javascript.UseVisualStyleBackColor = true;
            this.m_javascript.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_blockPopups
            // 
            resources.ApplyResources(this.m_blockPopups, "m_blockPopups");
            this.m_blockPopups.Name = "m_blockPopups";
            this.m_blockPopups.UseVisualStyleBackColor = true;
            this.m_blockPopups.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_fraudWarning
            // 
            resources.ApplyResources(this.m_fraudWarning, "m_fraudWarning");
            this.m_fraudWarning.Name = "m_fraudWarning";
            this.m_fraudWarning.UseVisualStyleBackColor = true;
            this.m_fraudWarning.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_autofill
            // 
            resources.ApplyResources(this.m_autofill, "m_autofill");
            this.m_autofill.Checked = true;
            this.m_autofill.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_autofill.Name = "m_autofill";
            this.m_autofill.UseVisualStyleBackColor = true;
            this.m_autofill.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_allowSafari
            // 
            resources.ApplyResources(this.m_allowSafari, "m_allowSafari");
            this.m_allowSafari.Checked = true;
            this.m_allowSafari.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_allowSafari.Name = "m_allowSafari";
            this.m_allowSafari.UseVisualStyleBackColor = true;
            this.m_allowSafari.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginAllowSafariPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_acceptCookies);
            this.Controls.Add(this.m_javascript);
            this.Controls.Add(this.m_blockPopups);
            this.Controls.Add(this.m_fraudWarning);
            this.Controls.Add(this.m_allowSafari);
            this.Controls.Add(this.m_autofill);
            this.Name = "PluginAllowSafariPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_acceptCookies;
        private System.Windows.Forms.CheckBox m_javascript;
        private System.Windows.Forms.CheckBox m_blockPopups;
        private System.Windows.Forms.CheckBox m_fraudWarning;
        private System.Windows.Forms.CheckBox m_autofill;
        private System.Windows.Forms.CheckBox m_allowSafari;
    }
}
