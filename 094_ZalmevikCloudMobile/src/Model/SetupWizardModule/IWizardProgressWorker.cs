namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{
    /// <summary>
    /// Worker interface to execute from SetupWizard background thread,
    /// to show progress bar on a page.
    /// </summary>
    internal interface IWizardProgressWorker
    {
        /// <summary>
        /// Total progress iteration to show progress bar
        /// </summary>
        int TotalIterations { get; }

        /// <summary>
        /// worker operation from background thread
        /// </summary>
        /// <param name="context">interface to execute on setup wizard background thread</param>
        /// <param name="data">when progress page has a reference model, it would be passed into this parameter</param>
        void Run(Cloud.Mobile.ISetupWizardWorkerContext context, object data);
    }
}
