// Stands in for WiX Burn, the engine of a bundle (a Windows-only native program): it creates the bundle's
// managed bootstrapper application through BootstrapperCore's factory, raises its startup, detect, plan and
// apply callbacks from its own engine thread, and keeps the bundle's registration (Burn: the bundle's
// Add/Remove Programs key) in a file of the state folder. Its log is written there too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnHost
{
    public class Burn : MarshalByRefObject, IBootstrapperEngine
    {
        private const int S_OK = 0;
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INVALIDSTATE = unchecked((int)0x8007139F);

        private readonly XElement m_bundle;
        private readonly string m_registrationFile;
        private readonly Dictionary<string, object> m_variables = new Dictionary<string, object>();
        private readonly BlockingCollection<Action> m_work = new BlockingCollection<Action>();
        private readonly Dictionary<string, FeatureState> m_plannedFeatures = new Dictionary<string, FeatureState>();
        private IBootstrapperApplication m_ba;
        private LaunchAction? m_plannedAction;
        private int m_exitCode;

        public Burn(string bundleFolder, string stateFolder)
        {
            m_bundle = XDocument.Load(Path.Combine(bundleFolder, "bundle.xml")).Root;
            Directory.CreateDirectory(stateFolder);
            m_registrationFile = Path.Combine(stateFolder, (string)m_bundle.Attribute("Id") + ".xml");
            LogFile = Path.Combine(stateFolder, (string)m_bundle.Attribute("Name") + ".log");

            m_variables["WixBundleName"] = (string)m_bundle.Attribute("Name");
            m_variables["WixBundleElevated"] = geteuid() == 0 ? 1L : 0L;
            m_variables["LocalAppDataFolder"] = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
            foreach (var variable in m_bundle.Elements("Variable"))
            {
                var value = (string)variable.Attribute("Value");
                m_variables[(string)variable.Attribute("Id")] = (string)variable.Attribute("Type") == "numeric" ? long.Parse(value) : Format(value);
            }
        }

        /// <summary>
        /// The engine's log, one line per step.
        /// </summary>
        public string LogFile { get; private set; }

        /// <summary>
        /// Runs the bundle as Burn does: the bootstrapper application starts (and shows its UI on its own
        /// thread), the engine serves its requests in order until it calls Quit.
        /// </summary>
        public int Run(LaunchAction action)
        {
            Command command = MakeCommand(action);
            m_ba = new BootstrapperApplicationFactory().Create(this, ref command);
            Log(LogLevel.Standard, "Bootstrapper application loaded, action: " + action);
            m_ba.OnStartup();
            foreach (var work in m_work.GetConsumingEnumerable())
            {
                work();
            }
            m_ba.OnShutdown();
            Log(LogLevel.Standard, "Exit code: " + m_exitCode);
            return m_exitCode;
        }

        private IEnumerable<XElement> Packages
        {
            get { return m_bundle.Elements("MsiPackage"); }
        }

        private void DoDetect()
        {
            var registration = File.Exists(m_registrationFile) ? XDocument.Load(m_registrationFile).Root : null;
            var installed = registration != null && (string)registration.Attribute("Version") == (string)m_bundle.Attribute("Version");
            if (registration != null)
            {
                m_variables["InstallFolder"] = (string)registration.Attribute("InstallFolder");
            }
            var installedFeatures = new HashSet<string>(installed ? registration.Elements("Feature").Select(f => (string)f.Attribute("Id")) : Enumerable.Empty<string>());

            Log(LogLevel.Standard, "Detect begin, installed: " + installed);
            m_ba.OnDetectBegin(installed, Packages.Count());
            if (registration != null && !installed)
            {
                // An earlier version of this bundle is registered: this one upgrades it.
                m_ba.OnDetectRelatedBundle((string)m_bundle.Attribute("Id"), RelationType.Upgrade, string.Empty, false,
                    Engine.VersionToLong(new Version((string)registration.Attribute("Version"))), RelatedOperation.MajorUpgrade);
            }
            foreach (var package in Packages)
            {
                var id = (string)package.Attribute("Id");
                m_ba.OnDetectPackageBegin(id);
                foreach (var feature in package.Elements("MsiFeature"))
                {
                    var featureId = (string)feature.Attribute("Id");
                    m_ba.OnDetectMsiFeature(id, featureId, installedFeatures.Contains(featureId) ? FeatureState.Local : FeatureState.Absent);
                }
                m_ba.OnDetectPackageComplete(id, S_OK, installed ? PackageState.Present : PackageState.Absent);
            }
            m_ba.OnDetectComplete(S_OK);
        }

        private void DoPlan(LaunchAction action)
        {
            Log(LogLevel.Standard, "Plan begin, action: " + action);
            var registration = File.Exists(m_registrationFile) ? XDocument.Load(m_registrationFile).Root : null;
            var installedFeatures = new HashSet<string>(registration != null ? registration.Elements("Feature").Select(f => (string)f.Attribute("Id")) : Enumerable.Empty<string>());
            m_plannedFeatures.Clear();

            m_ba.OnPlanBegin(Packages.Count());
            foreach (var package in Packages)
            {
                var id = (string)package.Attribute("Id");
                var requested = action == LaunchAction.Uninstall ? RequestState.Absent
                    : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                m_ba.OnPlanPackageBegin(id, ref requested);
                foreach (var feature in package.Elements("MsiFeature"))
                {
                    var featureId = (string)feature.Attribute("Id");
                    // A new install takes every feature; change and repair keep what is installed.
                    var state = requested == RequestState.Absent ? FeatureState.Absent
                        : action == LaunchAction.Install || installedFeatures.Contains(featureId) ? FeatureState.Local : FeatureState.Absent;
                    m_ba.OnPlanMsiFeature(id, featureId, ref state);
                    m_plannedFeatures[featureId] = state;
                    Log(LogLevel.Standard, "Planned feature: " + featureId + ", state: " + state);
                }
                var execute = requested == RequestState.Absent ? ActionState.Uninstall
                    : requested == RequestState.Repair ? ActionState.Repair
                    : registration != null ? ActionState.Modify : ActionState.Install;
                m_ba.OnPlanPackageComplete(id, S_OK, registration != null ? PackageState.Present : PackageState.Absent, requested, execute, ActionState.None);
                Log(LogLevel.Standard, "Planned package: " + id + ", execute: " + execute);
            }
            m_plannedAction = action;
            m_ba.OnPlanComplete(S_OK);
        }

        private void DoApply()
        {
            if (m_plannedAction == null)
            {
                m_ba.OnApplyComplete(E_INVALIDSTATE, ApplyRestart.None);
                return;
            }
            var action = m_plannedAction.Value;
            Log(LogLevel.Standard, "Apply begin, action: " + action);
            m_ba.OnApplyBegin();

            m_ba.OnCacheBegin();
            foreach (var package in Packages)
            {
                var id = (string)package.Attribute("Id");
                m_ba.OnCacheAcquireBegin(id, null, CacheOperation.Copy, id);
                m_ba.OnCacheAcquireComplete(id, null, S_OK, 0);
            }
            m_ba.OnCacheComplete(S_OK);

            m_ba.OnExecuteBegin(Packages.Count());
            foreach (var package in Packages)
            {
                var id = (string)package.Attribute("Id");
                m_ba.OnExecutePackageBegin(id, true);
                for (var percent = 0; percent <= 100; percent += 20)
                {
                    m_ba.OnExecuteProgress(id, percent, percent);
                    m_ba.OnProgress(percent, percent);
                    Thread.Sleep(50);
                }
                m_ba.OnExecutePackageComplete(id, S_OK, ApplyRestart.None, 0);
            }
            m_ba.OnExecuteComplete(S_OK);

            if (action == LaunchAction.Uninstall)
            {
                m_ba.OnUnregisterBegin();
                File.Delete(m_registrationFile);
                m_ba.OnUnregisterComplete(S_OK);
            }
            else
            {
                m_ba.OnRegisterBegin();
                new XElement("Registration",
                    new XAttribute("Version", (string)m_bundle.Attribute("Version")),
                    new XAttribute("InstallFolder", GetString("InstallFolder") ?? string.Empty),
                    m_plannedFeatures.Where(f => f.Value == FeatureState.Local).Select(f => new XElement("Feature", new XAttribute("Id", f.Key))))
                    .Save(m_registrationFile);
                m_ba.OnRegisterComplete(S_OK);
            }
            Log(LogLevel.Standard, "Apply complete, action: " + action);
            m_ba.OnApplyComplete(S_OK, ApplyRestart.None);
        }

        private Command MakeCommand(LaunchAction action)
        {
            // Burn hands the command line over as its native BOOTSTRAPPER_COMMAND struct.
            var native = new BOOTSTRAPPER_COMMAND { action = action, display = Display.Full, restart = Restart.Prompt, nCmdShow = 1, resume = ResumeType.None };
            var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BOOTSTRAPPER_COMMAND)));
            try
            {
                Marshal.StructureToPtr(native, pointer, false);
                return (Command)Marshal.PtrToStructure(pointer, typeof(Command));
            }
            finally
            {
                Marshal.DestroyStructure(pointer, typeof(BOOTSTRAPPER_COMMAND));
                Marshal.FreeHGlobal(pointer);
            }
        }

        private string GetString(string name)
        {
            object value;
            return m_variables.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }

        private string Format(string text)
        {
            return Regex.Replace(text, @"\[(\w+)\]", m => GetString(m.Groups[1].Value) ?? string.Empty);
        }

        #region IBootstrapperEngine

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = Packages.Count();
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            object value;
            pllValue = m_variables.TryGetValue(wzVariable, out value) && value is long ? (long)value : 0;
            return value is long ? S_OK : E_NOTFOUND;
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            var value = GetString(wzVariable);
            if (value == null)
            {
                return E_NOTFOUND;
            }
            if (pcchValue < value.Length + 1)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            var chars = (value + '\0').ToCharArray();
            Marshal.Copy(chars, 0, wzValue, chars.Length);
            return S_OK;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 0;
            return E_NOTFOUND;
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            var result = Format(wzIn);
            if (pcchOut < result.Length + 1)
            {
                pcchOut = result.Length + 1;
                return E_MOREDATA;
            }
            wzOut.Clear().Append(result);
            return S_OK;
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            throw new NotImplementedException();
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            throw new NotImplementedException();
        }

        public void Log(LogLevel level, string wzMessage)
        {
            lock (m_work)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("s") + " " + wzMessage + Environment.NewLine);
            }
        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            throw new NotImplementedException();
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            throw new NotImplementedException();
        }

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
            throw new NotImplementedException();
        }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
            throw new NotImplementedException();
        }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
            throw new NotImplementedException();
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            m_variables[wzVariable] = llValue;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            m_variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            m_variables[wzVariable] = Engine.LongToVersion(qwValue);
        }

        public void CloseSplashScreen()
        {
        }

        public void Detect(IntPtr hwndParent)
        {
            m_work.Add(DoDetect);
        }

        public void Plan(LaunchAction action)
        {
            m_work.Add(() => DoPlan(action));
        }

        public int Elevate(IntPtr hwndParent)
        {
            throw new NotImplementedException();
        }

        public void Apply(IntPtr hwndParent)
        {
            m_work.Add(DoApply);
        }

        public void Quit(int dwExitCode)
        {
            m_exitCode = dwExitCode;
            m_work.CompleteAdding();
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
            throw new NotImplementedException();
        }

        #endregion

        [DllImport("libc")]
        private static extern uint geteuid();

        [StructLayout(LayoutKind.Sequential)]
        private struct BOOTSTRAPPER_COMMAND
        {
            public LaunchAction action;
            public Display display;
            public Restart restart;
            [MarshalAs(UnmanagedType.LPWStr)] public string wzCommandLine;
            public int nCmdShow;
            public ResumeType resume;
            public IntPtr hwndSplashScreen;
            public RelationType relation;
            [MarshalAs(UnmanagedType.Bool)] public bool passthrough;
            [MarshalAs(UnmanagedType.LPWStr)] public string wzLayoutDirectory;
        }
    }
}
