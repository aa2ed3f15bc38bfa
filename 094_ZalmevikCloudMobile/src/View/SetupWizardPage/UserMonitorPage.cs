/*
 * Shows one checkable list row per domain from the model and checks each enabled domain with a
 * per-domain helper call, using the credentials stored for that domain. Each row's Tag holds the
 * same settings object the model owns, so validation and edits change the model objects directly,
 * and UpdateListViewItem repaints the row afterwards. OnLoad initializes the model and then
 * validates every listed row; ticking a box or editing credentials revalidates only that domain.
 * IsValid turns true only after loading has finished and no domain is Invalid. OnNext blocks on
 * any Invalid domain and asks for confirmation while enabled domains are still Pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;

using Zalmevik.Cloud.Mobile.Properties;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    /// <summary>
    /// Summary description for UserMonitorPage.
    /// </summary>
    public class UserMonitorPage : PageBase
    {
        /// <summary>
        /// Set only after MyModel.Initialize returns; if Initialize throws it stays false, so the
        /// page can never become valid.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// Recomputed at the end of each ValidateUserInputForDomains run and forced to false while
        /// a run is in progress.
        /// </summary>
        private bool m_isValid;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_edit;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView m_view;
        private System.Windows.Forms.ColumnHeader m_columnDomain;
        private System.Windows.Forms.ColumnHeader m_columnCredential;
        private System.Windows.Forms.ColumnHeader m_columnCheckbox;
        private System.Windows.Forms.ColumnHeader m_columnStatus;
        private System.Windows.Forms.Label m_loadingMessage;

        public UserMonitorPage()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Model for this page as IUserMonitorModel.
        /// </summary>
        private IUserMonitorModel MyModel
        {
            get { return Model as IUserMonitorModel; }
        }

        public override bool IsValid
        {
            get 
            { 
                // Both flags are needed because m_isValid alone would be true on a page that has
                // not finished loading.
                return m_initialized && m_isValid; 
            }
        }

        protected async override void OnLoad(EventArgs e)
        {
            // The finally below hides the loading message and wait cursor whether Initialize or
            // validation completes or throws.
            base.OnLoad(e);

            // Display loading message
            ShowMessage(Resx.GetString(() => Resources.LISTVIEW_ITEM_USERMONITOR_LOADING));
            m_view.UseWaitCursor = true;

            try
            {
                // Retrieve configuration and update our UI
                await MyModel.Initialize();
                // Validation reads the domains from the list rows, not from the model, so only
                // rows that UpdateUI has already added get checked.
                m_initialized = true;

                // Trigger validation for all domains whatever their initial state is
                await this.ValidateUserInputForDomains((domain) => true);
            }
            finally
            {
                ShowMessage(null);
                m_view.UseWaitCursor = false;
            }
        }

        protected override void InitializeFromModel()
        {
            base.InitializeFromModel();
            this.UpdateUI();
        }

        /// <summary>
        /// Scans rows in list order and returns at the first Invalid domain with Cancel set,
        /// leaving the model and base.OnNext untouched. For example, with rows A (enabled, Pending)
        /// and B (Invalid), A is collected, then B cancels. A disabled row that is Pending matches
        /// neither branch and is just collected.
        /// </summary>
        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            var allDomainsInfo = new List<UserMonitorPerDomainSettings>();
            var validatingDomains = new List<UserMonitorPerDomainSettings>();
            foreach (var item in m_view.Items.OfType<ListViewItem>().Select(p => p.Tag as UserMonitorPerDomainSettings).Where(p => (p != null)))
            {
                allDomainsInfo.Add(item);

                // If not validated, validation is probably still in progress
                if ((item.Enabled) && (item.Status == UserMonitorValidationStatus.Pending))
                {
                    validatingDomains.Add(item);
                }

                // If failed, cancel the page
                else if (item.Status == UserMonitorValidationStatus.Invalid)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Ask user confirmation to change the owner of "deleted objects" container on DCs that required it
            if ((validatingDomains.Any()) && (Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resx.GetString(() => Resources.ASK_CHANGING_OWNER_OF_DELETED_OBJECT_CONTAINER)) != DialogResult.Yes))
            {
                // Declining sets Cancel, but execution continues: the domains are still written to
                // the model and base.OnNext still gets the cancelled arguments.
                e.Cancel = true;
            }

            // These are the same objects held in the row Tags, so the model already carried the
            // page's edits; this assigns the list in row order.
            MyModel.Domains = allDomainsInfo;

            base.OnNext(sender, e);
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            // Only a change to Domains refreshes the list; other property changes are ignored
            // here.
            MyModel.HandlePropertyChanged(propertyName, m => m.Domains, (v) => this.UpdateUI());
        }

        private void ShowMessage(string message)
        {
            // Display the message
            if (string.IsNullOrEmpty(message))
            {
                m_loadingMessage.Visible = false;
            }
            else
            {
                m_loadingMessage.Visible = true;
                m_loadingMessage.Text = message;
            }
        }

        private void UpdateUI()
        {
            // When Domains is null the rows are left as they are and only the edit button state is
            // refreshed.
            if (MyModel.Domains != null)
            {
                // If the list changed, update everything
                if (!m_view.Items.OfType<ListViewItem>().Select(p => p.Tag as UserMonitorPerDomainSettings).Where(p => p != null).Select(p => p.Domain).SequenceEqual(MyModel.Domains.Select(p => p.Domain)))
                {
                    // The rows are compared by domain name and order. For example, rows [a, b]
                    // against model [b, a] do not match and cause a full rebuild, while a matching
                    // sequence updates rows in place and keeps the selection.
                    m_view.BeginUpdate();
                    try
                    {
                        // Once rows arrive, the loading overlay is hidden so it no longer covers
                        // the list.
                        ShowMessage(null);
                        m_view.Items.Clear();

                        foreach (var item in MyModel.Domains)
                        {
                            var listItem = new ListViewItem();
                            UpdateListViewItem(listItem, item);
                            m_view.Items.Add(listItem);
                        }
                    }
                    finally
                    {
                        m_view.EndUpdate();
                    }
                }

                // Update listview items with new data
                else
                {
                    foreach (var item in MyModel.Domains)
                    {
                        // Rows are matched by domain name, and UpdateListViewItem re-points the
                        // Tag to the model's current object for that domain.
                        var listItem = FindListViewItem(item);
                        if (listItem != null)
                        {
                            UpdateListViewItem(listItem, item);
                        }
                    }
                }
            }

            m_edit.Enabled = m_view.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Linear search comparing Domain strings with ==, which is ordinal and case-sensitive. It
        /// returns the first matching row, or null when no row matches.
        /// </summary>
        private ListViewItem FindListViewItem(UserMonitorPerDomainSettings model)
        {
            foreach (ListViewItem item in m_view.Items)
            {
                var modelItem = item.Tag as UserMonitorPerDomainSettings;
                if ((modelItem != null) && (modelItem.Domain == model.Domain))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Rewrites the whole row from the settings. The credential column falls back to the
        /// current-credential text when Username is null. The status column is filled only for
        /// Invalid, so any other status leaves it empty.
        /// </summary>
        private void UpdateListViewItem(ListViewItem listItem, UserMonitorPerDomainSettings item)
        {
            listItem.Tag = item;
            listItem.Checked = item.Enabled;
            listItem.SubItems.Clear();
            listItem.SubItems.Add(item.Domain);
            listItem.SubItems.Add(item.Username ?? Resx.GetString(()=> Resources.USE_CURRENT_CREDENTIAL));

            if (item.Status == UserMonitorValidationStatus.Invalid)
            {
                listItem.SubItems.Add(item.ErrorMessage);
            }
        }

        private void m_view_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row can be selected.
            m_edit.Enabled = m_view.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The checkbox state is copied into the settings before the dialog opens, so it is kept
        /// even if the user cancels. Only OK changes the credentials and triggers revalidation of
        /// that one domain.
        /// </summary>
        private async void m_edit_Click(object sender, EventArgs e)
        {
            // Find listview item currently visible in UI
            var listItem = m_view.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (listItem == null)
            {
                return;
            }

            // Update model according to UI
            var perDomainSetting = listItem.Tag as UserMonitorPerDomainSettings;
            perDomainSetting.Enabled = listItem.Checked;

            // Ask user to type the credential manually
            var dialog = new CredentialSelectionDialog(perDomainSetting.Domain, perDomainSetting.Username, perDomainSetting.Password);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Update the model and UI
                perDomainSetting.Username = dialog.Username;
                perDomainSetting.Password = dialog.Password;
                UpdateListViewItem(listItem, perDomainSetting);

                // Always trigger validation
                await this.ValidateUserInputForDomains((domain) => (domain.Domain == perDomainSetting.Domain));
            }
        }

        /// <summary>
        /// Rows without a settings Tag are ignored. Unticking a row marks it Skipped without
        /// running a check, and ticking it starts a check.
        /// </summary>
        private async void m_view_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            var lvItem = e.Item;
            var perDomainSetting = lvItem.Tag as UserMonitorPerDomainSettings;
            if (perDomainSetting != null)
            {
                // Update the model
                perDomainSetting.Enabled = lvItem.Checked;

                // Trigger validation if enabled/disabled
                await this.ValidateUserInputForDomains((domain) => (domain.Domain == perDomainSetting.Domain));
            }
        }

        /// <summary>
        /// Selects domains from the list rows with the predicate and marks them Pending or Skipped.
        /// It then awaits checks on the enabled ones together and sets m_isValid only if no listed
        /// domain is Invalid. Example: with A (enabled, Invalid) and B (Valid), unticking A makes A
        /// Skipped, runs no check, and m_isValid becomes true.
        /// </summary>
        private async Task ValidateUserInputForDomains(Func<UserMonitorPerDomainSettings, bool> domainSelector)
        {
            // Find all domains we know and all domains selected by user
            var allDomainsInfo = m_view.Items.OfType<ListViewItem>().Select(p => p.Tag as UserMonitorPerDomainSettings).Where(p => p != null).ToList();
            var domainsToValidate = allDomainsInfo.Where(domainSelector).ToList();

            // Reset status for all domains
            m_isValid = false;
            // StateChangedHandler is called before and after the checks, so the wizard sees the
            // page as invalid while they run and sees the final result afterwards.
            this.StateChangedHandler(null, EventArgs.Empty);

            // Mark all domains whose status could change as "unknown"
            foreach (var item in domainsToValidate)
            {
                // Pending marks a check that is still outstanding, which OnNext uses to ask for
                // confirmation. The error text is cleared so a stale message does not stay in the
                // row.
                item.Status = item.Enabled ? UserMonitorValidationStatus.Pending : UserMonitorValidationStatus.Skipped;
                item.ErrorMessage = null;

                var listItem = FindListViewItem(item);
                if (listItem != null)
                {
                    UpdateListViewItem(listItem, item);
                }
            }

            // Trigger validation for "enabled" domains whose status changed or all if no domain specified
            await Task.WhenAll(domainsToValidate.Where(d => d.Enabled).Select(ValidateDomain));

            // We are valid iff no domain failed validation
            m_isValid = allDomainsInfo.All(p => p.Status != UserMonitorValidationStatus.Invalid);

            this.StateChangedHandler(null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the helper check for one domain with its stored credentials and disposes the helper
        /// before setting the status. A false result gives Invalid with no message, so the status
        /// column stays blank. A not-found directory exception gives a specific hint, and any other
        /// exception gives a generic message. The row is repainted last.
        /// </summary>
        private async Task ValidateDomain(UserMonitorPerDomainSettings domainInfo)
        {
            // Delegate permission and update the UI accordingly
            try
            {
                bool valid;
                using (var helper = new DelegationHelper(domainInfo.Domain, domainInfo.Username, domainInfo.Password))
                {
                    valid = await helper.CanReadPermissionsOfDeletedObjects();
                }

                domainInfo.Status = valid ?
                    UserMonitorValidationStatus.Valid :
                    UserMonitorValidationStatus.Invalid;
            }
            catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException ex)
            {
                Zalmevik.Garratia.Log.Warning("Failed to check deleted object container, Exception: {0}", ex);
                domainInfo.ErrorMessage = Resx.GetString(() => Resources.DELETED_OBJECT_CONTAINER_DELEGATION_STATUS_INVALID_HINT);
                domainInfo.Status = UserMonitorValidationStatus.Invalid;
            }
            catch (Exception ex)
            {
                Zalmevik.Garratia.Log.Warning("Cannot delegate permission on Deleted Objects container, Exception: {0}", ex);
                domainInfo.ErrorMessage = Resx.GetString(() => Resources.DELETED_OBJECT_CONTAINER_UNEXPECTED_EXCEPTION);

                // In case of unexpected exceptions, we'll not check and just leave a warning
                domainInfo.Status = UserMonitorValidationStatus.Invalid;
            }

            // Update listview item
            var listItem = FindListViewItem(domainInfo);
            if (listItem != null)
            {
                UpdateListViewItem(listItem, domainInfo);
            }
        }

        /// <summary>
        /// Disposes designer components only on explicit disposal, then defers to the base page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The loading label is added to the page's own controls and moved to child index 0 last,
        /// so it sits above the main panel and covers the list while it is visible.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserMonitorPage));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_edit = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_view = new System.Windows.Forms.ListView();
            this.m_columnCheckbox = new System.Windows.Forms.ColumnHeader();
            this.m_columnDomain = new System.Windows.Forms.ColumnHeader();
            this.m_columnCredential = new System.Windows.Forms.ColumnHeader();
            this.m_columnStatus = new System.Windows.Forms.ColumnHeader();
            this.m_loadingMessage = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_edit, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_view, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_edit
            // 
            resources.ApplyResources(this.m_edit, "m_edit");
            this.m_edit.Name = "m_edit";
            this.m_edit.UseVisualStyleBackColor = true;
            this.m_edit.Click += new System.EventHandler(this.m_edit_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
            this.label1.Name = "label1";
            // 
            // m_view
            // 
            resources.ApplyResources(this.m_view, "m_view");
            this.m_view.CheckBoxes = true;
            this.m_view.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_columnCheckbox,
            this.m_columnDomain,
            this.m_columnCredential,
            this.m_columnStatus});
            this.m_view.FullRowSelect = true;
            this.m_view.MultiSelect = false;
            this.m_view.Name = "m_view";
            this.m_view.ShowItemToolTips = true;
            this.m_view.UseCompatibleStateImageBehavior = false;
            this.m_view.View = System.Windows.Forms.View.Details;
            this.m_view.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.m_view_ItemChecked);
            this.m_view.SelectedIndexChanged += new System.EventHandler(this.m_view_SelectedIndexChanged);
            // 
            // m_columnCheckbox
            // 
            resources.ApplyResources(this.m_columnCheckbox, "m_columnCheckbox");
            // 
            // m_columnDomain
            // 
            resources.ApplyResources(this.m_columnDomain, "m_columnDomain");
            // 
            // m_columnCredential
            // 
            resources.ApplyResources(this.m_columnCredential, "m_columnCredential");
            // 
            // m_columnStatus
            // 
            resources.ApplyResources(this.m_columnStatus, "m_columnStatus");
            // 
            // m_loadingMessage
            // 
            resources.ApplyResources(this.m_loadingMessage, "m_loadingMessage");
            this.m_loadingMessage.BackColor = System.Drawing.SystemColors.Window;
            this.m_loadingMessage.Name = "m_loadingMessage";
            // 
            // UserMonitorPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_loadingMessage);
            this.Description = "Assign connector permission for user delete activities.";
            this.Name = "UserMonitorPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Connector Configuration";
            this.Controls.SetChildIndex(this.m_mainPanel, 0);
            this.Controls.SetChildIndex(this.panel3, 0);
            this.Controls.SetChildIndex(this.m_loadingMessage, 0);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// One instance per domain; the model's list and the list row's Tag refer to the same object.
    /// </summary>
    public class UserMonitorPerDomainSettings
    {
        public bool Enabled { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }    // null if user use current credential
        public string Password { get; set; }
        /// <summary>
        /// Set to Pending or Skipped when a check starts, and to Valid or Invalid when
        /// ValidateDomain finishes.
        /// </summary>
        public UserMonitorValidationStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
