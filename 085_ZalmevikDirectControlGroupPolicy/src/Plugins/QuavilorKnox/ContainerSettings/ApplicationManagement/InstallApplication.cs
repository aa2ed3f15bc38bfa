/*
 * Defines a computer-class list policy of package names to install. StringListPolicyBase does the
 * work, and this class only configures it through overrides. The subkey, value name and item-name
 * prefix all use the text InstallApplication, under KEY_NAME_KNOX_APPLICATION. Each item's text is
 * held in the field named Package. DataFiledName points the base class at that field, and
 * GetItemDialog creates the editor with the same key, so both must stay equal.
 */
using System.Text;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    [PolicyPlugin(PolicyClass.Computer)]
    class InstallApplication : StringListPolicyBase
    {
        /// <summary>
        /// These three constants share the text InstallApplication. Editing one changes only the
        /// prefix, the subkey or the value name it feeds.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "InstallApplication";
        /// <summary>
        /// This is public, so the subkey name can be referenced from outside the class.
        /// </summary>
        public const string REG_SUB_KEY = "InstallApplication";
        const string VALUE_NAME_ENABLED = "InstallApplication";
        const string VALUE_KEY = "Package";

        public override string Id => "{6D22815F-3682-4F00-9F0C-46F2AFAC47F6}";

        /// <summary>
        /// Returns VALUE_KEY, the same field key the item dialog writes, so the stored entries are
        /// read back from that field.
        /// </summary>
        protected override string DataFiledName
        {
            get { return InstallApplication.VALUE_KEY; }
        }

        protected override string ItemValueNamePrefix
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        /// <summary>
        /// A new category array is built on each read and matches the other application-management
        /// policies.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { 
                R.POLICY_CATEGORY_QUAVILOR_KNOX, 
                R.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                R.POLICY_CATEGORY_KNOX_APPMGMT 
            };
            }
        }

        protected override string EmptyErrorMsg
        {
            get
            {
                return R.POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_CHECK_EMPTY;
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => R.POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_APPLICATION; }
        }

        protected override string SubKeyName
        {
            get { return REG_SUB_KEY; }
        }

        protected override string ValueLabel
        {
            get { return R.POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => R.POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_EXPLAIN); }
        }

        protected override string ValueName
        {
            get { return VALUE_NAME_ENABLED; }
        }

        /// <summary>
        /// The dialog rejects duplicate and empty entries and names failing IsValidPackageName,
        /// each with its own message.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            // The column header and field label come from the disable-application resources, so
            // editing those strings changes this dialog too. Only the title is its own.
            return new TextDialog(InstallApplication.VALUE_KEY, R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_LIST_HEADER)
            {
                Title = R.POLICY_KNOX_APPLICATION_INSTALL_APPLICATION_VALUE_TITLE,
                FieldName = R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_FIELD,
                ErrMsgDuplicate = R.POLICY_APPLICATION_VALIDATE_PACKAGE_DUPLICATE,
                ErrMsgEmpty = R.POLICY_APPLICATION_VALIDATE_PACKAGE_EMPTY,
                FieldValidator = PluginListItemDialog.IsValidPackageName,
                ErrMsgValidator = R.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID
            };
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_INSTALL_APPLICATION;
            }
        }
    }
}
