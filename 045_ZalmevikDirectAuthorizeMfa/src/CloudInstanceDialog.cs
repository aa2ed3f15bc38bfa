/*
 * Shows a modal picker of the Zalmevik Identity Platform instances for the current domain and
 * exposes the one the user confirms. ShowDialog first makes sure there is a tenant list, fetching
 * one through GetTenant when the caller passed none. It opens the form only if at least one tenant
 * exists. OnLoad then fills the list, with one row per host, and preselects the previously chosen
 * host. UpdateControls keeps OK usable only for a single selection that differs from that previous
 * host, and the OK click stores the choice in SelectedTenant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Client;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class CloudInstanceDialog : Form
    {
        /// <summary>
        /// Tenants to list; a null or empty list is replaced by ShowDialog before the form opens.
        /// </summary>
        private List<TenantInfo> m_tenants;
        /// <summary>
        /// Instance chosen earlier, or null; its host is preselected but cannot be confirmed again.
        /// </summary>
        private Uri m_previousSelected;

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private ListView m_list;
        private ColumnHeader columnHeader1;
        private Button m_okButton;
        private Button m_cancelButton;
        private Label label1;

        public CloudInstanceDialog() : this(new List<TenantInfo>(), null) { }

        public CloudInstanceDialog(List<TenantInfo> tenant) : this(tenant, null) { }

        public CloudInstanceDialog(List<TenantInfo> tenant, Uri previousSelected)
        {
            InitializeComponent();
            m_tenants = tenant;
            m_previousSelected = previousSelected;
        }

        /// <summary>
        /// Hides Form.ShowDialog; returns None without showing the form when no tenant is found or
        /// loading throws, after telling the user by message box.
        /// </summary>
        public DialogResult ShowDialog()
        {
            DialogResult result = DialogResult.None;
            try
            {
                if (m_tenants == null || m_tenants.Count == 0)
                {
                    m_tenants = GetTenant();
                }
                if (m_tenants.Count > 0)
                {
                    result = base.ShowDialog();
                }
                else
                {
                    MessageBox.ShowWarning("No Platform instance found in current Active Directory server.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Failed to get the Platform instances", ex);
            }
            return result;
        }

        /// <summary>
        /// Asks MfaHelper first; if that throws, builds tenants from the available connectors
        /// instead, and only a failure of both escapes as ZalmevikException.
        /// </summary>
        private static List<TenantInfo> GetTenant()
        {
            ConnectorType type = MfaHelper.GetConnectorType(true);
            List<TenantInfo> tenants;
            try
            {
                // A null answer becomes an empty list, so callers can test Count directly.
                tenants = MfaHelper.GetTenant(type, SystemInfo.GetDomainName()) ?? new List<TenantInfo>();
            }
            catch (Exception)
            {
                try
                {
                    var result = new List<TenantInfo>();
                    var connectors = ConfigClient.GetAvailableConnectors(SystemInfo.GetDomainName(), false, type)
                        .Select(c => new { c.TenantId, c.Tenant }).Distinct().ToList();
                    foreach (var c in connectors)
                    {
                        result.Add(new TenantInfo { Id = c.TenantId, Url = c.Tenant });
                    }
                    tenants = result;
                }
                catch (Exception e)
                {
                    throw new ZalmevikException("Cannot get the domain name", e);
                }
            }
            return tenants;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (m_tenants != null)
            {
                foreach (var t in m_tenants)
                {
                    // Rows are keyed by host, so a later tenant with the same host but another Id
                    // is skipped.
                    if (!m_list.Items.ContainsKey(t.Url.DnsSafeHost))
                    {
                        var item = m_list.Items.Add(string.Format("{0} ({1})", t.Id, t.Url.DnsSafeHost));
                        item.Name = t.Url.DnsSafeHost;
                        item.Tag = t;
                        item.Selected = m_previousSelected != null && t.Url.DnsSafeHost == m_previousSelected.DnsSafeHost;
                    }
                }
            }
            UpdateControls();
        }

        public TenantInfo SelectedTenant
        {
            get;
            private set;
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so the count is 0 or 1; with 0 the click does nothing.
            if (m_list.SelectedItems.Count == 1)
            {
                SelectedTenant = (TenantInfo) m_list.SelectedItems[0].Tag;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void m_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            // The selected host must differ from the previous one, so picking the current instance
            // again leaves OK disabled.
            m_okButton.Enabled = m_list.SelectedItems.Count == 1 &&
                                 (m_previousSelected == null || ((TenantInfo)m_list.SelectedItems[0].Tag).Url.DnsSafeHost != m_previousSelected.DnsSafeHost);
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
        /// The list spans both columns of the middle row, which takes all spare height;
        /// AcceptButton and CancelButton bind Enter and Escape.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.m_list = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.m_okButton = new Button();
            this.m_cancelButton = new Button();
            this.label1 = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 78.73418F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 21.26582F));
            this.tableLayoutPanel1.Controls.Add(this.m_list, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_okButton, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_cancelButton, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(395, 271);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // m_list
            // 
            this.m_list.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1});
            this.tableLayoutPanel1.SetColumnSpan(this.m_list, 2);
            this.m_list.Dock = DockStyle.Fill;
            this.m_list.FullRowSelect = true;
            this.m_list.HeaderStyle = ColumnHeaderStyle.None;
            this.m_list.Location = new System.Drawing.Point(6, 22);
            this.m_list.Margin = new Padding(6, 3, 3, 3);
            this.m_list.MultiSelect = false;
            this.m_list.Name = "m_list";
            this.m_list.Size = new System.Drawing.Size(386, 217);
            this.m_list.TabIndex = 1;
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = View.Details;
            this.m_list.SelectedIndexChanged += new EventHandler(this.m_list_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Zalmevik Identity Platform Instances";
            this.columnHeader1.Width = 382;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_okButton.DialogResult = DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(232, 245);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_cancelButton.DialogResult = DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(317, 245);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Margin = new Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(306, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Select the trusted Zalmevik Identity Platform instance from below:";
            // 
            // CloudInstanceDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(419, 295);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CloudInstanceDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Zalmevik Identity Platform Instance";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
