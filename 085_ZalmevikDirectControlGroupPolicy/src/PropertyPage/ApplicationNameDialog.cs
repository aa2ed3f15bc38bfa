/*
 * Edits one package entry together with an allow or deny choice. Callers may set AllowKey,
 * PackageKey, AllowDisplayValues and AllowWildcard, and must then call Initialize. Initialize
 * fills in defaults and registers the columns and stored keys with the base dialog. ValidateData
 * later checks the name's format and its uniqueness in the list.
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
    public partial class ApplicationNameDialog : PluginListItemDialog
    {
        public const string DATA_VALUE_ALLOW_TRUE = "1";
        public const string DATA_VALUE_ALLOW_FALSE = "0";

        #region Properties

        public string AllowKey { get; set; }
        public string PackageKey { get; set; }
        public bool AllowWildcard { get; set; }
        public IList<string> AllowDisplayValues { get; set; }

        #endregion

        public ApplicationNameDialog()
        {
            InitializeComponent();
        }

        public void Initialize()
        {
            // Null properties fall back to defaults. AllowDisplayValues defaults to the radio
            // buttons' designer texts and must hold at least two items, since indexes 0 and 1 are
            // read.
            AllowKey = AllowKey ?? "Allow";
            PackageKey = PackageKey ?? "Pkg";
            AllowDisplayValues = AllowDisplayValues ?? new string[] { m_allow.Text, m_deny.Text };
            m_allow.Text = AllowDisplayValues[0];
            m_deny.Text = AllowDisplayValues[1];

            RegisterColumn(Resources.POLICY_APPLICATION_COLUMN_PACKAGE, m_pkg);
            RegisterColumn(Resources.POLICY_APPLICATION_COLUMN_ALLOW, new RadioButton[] { m_allow, m_deny }, AllowDisplayValues);

            Register(PackageKey, m_pkg, "");
            // Values map by position: "1" pairs with m_allow and "0" with m_deny.
            Register(AllowKey, new string[] { DATA_VALUE_ALLOW_TRUE, DATA_VALUE_ALLOW_FALSE }, new RadioButton[] { m_allow, m_deny }, 0);
        }

        #region Properties
 
        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }
       
        public string AllowLabel
        {
            get { return m_allowDenyLabel.Text; }
            set { m_allowDenyLabel.Text = value; }
        }

        #endregion

        #region PluginListItemDialog Overrides

        protected override bool ValidateData()
        {
            // Validate name
            if (m_pkg.Text.Length == 0)
            {
                Focus(m_pkg);
                MessageBox.ShowError(Resources.POLICY_APP_VALIDATE_NAME_EMPTY);
                return false;
            }

            // With AllowWildcard set, the wildcard-tolerant check replaces the strict package-name
            // check.
            if (!(AllowWildcard ? IsValidPackageNameWithWildcard(m_pkg.Text) : IsValidPackageName(m_pkg.Text)))
            {
                Focus(m_pkg);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID);
                return false;
            }

            // Check for duplicate
            if (GetListItems().Any(i => i != ListItem && string.Equals(i.Text, m_pkg.Text, StringComparison.CurrentCulture)))
            {
                // Reached when another item, not the one being edited, already has the same
                // first-column text. The comparison is case-sensitive under the current culture,
                // so "Com.App" and "com.app" can coexist.
                Focus(m_pkg);
                MessageBox.ShowError(Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_DUPLICATE);
                return false;
            }

            return true;
        }

        #endregion
    }
}
