/*
 * Dialog for one list entry that pairs a combo box choice with an enabled or disabled choice,
 * built on the list item dialog base. Callers set the optional key, column, value and message
 * properties, then call Initialize, which gives defaults to the unset ones and registers both
 * columns and both stored fields with the base. ValidateData rejects a combo box text that another
 * entry in the list already uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class RadioComboboxDialog : PluginListItemDialog
    {
        /// <summary>
        /// These are the stored values for the radio pair; Initialize pairs "1" with m_enabled and
        /// "0" with m_disabled.
        /// </summary>
        public const string DATA_VALUE_ALLOW_TRUE = "1";
        public const string DATA_VALUE_ALLOW_FALSE = "0";
        public string EnableKey { get; set; }
        public string ProfileKey { get; set; }
        public string Column1_Display { get; set; }
        public string Column2_Display { get; set; }
        public string ErrMsgDuplicate { get; set; }
        public IList<string> AllowDisplayValues { get; set; }
        public string[] BluetoothProfileSelection { get; set; }

        public RadioComboboxDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run after the properties are set, because only null properties take defaults. The
        /// display values default to the radio buttons' own texts, in the same order as the
        /// buttons.
        /// </summary>
        public void Initialize()
        {
            EnableKey = EnableKey ?? "Enable";
            ProfileKey = ProfileKey ?? "Profile";
            AllowDisplayValues = AllowDisplayValues ?? new string[] { m_enabled.Text, m_disabled.Text };
            BluetoothProfileSelection = BluetoothProfileSelection ?? new string[] { string.Empty };

            RegisterColumn(Column1_Display, m_combobox);
            RegisterColumn(Column2_Display, new RadioButton[] { m_enabled, m_disabled }, AllowDisplayValues);
            Register(EnableKey, new string[] { DATA_VALUE_ALLOW_TRUE, DATA_VALUE_ALLOW_FALSE }, new RadioButton[] { m_enabled, m_disabled }, 0);
            Register(ProfileKey, BluetoothProfileSelection, m_combobox, 0);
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

        /// <summary>
        /// The getter casts DataSource back to string[], so it returns the array that was set here.
        /// </summary>
        public string[] Combobox
        {
            get { return (string[])m_combobox.DataSource; }
            set { m_combobox.DataSource = value; }
        }

        protected override bool ValidateData()
        {
            // The entry being edited, ListItem, is skipped by reference, so saving it unchanged is
            // not a duplicate. The text match is ordinal and case-sensitive.
            if (GetListItems().Any(i => !ReferenceEquals(i, ListItem) && string.Equals(i.Text, m_combobox.Text)))
            {
                Focus(m_combobox);
                MessageBox.ShowError(ErrMsgDuplicate);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the display value at the same position as the checked button, or an empty string
        /// when neither button is checked.
        /// </summary>
        private string GetAllowValue()
        {
            if (m_enabled.Checked)
            {
                return AllowDisplayValues[0];
            }
            else if (m_disabled.Checked)
            {
                return AllowDisplayValues[1];
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
