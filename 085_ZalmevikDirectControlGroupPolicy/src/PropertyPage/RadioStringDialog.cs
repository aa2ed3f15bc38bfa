/*
 * Dialog for one list entry that pairs free text with an allow or deny choice, built on the list
 * item dialog base. Callers set the optional keys, messages and validator, then call Initialize to
 * fill in defaults and register the device and allow columns and fields. ValidateData runs three
 * checks in order: the text is not empty, no other entry has the same text, and the optional
 * ValidateValue callback accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class RadioStringDialog : PluginListItemDialog
    {
        /// <summary>
        /// These are the stored values for the radio pair; Initialize pairs "1" with m_allow and
        /// "0" with m_deny.
        /// </summary>
        public const string DATA_VALUE_ALLOW_TRUE = "1";
        public const string DATA_VALUE_ALLOW_FALSE = "0";
        public string AllowKey { get; set; }
        public string DeviceKey { get; set; }
        public string ErrMsgDuplicate { get; set; }
        public string ErrMsgEmpty { get; set; }
        public IList<string> AllowDisplayValues { get; set; }
        /// <summary>
        /// An optional extra check on the text. When it returns false, the field gets focus and
        /// ValidateData fails without showing a message of its own.
        /// </summary>
        public Func<string, bool> ValidateValue { get; set; }

        public RadioStringDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only null properties take defaults, so set them before calling this. The allow display
        /// values default to the two buttons' texts, in button order.
        /// </summary>
        public void Initialize()
        {
            AllowKey = AllowKey ?? "Allow";
            DeviceKey = DeviceKey ?? "Device";
            AllowDisplayValues = AllowDisplayValues ?? new string[] { m_allow.Text, m_deny.Text };

            RegisterColumn(Resources.POLICY_BLUETOOTH_COLUMN_DEVICE, m_mac);
            RegisterColumn(Resources.POLICY_BLUETOOTH_COLUMN_ALLOW, new RadioButton[] { m_allow, m_deny }, AllowDisplayValues);
            Register(DeviceKey, m_mac, "");
            Register(AllowKey, new string[] { DATA_VALUE_ALLOW_TRUE, DATA_VALUE_ALLOW_FALSE }, new RadioButton[] { m_allow, m_deny }, 0);
        }

        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public int setWidth
        {
            get { return this.Size.Width; }
            set { this.Width = value; }

        }

        public string Label1
        {
            get { return m_label1.Text; }
            set { m_label1.Text = value; }
        }

        public string Label2
        {
            get { return m_label2.Text; }
            set { m_label2.Text = value; }
        }

        protected override bool ValidateData()
        {
            if (m_mac.Text.Length == 0)
            {
                Focus(m_mac);
                MessageBox.ShowError(ErrMsgEmpty);
                return false;
            }

            // Skips the entry being edited by reference. The comparison uses the current culture
            // and is case-sensitive, so "AB" and "ab" count as different entries.
            if (GetListItems().Any(i => !ReferenceEquals(i, ListItem) && string.Equals(i.Text, m_mac.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_mac);
                MessageBox.ShowError(ErrMsgDuplicate);
                return false;
            }

            if (ValidateValue != null)
            {
                if (!ValidateValue(m_mac.Text))
                {
                    Focus(m_mac);
                    return false;
                }
            }

            return true;
        }
    }
}
