using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    /// <summary>
    /// Model shared by the wizard pages: the feature tree with the check state for the chosen
    /// action, the features pending, and the commit and its result.
    /// Add: installed features are checked and fixed, the user checks what to install.
    /// Remove: installed features are checked, the user unchecks what to remove; features that
    /// are not installed are unchecked and fixed.
    /// </summary>
    public class WindowsFeatureManagerModel
    {
        /// <summary>
        /// Asks the view to confirm a change that takes other features along.
        /// </summary>
        public class FeatureConfirmEventArgs : CancelEventArgs
        {
            public FeatureConfirmEventArgs(bool isAdd, WindowsFeature feature, TreeNode dependentTree)
            {
                IsAdd = isAdd;
                Feature = feature;
                DependentTree = dependentTree;
            }

            public bool IsAdd { get; private set; }

            public WindowsFeature Feature { get; private set; }

            /// <summary>
            /// The other features, under their parents in the feature tree
            /// </summary>
            public TreeNode DependentTree { get; private set; }
        }

        /// <summary>
        /// Nodes whose check state the model changed
        /// </summary>
        public class FeatureCheckChangedEventArgs : EventArgs
        {
            public FeatureCheckChangedEventArgs(IList<TreeNodeModel> treeNodes)
            {
                TreeNodes = treeNodes;
            }

            public IList<TreeNodeModel> TreeNodes { get; private set; }
        }

        public event EventHandler FeatureLoadStarted = delegate { };
        public event RunWorkerCompletedEventHandler FeatureLoadFinished = delegate { };
        public event ProgressChangedEventHandler FeatureLoadedChanged = delegate { };
        public event EventHandler<FeatureConfirmEventArgs> FeatureConfirm = delegate { };
        public event EventHandler<FeatureCheckChangedEventArgs> FeatureCheckChanged = delegate { };
        public event CommitProgressChangedEventHandler CommitProgressChanged = delegate { };
        public event RunWorkerCompletedEventHandler CommitFinished = delegate { };

        private readonly Func<WindowsFeatureTree> m_loadTree;
        private WindowsFeatureTree m_tree;
        private readonly Dictionary<string, TreeNodeModel> m_nodes = new Dictionary<string, TreeNodeModel>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TreeNodeModel> m_roots = new List<TreeNodeModel>();
        private ActionType m_action = ActionType.Add;
        private BackgroundWorker m_loader;

        public WindowsFeatureManagerModel()
            : this(WindowsFeatureTree.GetFeatures)
        {
        }

        public WindowsFeatureManagerModel(Func<WindowsFeatureTree> loadTree)
        {
            m_loadTree = loadTree;
            IsTreeOutdated = true;
        }

        /// <summary>
        /// A new action needs the tree's check states built again.
        /// </summary>
        public ActionType Action
        {
            get { return m_action; }
            set
            {
                if (m_action != value)
                {
                    m_action = value;
                    IsTreeOutdated = true;
                }
            }
        }

        /// <summary>
        /// The tree was not loaded yet, or the action or the installed features changed since.
        /// </summary>
        public bool IsTreeOutdated { get; private set; }

        /// <summary>
        /// Restart the server after the commit when a feature needs it
        /// </summary>
        public bool RestartIfRequired { get; set; }

        public ICommitResult CommitResult { get; private set; }

        public Exception CommitError { get; private set; }

        /// <summary>
        /// Some features of the commit succeeded and others failed.
        /// </summary>
        public bool IsPartialCommit { get; private set; }

        /// <summary>
        /// Loads the features in the background when the tree is outdated. Returns false when
        /// the tree is current (or a load already runs).
        /// </summary>
        public bool StartLoadFeatureTreeIfOutdated()
        {
            if (!IsTreeOutdated || m_loader != null)
                return false;

            m_loader = new BackgroundWorker { WorkerReportsProgress = true };
            m_loader.DoWork += (sender, e) =>
            {
                // A tree already read is kept unless a commit changed the installed features.
                if (m_tree == null)
                    m_tree = m_loadTree();
                BuildNodes();
                IsTreeOutdated = false;
                ((BackgroundWorker)sender).ReportProgress(100);
            };
            m_loader.ProgressChanged += (sender, e) =>
            {
                FeatureLoadedChanged(this, e);
            };
            m_loader.RunWorkerCompleted += (sender, e) =>
            {
                m_loader.Dispose();
                m_loader = null;
                FeatureLoadFinished(this, e);
            };
            FeatureLoadStarted(this, EventArgs.Empty);
            m_loader.RunWorkerAsync();
            return true;
        }

        private void BuildNodes()
        {
            lock (m_nodes)
            {
                m_nodes.Clear();
                m_roots.Clear();
                foreach (var root in m_tree.Roots)
                    m_roots.Add(BuildNode(root));
            }
        }

        private TreeNodeModel BuildNode(WindowsFeature feature)
        {
            var node = new TreeNodeModel(feature)
            {
                IsChecked = feature.Installed,
                // Add changes only features not installed, Remove only installed ones.
                IsEnabled = (Action == ActionType.Add) ? !feature.Installed : feature.Installed
            };
            m_nodes[node.Key] = node;
            foreach (var child in feature.Children)
                node.Children.Add(BuildNode(child));
            return node;
        }

        public IEnumerable<TreeNodeModel> GetRootFeatureNodes()
        {
            return m_roots;
        }

        /// <summary>
        /// Features the commit would change: checked and not installed (Add), or unchecked and
        /// installed (Remove).
        /// </summary>
        public IList<WindowsFeature> GetPendingFeatures()
        {
            return m_nodes.Values.Where(n => n.IsChecked != n.Feature.Installed).Select(n => n.Feature).ToList();
        }

        /// <summary>
        /// The user toggles a node. Features it takes along are confirmed through FeatureConfirm
        /// and changed with it (FeatureCheckChanged). Returns false when the change is refused.
        /// </summary>
        public bool FeatureTreeOnBeforeCheck(TreeNodeModel node)
        {
            if (!node.IsEnabled)
                return false;

            bool check = !node.IsChecked;
            List<TreeNodeModel> along = check ? GetNodesToCheck(node) : GetNodesToUncheck(node);

            // Only a change that makes other features pending is confirmed: checking in Add,
            // unchecking in Remove. Enabled nodes are exactly those the action can change.
            bool isAdd = Action == ActionType.Add;
            if (check == isAdd && along.Count > 0)
            {
                var tree = new TreeNode();
                var cache = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);
                foreach (var n in along)
                    BuildSummaryTree(tree, cache, n.Feature.Name, n.Feature.DisplayName);
                var args = new FeatureConfirmEventArgs(isAdd, node.Feature, tree);
                FeatureConfirm(this, args);
                if (args.Cancel)
                    return false;
            }

            node.IsChecked = check;
            foreach (var n in along)
                n.IsChecked = check;
            if (along.Count > 0)
                FeatureCheckChanged(this, new FeatureCheckChangedEventArgs(along));
            return true;
        }

        /// <summary>
        /// Checking a feature checks its parents and the features it depends on.
        /// </summary>
        private List<TreeNodeModel> GetNodesToCheck(TreeNodeModel node)
        {
            var features = new List<WindowsFeature>();
            for (var parent = node.Feature.Parent; parent != null; parent = parent.Parent)
                features.Add(parent);
            features.AddRange(m_tree.GetEffectiveDependsOn(new[] { node.Feature }.Concat(features)));
            features.AddRange(GetPartialDependencies(node.Feature, Action == ActionType.Add));
            return ToChangeableNodes(features, false, node);
        }

        /// <summary>
        /// Unchecking a feature unchecks its sub-features and the features depending on it.
        /// </summary>
        private List<TreeNodeModel> GetNodesToUncheck(TreeNodeModel node)
        {
            var features = new List<WindowsFeature>();
            var stack = new Stack<WindowsFeature>(node.Feature.Children);
            while (stack.Count > 0)
            {
                var child = stack.Pop();
                features.Add(child);
                foreach (var grandChild in child.Children)
                    stack.Push(grandChild);
            }
            features.AddRange(m_tree.GetEffectiveDependedBy(new[] { node.Feature }.Concat(features)));
            features.AddRange(GetPartialDependencies(node.Feature, Action == ActionType.Add));
            return ToChangeableNodes(features, true, node);
        }

        private IEnumerable<WindowsFeature> GetPartialDependencies(WindowsFeature feature, bool isAdd)
        {
            string[] names = FeatureDependency.GetPartialDependencies(feature.Name, isAdd) ?? new string[0];
            foreach (var name in names)
            {
                TreeNodeModel n;
                if (m_nodes.TryGetValue(name, out n))
                    yield return n.Feature;
            }
        }

        /// <summary>
        /// Enabled nodes of the features whose check state differs from the wanted one.
        /// </summary>
        private List<TreeNodeModel> ToChangeableNodes(IEnumerable<WindowsFeature> features, bool isChecked, TreeNodeModel self)
        {
            var result = new List<TreeNodeModel>();
            foreach (var feature in features)
            {
                TreeNodeModel n;
                if (m_nodes.TryGetValue(feature.Name, out n) && n != self && n.IsEnabled && n.IsChecked == isChecked && !result.Contains(n))
                    result.Add(n);
            }
            return result;
        }

        /// <summary>
        /// Adds a feature under root with its parents as the path, reusing nodes through cache.
        /// </summary>
        public void BuildSummaryTree(TreeNode root, Dictionary<string, TreeNode> cache, string name, string displayName)
        {
            TreeNode node;
            if (cache.TryGetValue(name, out node))
                return;

            TreeNode parentNode = root;
            TreeNodeModel model;
            if (m_nodes.TryGetValue(name, out model) && model.Feature.Parent != null)
            {
                var parent = model.Feature.Parent;
                BuildSummaryTree(root, cache, parent.Name, parent.DisplayName);
                parentNode = cache[parent.Name];
            }
            node = new TreeNode(displayName);
            cache[name] = node;
            parentNode.Nodes.Add(node);
        }

        /// <summary>
        /// Installs or removes the pending features in the background; CommitProgressChanged
        /// reports progress and CommitFinished the end, with CommitResult or CommitError set.
        /// </summary>
        public void StartCommit()
        {
            var features = GetPendingFeatures();
            var action = Action;
            CommitResult = null;
            CommitError = null;
            IsPartialCommit = false;

            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            CommitProgressChangedEventHandler progress = (sender, e) => worker.ReportProgress(Math.Max(0, e.Percent), e);
            worker.DoWork += (sender, e) =>
            {
                m_tree.ProgressChanged += progress;
                try
                {
                    e.Result = action == ActionType.Add ? m_tree.Install(features) : m_tree.Uninstall(features);
                }
                finally
                {
                    m_tree.ProgressChanged -= progress;
                }
            };
            worker.ProgressChanged += (sender, e) => CommitProgressChanged(this, (CommitProgressChangedEventArgs)e.UserState);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                worker.Dispose();
                // The installed features changed: read them again next time.
                m_tree = null;
                IsTreeOutdated = true;
                if (e.Error != null)
                {
                    Log.Warning("Commit failed: {0}", e.Error);
                    CommitError = e.Error;
                }
                else
                {
                    CommitResult = (ICommitResult)e.Result;
                    IsPartialCommit = !CommitResult.IsSuccess && CommitResult.FeatureResults.Any(f => f.IsSuccess);
                    if (RestartIfRequired && CommitResult.RestartNeeded == CommitResultRestartState.Yes)
                        Restart();
                }
                CommitFinished(this, e);
            };
            worker.RunWorkerAsync();
        }

        private static void Restart()
        {
            Log.Information("Restart the server to complete the commit");
            try
            {
                Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception e)
            {
                Log.Warning("Cannot restart the server: {0}", e.Message);
            }
        }
    }
}
