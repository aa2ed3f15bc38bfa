/*
 * Two wizard page types that each create their TWorker when constructed and run it from Execute
 * with the page's Model as its data. The first has no view type and a settable AllowBack. The
 * second takes its view type from TPage and always allows going back. In both, the progress total
 * comes from the worker, Title and Description are null, and Rank defaults to 1500.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{
    internal class WizardProgressPage<TWorker> : IWizardProgressPage, IWizardPage where TWorker : IWizardProgressWorker
    {

        private readonly IWizardProgressWorker m_worker;

        public WizardProgressPage()
        {
            AllowBack = true;
            Rank = 1500;
            // Activator.CreateInstance needs a public parameterless constructor on TWorker;
            // without one, constructing the page throws.
            m_worker =  Activator.CreateInstance<TWorker>();
        }

        public bool AllowBack { get; set; }
        public int Rank { get; set; }
        public INotifyPropertyChanged Model { get; set; }

        #region IWizardProgressPage Implementation
        string IWizardProgressPage.Title { get { return null;} }
        string IWizardProgressPage.Description { get { return null; } }
        int IWizardProgressPage.TotalProgressIterations { get { return m_worker.TotalIterations; } }
        bool IWizardProgressPage.AllowBack { get { return AllowBack; } }

        void IWizardProgressPage.Execute(ISetupWizardWorkerContext context)
        {
            m_worker.Run(context, Model);
        }

        #endregion

        #region IWizardPage Implementation
        int IWizardPage.Rank { get { return Rank; } }
        /// <summary>
        /// Null here, unlike the PageType of WizardPage, because this page has no view type of its
        /// own.
        /// </summary>
        Type IWizardPage.PageType { get { return null; } }
        INotifyPropertyChanged IWizardPage.Model { get { return Model; } }
        #endregion
    }

    /// <summary>
    /// Same worker wiring, but IWizardPage.PageType returns typeof(TPage), and going back is always
    /// allowed.
    /// </summary>
    internal class WizardProgressPage<TWorker, TPage> : IWizardProgressPage, IWizardPage where TWorker : IWizardProgressWorker
    {
        private readonly IWizardProgressWorker m_worker;

        public WizardProgressPage()
        {
            Rank = 1500;
            m_worker = Activator.CreateInstance<TWorker>();
        }

        public int Rank { get; set; }
        public INotifyPropertyChanged Model { get; set; }

        #region IWizardProgressPage Implementation
        string IWizardProgressPage.Title { get { return null; } }
        string IWizardProgressPage.Description { get { return null; } }
        int IWizardProgressPage.TotalProgressIterations { get { return m_worker.TotalIterations; } }
        /// <summary>
        /// Fixed to true; this class has no AllowBack property to change it.
        /// </summary>
        bool IWizardProgressPage.AllowBack { get { return true; } }

        #endregion

        #region IWizardPage Implementation
        int IWizardPage.Rank { get { return Rank; } }
        Type IWizardPage.PageType { get { return typeof(TPage); } }
        INotifyPropertyChanged IWizardPage.Model { get { return Model; } }

        void IWizardProgressPage.Execute(ISetupWizardWorkerContext context)
        {
            m_worker.Run(context, Model);
        }
        #endregion
    }
}
