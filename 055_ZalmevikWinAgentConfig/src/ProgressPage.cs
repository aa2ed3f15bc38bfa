using Cfw = Zalmevik.Garratia;
namespace Zalmevik.WinAgent.Config
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    
    using Zalmevik.Garratia.Windows.Wizard;

    /// <summary>
    /// Wizard page that shows progress while the model applies the configuration. It starts the
    /// work when loaded, stops it when the page goes inactive, and steps to the next page once the
    /// model reports completion.
    /// </summary>
    public class ProgressPage : WizardProgressPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressPage"/> class.
        /// </summary>
        private ProgressPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressPage"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        internal ProgressPage(ConfigModel model) : this()
        {
            m_model = model;

            // The range is copied once, at construction. Later changes to the model's minimum or
            // maximum are not picked up.
            ProgressMinimum = m_model.ProgressMinimum;
            ProgressMaximum = m_model.ProgressMaximum;

            m_model.PropertyChanged += ModelPropertyChanged;
        }
        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public override bool IsValid
        {
            get
            {
                // Next is allowed only after the model reports completion.
                return m_model.HasCompleted; 
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the m_model control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each status or value change is copied from the model onto the page. Names are
            // compared case-insensitively.
            if (String.Equals(e.PropertyName, "ProgressStatus", StringComparison.OrdinalIgnoreCase))
            {
                ProgressStatus = m_model.ProgressStatus;
            }
            else if (String.Equals(e.PropertyName, "ProgressValue", StringComparison.OrdinalIgnoreCase))
            {
                ProgressValue = m_model.ProgressValue;
            }
            else if (String.Equals(e.PropertyName, "HasCompleted", StringComparison.OrdinalIgnoreCase))
            {
                // OnChange runs on every HasCompleted change, true or false. Only a true value
                // advances the wizard.
                OnChange(sender, e);
                if (m_model.HasCompleted)
                {
                    // The cast requires the page to be hosted in Zalmevik.WinAgent.Config.Wizard;
                    // any other host throws InvalidCastException.
                    Zalmevik.WinAgent.Config.Wizard x = (Zalmevik.WinAgent.Config.Wizard)Wizard;
                    x.StepNext();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.UserControl.Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            //  No backing up is allowed once we start to apply all
            // changes.
            PreviousPage = null;

            // Start runs on load, after going back has been disabled. It pairs with Stop in
            // OnPageInactive.
            m_model.Start();
        }

        /// <summary>
        /// Called when [page inactive].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Zalmevik.Cfw.Windows.Wizard.Wizard.WizardEventArgs"/> instance containing the event data.</param>
        protected override void OnPageInactive(object sender, Wizard.WizardEventArgs e)
        {
            // The model is stopped before the base class handles the page leaving.
            m_model.Stop();
            base.OnPageInactive(sender, e);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressPage));
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_progressBar
            // 
            this.m_helpProvider.SetShowHelp(this.m_progressBar, ((bool)(resources.GetObject("m_progressBar.ShowHelp"))));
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
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // ProgressPage
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Please wait while the configuration is being updated...";
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "ProgressPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Updating Configuration";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The configuration model.
        /// </summary>
        private readonly ConfigModel m_model;

        /// <summary>
        /// 
        /// </summary>
	    private IContainer components = null;
    }
}
