using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

using Zalmevik.Garratia;
using System.Management.Automation.Runspaces;
using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    /// <summary>
    /// Represent one feature in feature tree
    /// </summary>
    public class WindowsFeature
    {
        public String Name { get { return InternalFeature.Name; } }

        public String DisplayName { get { return InternalFeature.DisplayName; } }

        public bool Installed { get { return InternalFeature.Installed; } }

        /// <summary>
        /// Type of the feature, roleservice or feature
        /// </summary>
        public String FeatureType { get { return InternalFeature.FeatureType; } }

        /// <summary>
        /// Parent node of this feature in feature tree 
        /// </summary>
        public WindowsFeature Parent { get; internal set; }

        /// <summary>
        /// Child nodes of this feature in feature tree 
        /// </summary>
        public IList<WindowsFeature> Children { get; internal set; }

        /// <summary>
        /// List of features this feature depends on 
        /// </summary>
        public IList<WindowsFeature> DependsOn { get; internal set; }

        /// <summary>
        /// Raw feature as came from platform specific backend 
        /// </summary>
        internal IRawFeature InternalFeature { get; private set; }

        /// <summary>
        /// List of internal children 
        /// </summary>
        internal List<WindowsFeature> InternalChildren { get; private set; }

        /// <summary>
        /// List of internal DependsOn 
        /// </summary>
        internal List<WindowsFeature> InternalDependsOn { get; private set; }

        /// <summary>
        /// Create WindowsFeature from a raw feature node
        /// </summary>
        internal WindowsFeature(IRawFeature feature)
        {
            // Children and DependsOn are read-only views over the internal lists, so the tree code
            // can fill them and callers see the changes.
            InternalFeature = feature;
            InternalChildren = new List<WindowsFeature>();
            Children = InternalChildren.AsReadOnly();
            InternalDependsOn = new List<WindowsFeature>();
            DependsOn = InternalDependsOn.AsReadOnly();
        }
    };

    /// <summary>
    /// Keep tree structure of all windows features.
    /// </summary>
    public class WindowsFeatureTree : System.Collections.Generic.IEnumerable<WindowsFeature>
    {
        public event CommitProgressChangedEventHandler ProgressChanged
        {
            add { m_commit.ProgressChanged += value; }
            remove { m_commit.ProgressChanged -= value; }
        }


        private ICommitWindowsFeatures m_commit;
        Dictionary<string, WindowsFeature> m_nodes;

        List<WindowsFeature> m_roots;

        /// <summary>
        /// List of root nodes that do not have parent nodes 
        /// </summary>
        public IList<WindowsFeature> Roots { get; private set; }

        private WindowsFeatureTree()
        {
            // Node names are matched case-insensitively throughout the tree, including dependency
            // and result lookups.
            m_nodes = new Dictionary<string, WindowsFeature>(StringComparer.OrdinalIgnoreCase);
            m_roots = new List<WindowsFeature>();
            Roots = m_roots.AsReadOnly();
        }

        public static WindowsFeatureTree GetFeatures()
        {
            return GetFeatures(new EnumPowerShellWindowsFeatures(), new CommitPowerShellWindowsFeatures());
        }

        public static WindowsFeatureTree GetFeatures(IEnumRawFeatures enumFeatures, ICommitWindowsFeatures commitfeatures)
        {
            Log.Information("Get Windows Feature tree...");

            var tree = new WindowsFeatureTree();
            tree.m_commit = commitfeatures;

            var features = enumFeatures.GetFeatures();
            foreach (var feature in features)
            {
                var node = new WindowsFeature(feature);

                Log.Information("Feature: {0} ({1})", feature.DisplayName, feature.Name);
                // A repeated name replaces the earlier node in the lookup, but the earlier node
                // stays in its parent's children or in the roots.
                tree.m_nodes[node.Name] = node;
                if (!string.IsNullOrEmpty(feature.Parent))
                {
                    WindowsFeature pNode;
                    // A parent is found only if it was enumerated earlier; a child listed before
                    // its parent is logged and becomes a root.
                    if (tree.m_nodes.TryGetValue(feature.Parent, out pNode))
                    {
                        Log.Information("         Parent is {0}", pNode.Name);
                        node.Parent = pNode;
                        pNode.InternalChildren.Add(node);
                    }
                    else
                    {
                        Log.Warning("Cannot find parent feature '{0}' for '{1}'({2})", feature.Parent, node.DisplayName, node.Name);
                    }
                }

                if (node.Parent == null)
                {
                    // no parent, so this is the root node
                    tree.m_roots.Add(node);
                }
            }
            return tree;
        }

        /// <summary>
        /// Get all features that listed features depend on, directly or indirectly.
        /// </summary>
        /// <param name="features">The list of features to search from</param>
        /// <returns>Dependencies of specified features</returns>
        public List<WindowsFeature> GetEffectiveDependsOn(IEnumerable<WindowsFeature> features)
        {
            Log.Information("Get all features the following features effectively depends on...");

            // The seed features are marked as seen first, so they are never reported as their own
            // dependencies, even through a cycle.
            var got = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Queue<WindowsFeature> search = new Queue<WindowsFeature>();
            foreach (var node in features)
            {
                Log.Information("  - '{0}' ({1})", node.DisplayName, node.Name);
                got.Add(node.Name);
                search.Enqueue(node);
            }

            Log.Information("Depends on:");
            var result = new List<WindowsFeature>();
            while (search.Count > 0)
            {
                WindowsFeature parent = search.Dequeue();
                foreach (var dependsOn in parent.InternalFeature.DependsOn)
                {
                    if (got.Contains(dependsOn))
                    {
                        // Already processed, so skip it.
                        continue;
                    }
                    // The name is marked as seen even when it has no node, so unknown dependency
                    // names are skipped quietly and looked up only once.
                    got.Add(dependsOn);
                    WindowsFeature feature;
                    if (m_nodes.TryGetValue(dependsOn, out feature))
                    {
                        Log.Information("  - '{0}' ({1})", feature.DisplayName, feature.Name);
                        search.Enqueue(feature);
                        result.Add(feature);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get all features that depend on the listed features, directly or indirectly.
        /// </summary>
        /// <param name="features">The list of features to search from</param>
        /// <returns>Features depending on specified features</returns>
        public List<WindowsFeature> GetEffectiveDependedBy(IEnumerable<WindowsFeature> features)
        {
            Log.Information("Get all features that effectively depends on following...");

            // Seed entries are stored with a null value so they act as search targets, then get
            // filtered out of the result.
            var effective = new Dictionary<string, WindowsFeature>(StringComparer.OrdinalIgnoreCase);
            var remain = new Dictionary<string, WindowsFeature>(m_nodes, StringComparer.OrdinalIgnoreCase);
            foreach (var node in features)
            {
                Log.Information("  - '{0}' ({1})", node.DisplayName, node.Name);
                // Add throws on a duplicate name, so the input must not list the same feature
                // twice, even with different casing.
                effective.Add(node.Name, null);
                remain.Remove(node.Name);
            }

            Log.Information("Depending features:");
            var tmpResult = new List<WindowsFeature>();
            bool fFoundNew;
            // Repeats until a pass finds nothing new. Each pass moves at least one feature out of
            // remain, so the loop ends after at most one pass per node.
            do
            {
                fFoundNew = false;
                // Find features in remain that depend on features in effective, and move them to effective.
                // Repeat until remain does not change.
                foreach (var feature in remain.Values)
                {
                    foreach (var dependency in feature.InternalFeature.DependsOn)
                    {
                        if (effective.ContainsKey(dependency))
                        {
                            tmpResult.Add(feature);
                            fFoundNew = true;
                            break;
                        }
                    }
                }

                // Now move from remain to effective
                foreach (var found in tmpResult)
                {
                    Log.Information("  - '{0}' ({1})", found.DisplayName, found.Name);
                    effective[found.Name] = found;
                    remain.Remove(found.Name);
                }
                tmpResult.Clear();
            } while (fFoundNew);

            return effective.Values.Where(feature => feature != null).ToList();
        }

        /// <summary> Estimate the impact of installing a list of features without really installing it.
        ///</summary>
        /// <param name="features">Feautures to estimate</param>
        /// <param name="installedFeatures">List of additional features that will be installed.</param>
        /// <returns>Return the estimate of the impact caused by the install</returns>
        public ICommitResult EstimateInstall(WindowsFeature[] features, out List<WindowsFeature> installedFeatures)
        {
            installedFeatures = new List<WindowsFeature>();

            // Runs the commit in what-if mode (true), so nothing is installed; a null result or a
            // failure leaves installedFeatures empty.
            ICommitResult result = m_commit.Install(features, true, null);
            if (result != null && result.IsSuccess)
            {
                Version osVersion = Environment.OSVersion.Version;
                // On OS 6.1 the affected features are taken from what-if text messages; on other
                // versions they come from the structured per-feature results.
                if (osVersion.Major == 6 && osVersion.Minor == 1)
                {
                    installedFeatures.AddRange(ExtractFeatureFromWhatIfOutput(result.Messages));
                }
                else
                {
                    if (result.FeatureResults != null && result.FeatureResults.Count > 0)
                    {
                        installedFeatures.AddRange(GetResultFeatures(result.FeatureResults));
                    }
                }
            }
            return result;
        }

        /// <summary> Estimate the impact of removing a list of features without really removing it.
        ///</summary>
        /// <param name="features">Feautures to estimate</param>
        /// <param name="uninstalledFeatures">List of additional features that will be uninstalled.</param>
        /// <returns>Return the estimate of the impact caused by the uninstall</returns>
        public ICommitResult EstimateUninstall(WindowsFeature[] features, out List<WindowsFeature> uninstalledFeatures)
        {
            uninstalledFeatures = new List<WindowsFeature>();

            ICommitResult result = m_commit.Uninstall(features, true);
            if (result != null && result.IsSuccess)
            {
                Version osVersion = Environment.OSVersion.Version;
                if (osVersion.Major == 6 && osVersion.Minor == 1)
                {

                    uninstalledFeatures.AddRange(ExtractFeatureFromWhatIfOutput(result.Messages));
                }
                else
                {
                    if (result.FeatureResults != null && result.FeatureResults.Count > 0)
                    {
                        uninstalledFeatures.AddRange(GetResultFeatures(result.FeatureResults));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Install a list of features
        /// </summary>
        /// <param name="features">List of features to install</param>
        /// <param name="source">Source of installation</param>
        /// <returns>Installation results.  Errors are in ICommitResult.Errors</returns>
        public ICommitResult Install(IEnumerable<WindowsFeature> features, string source = null)
        {
            // The sequence is enumerated several times, here and in LogEvent, so it should be a
            // stable collection and not a one-shot query.
            Log.Information("Install Windows features:");
            foreach (var feature in features)
            {
                Log.Information("  Feature: {0} ({1})", feature.DisplayName, feature.Name);
            }
            ICommitResult result = m_commit.Install(features, false, source);
            LogEvent(DzWrappersAuditTrail.OpTypeFeature.Install, result, features);
            return result;
        }

        /// <summary>
        /// Uninstall a list of features
        /// </summary>
        /// <param name="features">List of features to uninstall</param>
        /// <returns>Uninstallation results.  Errors are in ICommitResult.Errors</returns>
        public ICommitResult Uninstall(IEnumerable<WindowsFeature> features)
        {
            Log.Information("Uninstall Windows features:");
            var removeFeatures = new List<WindowsFeature>();
            var removeDepFeatures = new List<WindowsFeature>();

            foreach (var feature in features)
            {
                Log.Information("  Feature: {0} ({1})", feature.DisplayName, feature.Name);
                if (feature.Parent != null)
                {
                    // Some features may have depencency on their parent feature (e.g. Internet-Information-Services depends on Web-Server role)
                    // In that case, we need to uninstall parent feature as well to avoid wrong error message of "the dependent feature(s) is being removed".
                    var parentFeature = features.FirstOrDefault(f => (!string.IsNullOrEmpty(f.DisplayName) && f.DisplayName.Equals(feature.Parent.DisplayName))
                                                                  || (!string.IsNullOrEmpty(f.Name) && f.Name.Equals(feature.Parent.Name)));
                    if (parentFeature == null)
                    {
                        removeFeatures.Add(feature);
                    }
                }
                else
                {
                    removeFeatures.Add(feature);
                }

                // The audit list keeps only the features that are not a parent of another
                // requested feature, so each child is logged and its listed parent is not.
                var dependFeature = features.FirstOrDefault(f => (!string.IsNullOrEmpty(feature.DisplayName) && f.Parent != null && feature.DisplayName.Equals(f.Parent.DisplayName))
                                                              || (!string.IsNullOrEmpty(feature.Name) && f.Parent != null && feature.Name.Equals(f.Parent.Name)));
                if (dependFeature == null)
                {
                    removeDepFeatures.Add(feature);
                }
            }

            ICommitResult result = m_commit.Uninstall(removeFeatures, false);
            // Audit entries use removeDepFeatures, which can differ from the list actually sent to
            // the backend.
            LogEvent(DzWrappersAuditTrail.OpTypeFeature.Uninstall, result, removeDepFeatures);

            return result;
        }

        private IEnumerable<WindowsFeature> GetResultFeatures(IEnumerable<ICommitFeatureResult> featureResults)
        {
            foreach (var featureResult in featureResults)
            {
                var name = featureResult.Name;
                var displayName = featureResult.DisplayName;
                if (string.IsNullOrEmpty(name))
                {
                    Log.Warning("Empty feature returned from estimated commit, {0} ({1})", displayName, name ?? "<null>");
                }
                else
                {
                    WindowsFeature installedFeature;
                    m_nodes.TryGetValue(name, out installedFeature);
                    if (installedFeature == null)
                    {
                        Log.Warning("Cannot match feature returned from estimated commit, {0} ({1})", displayName, name);
                    }
                    else
                    {
                        yield return installedFeature;
                        // Results with an empty name or no matching node are logged and skipped,
                        // so the output can be shorter than the input.
                        installedFeature = null;
                    }
                }
            }
        }

        private IEnumerable<WindowsFeature> ExtractFeatureFromWhatIfOutput(IEnumerable<String> messages)
        {
            if (messages == null)
            {
                yield break;
            }

            // Each feature is yielded at most once, even if several messages mention it.
            var returnedFeatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var msg in messages)
            {
                // If Windows is not English version, this if will not work, in which case we should parse returned message
                // from pipeline and match the feature set.
                if (!msg.StartsWith("What if: ", StringComparison.OrdinalIgnoreCase) &&
                    !msg.StartsWith("WhatIf: ", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // What if: Performing operation 'Installation' on Target '[Web Server (IIS)] .NET Framework 4.5 Features".
                // What if: Performing operation 'Installation' on Target '[Web Server (IIS)] Web Server > Web-DigestLip'.
                // What if: Performing operation 'Removal' on Target '[Web Server (IIS)] Web Server Role (IIS) > Web-DigestLip'.
                // What if: Performing operation 'Removal' on Target '[Web Server (IIS)] Web Server Role (IIS)'.
                // What if: Performing operation 'Removal' on Target '[Web Server (IIS)] Web Server > ASP.NET > Web-Asp-Net'.
                foreach (var feature in m_nodes.Values)
                {
                    var rootNode = GetRootNode(feature);
                    // The pattern is "[Root] Display" followed by a single or double quote. Example: root
                    // "Web Server (IIS)" and feature "Web Server" give [Web Server (IIS)] Web
                    // Server".
                    var displayName = String.Format("[{0}] {1}", rootNode.DisplayName, feature.DisplayName);
                    // Only the first matching node per message is taken, so which feature wins
                    // depends on the dictionary's enumeration order.
                    if ((msg.IndexOf(displayName + "'", StringComparison.CurrentCultureIgnoreCase) >= 0 || msg.IndexOf(displayName + "\"", StringComparison.CurrentCultureIgnoreCase) >= 0) && !returnedFeatures.Contains(feature.Name))
                    {
                        yield return feature;
                        returnedFeatures.Add(feature.Name);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Follows Parent links to the top; a cycle in Parent would recurse without end.
        /// </summary>
        private WindowsFeature GetRootNode(WindowsFeature feature)
        {
            WindowsFeature result;
            if (feature.Parent == null)
            {
                result = feature;
            }
            else
            {
                result = GetRootNode(feature.Parent);
            }

            return result;
        }

        private void LogEvent(DzWrappersAuditTrail.OpTypeFeature opType, ICommitResult psResult, IEnumerable<WindowsFeature> features)
        {
            List<WindowsFeature> logedFeatures = new List<WindowsFeature>();

            foreach (var feature in features)
            {
                // Each feature is matched by Name or DisplayName, ignoring case, and only the
                // first matching result is used. A return code of 0 counts as logged.
                foreach (var featureResult in psResult.FeatureResults)
                {
                    if ((!string.IsNullOrEmpty(feature.Name) && feature.Name.Equals(featureResult.Name, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(feature.DisplayName) && feature.DisplayName.Equals(featureResult.DisplayName, StringComparison.OrdinalIgnoreCase)))
                    {
                        var code = featureResult.IsSuccess ?
                            new DzWrappersAuditTrail.FeatureOperation().Success(opType, feature.DisplayName) :
                            new DzWrappersAuditTrail.FeatureOperation().Failure(opType, feature.DisplayName, string.Join(" ", featureResult.Messages.Select(msg => msg.Text)));

                        if (code == 0)
                        {
                            logedFeatures.Add(feature);
                        }

                        break;
                    }
                }
            }

            // When the commit has overall errors, every feature not yet logged gets a failure
            // entry carrying the joined error messages. Without errors, unmatched features get no
            // entry.
            if (psResult.Errors.Count != 0)
            {
                foreach (var feature in features)
                {
                    if (!logedFeatures.Contains(feature))
                        new DzWrappersAuditTrail.FeatureOperation().Failure(opType, feature.DisplayName, string.Join(" ", psResult.Errors.Select(er => er.Messages)));
                }
            }
        }

        /// <summary>
        /// Pre-order depth-first walk. Roots and children are pushed in reverse so they come out in
        /// their original order.
        /// </summary>
        public IEnumerator<WindowsFeature> GetEnumerator()
        {
            var stack = new Stack<WindowsFeature>();
            foreach (var feature in m_roots.Reverse<WindowsFeature>())
            {
                stack.Push(feature);
            }
            while (stack.Count > 0)
            {
                var temp = stack.Pop();
                yield return temp;
                foreach (var child in temp.Children.Reverse<WindowsFeature>())
                {
                    stack.Push(child);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    };
}
