namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureAgent
{
    partial class ColorDepthPage
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorDepthPage));
            this.m_notes = new System.Windows.Forms.Label();
            this.m_colorDepth = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_description);
            this.m_mainPanel.Controls.Add(this.m_colorDepth);
            this.m_mainPanel.Controls.Add(this.label2);
            this.m_mainPanel.Controls.Add(this.m_notes);
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_notes
            // 
            resources.ApplyResources(this.m_notes, "m_notes");
            this.m_notes.Name = "m_notes";
            // 
            // m_colorDepth
            // 
            resources.ApplyResources(this.m_colorDepth, "m_colorDepth");
            this.m_colorDepth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_colorDepth.FormattingEnabled = true;
            this.m_colorDepth.Name = "m_colorDepth";
            this.m_colorDepth.SelectedIndexChanged += new System.EventHandler(this.m_colorDepth_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            this.m_helpProvider.SetShowHelp(this.m_description, ((bool)(resources.GetObject("m_description.ShowHelp"))));
            // 
            // ColorDepthPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(this, "$this");
            this.Description = "Select the maximum recorded color quality.";
            this.Name = "ColorDepthPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Color Quality";
            this.Load += new System.EventHandler(this.ColorDepthPage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_notes;
        private System.Windows.Forms.ComboBox m_colorDepth;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label m_description;
    }
}
