/*
 * Hosts a linear wizard of five pages: before-begin, roles and features, confirm, progress and
 * result. All five share one WindowsFeatureManagerModel created in InitializePages. Moving Next
 * off the first page tells three later pages to update their texts for the chosen action. Finish
 * and Cancel both close the form, and unhandled exceptions in the AppDomain are shown in a dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    internal class WindowsFeatureWizard : Wizard
    {
        private WindowsFeatureManagerModel m_model;
        private BeforeBeginPage m_beforeBeginPage;
        private RolesFeaturesPage m_rolesFeaturesPage;
        private ConfirmPage m_confirmPage;
        private ProgressPage m_progressPage;
        private ResultPage m_resultPage;
        private IContainer components = null;

        public WindowsFeatureWizard()
        {
            InitializeComponent();
            // Subscribes before the pages are built, so exceptions raised later anywhere in the
            // AppDomain reach the dialog.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            InitializePages();
            // The resource icon is disposed after a 48x48 image has been copied from it into the
            // header bitmap.
            using (var icon = Resources.app)
            {
                m_headerIcon.Image = new Icon(icon, 48, 48).ToBitmap();
            }
        }

        public bool DisableCancel
        {
            // Write-only; maps directly onto the base wizard's HasWizardActionDone flag.
            set { HasWizardActionDone = value; }
        }

        public bool VisibleXButton
        {
            set
            {
                // Setting ControlBox to false hides the title bar buttons, including the close
                // button.
                ControlBox = value;
            }
        }

        private void InitializePages()
        {
            m_model = new WindowsFeatureManagerModel();

            m_beforeBeginPage = new BeforeBeginPage(m_model);
            m_rolesFeaturesPage = new RolesFeaturesPage(m_model);
            m_confirmPage = new ConfirmPage(m_model);
            m_progressPage = new ProgressPage(m_model);
            m_resultPage = new ResultPage(m_model);

            // Only NextPage links are set here; the base wizard handles going back.
            FirstWizardPage = m_beforeBeginPage;
            m_beforeBeginPage.NextPage = m_rolesFeaturesPage;
            m_rolesFeaturesPage.NextPage = m_confirmPage;
            m_confirmPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_resultPage;

            Finish += WizardFinish;
            Cancel += WizardCancel;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exception objects that are not of type Exception are ignored.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                MessageBox.ShowGlobalExceptionDialog(this, exception);
            }
        }

        private void WindowsFeatureWizard_Back(object sender, Wizard.WizardEventArgs args)
        {
            Log.Information("Wizard Back clicked");
        }

        private void WindowsFeatureWizard_Next(object sender, Wizard.WizardEventArgs args)
        {
            Log.Information("Wizard Next clicked");
            // The refresh is skipped when another handler has cancelled the move, so the pages
            // keep their texts until Next really leaves the first page.
            if (CurrentWizardPage == m_beforeBeginPage && !args.Cancel)
            {
                // state transition when begin page -> next page
                m_rolesFeaturesPage.UpdateOnWizardType();
                m_confirmPage.UpdateOnWizardType();
                m_progressPage.UpdateOnWizardType();
            }
        }

        /// <summary>
        /// Exposes the base StepNext so other classes can move the wizard forward.
        /// </summary>
        public void StepNext()
        {
            base.StepNext();
        }

        private void WizardFinish(object sender, Wizard.WizardEventArgs args)
        {
            Log.Information("Wizard Finish clicked");
            Close();
        }

        private void WizardCancel(object sender, Wizard.WizardEventArgs args)
        {
            Log.Information("Wizard Cancel clicked");
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // WindowsFeatureWizard
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(590, 428);
            this.Name = "WindowsFeatureWizard";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Text = "Zalmevik Windows Feature Manager";
            this.Title = "Zalmevik Windows Feature Manager";
            this.Next += new Wizard.WizardEventHandler(this.WindowsFeatureWizard_Next);
            this.Back += new Wizard.WizardEventHandler(this.WindowsFeatureWizard_Back);
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
