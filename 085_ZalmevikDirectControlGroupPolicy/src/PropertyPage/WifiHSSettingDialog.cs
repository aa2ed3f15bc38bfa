/*
 * Modal dialog that edits a comma-separated list of hotspot setting values, for one of four
 * setting kinds chosen by DialogType. The constructor sets the title and column header for that
 * kind and splits any given string into list rows. Add and edit open a WifiTextSettingDialog of
 * the same kind for a single value. OK joins the rows back into EncodedString, which the caller
 * reads after the dialog closes. Cancel leaves EncodedString unchanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Zalmevik.Garratia.Windows;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Create a new Dialog to list items and to let administrator edit the item list.
    /// </summary>
    public class WifiHSSettingDialog : BaseForm
    {
        /// <summary>
        /// Stays at its default RoamingDialog if the constructor gets a value outside the four
        /// cases; passed to every WifiTextSettingDialog opened from here.
        /// </summary>
        private readonly WifiHSSettingDialog.DialogType m_dialogType;

        private IContainer components;
        private ListView m_list;
        private ColumnHeader m_listHeader;
        private Button m_add;
        private Button m_edit;
        private Button m_remove;
        private Button m_Ok;
        private Button m_cancel;

        /// <summary>
        /// Create a hotspot setting edit dialog
        /// </summary>
        /// <param name="dialogType">Dialog type</param>
        /// <param name="storeData">Init the dialog with this data</param>
        public WifiHSSettingDialog(
            DialogType dialogType, 
            string storeData = null)
        {
            InitializeComponent();
            switch (dialogType)
            {
                case DialogType.RoamingDialog:
                    this.Text = Properties.Resources.POLICY_WIFI_RoamingConsortiumOISetting_TITLE;
                    m_listHeader.Text = Properties.Resources.POLICY_WIFI_RoamingConsortiumOISetting_COLUMNHEADER;
                    m_dialogType = dialogType;
                    break;
                case DialogType.RealmNameDialog:
                    this.Text = Properties.Resources.POLICY_WIFI_NAIRealmNameSetting_TITLE;
                    m_listHeader.Text = Properties.Resources.POLICY_WIFI_NAIRealmNameSetting_COLUMNHEADER;
                    m_dialogType = dialogType;
                    break;
                case DialogType.MccAndMncDialog:
                    this.Text = Properties.Resources.POLICY_WIFI_MCCMNCPairSetting_TITLE;
                    m_listHeader.Text =  Properties.Resources.POLICY_WIFI_MCCMNCPairSetting_COLUMNHEADER;
                    m_dialogType = dialogType;
                    break;
                case DialogType.TLSServerDialog:
                    this.Text = Properties.Resources.POLICY_WIFI_AcceptedServerNameSetting_TITLE;
                    m_listHeader.Text =Properties.Resources.POLICY_WIFI_AcceptedServerNameSetting_COLUMNHEADER;
                    m_dialogType = dialogType;
                    break;
            }

            // Null or blank data leaves the list empty.
            if (!string.IsNullOrWhiteSpace(storeData))
            {
                this.LoadData(storeData);
            }
        }

        /// <summary>
        /// Set only by m_OK_Click, so it stays null until OK is pressed.
        /// </summary>
        public string EncodedString { get; private set; }

        /// <summary>
        /// Fill the item list
        /// </summary>
        /// <param name="text">The given item list</param>
        private void LoadData(string text)
        {
            this.m_list.Items.Clear();
            if (!string.IsNullOrEmpty(text))
            {
                // Entries are split on commas, empty ones dropped, and each trimmed; for example
                // "a, b,,c" gives the rows a, b and c, while an entry of only spaces survives the
                // split and becomes an empty row.
                string[] items = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    var listItem = new ListViewItem(item.Trim());
                    this.m_list.Items.Add(listItem);
                }
            }

        }

        /// <summary>
        /// Generate a encoded string with the list item
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void m_OK_Click(object sender, EventArgs e)
        {
            // Each row gets a leading space and all but the last a trailing comma: rows a, b, c
            // give " a, b, c", and an empty list gives an empty string. LoadData trims these
            // spaces, so the string reads back to the same rows.
            this.EncodedString = "";
            var items = this.m_list.Items;
            for (int index = 0; index < items.Count; index++)
            {
                if (index == items.Count - 1)
                {
                    this.EncodedString = this.EncodedString + " " + items[index].Text;
                }
                else
                {
                    this.EncodedString = this.EncodedString + " " + items[index].Text + ",";
                }
            }
            // Both buttons are enabled again only by m_list_SelectedIndexChanged when a row is
            // selected.
            this.m_edit.Enabled = false;
            this.m_remove.Enabled = false;
        }

        /// <summary>
        /// Action for add button
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void m_add_Click(object sender, EventArgs e)
        {
            // The text dialog is disposed after use; a cancelled dialog adds nothing.
            using (var dialog = new WifiTextSettingDialog(m_dialogType))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var listItem = new ListViewItem(dialog.ListItem);
                    this.m_list.Items.Add(listItem);
                }
            }
        }

        /// <summary>
        /// Action for edit button
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void m_edit_Click(object sender, EventArgs e)
        {
            // Acts on the first selected row only.
            var item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null)
            {
                return;
            }
            // Pre-filled with the row's current text, which is replaced only on OK.
            using (var dialog = new WifiTextSettingDialog(m_dialogType, item.Text))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    item.Text = dialog.ListItem;
                }
            }
        }

        /// <summary>
        /// Action for list if UI selected index changed
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void m_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            var hasSelection = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault() != null;
            // Only enables; losing the selection leaves the buttons as they are, and the edit and
            // remove handlers then return early.
            if (hasSelection)
            {
                this.m_edit.Enabled = true;
                this.m_remove.Enabled = true;
            }
        }

        /// <summary>
        /// Action for remove button
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void m_remove_Click(object sender, EventArgs e)
        {
            var item = this.m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null)
            {
                return;
            }
            // Removes the row at once, without confirmation.
            item.Remove();
        }

        /// <summary>
        /// Action for cancel button
        /// </summary>
        /// <param name="sender">Event occurs object.</param>
        /// <param name="e">Arguments.</param>
        private void m_cancel_Click(object sender, EventArgs e)
        {
            // Runs before the form closes because m_cancel carries DialogResult.Cancel;
            // EncodedString is left as it was.
            this.m_edit.Enabled = false;
            this.m_remove.Enabled = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// m_Ok and m_cancel carry dialog results and are the accept and cancel buttons, so Enter
        /// and Esc close the dialog after their Click handlers run.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(WifiHSSettingDialog));
            this.m_list = new ListView();
            this.m_listHeader = new ColumnHeader();
            this.m_add = new Button();
            this.m_edit = new Button();
            this.m_remove = new Button();
            this.m_Ok = new Button();
            this.m_cancel = new Button();
            this.SuspendLayout();
            // 
            // m_list
            // 
            this.m_list.Columns.AddRange(new ColumnHeader[] { this.m_listHeader });
            this.m_list.FullRowSelect = true;
            resources.ApplyResources(this.m_list, "m_list");
            this.m_list.Name = "m_list";
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = View.Details;
            this.m_list.SelectedIndexChanged += new EventHandler(this.m_list_SelectedIndexChanged);
            // 
            // m_listHeader
            // 
            resources.ApplyResources(this.m_listHeader, "m_listHeader");
            // 
            // m_add
            // 
            resources.ApplyResources(this.m_add, "m_add");
            this.m_add.Name = "m_add";
            this.m_add.UseVisualStyleBackColor = true;
            this.m_add.Click += new EventHandler(this.m_add_Click);
            // 
            // m_edit
            // 
            resources.ApplyResources(this.m_edit, "m_edit");
            this.m_edit.Name = "m_edit";
            this.m_edit.UseVisualStyleBackColor = true;
            this.m_edit.Click += new EventHandler(this.m_edit_Click);
            // 
            // m_remove
            // 
            resources.ApplyResources(this.m_remove, "m_remove");
            this.m_remove.Name = "m_remove";
            this.m_remove.UseVisualStyleBackColor = true;
            this.m_remove.Click += new EventHandler(this.m_remove_Click);
            // 
            // m_Ok
            // 
            this.m_Ok.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.m_Ok, "m_Ok");
            this.m_Ok.Name = "m_Ok";
            this.m_Ok.UseVisualStyleBackColor = true;
            this.m_Ok.Click += new EventHandler(this.m_OK_Click);
            // 
            // m_cancel
            // 
            this.m_cancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.m_cancel, "m_cancel");
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new EventHandler(this.m_cancel_Click);
            // 
            // WifiHSSettingDialog
            // 
            this.AcceptButton = this.m_Ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_cancel;
            this.Controls.Add(this.m_cancel);
            this.Controls.Add(this.m_Ok);
            this.Controls.Add(this.m_remove);
            this.Controls.Add(this.m_edit);
            this.Controls.Add(this.m_add);
            this.Controls.Add(this.m_list);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WifiHSSettingDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Define hotspot setting dialog type.
        /// </summary>
        public enum DialogType
        {
            /// <summary>
            /// The zero value, so also the default of any DialogType field that is never assigned.
            /// </summary>
            RoamingDialog,
            RealmNameDialog,
            MccAndMncDialog,
            TLSServerDialog
        }
    }
}
