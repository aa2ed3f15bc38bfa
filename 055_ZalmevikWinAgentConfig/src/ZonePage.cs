using Cfw = Zalmevik.Garratia;
namespace Zalmevik.WinAgent.Config
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    using Zalmevik.Garratia.Windows.Wizard;

    /// <summary>
    /// Wizard page that picks the hierarchical zone to join, or skips joining. When no zone is
    /// found, or the model reports a zone error, the page advances on its own.
    /// </summary>
    public class ZonePage : WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZonePage"/> class.
        /// </summary>
        ZonePage()
        {
            // The designer checks the box before it attaches the CheckedChanged handler, so no
            // event fires during initialization.
            InitializeComponent();
            // The box is already checked, so this raises no CheckedChanged. That matters because
            // m_model is still null in this constructor.
            m_joinZoneEnabled.Checked = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZonePage"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        internal ZonePage(ConfigModel model) : this()
        {
            m_model = model;
            // The loader is bound to the list view here, but zones are only loaded later, in
            // OnLoad.
            m_zoneLoader = new ZoneLoader(m_zoneList);

            m_bindingSource.DataSource = m_model;

            // Only IsZonePageValid changes are acted on, in ModelPropertyChanged.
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
                // The model owns validity and raises IsZonePageValid when it changes.
                return m_model.IsZonePageValid;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.UserControl.Load"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // IsNoZoneFound and HasZoneError are only meaningful after this call.
            m_model.InitZonePage(m_zoneLoader);

            // Unchecking fires CheckedChanged, which sets IsSkipJoinZone to true. The skip is
            // therefore recorded before the page hides itself and steps on.
            if (m_model.IsNoZoneFound)
            {
                m_joinZoneEnabled.Checked = false;
                Visible = false;
                ((Zalmevik.WinAgent.Config.Wizard)Wizard).StepNext();
            }
            else if (m_model.HasZoneError)
            {
                ((Zalmevik.WinAgent.Config.Wizard)Wizard).StepNext();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Zalmevik.Cfw.Windows.Wizard.WizardPage.Next"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Zalmevik.Cfw.Windows.Wizard.Wizard.WizardEventArgs"/> instance containing the event data.</param>
        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            // If no zone is found, then this page will not be shown, so no need to validate it.
            if (!m_model.IsNoZoneFound && !m_model.IsSkipJoinZone)
            {
                // With a zone error the page is not validated, so it never blocks Next.
                if (!m_model.HasZoneError && !m_model.ValidateZonePage())
                {
                    // Cancelling keeps the user on this page until a valid zone is chosen.
                    e.Cancel = true;
                }
            }
            base.OnNext(sender, e);
        }

        /// <summary>
        /// Updates the visibility of the page.
        /// </summary>
        public void UpdateVisible()
        {
            // The page is shown only when IsDirectAuthorizeInstalled is true and there is no zone
            // error.
            Visible = m_model.IsDirectAuthorizeInstalled && !m_model.HasZoneError;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the m_model control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is matched case-insensitively. Other model changes are ignored
            // here.
            if (String.Equals(e.PropertyName, "IsZonePageValid", StringComparison.OrdinalIgnoreCase))
            {
                this.StateChangedHandler(sender, e);
            }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the m_joinZoneEnabled control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_joinZoneEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // The description, label and list are enabled only while joining is chosen.
            m_descLabel.Enabled = m_zoneLabel.Enabled = m_zoneList.Enabled = m_joinZoneEnabled.Checked;
            // The model stores the inverse of the box, and OnNext skips validation when it is set.
            m_model.IsSkipJoinZone = !m_joinZoneEnabled.Checked;
        }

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZonePage));
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_descLabel = new System.Windows.Forms.Label();
            this.m_zoneLabel = new System.Windows.Forms.Label();
            this.m_zoneList = new System.Windows.Forms.ListView();
            this.m_nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_inFolderColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_typeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_joinZoneEnabled = new System.Windows.Forms.CheckBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_mainLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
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
            this.m_mainPanel.Controls.Add(this.m_mainLayout);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_mainLayout
            // 
            resources.ApplyResources(this.m_mainLayout, "m_mainLayout");
            this.m_mainLayout.Controls.Add(this.m_descLabel, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_zoneLabel, 0, 2);
            this.m_mainLayout.Controls.Add(this.m_zoneList, 0, 3);
            this.m_mainLayout.Controls.Add(this.m_joinZoneEnabled, 0, 0);
            this.m_mainLayout.Name = "m_mainLayout";
            // 
            // m_descLabel
            // 
            resources.ApplyResources(this.m_descLabel, "m_descLabel");
            this.m_descLabel.Name = "m_descLabel";
            // 
            // m_zoneLabel
            // 
            resources.ApplyResources(this.m_zoneLabel, "m_zoneLabel");
            this.m_zoneLabel.Name = "m_zoneLabel";
            // 
            // m_zoneList
            // 
            this.m_zoneList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_nameColumnHeader,
            this.m_inFolderColumnHeader,
            this.m_typeColumnHeader});
            resources.ApplyResources(this.m_zoneList, "m_zoneList");
            this.m_zoneList.FullRowSelect = true;
            this.m_zoneList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_zoneList.HideSelection = false;
            this.m_zoneList.MultiSelect = false;
            this.m_zoneList.Name = "m_zoneList";
            this.m_zoneList.SmallImageList = this.m_imageList;
            this.m_zoneList.UseCompatibleStateImageBehavior = false;
            this.m_zoneList.View = System.Windows.Forms.View.Details;
            // 
            // m_nameColumnHeader
            // 
            resources.ApplyResources(this.m_nameColumnHeader, "m_nameColumnHeader");
            // 
            // m_inFolderColumnHeader
            // 
            resources.ApplyResources(this.m_inFolderColumnHeader, "m_inFolderColumnHeader");
            // 
            // m_typeColumnHeader
            // 
            resources.ApplyResources(this.m_typeColumnHeader, "m_typeColumnHeader");
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "zone.ico");
            // 
            // m_joinZoneEnabled
            // 
            resources.ApplyResources(this.m_joinZoneEnabled, "m_joinZoneEnabled");
            this.m_joinZoneEnabled.Checked = true;
            this.m_joinZoneEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_joinZoneEnabled.Name = "m_joinZoneEnabled";
            this.m_joinZoneEnabled.UseVisualStyleBackColor = true;
            this.m_joinZoneEnabled.CheckedChanged += new System.EventHandler(this.m_joinZoneEnabled_CheckedChanged);
            // 
            // ZonePage
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Specify a hierarchical zone for this computer.";
            this.Name = "ZonePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Join to Zone";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The configuration model.
        /// </summary>
        private readonly ConfigModel m_model;

        /// <summary>
        /// Loads the zones into the zone list.
        /// </summary>
        private readonly ZoneLoader m_zoneLoader;

        /// <summary>
        /// 
        /// </summary>
        private TableLayoutPanel m_mainLayout;

        /// <summary>
        /// 
        /// </summary>
        private Label m_descLabel;

        /// <summary>
        /// 
        /// </summary>
        private Label m_zoneLabel;

        /// <summary>
        /// 
        /// </summary>
        private BindingSource m_bindingSource;

        /// <summary>
        /// 
        /// </summary>
        private ListView m_zoneList;

        /// <summary>
        /// 
        /// </summary>
        private ColumnHeader m_nameColumnHeader;

        /// <summary>
        /// 
        /// </summary>
        private ColumnHeader m_inFolderColumnHeader;

        /// <summary>
        /// 
        /// </summary>
        private ColumnHeader m_typeColumnHeader;

        /// <summary>
        /// 
        /// </summary>
        private ImageList m_imageList;

        /// <summary>
        /// 
        /// </summary>
        private CheckBox m_joinZoneEnabled;

        /// <summary>
        /// 
        /// </summary>
        private IContainer components = null;
	}
}
