/*
 * Edits one entry that pairs a required package name in m_input1 with an optional launcher name in
 * m_input2, stored under the keys "PkgName" and "HomePkgName". ValidateData accepts the entry when
 * the package is valid, the launcher is empty or valid, and no other list row has the same pair.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class ApplicationShortcutSSProfileDialog : PluginListItemDialog
    {
        const string VALUE_IP_ADDRESS = "PkgName";
        const string VALUE_PORT = "HomePkgName";

        public ApplicationShortcutSSProfileDialog()
        {
            InitializeComponent();
            RegisterColumn(Resources.POLICY_APPLICATION_SAFE_HomeShortcut_COLUMN_PACKAGE_NAME, m_input1);
            // ValidateData compares the launcher against SubItems[1] of existing rows, which lines
            // up with this second registered column.
            RegisterColumn(Resources.POLICY_APPLICATION_SAFE_HomeShortcut_COLUMN_LAUNCHER, m_input2);

            Register(VALUE_IP_ADDRESS, m_input1, "");
            Register(VALUE_PORT, m_input2, "");

        }

        #region Properties

        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        #endregion

        #region PluginListItemDialog Overrides

        protected override bool ValidateData()
        {
            //Check package
            if (m_input1.Text.Length == 0)
            {
                Focus(m_input1);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_EMPTY);
                return false;
            }

            if (!IsValidPackageName(m_input1.Text))
            {
                Focus(m_input1);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID);
                return false;
            }

            //Check launch Activity
            bool isValidLauncher = String.IsNullOrEmpty(m_input2.Text) || IsValidPackageName(m_input2.Text);
            // An empty launcher is allowed; a non-empty one must pass the same package-name check.
            if (!isValidLauncher)
            {
                Focus(m_input2);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_LAUNCHER_INVALID);
                return false;
            }

            //Check confliction
            if (GetListItems().Any(i => i != ListItem && string.Equals(i.Text, m_input1.Text, StringComparison.CurrentCulture) && i.SubItems[1].Text.Equals(m_input2.Text)))
            {
                // Reached only when both columns match another row: the first by current-culture
                // comparison, the second by exact ordinal Equals. So "a.b" with no launcher and
                // "a.b" with launcher "c.d" can coexist.
                Focus(m_input1);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_LAUNCHER_DUPLICATE);
                return false;
            }

            return true;
        }

        #endregion
    }
}
