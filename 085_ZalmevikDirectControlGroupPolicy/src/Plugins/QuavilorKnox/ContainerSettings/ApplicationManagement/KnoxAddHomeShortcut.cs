/*
 * Defines a Computer-class string-list policy holding package names under the Knox application
 * key. It uses one name for the value name, the sub key and the item value prefix. Each item's
 * text is kept under the Package field. Items are entered through a text dialog that rejects
 * empty, duplicate and malformed package names.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    using Zalmevik.DirectControl.GroupPolicy.API;
    using System.Linq.Expressions;
    using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
    using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

    [PolicyPluginAttribute(Zalmevik.DirectControl.GroupPolicy.API.PolicyClass.Computer)]
    class KnoxAddHomeShortcut : StringListPolicyBase
    {
        /// <summary>
        /// This one string feeds ItemValueNamePrefix, ValueName and SubKeyName, so changing it
        /// renames all three at once.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "KnoxAddHomeShortcut";

        private const string VALUE_NAME_ENABLED = ITEM_VALUE_NAME_PREFIX;
        private const string VALUE_KEY = "Package";

        /// <summary>
        /// The sub key is public, while the other names stay private. It equals the prefix, so the
        /// sub key and the enabled value share the name "KnoxAddHomeShortcut".
        /// </summary>
        public const string REG_SUB_KEY = ITEM_VALUE_NAME_PREFIX;


        public override string Id
        {
            get { return "{216C2370-0989-446E-93D1-79D4EBDA55CF}"; }
        }

        /// <summary>
        /// The data field name is Package, the same key the dialog below is built with, so the list
        /// and the dialog agree on the field.
        /// </summary>
        protected override string DataFiledName
        {
            get { return VALUE_KEY; }
        }

        protected override string ItemValueNamePrefix
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER, Resources.POLICY_CATEGORY_KNOX_APPMGMT }; }
        }

        protected override string EmptyErrorMsg
        {
            get
            { return Resources.POLICY_APPLICATION_KNOX_AddHomeShortcut_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_APPLICATION_KNOX_AddHomeShortcut_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_APPLICATION_KNOX_AddHomeShortcut_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_APPLICATION_KNOX_AddHomeShortcut_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_APPLICATION_KNOX_AddHomeShortcut_EXPLAIN); }
        }

        protected override string ValueName
        {
            get { return VALUE_NAME_ENABLED;}
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // A new text dialog is created per call for the Package field, reusing the
            // disable-application header and field label. It shows separate messages for
            // duplicate, empty and invalid input, and PluginListItemDialog.IsValidPackageName
            // decides validity.
            return new TextDialog(VALUE_KEY, Resources.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_LIST_HEADER, null)
            {
                Title = Resources.POLICY_APPLICATION_KNOX_AddHomeShortcut_VALUE_TITLE,
                FieldName = Resources.POLICY_KNOX_APPLICATION_DISABLE_APPLICATION_VALUE_FIELD,
                ErrMsgDuplicate = Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_DUPLICATE,
                ErrMsgEmpty = Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_EMPTY,
                FieldValidator = PluginListItemDialog.IsValidPackageName,
                ErrMsgValidator = Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID
            };
        }

        public override string HelpPage
        {
            // Returns the help page constant defined for this shortcut policy.
            get { return Util.HelpPage.GP_KNOX_AddHomeShortcut; }
        }

    }
}
