/*
 * Runs a Windows Forms setup wizard whose page chain is built from a setup model. When the model
 * is assigned, a nested generator gathers each module's pages, orders them by rank, merges runs of
 * untyped progress pages into one, and places them between a welcome page and a finish page. The
 * pages are then linked in list order, and the callbacks the pages supply are kept in a dictionary
 * keyed by page. Each Next step shows the progress pages ahead and lets the current page's
 * callback cancel the step. Closing asks for confirmation unless the wizard finished, and then the
 * model's validation decides.
 */
namespace Zalmevik.Cloud.Mobile.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.Cloud.Mobile.View.SetupWizardPage;
    using Zalmevik.Cloud.Mobile.Properties;

    /// <summary>
    /// Implements primary setup wizard in a standard way, modules can provide custom
    /// pages via the module interface (<see cref="ISetupWizardModule">ISetupWizardModule</see>).
    /// </summary>
    class SetupWizard : Zalmevik.Garratia.Windows.Wizard.Wizard, ISetupWizardView
    {
        IList<WizardPage> m_pages = null;
        ISetupWizardModel m_model = null;
        /// <summary>
        /// Callbacks from page configs that implement IWizardPageEvent. On Next, the callback is
        /// called with the page's Model, and a false result cancels the step.
        /// </summary>
        Dictionary<PageBase, Func<object, bool>> m_postEvents = null;
        private IContainer components = null;

        public SetupWizard()
        {
            this.InitializeComponent();

            Next += this.SetupWizard_Next;
            this.FormClosing += this.SetupWizard_FormClosing;
        }

        ISetupWizardModel ISetupWizardView.Model
        {
            get
            {
                return m_model;
            }

            set 
            {
                this.m_model = value;
                // Pages are built only for the first non-null model. Later assignments return
                // early in InitializePagesFromModel and keep the existing pages.
                this.InitializePagesFromModel();
            }
        }

        void ISetupWizardView.Run()
        {
            // When the model reports that setup is not required, no dialog is shown at all.
            if (!m_model.Required)
            {
                return;
            }

            try
            {
                this.ShowWizardDialog();
            }
            catch (Exception e)
            {
                // Any exception from the dialog is reported to the user as an error message and is
                // not rethrown.
                Zalmevik.Garratia.Windows.MessageBox.ShowError(e.Message);
            }
        }

        public void GoNextPage()
        {
            StepNext();
        }

        private void InitializePagesFromModel()
        {
            if (m_pages != null || m_model == null)
            {
                return;
            }

            var generator = new PagesGenerator(m_model);
            m_pages = generator.Pages;
            m_postEvents = generator.PostEvents;
            // Aggregate is used as a pairwise walk: each page's NextPage becomes the page after
            // it. If a PageBase disallows going back, the following page's PreviousPage is
            // cleared. The list always holds at least the welcome and finish pages, so there is
            // always a pair to visit.
            m_pages.Aggregate((p1, p2) =>
            {
                p1.NextPage = p2;
                var page = p1 as PageBase;
                if (page != null)
                {
                    if(!page.AllowBack)
                    {
                        p2.PreviousPage = null;  
                    }
                }
                return p2;
            });
            FirstWizardPage = m_pages.FirstOrDefault();
            CurrentWizardPage = FirstWizardPage;
        }

        /// <summary>
        ///   Shows the progress pages after the current page and marks whether the next page is the last one. Fires events from pages.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">WizardEventArg</param>
        private void SetupWizard_Next(object sender, WizardEventArgs args)
        {
            var currentPage = this.CurrentWizardPage;
            // These are the pages that come after the current one in list order. They are
            // re-evaluated each time the enumeration is consumed.
            var pages = this.m_pages.SkipWhile(p => p != currentPage)
                                    .Skip(1);
            // The seed is true, and the lambda returns the value it assigns. So every progress
            // page ahead of the current one is made visible.
            pages.OfType<ProgressPage>().Aggregate(true, (visible, page) => page.Visible = visible);
            // The next visible page is chosen after the progress pages are made visible, so a
            // progress page right after the current one counts as the next page.
            var next = pages.Where(p => p.Visible).FirstOrDefault();
            if (next != null)
            {
                // The flag is true when the next visible page has no NextPage, that is, when it is
                // the finish page at the end of the chain.
                this.HasWizardActionDone = next.NextPage == null;
            }

            var pageBase = currentPage as PageBase;
            if ( pageBase != null && 
                m_postEvents.ContainsKey(pageBase) &&
                !m_postEvents[pageBase].Invoke(pageBase.Model))
            {
                args.Cancel = true;
            }
        }

        private void SetupWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Example: a user clicks the window's close button on a middle page. CloseReason is
            // UserClosing, so the reason is Aborted and the user is asked to confirm. A
            // DialogResult of OK, or being on the FinishPage, gives Finished; anything else gives
            // Error.
            bool isFormClosing = this.DialogResult == DialogResult.Cancel || e.CloseReason == CloseReason.UserClosing;
            var exitReason = this.DialogResult == DialogResult.OK || CurrentWizardPage is FinishPage ? WizardClosingReason.Finished :
                             isFormClosing ? WizardClosingReason.Aborted :
                          /*otherwise*/    WizardClosingReason.Error;

            if (exitReason != WizardClosingReason.Finished &&
                Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resx.GetString(() => Properties.Resources.WIZARD_EXIT_CONFIGURATION_CONFIRM)) == DialogResult.No)
            {
                // Answering No keeps the form open, and the model's validation is skipped.
                e.Cancel = true;
                return;
            }
            // The model can still veto closing for any reason, including Finished.
            e.Cancel = !m_model.ValidateFormClosing(exitReason);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies the resource-driven layout and help settings to the header controls and the form
        /// while layout is suspended.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SetupWizard));
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "SetupWizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "SetupWizard";
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds the ordered page list and the callback map once, in its constructor.
        /// </summary>
        class PagesGenerator
        {
            private readonly ISetupWizardModel m_model;

            private readonly Dictionary<PageBase, Func<object, bool>> m_postEvents;
            public Dictionary<PageBase, Func<object, bool>> PostEvents
            {
                get { return m_postEvents; }
            }

            private readonly List<WizardPage> m_pages;
            public List<WizardPage> Pages
            {
                get { return this.m_pages; }
            }

            public PagesGenerator(ISetupWizardModel model)
            {
                this.m_model = model;
                m_pages = new List<WizardPage>();
                m_postEvents = new Dictionary<PageBase, Func<object, bool>>();

                var welcomePage = UI.CreateWizardPage<WelcomePage>();
                var finishPage = UI.CreateWizardPage<FinishPage>();

                // Only the finish page receives the wizard model here. The welcome page gets none.
                finishPage.Model = m_model;
                m_pages.Add(welcomePage);
                m_pages.AddRange(this.GetModulePages());
                m_pages.Add(finishPage);
            }

            private WizardPage CreatePage(IWizardPage config)
            {
                var isProgressPage = config is IWizardProgressPage;
                // A config without a PageType becomes a ProgressPage only if it is a progress
                // config. Otherwise it yields null and is dropped by the filter in GetModulePages.
                var type = config.PageType ?? ( isProgressPage ? typeof(Zalmevik.Cloud.Mobile.View.SetupWizardPage.ProgressPage) : null );
                var model = config.Model;
                if (type == null)
                {
                    return null;
                }

                var page = UI.CreateWizardPage(type);
                var pageBase = page as PageBase;
                if (pageBase != null)
                {
                    pageBase.Initialize(config);
                    pageBase.Model = model;
                    var pageEvent = config as IWizardPageEvent;
                    // Only the first callback registered for a page is kept.
                    if (pageEvent != null && pageEvent.PostEvent != null && !m_postEvents.ContainsKey(pageBase))
                    {
                        m_postEvents.Add(pageBase, pageEvent.PostEvent);
                    }
                }

                return page;
            }

            private IEnumerable<WizardPage> GetModulePages()
            {
                if (m_model.Modules == null)
                {
                    return Enumerable.Empty<WizardPage>();
                }

                // Modules returning null page lists and null page entries are skipped. A progress
                // page gets 0.1 added to its rank, so at equal rank it sorts after ordinary pages.
                // For example, an ordinary page at rank 2 sorts as 2 and a progress page at rank 2
                // sorts as 2.1. OrderBy is stable, so ties keep module order.
                IEnumerable<IWizardPage> configurePages = m_model.Modules
                    .SelectMany(module =>
                    {
                        var pages = module.GetPages();
                        return pages ?? Enumerable.Empty<IWizardPage>();
                    }, (module, page) => new { module, page })
                    .Where(a => a.page != null)
                    .OrderBy(a => a.page.Rank + (a.page is IWizardProgressPage ? 0.1 : 0))
                    .Select(a => a.page);

                List<IWizardPage> pagesToCreate = new List<IWizardPage>();
                List<IWizardProgressPage> progressPages = null;

                foreach (var page in configurePages)
                {
                    // Aggregate consecutive progress pages to one
                    var progressPage = page as IWizardProgressPage;
                    // Only progress pages with no PageType of their own are merged. Any other page
                    // ends the current run. Example: progress A, progress B, ordinary C, progress
                    // D becomes [merged(A,B), C, merged(D)].
                    if (progressPage != null && progressPage.PageType == null)
                    {
                        progressPages = progressPages ?? new List<IWizardProgressPage>();
                        progressPages.Add(progressPage);
                    }
                    else
                    {
                        if (progressPages != null)
                        {
                            pagesToCreate.Add(AggregatedWizardProgressPage.Create(progressPages));
                        }
                        progressPages = null;
                        pagesToCreate.Add(page);
                    }
                }
                // Flushes a run of progress pages that reaches the end of the list.
                if( progressPages != null )
                {
                    pagesToCreate.Add(AggregatedWizardProgressPage.Create(progressPages));
                }

                // The result is lazy, so CreatePage runs when the constructor's AddRange
                // enumerates it. Configs that produce no page are removed here.
                return pagesToCreate.Select(CreatePage).Where(page => page != null);
            }

        }

    }
}
