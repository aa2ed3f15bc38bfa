/*
 * Final wizard page that shows a success or failure title and description and, on failure, a
 * warning panel with the error text. The model's Success flag and FailureMessage drive this text
 * through InitializeFromModel and ModelPropertyChanged. Each time the page becomes active,
 * OnPageActive writes the host and tenant values into the description. At run time only, OnLoad
 * loads the warning icon and sizes the message label around it.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using System.Windows.Forms;
using System;
using System.Drawing;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{

    public class FinishPage : LeftBannerPage
    {
        private System.ComponentModel.IContainer components;

        public FinishPage()
        {
            this.InitializeComponent();
        }

        private ISetupWizardModel MyModel
        {
            get
            {
                return Model as ISetupWizardModel;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Zalmevik.Cloud.Mobile.View.SetupWizardPage.FinishPage));
            this.m_warningPanel = new System.Windows.Forms.Panel();
            this.m_warningLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_warningPic = new System.Windows.Forms.PictureBox();
            this.m_warningMessage = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_warningPanel.SuspendLayout();
            this.m_warningLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_warningPic)).BeginInit();
            this.SuspendLayout();
            // 
            // m_title
            // 
            resources.ApplyResources(this.m_title, "m_title");
            resources.ApplyResources(this.m_description, "m_description");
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
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_warningPanel);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            this.m_mainPanel.Controls.SetChildIndex(this.m_title, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.m_description, 0);
            this.m_mainPanel.Controls.SetChildIndex(this.m_warningPanel, 0);
            // 
            // m_warningPanel
            // 
            resources.ApplyResources(this.m_warningPanel, "m_warningPanel");
            this.m_warningPanel.Controls.Add(this.m_warningLayoutPanel);
            this.m_warningPanel.Name = "m_warningPanel";
            // 
            // m_warningLayoutPanel
            // 
            resources.ApplyResources(this.m_warningLayoutPanel, "m_warningLayoutPanel");
            this.m_warningLayoutPanel.Controls.Add(this.m_warningPic, 0, 0);
            this.m_warningLayoutPanel.Controls.Add(this.m_warningMessage, 1, 0);
            this.m_warningLayoutPanel.Name = "m_warningLayoutPanel";
            // 
            // m_warningPic
            // 
            resources.ApplyResources(this.m_warningPic, "m_warningPic");
            this.m_warningPic.Name = "m_warningPic";
            this.m_warningPic.TabStop = false;
            // 
            // m_warningMessage
            // 
            resources.ApplyResources(this.m_warningMessage, "m_warningMessage");
            this.m_warningMessage.Name = "m_warningMessage";
            // 
            // FinishPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "FinishPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_warningPanel.ResumeLayout(false);
            this.m_warningPanel.PerformLayout();
            this.m_warningLayoutPanel.ResumeLayout(false);
            this.m_warningLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_warningPic)).EndInit();
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DesignMode)
            {
                return;
            }

            PreviousPage = null;

            m_warningPic.Image = SystemIcons.Warning.ToBitmap();
            // Caps the label width at 290 minus the icon width, so a 32-pixel icon leaves 258; a
            // height of 0 means no height cap, so long messages wrap. The minimum height keeps the
            // label at least as tall as the icon.
            m_warningMessage.MaximumSize = new System.Drawing.Size(290 - SystemIcons.Warning.Width, 0);
            m_warningMessage.MinimumSize = new System.Drawing.Size(0, SystemIcons.Warning.Height);
        }

        protected override void OnPageActive(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs e)
        {
            base.OnPageActive(sender, e);

            // Removing the handler before adding it keeps exactly one subscription, however often
            // the page becomes active.
            Wizard.Finish -= Wizard_Finish;
            Wizard.Finish += Wizard_Finish;

            // new Uri throws if CoreUrl is not a valid absolute URI.
            var uri = new Uri(Settings.CoreUrl);
            // A non-blank alias gives "@alias"; otherwise the proxy id is used in the form "|id".
            var tenant = string.IsNullOrWhiteSpace(Settings.InitialTenantAlias)
                ? $"|{Settings.ProxyId}"
                : $"@{Settings.InitialTenantAlias}";

            // The current description text serves as the format template, with {0} for the host
            // and {1} for the tenant. After formatting, the placeholders are gone unless
            // UpdateOnState has set the text again.
            m_description.Text = string.Format(m_description.Text, uri.Host, tenant);
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null)
            {
                return;
            }

            UpdateOnState(MyModel.Success);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null)
            {
                return;
            }

            MyModel.HandlePropertyChanged(propertyName, (m) => m.Success, UpdateOnState);

            MyModel.HandlePropertyChanged(propertyName, (m) => m.FailureMessage, UpdateFailureMessage);
        }
        
        /// <summary>
        /// Null clears the text, and a message without details is shown as it is. When details are
        /// present, message and details both fill the WARNING_MESSAGE_WITH_DETAILS template.
        /// </summary>
        private void UpdateFailureMessage(WizardFailureEventArgs failureMessage)
        {
            if (failureMessage == null)
            {
                m_warningMessage.Text = String.Empty;
            }
            else if (string.IsNullOrEmpty(failureMessage.ErrorDetails))
            {
                m_warningMessage.Text = failureMessage.ErrorMessage;
            }
            else
            {
                m_warningMessage.Text = String.Format(Resx.GetString(() => Zalmevik.Cloud.Mobile.Properties.Resources.WARNING_MESSAGE_WITH_DETAILS),
                                                      failureMessage.ErrorMessage, failureMessage.ErrorDetails);
            }
        }

        /// <summary>
        /// On success the description depends on whether the configuration is AD integrated. Any
        /// failure uses a single failure description and shows the warning panel, which success
        /// hides.
        /// </summary>
        private void UpdateOnState(bool success)
        {
            var integ = Configuration.IsADIntegrated;

            m_title.Text = success
                            ? Resx.GetString(() => Zalmevik.Cloud.Mobile.Properties.Resources.WIZARD_FINISH_SUCCESS_TITLE)
                            : Resx.GetString(() => Zalmevik.Cloud.Mobile.Properties.Resources.WIZARD_FINISH_FAILURE_TITLE);

            m_description.Text = success 
                ? (integ ? Resx.GetString(() => Zalmevik.Cloud.Mobile.Properties.Resources.WIZARD_FINISH_SUCCESS_DESCRIPTION) : Resx.GetString(() => Zalmevik.Cloud.Mobile.Properties.Resources.WIZARD_FINISH_NO_AD_SUCCESS_DESCRIPTION))
                : Resx.GetString(() => Zalmevik.Cloud.Mobile.Properties.Resources.WIZARD_FINISH_FAILURE_DESCRIPTION);

            m_warningPanel.Visible = !success;
        }

        private void Wizard_Finish(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs args)
        {
        }

        #region GUI member variables

        private TableLayoutPanel m_warningLayoutPanel;
        private PictureBox m_warningPic;
        private Label m_warningMessage;
        protected Panel m_warningPanel;
        #endregion
    }
}
