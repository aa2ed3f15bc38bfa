/*
 * Edits one row of a login-applications list: a text box holds the entry and a check box marks it
 * hidden. The constructor registers both controls as visible columns and as stored values.
 * ValidateData rejects empty or repeated entries before deferring to the base check.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Properties = Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX
{
    public partial class LoginApplicationsDialog : PluginListItemDialog
    {
        const string VALUE_ITEM = "item";
        const string VALUE_HIDDEN = "hidden";

        public LoginApplicationsDialog()
        {
            InitializeComponent();
            RegisterColumn(Properties.Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_COLUMN_NAME, m_itemTextBox);
            // The hide column shows the check box state as the text True or False.
            RegisterColumn(Properties.Resources.POLICY_LOGIN_ITEMS_APPLICATIONS_COLUMN_HIDE, () => { return m_hiddenCheckBox.Checked.ToString(); });
            Register(VALUE_ITEM, m_itemTextBox, "");
            Register(VALUE_HIDDEN, m_hiddenCheckBox, CheckState.Unchecked);
        }

		protected override bool ValidateData()
		{
            if (m_itemTextBox.Text.Length == 0)
            {
                Focus(m_itemTextBox);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_LOGIN_ITEMS_VALIDATE_APPLICATION_EMPTY);
                return false;
            }
            // Skips ListItem, the row being edited, so re-saving an unchanged entry passes;
            // CurrentCulture comparison is case-sensitive, so Mail and mail count as different.
            if (GetListItems().Where(i => i != ListItem).Any(item => string.Equals(item.Text, m_itemTextBox.Text, StringComparison.CurrentCulture)))
            {
                Focus(m_itemTextBox);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_LOGIN_ITEMS_VALIDATE_APPLICATION_DUPLICATE);
                return false;
            }
            return base.ValidateData();
		}
    }
}
