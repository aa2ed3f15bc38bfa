/*
 * Shows the Windows features held by a shared WindowsFeatureManagerModel as a checkbox tree, and
 * passes the user's check changes back to that model. The model's load events clear the tree,
 * rebuild it and restore the Back button, with Back held in m_tmpPrevPage while a load runs. Its
 * confirm and check-changed events drive a dialog and checkbox updates. Every checkbox change the
 * page makes itself happens inside m_lock, and BeforeCheck acts only when the lock is free, so
 * those changes are not sent back to the model. IsValid allows moving on only after a user change
 * has left pending features.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Feature.Common;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    internal class RolesFeaturesPage : WizardPage
    {
        /// <summary>
        /// Guards against re-entry between programmatic checkbox updates and the BeforeCheck
        /// handler.
        /// </summary>
        private readonly UILock m_lock = new UILock();
        private WindowsFeatureManagerModel m_model;
        /// <summary>
        /// Maps each model node Key to its TreeNode, so model events can find the node to update;
        /// filled by RefreshTreeView and emptied on load start.
        /// </summary>
        private Dictionary<string, TreeNode> m_nodes;
        /// <summary>
        /// Holds PreviousPage while a load runs, so Back is unavailable until the load reports
        /// progress or ends.
        /// </summary>
        private WizardPage m_tmpPrevPage;
        /// <summary>
        /// True only after a user check leaves the model with pending features; reset to false when
        /// a load starts.
        /// </summary>
        private bool m_treeUpdated;
        private TableLayoutPanel tableLayoutPanel1;
        private Label m_desc;
        private NoDoubleClickTreeView m_featureView;
        private IContainer components = null;

        public RolesFeaturesPage(WindowsFeatureManagerModel model)
        {
            InitializeComponent();
            m_nodes = new Dictionary<string, TreeNode>();
            m_model = model;
            // The page depends on all five model events, so the model must raise them on the UI
            // thread for these handlers to touch controls safely.
            m_model.FeatureLoadStarted += ModelLoadTreeViewStart;
            m_model.FeatureLoadFinished += ModelLoadTreeViewEnd;
            m_model.FeatureLoadedChanged += FeatureLoadedProgressChanged;
            m_model.FeatureConfirm += ModelConfirmFeatureChange;
            m_model.FeatureCheckChanged += ModelCheckChanged;
        }

        /// <summary>
        /// Handles the load's progress report as the point where the tree is filled. It clears
        /// m_tmpPrevPage afterwards, so ModelLoadTreeViewEnd does not restore Back a second time.
        /// </summary>
        private void FeatureLoadedProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            m_featureView.UseWaitCursor = false;
            try
            {
                using (m_lock.Acquire())
                {
                    // Runs inside m_lock because setting Checked on new nodes raises BeforeCheck,
                    // which must not reach the model.
                    RefreshTreeView();
                    Log.Information("Finished loading Windows features in wizard.");
                }
            }
            finally
            {
                // allow user to go back again
                PreviousPage = m_tmpPrevPage;
                m_tmpPrevPage = null;
                StateChangedHandler(sender, e);
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the page is hosted by a wizard that is not a
        /// WindowsFeatureWizard.
        /// </summary>
        public new WindowsFeatureWizard Wizard
        {
            get { return (WindowsFeatureWizard)base.Wizard; }
        }

        public override bool IsValid
        {
            // Example: just after a reload m_treeUpdated is false, so Next stays blocked until the
            // user checks a node and GetPendingFeatures returns at least one item.
            get { return !m_model.IsTreeOutdated && m_treeUpdated; }
        }

        // This method is called when the wizard type changes.
        // Change the UI accordingly.
        public void UpdateOnWizardType()
        {
            // Any action other than Add gets the Remove texts.
            Title = m_model.Action == ActionType.Add
                ? Resources.RolesFeaturesPageTitleAdd
                : Resources.RolesFeaturesPageTitleRemove;

            m_desc.Text = m_model.Action == ActionType.Add
                ? Resources.RolesFeaturesPageDescAdd
                : Resources.RolesFeaturesPageDescRemove;
        }

        /// <summary>
        /// Builds the tree breadth-first. For example, with roots A and B, where A has children A1
        /// and A2, it adds A and B, then A1 and A2 under A, then looks at B, A1 and A2 for
        /// children. It expects m_nodes and the view to be empty, as ModelLoadTreeViewStart leaves
        /// them; a repeated Key makes Dictionary.Add throw.
        /// </summary>
        private void RefreshTreeView()
        {
            try
            {
                // BeginUpdate stops the view from repainting for each added node; the finally
                // block makes sure EndUpdate runs even if a build step throws.
                m_featureView.BeginUpdate();
                Queue<TreeNodeModel> queue = new Queue<TreeNodeModel>();
                foreach (var root in m_model.GetRootFeatureNodes())
                {
                    queue.Enqueue(root);
                    TreeNode tn = new TreeNode(root.Text);
                    tn.Checked = root.IsChecked;
                    if (!root.IsEnabled)
                    {
                        tn.ForeColor = Color.DarkGray;
                        tn.ImageIndex = tn.SelectedImageIndex = 1; // gray image
                    }
                    tn.Tag = root;
                    m_featureView.Nodes.Add(tn);
                    m_nodes.Add(root.Key, tn);
                }
                while (queue.Count > 0)
                {
                    var current = queue.Dequeue();
                    // A parent is always entered in m_nodes before it is dequeued, so this lookup
                    // succeeds.
                    TreeNode parentTn = m_nodes[current.Key];

                    foreach (var child in current.Children)
                    {
                        queue.Enqueue(child);
                        TreeNode tn = new TreeNode(child.Text);
                        tn.Checked = child.IsChecked;
                        if (!child.IsEnabled)
                        {
                            tn.ForeColor = Color.DarkGray;
                            tn.ImageIndex = 1; // gray image
                        }
                        tn.Tag = child;
                        parentTn.Nodes.Add(tn);
                        m_nodes.Add(child.Key, tn);
                    }
                }
            }
            finally
            {
                m_featureView.EndUpdate();
            }
        }

        /// <summary>
        /// Copies model check states onto enabled nodes only; disabled nodes and nodes whose Tag is
        /// not a TreeNodeModel keep what they show.
        /// </summary>
        private void RefreshCheckboxStates()
        {
            foreach (var tn in m_nodes.Values)
            {
                TreeNodeModel tnm = tn.Tag as TreeNodeModel;
                if (tnm == null)
                    continue;
                if (tnm.IsEnabled)
                {
                    // Assigning only on a real difference avoids raising BeforeCheck for nodes
                    // that have not changed.
                    if (tn.Checked != tnm.IsChecked)
                        tn.Checked = tnm.IsChecked;
                }
            }
        }

        /// <summary>
        /// Clears both the view and m_nodes so the next RefreshTreeView starts empty and raises no
        /// duplicate-key error.
        /// </summary>
        private void ModelLoadTreeViewStart(object sender, EventArgs e)
        {
            Log.Information("Start loading Windows features in wizard...");
            m_featureView.UseWaitCursor = true;
            m_nodes.Clear();
            m_featureView.Nodes.Clear();
            m_treeUpdated = false;
            // don't allow user to go back while loading
            m_tmpPrevPage = PreviousPage;
            PreviousPage = null;
            // Lets the wizard re-read IsValid and PreviousPage now that Back is hidden and the
            // page is invalid.
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Reports the outcome, and restores Back and the cursor if no progress was reported.
        /// The tree rebuild happens in FeatureLoadedProgressChanged.
        /// </summary>
        private void ModelLoadTreeViewEnd(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Warning("Error loading Windows features in wizard.");
                Log.Warning(e.Error.ToString());
                MessageBox.ShowError(this, Resources.LoadFeaturesFail, e.Error);
            }
            else if (e.Cancelled)
            {
                Log.Information("Loading Windows features in wizard cancelled.");
            }
            m_featureView.UseWaitCursor = false;
            // m_tmpPrevPage is still set only if no progress report came, which happens on error
            // or cancel.
            if (m_tmpPrevPage != null)
            {
                PreviousPage = m_tmpPrevPage;
                m_tmpPrevPage = null;
            }
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Shows a modal dialog while holding m_lock and reports a refusal to the model through
        /// e.Cancel; any result other than OK counts as a refusal.
        /// </summary>
        private void ModelConfirmFeatureChange(object sender, WindowsFeatureManagerModel.FeatureConfirmEventArgs e)
        {
            using (m_lock.Acquire())
            {
                Log.Information("Prompt user to confirm {0} '{1}'", e.IsAdd ? "adding" : "removing", e.Feature.DisplayName);
                using (ConfirmFeatures confirm = new ConfirmFeatures(e.IsAdd, e.Feature, e.DependentTree))
                {
                    DialogResult dr = confirm.ShowDialog(this);
                    if (dr != DialogResult.OK)
                    {
                        Log.Information(" - User cancel the action.");
                        e.Cancel = true;
                    }
                    else
                    {
                        Log.Information(" - User confirm the action.");
                    }
                }
            }
        }

        /// <summary>
        /// Copies the model's new check states onto the matching nodes. Keys missing from m_nodes
        /// are logged and skipped, not treated as errors.
        /// </summary>
        private void ModelCheckChanged(object sender, WindowsFeatureManagerModel.FeatureCheckChangedEventArgs e)
        {
            using (m_lock.Acquire())
            {
                foreach (var tnm in e.TreeNodes)
                {
                    TreeNode tn;
                    if (!m_nodes.TryGetValue(tnm.Key, out tn))
                    {
                        Log.Warning("Failed to get tree node for node model '{0}'", tnm.Key);
                        continue;
                    }
                    tn.Checked = tnm.IsChecked;
                }
                StateChangedHandler(sender, e);
            }
        }

        /// <summary>
        /// If the model does not start a reload (the call returns false), the existing tree is kept
        /// and only its checkboxes are synced.
        /// </summary>
        private void RolesFeaturesPage_PageActive(object sender, Wizard.WizardEventArgs args)
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    if (!m_model.StartLoadFeatureTreeIfOutdated())
                        RefreshCheckboxStates();
                }
            }
        }

        /// <summary>
        /// Acts only when m_lock is free, so only user clicks reach the model. A disabled node is
        /// always refused. For an enabled node the model accepts or rejects the change, and a
        /// rejection sets e.Cancel to keep the old state.
        /// </summary>
        private void m_featureView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (!m_lock.IsAcquired)
            {
                using (m_lock.Acquire())
                {
                    TreeNodeModel tnm = (TreeNodeModel)e.Node.Tag;
                    if (tnm.IsEnabled)
                    {
                        Log.Information("'{0}' {1}.", tnm.Feature.DisplayName, e.Node.Checked ? "unchecked" : "checked");
                        Boolean res = m_model.FeatureTreeOnBeforeCheck(tnm);
                        if (res)
                            Log.Information("'{0}' {1} accepted.", tnm.Feature.DisplayName, e.Node.Checked ? "unchecked" : "checked");
                        else
                        {
                            e.Cancel = true;
                            Log.Information("'{0}' {1} rejected.", tnm.Feature.DisplayName, e.Node.Checked ? "checked" : "unchecked");
                        }

                        var features = m_model.GetPendingFeatures();
                        // Recomputed after every handled click, whether it was accepted or not, so
                        // unchecking the last pending feature makes the page invalid again.
                        m_treeUpdated = features.Any();

                        StateChangedHandler(sender, e);
                    }
                    else
                    {
                        Log.Verbose("Feature {0} was disabled.", tnm.Feature.DisplayName);
                        e.Cancel = true;
                    }
                }
            }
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
        /// Lays out the description in row 0 and the tree in row 2, with a fixed 10-pixel spacer
        /// row between them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.m_featureView = new NoDoubleClickTreeView();
            this.m_desc = new Label();
            this.m_mainPanel.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_headerTitle
            // 
            this.m_headerTitle.Size = new Size(248, 20);
            this.m_headerTitle.Text = "Select Server Roles and Features";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right);
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.m_featureView, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_desc, 0, 0);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(542, 285);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_featureView
            // 
            this.m_featureView.CheckBoxes = true;
            this.m_featureView.Dock = DockStyle.Fill;
            this.m_featureView.Location = new Point(3, 26);
            this.m_featureView.Name = "m_featureView";
            this.m_featureView.Size = new Size(536, 256);
            this.m_featureView.TabIndex = 4;
            this.m_featureView.BeforeCheck += new TreeViewCancelEventHandler(this.m_featureView_BeforeCheck);
            // 
            // m_desc
            // 
            this.m_desc.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.m_desc, 3);
            this.m_desc.Location = new Point(0, 0);
            this.m_desc.Margin = new Padding(0);
            this.m_desc.Name = "m_desc";
            this.m_desc.Size = new Size(293, 13);
            this.m_desc.TabIndex = 3;
            this.m_desc.Text = "Select one or more roles and features to install on this server.";
            // 
            // RolesFeaturesPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "RolesFeaturesPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Select Server Roles and Features";
            this.PageActive += new Wizard.WizardEventHandler(this.RolesFeaturesPage_PageActive);
            this.m_mainPanel.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
