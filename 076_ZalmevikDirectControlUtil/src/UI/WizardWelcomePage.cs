/*
 * Builds the welcome page of a wizard: a banner picture beside a title and description in the main
 * panel. Title and Description here hide the base properties of the same names and are write-only.
 * They set the body labels, while a reference typed as WizardPage still reaches the header labels.
 */
using Branding = Zalmevik.Garratia.Windows.Branding;
using System.Drawing;
using System.Windows.Forms;
namespace Zalmevik.DirectControl.Util.UI
{
    public class WizardWelcomePage : WizardPage
    {
        public WizardWelcomePage()
        {
            InitializeComponent();
            // This is set after InitializeComponent, which is where the picture box is created.
            pictureBox1.BackgroundImage = Branding.Resources.WizardWelcomePageBannerBitmap;
        }

        public WizardWelcomePage(string title, string description)
            : this()
        {
            // Chains to the default constructor first so that both labels exist.
            m_title.Text = title;
            m_description.Text = description;
        }

        // Welcome page info formatting
        private System.Windows.Forms.Label m_title;
        private System.Windows.Forms.Label m_description;
        private System.Windows.Forms.Label label1;
        protected System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Disposes this class's own container, then lets the base dispose its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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
        public void SetHelpProvider(string keyword)
        {
            this.m_helpProvider.SetHelpKeyword(this, keyword);
        }
        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardWelcomePage));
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
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            resources.ApplyResources(this.panel3, "panel3");
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_description);
            this.m_mainPanel.Controls.Add(this.m_title);
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_title
            // 
            resources.ApplyResources(this.m_title, "m_title");
            this.m_title.Name = "m_title";
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Name = "panel1";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // WizardWelcomePage
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "WizardWelcomePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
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
        #endregion

    }
}
