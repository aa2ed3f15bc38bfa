/*
 * Collects one or more license keys for the new-installation wizard, holding them as items of a
 * list view whose item Name is the key text. Keys come from the text box via the Add button, or
 * from a file with one key per line via Import. Both paths go through AddKeyItem, which skips keys
 * already listed and validates new ones before adding them. IsValid needs at least one key, and
 * LicenseKeys and LicenseKeySummary read the list back in display order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

// Zalmevik Framework
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;

// DirectAudit
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Properties;
using System.Diagnostics.CodeAnalysis;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using StreamReader = System.IO.StreamReader;

namespace Zalmevik.DirectAudit.Common.Wizards.NewInstallation
{

    /// <summary>
    /// A wizard page used to specify the DirectAudit license.
    /// </summary>
    public class LicensePage : WizardPage
    {
        public LicensePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the license keys.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] LicenseKeys
        {
            get
            {
                // Builds a new array on each call, so callers get a copy of the current list and
                // changing it does not affect the page.
                List<string> licenseKeys = new List<string>();
                foreach (ListViewItem item in m_keyList.Items)
                {
                    licenseKeys.Add(item.Text);
                }
                return licenseKeys.ToArray();
            }
        }

        /// <summary>
        /// Gets the license keys pretty printed.
        /// </summary>
        public string LicenseKeySummary
        {
            get
            {
                StringBuilder summary = new StringBuilder();
                foreach (ListViewItem item in m_keyList.Items)
                {
                    // Each key is formatted through the INDENT_SPACE resource and the results are
                    // joined with nothing added between them.
                    summary.AppendFormat(Resources.INDENT_SPACE, item.Text);
                }
                return summary.ToString();
            }
        }

        /// <summary>
        /// Gets whether the information in the page is valid or not.
        /// </summary>
        public override bool IsValid
        {
            // Only the count matters here, because every listed key was validated when it was
            // added.
            get { return (m_keyList.Items.Count > 0); }
        }

        /// <summary>
        /// Add a key to the list of keys.  We'll also make sure we have a valid key.
        /// </summary>
        private void AddKeyItem(string key)
        {
            // ContainsKey matches on item Name, which is set to the key text when the item is
            // added, so a repeated key is silently ignored without being validated again.
            if (!m_keyList.Items.ContainsKey(key))
            {
                // A failing key throws here, before the add, so the list only ever holds validated
                // keys.
                Validation.ValidateLicenseKey(key);
                m_keyList.Items.Add(key).Name = key;
            }
        }

        private void m_importButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Resources.LICENSE_IMPORT_FILE_FILTER;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Log.Verbose("Filename: {0}", dialog.FileName);
                    Cursor.Current = Cursors.WaitCursor;
                    // BeginUpdate holds off redrawing while many lines are added; the finally
                    // block ends it even if opening or reading the file fails.
                    m_keyList.BeginUpdate();
                    using (StreamReader reader = new StreamReader(dialog.FileName))
                    {
                        while (!reader.EndOfStream)
                        {
                            // Lines are used as read, without the trimming the Add button applies.
                            string line = reader.ReadLine();
                            try
                            {
                                AddKeyItem(line);
                                // The state change is reported only for keys that did not throw,
                                // one call per successful line.
                                StateChangedHandler(sender, e);
                            }
                            catch (DirectAuditException excp)
                            {
                                // A bad line is logged and skipped, and the import continues with
                                // the next line.
                                Log.Error("Invalid key '{0}', error: {1}", line, excp.Message);
                            } 
                        }
                    }
                }
                finally
                {
                    m_keyList.EndUpdate();
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        private void m_addButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The text is trimmed, so "  ABC " is stored as "ABC" and matches an existing
                // "ABC".
                AddKeyItem(m_key.Text.Trim());
                StateChangedHandler(sender, e);
            }
            catch (DirectAuditException excp)
            {
                // An invalid typed key is reported to the user and left in the text box.
                MessageBox.ShowWarning(excp.Message);
            }
        }

        private void m_removeButton_Click(object sender, EventArgs e)
        {
            foreach (object item in m_keyList.SelectedItems)
            {
                ((ListViewItem)item).Remove();
                StateChangedHandler(sender, e);
            }
        }

        private void m_keyList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove is available only while at least one key is selected.
            m_removeButton.Enabled = (m_keyList.SelectedItems.Count > 0);
        }

        private void m_key_TextChanged(object sender, EventArgs e)
        {
            // Add is enabled only for text that is not blank after trimming, matching the trim in
            // m_addButton_Click.
            m_addButton.Enabled = (m_key.Text.Trim().Length > 0);
        }

        private void LicensePage_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "DA-AdGd_W_New_Inst_Lic.html");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only on an explicit Dispose, not
            // during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicensePage));
            this.label1 = new System.Windows.Forms.Label();
            this.m_importLabel = new System.Windows.Forms.Label();
            this.m_importButton = new System.Windows.Forms.Button();
            this.m_removeButton = new System.Windows.Forms.Button();
            this.m_addButton = new System.Windows.Forms.Button();
            this.m_keyList = new System.Windows.Forms.ListView();
            this.m_key = new System.Windows.Forms.TextBox();
            this.m_keyLabel = new System.Windows.Forms.Label();
            this.m_licensePanel = new System.Windows.Forms.Panel();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_licensePanel.SuspendLayout();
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
            this.m_mainPanel.Controls.Add(this.m_licensePanel);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_importLabel
            // 
            resources.ApplyResources(this.m_importLabel, "m_importLabel");
            this.m_importLabel.Name = "m_importLabel";
            // 
            // m_importButton
            // 
            resources.ApplyResources(this.m_importButton, "m_importButton");
            this.m_importButton.Name = "m_importButton";
            this.m_importButton.Click += new System.EventHandler(this.m_importButton_Click);
            // 
            // m_removeButton
            // 
            resources.ApplyResources(this.m_removeButton, "m_removeButton");
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
            // 
            // m_addButton
            // 
            resources.ApplyResources(this.m_addButton, "m_addButton");
            this.m_addButton.Name = "m_addButton";
            this.m_addButton.Click += new System.EventHandler(this.m_addButton_Click);
            // 
            // m_keyList
            // 
            resources.ApplyResources(this.m_keyList, "m_keyList");
            this.m_keyList.Name = "m_keyList";
            this.m_keyList.UseCompatibleStateImageBehavior = false;
            this.m_keyList.View = System.Windows.Forms.View.List;
            this.m_keyList.SelectedIndexChanged += new System.EventHandler(this.m_keyList_SelectedIndexChanged);
            // 
            // m_key
            // 
            resources.ApplyResources(this.m_key, "m_key");
            this.m_key.Name = "m_key";
            this.m_key.TextChanged += new System.EventHandler(this.m_key_TextChanged);
            // 
            // m_keyLabel
            // 
            resources.ApplyResources(this.m_keyLabel, "m_keyLabel");
            this.m_keyLabel.Name = "m_keyLabel";
            // 
            // m_licensePanel
            // 
            this.m_licensePanel.Controls.Add(this.m_key);
            this.m_licensePanel.Controls.Add(this.m_keyLabel);
            this.m_licensePanel.Controls.Add(this.m_removeButton);
            this.m_licensePanel.Controls.Add(this.m_importLabel);
            this.m_licensePanel.Controls.Add(this.m_addButton);
            this.m_licensePanel.Controls.Add(this.m_importButton);
            this.m_licensePanel.Controls.Add(this.m_keyList);
            resources.ApplyResources(this.m_licensePanel, "m_licensePanel");
            this.m_licensePanel.Name = "m_licensePanel";
            // 
            // LicensePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the license keys.";
            this.Name = "LicensePage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "License";
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.LicensePage_HelpRequested);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.m_licensePanel.ResumeLayout(false);
            this.m_licensePanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label m_importLabel;
        private System.Windows.Forms.Button m_importButton;
        private System.Windows.Forms.Button m_removeButton;
        private System.Windows.Forms.Button m_addButton;
        /// <summary>
        /// Holds the keys themselves; each item's Text and Name are the key string.
        /// </summary>
        private System.Windows.Forms.ListView m_keyList;
        private System.Windows.Forms.TextBox m_key;
        private System.Windows.Forms.Label m_keyLabel;
        private System.Windows.Forms.Panel m_licensePanel;
    }
}
