/*
 * Edits one row of a login-items list, pairing an item text box with a hidden flag. Both controls
 * are registered as displayed columns and as stored values. Validation refuses empty text or text
 * already used by another row.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Properties = Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    public partial class LoginItemsDialog : PluginListItemDialog
    {
        const string VALUE_ITEM = "item";
        const string VALUE_HIDDEN = "hidden";
        public LoginItemsDialog()
        {
            InitializeComponent();
            RegisterColumn(Properties.Resources.POLICY_LOGIN_ITEMS_ITEMS_COLUMN_NAME, m_itemTextBox);
            // The column text comes from bool.ToString, so it reads True or False.
            RegisterColumn(Properties.Resources.POLICY_LOGIN_ITEMS_ITEMS_COLUMN_HIDE, () => { return m_hiddenCheckBox.Checked.ToString(); });
            Register(VALUE_ITEM, m_itemTextBox, "");
            Register(VALUE_HIDDEN, m_hiddenCheckBox, CheckState.Unchecked);
        }

		protected override bool ValidateData()
		{
            if (m_itemTextBox.Text.Length == 0)
            {
                Focus(m_itemTextBox);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_LOGIN_ITEMS_VALIDATE_ITEM_EMPTY);
                return false;
            }
            // The row being edited is excluded so an unchanged save is not flagged; the match is
            // case-sensitive, so App and app both pass.
            if (GetListItems().Where(i => i != ListItem).Any(item => string.Equals(item.Text, m_itemTextBox.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_itemTextBox);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_LOGIN_ITEMS_VALIDATE_ITEM_DUPLICATE);
                return false;
            }
            return base.ValidateData();
		}
    }
}
