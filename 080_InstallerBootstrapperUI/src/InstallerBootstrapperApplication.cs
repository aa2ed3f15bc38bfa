using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(InstallerBootstrapperUI.InstallerBootstrapperApplication))]

namespace InstallerBootstrapperUI
{
    /// <summary>
    /// The bootstrapper application that Burn loads: it shows the InstallerWizard and hands the wizard's
    /// detect, plan and apply calls on to Burn's engine.
    /// </summary>
    public class InstallerBootstrapperApplication : BootstrapperApplication, IBootstrapperApplication, IUiString
    {
        /// <summary>
        /// Burn variable holding the install path of the setup chain.
        /// </summary>
        private const string INSTALL_FOLDER_VARIABLE = "InstallFolder";
        /// <summary>
        /// Numeric Burn variable a bundle sets to 1 to offer Change in maintenance mode.
        /// </summary>
        private const string ENABLE_CHANGE_VARIABLE = "EnableChangeOption";
        /// <summary>
        /// Burn's built-in variable, 1 when the bundle runs elevated.
        /// </summary>
        private const string ELEVATED_VARIABLE = "WixBundleElevated";

        private readonly ManualResetEvent m_detectComplete = new ManualResetEvent(false);
        private readonly ManualResetEvent m_planComplete = new ManualResetEvent(false);
        private readonly ManualResetEvent m_applyComplete = new ManualResetEvent(false);
        private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();
        private IntPtr m_hwnd;
        private int m_exitCode;

        public InstallerBootstrapperApplication()
        {
            InstalledFeatures = new HashSet<string>();
        }

        public PackageInstallMode PackageInstallMode { get; private set; }

        public LaunchAction PlannedAction { get; private set; }

        public string InstallDirectory
        {
            get { return Engine.StringVariables.Contains(INSTALL_FOLDER_VARIABLE) ? Engine.StringVariables[INSTALL_FOLDER_VARIABLE] : null; }
            set { Engine.StringVariables[INSTALL_FOLDER_VARIABLE] = value; }
        }

        public List<string> SelectedFeatures { get; set; }

        public HashSet<string> InstalledFeatures { get; set; }

        public bool Elevated
        {
            get { return Engine.NumericVariables.Contains(ELEVATED_VARIABLE) && Engine.NumericVariables[ELEVATED_VARIABLE] != 0; }
        }

        public bool EnableChangeOption
        {
            get { return Engine.NumericVariables.Contains(ENABLE_CHANGE_VARIABLE) && Engine.NumericVariables[ENABLE_CHANGE_VARIABLE] != 0; }
        }

        public event EventHandler<ProgressMessageEventArgs> ActionStarted;

        public void Detect()
        {
            m_detectComplete.Reset();
            Engine.Detect();
        }

        public IAsyncResult BeginDetect()
        {
            Detect();
            return new BootstrapperAsyncResult(m_detectComplete);
        }

        public void EndDetect(IAsyncResult asyncResult)
        {
            asyncResult.AsyncWaitHandle.WaitOne();
        }

        public void Plan(LaunchAction action)
        {
            m_planComplete.Reset();
            PlannedAction = action;
            Engine.Plan(action);
        }

        public IAsyncResult BeginPlan(LaunchAction action)
        {
            Plan(action);
            return new BootstrapperAsyncResult(m_planComplete);
        }

        public void EndPlan(IAsyncResult asyncResult)
        {
            asyncResult.AsyncWaitHandle.WaitOne();
        }

        public void Apply()
        {
            m_applyComplete.Reset();
            Engine.Apply(m_hwnd);
        }

        public IAsyncResult BeginApply()
        {
            Apply();
            return new BootstrapperAsyncResult(m_applyComplete);
        }

        public void EndApply(IAsyncResult asyncResult)
        {
            asyncResult.AsyncWaitHandle.WaitOne();
        }

        /// <summary>
        /// Strings come from the WiX localization files (*.wxl) laid out beside this assembly; the
        /// Burn variables they name in [brackets] are filled in. An unknown key gives null.
        /// </summary>
        public string GetString(string key)
        {
            string value;
            return m_strings.TryGetValue(key, out value) ? FormatString(value) : null;
        }

        public string FormatString(string str)
        {
            return Engine.FormatString(str);
        }

        /// <summary>
        /// Burn calls this on the UI thread it creates: it shows the wizard until it closes, then
        /// ends the engine with the apply result.
        /// </summary>
        protected override void Run()
        {
            LoadStrings();
            using (var wizard = new InstallerWizard(this, this))
            {
                m_hwnd = wizard.Handle;
                Application.Run(wizard);
            }
            Engine.Quit(m_exitCode);
        }

        private void LoadStrings()
        {
            var folder = Path.GetDirectoryName(GetType().Assembly.Location);
            foreach (var file in Directory.GetFiles(folder, "*.wxl"))
            {
                foreach (var element in XDocument.Load(file).Root.Elements().Where(e => e.Name.LocalName == "String"))
                {
                    m_strings[(string)element.Attribute("Id")] = element.Value;
                }
            }
        }

        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            PackageInstallMode = args.Installed ? PackageInstallMode.Maintenance : PackageInstallMode.Install;
            InstalledFeatures.Clear();
            base.OnDetectBegin(args);
        }

        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            // An older version of this bundle is installed: this run upgrades it.
            if (args.Operation == RelatedOperation.MajorUpgrade && PackageInstallMode == PackageInstallMode.Install)
            {
                PackageInstallMode = PackageInstallMode.Update;
            }
            base.OnDetectRelatedBundle(args);
        }

        protected override void OnDetectMsiFeature(DetectMsiFeatureEventArgs args)
        {
            if (args.State == FeatureState.Local)
            {
                InstalledFeatures.Add(args.FeatureId);
            }
            base.OnDetectMsiFeature(args);
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            m_detectComplete.Set();
            base.OnDetectComplete(args);
        }

        protected override void OnPlanMsiFeature(PlanMsiFeatureEventArgs args)
        {
            // The features chosen on the custom setup page are installed, the others removed. With no
            // choice made, Burn's own plan for the feature stands.
            if (SelectedFeatures != null && SelectedFeatures.Count > 0)
            {
                args.State = SelectedFeatures.Contains(args.FeatureId) ? FeatureState.Local : FeatureState.Absent;
            }
            base.OnPlanMsiFeature(args);
        }

        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            m_planComplete.Set();
            base.OnPlanComplete(args);
        }

        protected override void OnCacheAcquireBegin(CacheAcquireBeginEventArgs args)
        {
            OnActionStarted(args.PackageOrContainerId);
            base.OnCacheAcquireBegin(args);
        }

        protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
        {
            OnActionStarted(args.PackageId);
            base.OnExecutePackageBegin(args);
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            m_exitCode = args.Status;
            m_applyComplete.Set();
            base.OnApplyComplete(args);
        }

        private void OnActionStarted(string message)
        {
            var handler = ActionStarted;
            if (handler != null)
            {
                handler(this, new ProgressMessageEventArgs { Message = message });
            }
        }
    }
}
