namespace Zalmevik.Garratia.Windows.Wizard
{
    public class WizardWelcomePage : WizardPage
    {
        protected System.Windows.Forms.Label m_title;
        protected System.Windows.Forms.Label m_description;
        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public WizardWelcomePage()
        {
            InitializeComponent();

            // use this resource to ensure that it is available        
            pictureBox1.BackgroundImage = Zalmevik.Garratia.Windows.Branding.Resources.WizardWelcomePageBannerBitmap;
        }

        /// <summary>
        /// Construct a welcome page with title and description text.
        /// </summary>
        /// <param name="title">Text of the title of the page.</param>
        /// <param name="description">Text of the description of the page.</param>
        public WizardWelcomePage(string title, string description)
            : this()
        {
            m_title.Text = title;
            m_description.Text = description;
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public string Title
        {
            set
            {
                m_title.Text = value;
            }
        }


        public string Description
        {
            set
            {
                m_description.Text = value;
            }
        }


        public void SetHelpProvider(string filepath, string keyword)
        {
            m_helpProvider.HelpNamespace = filepath;
            m_helpProvider.SetHelpKeyword(this, keyword);
            
        }

        private void InitializeComponent()
        {
            this.m_title = new System.Windows.Forms.Label();
            this.m_description = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            this.panel3.Size = new System.Drawing.Size(490, 0);
            this.panel3.Visible = false;
            // 
            // panel2
            // 
            this.panel2.Location = new System.Drawing.Point(408, 72);
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Size = new System.Drawing.Size(0, 0);
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            this.m_headerPanel.Size = new System.Drawing.Size(0, 0);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_description);
            this.m_mainPanel.Controls.Add(this.m_title);
            this.m_mainPanel.Location = new System.Drawing.Point(152, 8);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            this.m_mainPanel.Size = new System.Drawing.Size(330, 280);
            // 
            // m_title
            // 
            this.m_title.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.m_title.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.m_title.Location = new System.Drawing.Point(16, 16);
            this.m_title.Name = "m_title";
            this.m_title.Size = new System.Drawing.Size(306, 48);
            this.m_title.TabIndex = 6;
            // 
            // m_description
            // 
            this.m_description.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_description.Location = new System.Drawing.Point(16, 72);
            this.m_description.Name = "m_description";
            this.m_description.Size = new System.Drawing.Size(306, 192);
            this.m_description.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, -32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 8;
            this.label1.Text = "label1";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(150, 295);
            this.panel1.TabIndex = 13;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(150, 295);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // WizardWelcomePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.m_helpProvider.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Name = "WizardWelcomePage";
            this.m_helpProvider.SetShowHelp(this, true);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.m_mainPanel, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
