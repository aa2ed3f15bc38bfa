/*
 * Defines a computer-class list policy of package names to disable. StringListPolicyBase does the
 * work, and this class only configures it through overrides. The subkey, value name and item-name
 * prefix all use the same text, DisableApplication, under KEY_NAME_KNOX_APPLICATION. Each item's
 * text sits in a field named Package. DataFiledName tells the base class which field to read, and
 * GetItemDialog builds the editor with that same key, so the two must agree.
 */
using System.Text;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    [PolicyPlugin(PolicyClass.Computer)]
    class DisableApplication : StringListPolicyBase
    {
        /// <summary>
        /// Prefix, subkey and value name are three constants with equal text. Changing one moves
        /// only that part of the registry layout.
        /// </summary>
        const string ITEM_VALUE_NAME_PREFIX = "DisableApplication";
        /// <summary>
        /// This is public, so other code can name the subkey without needing an instance.
        /// </summary>
        public const string REG_SUB_KEY = "DisableApplication";
        const string VALUE_NAME_ENABLED = "DisableApplication";
        /// <summary>
        /// This field key is shared by DataFiledName and the TextDialog, which keeps reading and
        /// editing on the same field.
        /// </summary>
        const string VALUE_KEY = "Package";

        public override string Id => "{0D3C8F43-BA3D-4A38-97C3-934EB32A106B}";

        /// <summary>
        /// Returns VALUE_KEY so the base class looks up the same dialog field that GetItemDialog
        /// fills.
        /// </summary>
        protected override string DataFiledName
        {
            get { return DisableApplication.VALUE_KEY; }
        }

        protected override string ItemValueNamePrefix
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        /// <summary>
        /// This is the same three-level category path as the other application-management policies,
        /// built anew on each read.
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
                return R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_CHECK_EMPTY;
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_PROPERTIES_TITLE; }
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
            get { return R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_EXPLAIN); }
        }

        protected override string ValueName
        {
            get { return VALUE_NAME_ENABLED; }
        }

        /// <summary>
        /// The dialog rejects duplicates, empty input and names failing IsValidPackageName, each
        /// with its own resource message.
        /// </summary>
        protected override PluginListItemDialog GetItemDialog()
        {
            return new TextDialog(VALUE_KEY, R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_LIST_HEADER)
            {
                Title = R.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_TITLE,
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
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_DISABLE_APPLICATION;
            }
        }
    }
}
