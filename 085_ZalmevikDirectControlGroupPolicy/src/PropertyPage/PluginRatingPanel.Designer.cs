namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginRatingPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginRatingPanel));
            this.m_ratingPanel = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_apps = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_tv = new System.Windows.Forms.ComboBox();
            this.m_movies = new System.Windows.Forms.ComboBox();
            this.m_regionPanel = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_region = new System.Windows.Forms.ComboBox();
            this.m_ratingPanel.SuspendLayout();
            this.m_regionPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ratingPanel
            // 
            resources.ApplyResources(this.m_ratingPanel, "m_ratingPanel");
            this.m_ratingPanel.Controls.Add(this.label4);
            this.m_ratingPanel.Controls.Add(this.label3);
            this.m_ratingPanel.Controls.Add(this.m_apps);
            this.m_ratingPanel.Controls.Add(this.label2);
            this.m_ratingPanel.Controls.Add(this.m_tv);
            this.m_ratingPanel.Controls.Add(this.m_movies);
            this.m_ratingPanel.Name = "m_ratingPanel";
            this.m_ratingPanel.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_apps
            // 
            this.m_apps.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_apps.FormattingEnabled = true;
            resources.ApplyResources(this.m_apps, "m_apps");
            this.m_apps.Name = "m_apps";
            this.m_apps.SelectedIndexChanged += new System.EventHandler(this.Value_Changed);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_tv
            // 
            this.m_tv.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_tv.FormattingEnabled = true;
            resources.ApplyResources(this.m_tv, "m_tv");
            this.m_tv.Name = "m_tv";
            this.m_tv.SelectedIndexChanged += new System.EventHandler(this.Value_Changed);
            // 
            // m_movies
            // 
            this.m_movies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_movies.FormattingEnabled = true;
            resources.ApplyResources(this.m_movies, "m_movies");
            this.m_movies.Name = "m_movies";
            this.m_movies.SelectedIndexChanged += new System.EventHandler(this.Value_Changed);
            // 
            // m_regionPanel
            // 
            resources.ApplyResources(this.m_regionPanel, "m_regionPanel");
            this.m_regionPanel.Controls.Add(this.label1);
            this.m_regionPanel.Controls.Add(this.m_region);
            this.m_regionPanel.Name = "m_regionPanel";
            this.m_regionPanel.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_region
            // 
            this.m_region.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_region.FormattingEnabled = true;
            resources.ApplyResources(this.m_region, "m_region");
            this.m_region.Name = "m_region";
            this.m_region.SelectedIndexChanged += new System.EventHandler(this.Region_SelectedIndexChanged);
            // 
            // PluginRatingPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_ratingPanel);
            this.Controls.Add(this.m_regionPanel);
            this.Name = "PluginRatingPanel";
            this.m_ratingPanel.ResumeLayout(false);
            this.m_ratingPanel.PerformLayout();
            this.m_regionPanel.ResumeLayout(false);
            this.m_regionPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox m_ratingPanel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox m_apps;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox m_tv;
        private System.Windows.Forms.ComboBox m_movies;
        private System.Windows.Forms.GroupBox m_regionPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_region;
    }
}
