/*
 * Declares two computer-scope policy plugins that each hold a list of strings about adding
 * accounts to the container: one is a blocking list and the other an allowing list. Both derive
 * from StringListPolicyBase and override only their identity, category, resource texts and
 * registry location. Neither class overrides any loading or storing code. Each supplies a
 * TextDialog for editing single items, with the wildcard-account message as its validation error
 * text. The two classes match member for member and differ only in their Id, resource names and
 * registry names.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Account
{
    [PolicyPlugin(PolicyClass.Computer)]
    class ContainerAccountsAdditionBlackList: StringListPolicyBase
    {
        /// <summary>
        /// Fixed identifier string for this policy. It differs from the one in
        /// ContainerAccountsAdditionWhiteList, which keeps these two otherwise parallel policies
        /// apart.
        /// </summary>
        public override string Id => "{F54436AC-B356-42B5-9039-9D30417892EA}";
        /// <summary>
        /// Three-level category path shared by both classes in this file. A new array is built on
        /// every read, so a caller that changes the returned array cannot affect later reads.
        /// </summary>
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_CONTAINER_ACCOUNT
            };

        public override string Title => Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_TITLE;

        protected override string EmptyErrorMsg => Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_CHECK_EMPTY;

        public override string PropertiesTitle => Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;
        protected override string ValueLabel => Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_LABEL;

        protected override string ExplainText => Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_EXPLAIN;

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_DEVICE_ACCOUNT_POLICIES;
        /// <summary>
        /// Both list policies in this file use the same KEY_NAME_KNOX key and are separated only by
        /// their SubKeyName and ValueName strings.
        /// </summary>
        public override string KeyName => KEY_NAME_KNOX;
        protected override string SubKeyName => "ContainerAccountsAdditionBlackList";
        protected override string ValueName => "ContainerAccountsAdditionBlackList";

        protected override PluginListItemDialog GetItemDialog()
        {
            // DataFiledName comes from the base class and becomes the dialog's first argument, and
            // the other two arguments are null. Only the validation error message is set, and this
            // initializer assigns no FieldValidator.
            return new TextDialog(DataFiledName, null, null)
            {
                Title = Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_TITLE,
                FieldName = Resources.POLICY_KNOX_ACCOUNT_ADDITION_BLACKLIST_VALUE_FIELD,
                ErrMsgValidator = Resources.POLICY_ACCOUNT_WITH_WILD_CHAR_VALID_FAILED_MSG
            };
        }
    }

    /// <summary>
    /// Allowing-list counterpart of the class above, identical except for its Id, its resource
    /// strings and the ContainerAccountsAdditionWhiteList registry names.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class ContainerAccountsAdditionWhiteList: StringListPolicyBase
    {
        public override string Id => "{97BAA78D-93DD-4CB4-AEE1-0B47F93493ED}";
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_CONTAINER_ACCOUNT
            };

        public override string Title => Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_TITLE;

        protected override string EmptyErrorMsg => Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_CHECK_EMPTY;

        public override string PropertiesTitle => Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;
        protected override string ValueLabel => Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_LABEL;

        protected override string ExplainText => Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_EXPLAIN;

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_DEVICE_ACCOUNT_POLICIES;
        public override string KeyName => KEY_NAME_KNOX;
        /// <summary>
        /// These registry names differ from the blacklist's only in the WhiteList suffix, so the
        /// two lists stay apart under the shared KEY_NAME_KNOX key.
        /// </summary>
        protected override string SubKeyName => "ContainerAccountsAdditionWhiteList";
        protected override string ValueName => "ContainerAccountsAdditionWhiteList";

        protected override PluginListItemDialog GetItemDialog()
        {
            return new TextDialog(DataFiledName, null, null)
            {
                Title = Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_TITLE,
                FieldName = Resources.POLICY_KNOX_ACCOUNT_ADDITION_WHITELIST_VALUE_FIELD,
                ErrMsgValidator = Resources.POLICY_ACCOUNT_WITH_WILD_CHAR_VALID_FAILED_MSG
            };
        }
    }
}
