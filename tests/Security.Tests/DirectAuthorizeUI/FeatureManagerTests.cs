using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;

namespace Security.Tests.DirectAuthorizeUI
{
    /// <summary>
    /// The Windows feature manager's model (105) over 052's feature tree. The PowerShell
    /// ServerManager module is Windows Server only, so the features and the commit come through
    /// 052's own IEnumRawFeatures / ICommitWindowsFeatures interfaces.
    /// </summary>
    public class FeatureManagerTests
    {
        private class Raw : IRawFeature
        {
            public string Name { get; set; }
            public string DisplayName { get { return Name + " feature"; } }
            public bool Installed { get; set; }
            public string FeatureType { get { return "Feature"; } }
            public string Parent { get; set; }
            public string[] DependsOn { get; set; } = new string[0];
            public string[] SubFeatures { get { return new string[0]; } }
        }

        private class Source : IEnumRawFeatures
        {
            public List<IRawFeature> Features = new List<IRawFeature>();
            public IEnumerable<IRawFeature> GetFeatures() { return Features; }
        }

        private class Result : ICommitResult, ICommitFeatureResult
        {
            public string Name { get; set; }
            public string DisplayName { get { return Name + " feature"; } }
            public bool IsSuccess { get { return true; } }
            public bool IsRestartNeeded { get { return false; } }
            public CommitFeatureResultSkipReason SkipReason { get { return default(CommitFeatureResultSkipReason); } }
            IList<ICommitFeatureMessage> ICommitFeatureResult.Messages { get { return new List<ICommitFeatureMessage>(); } }
            public CommitResultRestartState RestartNeeded { get { return CommitResultRestartState.No; } }
            public IList<CommitResultExitCode> ExitCodes { get { return new List<CommitResultExitCode> { CommitResultExitCode.Success }; } }
            public IList<ICommitFeatureResult> FeatureResults { get; set; } = new List<ICommitFeatureResult>();
            public IList<CommitWarning> Warnings { get { return new List<CommitWarning>(); } }
            public IList<CommitError> Errors { get { return new List<CommitError>(); } }
            public IList<string> Messages { get { return new List<string>(); } }
        }

        private class Commit : ICommitWindowsFeatures
        {
            public event CommitProgressChangedEventHandler ProgressChanged = delegate { };
            public List<string> Installed = new List<string>();
            public List<string> Uninstalled = new List<string>();

            public ICommitResult Install(IEnumerable<WindowsFeature> features, bool isEstimate, string source = null)
            {
                Installed.AddRange(features.Select(f => f.Name));
                ProgressChanged(this, new CommitProgressChangedEventArgs(100, "Installing"));
                return new Result { FeatureResults = features.Select(f => (ICommitFeatureResult)new Result { Name = f.Name }).ToList() };
            }

            public ICommitResult Uninstall(IEnumerable<WindowsFeature> features, bool isEstimate)
            {
                Uninstalled.AddRange(features.Select(f => f.Name));
                return new Result { FeatureResults = features.Select(f => (ICommitFeatureResult)new Result { Name = f.Name }).ToList() };
            }
        }

        /// <summary>
        /// Web (installed) > Web-Asp (depends on Net) ; Net ; Tools (installed, Web-Tools needs it)
        /// </summary>
        private static WindowsFeatureManagerModel Load(Commit commit, ActionType action)
        {
            var source = new Source();
            source.Features.Add(new Raw { Name = "Web", Installed = true });
            source.Features.Add(new Raw { Name = "Web-Asp", Parent = "Web", DependsOn = new[] { "Net" } });
            source.Features.Add(new Raw { Name = "Net" });
            source.Features.Add(new Raw { Name = "Tools", Installed = true });
            source.Features.Add(new Raw { Name = "Web-Tools", Parent = "Web", Installed = true, DependsOn = new[] { "Tools" } });

            var model = new WindowsFeatureManagerModel(() => WindowsFeatureTree.GetFeatures(source, commit)) { Action = action };
            using (var loaded = new ManualResetEventSlim())
            {
                model.FeatureLoadFinished += (s, e) => loaded.Set();
                Assert.True(model.StartLoadFeatureTreeIfOutdated());
                Assert.True(loaded.Wait(10000));
            }
            Assert.False(model.IsTreeOutdated);
            return model;
        }

        private static TreeNodeModel Node(WindowsFeatureManagerModel model, string key)
        {
            var stack = new Stack<TreeNodeModel>(model.GetRootFeatureNodes());
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                if (n.Key == key)
                    return n;
                foreach (var c in n.Children)
                    stack.Push(c);
            }
            return null;
        }

        private static void RunCommit(WindowsFeatureManagerModel model)
        {
            using (var done = new ManualResetEventSlim())
            {
                model.CommitFinished += (s, e) => done.Set();
                model.StartCommit();
                Assert.True(done.Wait(10000));
            }
        }

        [Fact]
        public void AddingAFeatureConfirmsAndInstallsWhatItDependsOn()
        {
            var commit = new Commit();
            var model = Load(commit, ActionType.Add);
            Assert.False(Node(model, "Web").IsEnabled);
            Assert.True(Node(model, "Web").IsChecked);

            TreeNode confirmed = null;
            model.FeatureConfirm += (s, e) => { Assert.True(e.IsAdd); confirmed = e.DependentTree; };
            Assert.True(model.FeatureTreeOnBeforeCheck(Node(model, "Web-Asp")));

            Assert.Equal(new[] { "Net feature" }, confirmed.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Net", "Web-Asp" }, model.GetPendingFeatures().Select(f => f.Name).OrderBy(n => n));

            RunCommit(model);
            Assert.Null(model.CommitError);
            Assert.True(model.CommitResult.IsSuccess);
            Assert.False(model.IsPartialCommit);
            Assert.Equal(new[] { "Net", "Web-Asp" }, commit.Installed.OrderBy(n => n));
            Assert.True(model.IsTreeOutdated);
        }

        [Fact]
        public void ACancelledConfirmationLeavesNothingPending()
        {
            var model = Load(new Commit(), ActionType.Add);
            model.FeatureConfirm += (s, e) => e.Cancel = true;
            Assert.False(model.FeatureTreeOnBeforeCheck(Node(model, "Web-Asp")));
            Assert.Empty(model.GetPendingFeatures());
            Assert.False(model.FeatureTreeOnBeforeCheck(Node(model, "Tools")));
        }

        [Fact]
        public void RemovingAFeatureTakesItsSubFeaturesAndDependentsAlong()
        {
            var commit = new Commit();
            var model = Load(commit, ActionType.Remove);
            Assert.False(Node(model, "Net").IsEnabled);

            var changed = new List<string>();
            model.FeatureCheckChanged += (s, e) => changed.AddRange(e.TreeNodes.Select(n => n.Key));
            Assert.True(model.FeatureTreeOnBeforeCheck(Node(model, "Tools")));
            Assert.Equal(new[] { "Web-Tools" }, changed);
            Assert.True(model.FeatureTreeOnBeforeCheck(Node(model, "Web")));

            Assert.Equal(new[] { "Tools", "Web", "Web-Tools" }, model.GetPendingFeatures().Select(f => f.Name).OrderBy(n => n));
            RunCommit(model);
            // 052 removes a parent with its listed children in one go.
            Assert.Contains("Web", commit.Uninstalled);
            Assert.Contains("Tools", commit.Uninstalled);
        }

        [Theory]
        [InlineData(new[] { "/norunasrole" }, true)]
        [InlineData(new[] { "x", "/NoRunAsRole" }, true)]
        [InlineData(new string[0], false)]
        [InlineData(null, false)]
        public void TheNoRunAsRoleArgumentStopsTheRelaunch(string[] args, bool expected)
        {
            Assert.Equal(expected, Helpers.HasArgumentNoRunasRole(args));
        }
    }
}
