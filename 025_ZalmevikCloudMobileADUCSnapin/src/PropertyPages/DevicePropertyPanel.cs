/*
 * Shows a device's properties as name/value rows in a two-column list view and hides rows that
 * have nothing valid to show. A subclass supplies a list of enum keys whose positions match the
 * rows of the list. It fills those rows from a GetDeviceActionResult inside LoadDataFromResult by
 * calling the SetPropertyValue, SetPropertyName and CombineValues helpers. Each setter ends in
 * SetProperty, which either writes text into a row or queues that row in a shared hide list.
 * LoadData empties that list before the subclass runs and removes the queued rows from the list
 * view afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.iOS.Interfaces;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    public class DevicePropertyPanel : UserControl
    {
        /// <summary>
        /// Rows queued for removal during one LoadData call. SetProperty adds and drops entries,
        /// and LoadData clears the list first and removes its rows last.
        /// </summary>
        private readonly List<ListViewItem> m_hideItems = new List<ListViewItem>();

        public DevicePropertyPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The position of each key in the returned list is taken as the index of its row in
        /// m_listView. Null makes every setter return without touching any row.
        /// </summary>
        protected virtual List<Enum> GetPropertyIndexList()
        {
            return null;
        }

        /// <summary>
        /// Returning null keeps the stored text as shown. A subclass may map a key and stored value
        /// to display text.
        /// </summary>
        protected virtual string GetPropertyValue(Enum key, string storedData)
        {
            return null;
        }

        public void LoadData(GetDeviceActionResult result)
        {
            this.m_hideItems.Clear();
            this.LoadDataFromResult(result);
            // Removal waits until all setters have run, because SetProperty finds rows by index
            // and a later setter for the same key can still take a row back off the hide list.
            foreach (var item in m_hideItems)
            {
                this.m_listView.Items.Remove(item);
            }
        }

        /// <summary>
        /// The base does nothing, so no row is queued and LoadData leaves the list as it is.
        /// </summary>
        protected virtual void LoadDataFromResult(GetDeviceActionResult result)
        {

        }

        /// <summary>
        /// subIndex picks the column: 0 for the name, 1 for the value.
        /// </summary>
        private void SetProperty(Enum key, string value, int subIndex, Func<bool> validate)
        {
            List<Enum> properties = this.GetPropertyIndexList();
            if (properties == null)
            {
                return;
            }

            int index = properties.IndexOf(key);
            //Handle validate
            bool isValidate = true;
            if (validate != null)
            {
                isValidate = validate();
            }

            // An empty value or a failed check queues the row for hiding and leaves its text
            // unchanged.
            if ((string.IsNullOrEmpty(value) || !isValidate) && index != -1)
            {
                this.m_hideItems.Add(this.m_listView.Items[index]);
                return;
            }
            else if (!string.IsNullOrEmpty(value) && index != -1)
            { //Restore
                // A non-empty value takes the row back off the hide list, so the last setter call
                // for a key within one load decides whether it stays.
                if (this.m_hideItems.Contains(this.m_listView.Items[index]))
                {
                    this.m_hideItems.Remove(this.m_listView.Items[index]);
                }
            }


            if (index != -1)
            {
                string showValue = this.GetPropertyValue(key, value);
                // For example, if GetPropertyValue returns null for "5", the cell shows "5"; if it
                // returns an empty string, the cell shows the unknown text.
                if (showValue == null) { showValue = value; }
                this.m_listView.Items[index].SubItems[subIndex].Text = (!string.IsNullOrEmpty(showValue)) ? showValue : Resources.UNKNOWN;
            }
        }

        /// <summary>
        /// Empty values become the unknown text and the row stays visible; with isHideEmpty set,
        /// the empty value hides the row instead.
        /// </summary>
        protected void SetPropertyValue(Enum key, string value, Func<bool> validate = null, bool isHideEmpty = false, bool validForCopy = true)
        {
            if (string.IsNullOrEmpty(value) && !isHideEmpty)
            {
                value = Resources.UNKNOWN;
            }
            this.SetProperty(key, value, 1, validate);
        }

        /// <summary>
        /// Null becomes the unknown text unless isHideEmpty is set; otherwise the number is shown
        /// through ToString, so 42 gives "42".
        /// </summary>
        protected void SetPropertyValue(Enum key, Int32? value, Func<bool> validate = null, bool isHideEmpty = false, bool validForCopy = true)
        {
            string finalValue = null;
            if (value != null)
            {
                finalValue = value.ToString();
            }
            else if (!isHideEmpty)
            {
                finalValue = Resources.UNKNOWN;
            }
            this.SetProperty(key, finalValue, 1, validate);
        }

        /// <summary>
        /// Works like the Int32 overload, with true and false shown through Boolean ToString.
        /// </summary>
        protected void SetPropertyValue(Enum key, bool? value, Func<bool> validate = null, bool isHideEmpty = false, bool validForCopy = true)
        {
            string finalValue = null;
            if (value != null)
            {
                finalValue = value.ToString();
            }
            else if (!isHideEmpty)
            {
                finalValue = Resources.UNKNOWN;
            }
            this.SetProperty(key, finalValue, 1, validate);
        }

        /// <summary>
        /// Writes column 0. Only null is replaced, so an empty string still reaches SetProperty and
        /// hides the row.
        /// </summary>
        protected void SetPropertyName(Enum key, string value, Func<bool> validate = null, bool isHideEmpty = false, bool validForCopy = true)
        {
            if (value == null && !isHideEmpty)
            {
                value = Resources.UNKNOWN;
            }
            this.SetProperty(key, value, 0, validate);
        }

        protected void SetPropertyName(Enum key, bool? value, Func<bool> validate = null, bool isHideEmpty = false, bool validForCopy = true)
        {
            string finalValue = null;
            if (value != null)
            {
                finalValue = value.ToString();
            }
            else if (!isHideEmpty)
            {
                finalValue = Resources.UNKNOWN;
            }
            this.SetProperty(key, finalValue, 0, validate);
        }

        /// <summary>
        /// For example, format "{0} x {1}" with "1024" and null yields "1024 x " followed by the
        /// unknown text. When both are empty, the result is null with isHideEmpty set, otherwise
        /// the unknown text alone rather than a formatted pair.
        /// </summary>
        protected string CombineValues(string format, string value1, string value2, bool isHideEmpty = false)
        {
            if (string.IsNullOrEmpty(value1) && string.IsNullOrEmpty(value2))
            {
                if (isHideEmpty)
                {
                    return null;
                }
                return Resources.UNKNOWN;
            }

            if (string.IsNullOrEmpty(value1))
            {
                value1 = Resources.UNKNOWN;
            }

            if (string.IsNullOrEmpty(value2))
            {
                value2 = Resources.UNKNOWN;
            }
            return string.Format(format, value1, value2);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_listView = new System.Windows.Forms.ListView();
            this.m_name = new System.Windows.Forms.ColumnHeader();
            this.m_value = new System.Windows.Forms.ColumnHeader();

            this.SuspendLayout();

            // m_listView
            this.m_listView.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_name,
            this.m_value});
            this.m_listView.Location = new System.Drawing.Point(0, 0);
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(360, 462);
            this.m_listView.TabIndex = 0;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = System.Windows.Forms.View.Details;

            // m_name
            this.m_name.Text = "Name";
            this.m_name.Width = 180;

            // m_value
            this.m_value.Text = "Value";
            this.m_value.Width = 180;

            // DevicePropertyPanel
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(m_listView);
            this.Name = "DevicePropertyPanel";
            this.Size = new System.Drawing.Size(360, 462);

            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ColumnHeader m_name;
        private System.Windows.Forms.ColumnHeader m_value;
        /// <summary>
        /// Starts with no rows. Its items must be in the same order as the keys from
        /// GetPropertyIndexList.
        /// </summary>
        protected System.Windows.Forms.ListView m_listView;

        #endregion
    }
}
