namespace Zalmevik.Cloud.Mobile
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Wizard forms closing reasons
    /// </summary>
	public enum WizardClosingReason
    {
        /// <summary>
        /// Unknown reason
        /// </summary>
        Unknown,
        /// <summary>
        /// User select Finish
        /// </summary>
        Finished,
        /// <summary>
        /// User select Cancel
        /// </summary>
        Cancelled,
    }

    /// <summary>
    /// Setup Wizard view (for class view, or mock)
    /// </summary>
    public interface ISetupWizardView : System.IDisposable
    {
        /// <summary>
        /// Data and logic behind setup wizard page
        /// </summary>
        ISetupWizardModel Model { get; set; }

        /// <summary>
        /// Run the UI. Return until user close the UI. The UI process shall start a thread to do background work.
        /// </summary>
        void Run();
    }

    /// <summary>
    /// Setup Wizard
    /// </summary>
	public interface ISetupWizardModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Whether any wizard page is required to show.
        /// </summary>
        bool Required { get; }

        /// <summary>
        /// flag when SetupWizard has been executed and succeeded with change(s).
        /// </summary>
        bool Success { get; }

        /// <summary>
        /// Setup modules
        /// </summary>
        IList<ISetupWizardModule> Modules { get; }

        /// <summary>
        /// Workflow action when whole wizard is initializing.
        /// Make sure view has been established before calling this method.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Ask model if wizard can close. Has caller to check and show external UI to reject the closing action
        /// </summary>
        /// <param name="reason">Why wizard closing</param>
        /// <returns>True for yes, false for no.</returns>
        bool ValidateFormClosing(WizardClosingReason reason);

        /// <summary>
        /// Failure status of the wizard workflow
        /// </summary>
        WizardFailureEventArgs FailureMessage { get; }
    }

    /// <summary>
    /// Setup Wizard module, which provides pages to the wizard
    /// </summary>
    public interface ISetupWizardModule
    {
        /// <summary>
        /// Raised when the module workflow succeeded
        /// </summary>
        event EventHandler Succeed;

        /// <summary>
        /// Raised when the module workflow failed
        /// </summary>
        event EventHandler<WizardFailureEventArgs> Failed;

        /// <summary>
        /// Get the wizard pages of this module
        /// </summary>
        /// <returns>List of wizard pages</returns>
        IList<IWizardPage> GetPages();
    }

    /// <summary>
    /// Setup Wizard Page
    /// </summary>
    public interface IWizardPage
    {
        /// <summary>
        /// Option for ranking. Lower value indicate higher priority to show
        /// </summary>
        int Rank { get; }

        /// <summary>
        /// Type to indicate wizard Page user interface
        /// </summary>
        Type PageType { get; }

        /// <summary>
        /// Model data to drive the page
        /// </summary>
        INotifyPropertyChanged Model { get; }
    }

    /// <summary>
    /// Wizard Pages, which has run-task to execute
    /// </summary>
    public interface IWizardProgressPage : IWizardPage
    {
        /// <summary>
        /// Progress page title
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Progress page description
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Total progress a task can initial
        /// </summary>
        int TotalProgressIterations { get; }

        /// <summary>
        /// Whether this page allows user to goto previous page.
        /// </summary>
        bool AllowBack { get; }

        /// <summary>
        /// For each page, we pop up its task to work
        /// </summary>
        /// <param name="context">work context to work with opening page</param>
        void Execute(ISetupWizardWorkerContext context);
    }

    /// <summary>
    /// Wizard pages, which would post events.
    /// </summary>
    public interface IWizardPageEvent
    {
        /// <summary>
        /// Post an event, which would be consumed by Wizard page.
        /// </summary>
        Func<object, bool> PostEvent { get; }
    }

    /// <summary>
    /// Execution status during daemon execution
    /// </summary>
	public interface ISetupWizardWorkerContext
    {
        /// <summary>
        /// Throws if cancel operation was requested
        /// </summary>
        void ThrowIfCancel();

        /// <summary>
        /// Method to send progress status to model
        /// </summary>
        /// <param name="progress">Progress object</param>
        void ReportProgress(ProgressObject progress);
    }
}
