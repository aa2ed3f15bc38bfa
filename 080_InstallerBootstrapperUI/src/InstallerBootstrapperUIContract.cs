using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Forms;

namespace InstallerBootstrapperUI
{
    /// <summary>
    /// Used for localization of strings
    /// </summary>
    public interface IUiString
    {
        /// <summary>
        /// String localization
        /// </summary>
        /// <param name="key">String key in bootstrapper xml</param>
        /// <returns>Localized string value</returns>
        string GetString(string key);
        /// <summary>
        /// Takes text rather than a key. The kind of formatting is left to the implementation.
        /// </summary>
        string FormatString(string str);
    }

    /// <summary>
    /// Controller for the bootstrapper UI
    /// </summary>
    public interface IBootstrapperApplication
    {
        /// <summary>
        /// What install mode the application is capable of.
        /// </summary>
        PackageInstallMode PackageInstallMode { get; }

        /// <summary>
        /// Display to the user the operation the bootstrap was launched to perform.
        /// </summary>
        Command Command { get; }

        /// <summary>
        /// Determines the planned action that Burn will take to reach the desired state.
        /// </summary>
        LaunchAction PlannedAction { get; }

        /// <summary>
        /// Start asynchronous call to BootstrapperApplication.Detect().
        /// </summary>
        void Detect();
        /// <summary>
        /// Asynchronous-pattern form of Detect(). Each result from BeginDetect must be passed once
        /// to EndDetect. Detection has to finish before planning.
        /// </summary>
        IAsyncResult BeginDetect();
        /// <summary>
        /// Called with the IAsyncResult returned by BeginDetect, to complete that call.
        /// </summary>
        void EndDetect(IAsyncResult asyncResult);

        /// <summary>
        /// Allows to get and set the install path for the setup chain
        /// </summary>
        string InstallDirectory { get; set; }

        /// <summary>
        /// Define the selected features to install
        /// </summary>
        List<string> SelectedFeatures { get; set; }

        /// <summary>
        /// Define list of features installed when running in upgrade mode.
        /// </summary>
        HashSet<string> InstalledFeatures { get; set; }

        /// <summary>
        /// Start asynchronous call to BootstrapperApplication.Plan().
        /// </summary>
        /// <param name="action"></param>
        void Plan(LaunchAction action);
        /// <summary>
        /// Takes the same LaunchAction as Plan(). By Burn's order, planning follows a completed
        /// Detect and must finish before Apply.
        /// </summary>
        IAsyncResult BeginPlan(LaunchAction action);
        /// <summary>
        /// Called with the IAsyncResult returned by BeginPlan, to complete that call.
        /// </summary>
        void EndPlan(IAsyncResult asyncResult);

        /// <summary>
        /// Start asynchronous call to BootstrapperApplication.Apply().
        /// </summary>
        void Apply();
        /// <summary>
        /// Asynchronous-pattern form of Apply(). It acts on the most recent completed plan.
        /// </summary>
        IAsyncResult BeginApply();
        /// <summary>
        /// Called with the IAsyncResult returned by BeginApply, to complete that call.
        /// </summary>
        void EndApply(IAsyncResult asyncResult);

        /// <summary>
        /// Determines if the setup has been launched with elevated UAC rights
        /// </summary>
        bool Elevated { get; }

        /// <summary>
        /// Determines whether to give the user an option to change the installation
        /// </summary>
        bool EnableChangeOption { get; }

        /// <summary>
        /// Progress messages reported by BootstrapperApplication.
        /// </summary>
        event EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// Raised when BootstrapperApplication starts a phase that can block associated with DetectRelatedPackageAction, PlanPackageAction, ApplyPackageAction, or ApplyCacheAction action.
        /// </summary>
        event EventHandler<ProgressMessageEventArgs> ActionStarted;

        /// <summary>
        /// Raised when BootstrapperApplication.Detect() completes.
        /// </summary>
        event EventHandler<DetectCompleteEventArgs> DetectComplete;

        /// <summary>
        /// Raised when BootstrapperApplication.Plan() completes.
        /// </summary>
        event EventHandler<PlanCompleteEventArgs> PlanComplete;

        /// <summary>
        /// Raised when BootstrapperApplication.Apply() completes.
        /// </summary>
        event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
    }

    /// <summary>
    /// <see cref="IBootstrapperApplication.PackageInstallMode"/>
    /// </summary>
    public enum PackageInstallMode
    {
        /// <summary>
        /// Mode is undetermined
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Installation mode
        /// </summary>
        Install = 1,

        /// <summary>
        /// Maintenance mode
        /// </summary>
        Maintenance = 2,

        /// <summary>
        /// Upgrade mode
        /// </summary>
        Update = 3
    }
}
