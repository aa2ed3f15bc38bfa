/*
 * Declares the on/off setting stored as AllowBackup under KEY_NAME_SAFE_RESTRICTION, listed under
 * the product and restrictions categories. All members are read-only constant overrides, so the
 * class adds no behaviour beyond what BooleanPolicyBase does with them.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.ComputerRole)]
    class AllowBackup : BooleanPolicyBase
    {
        /// <summary>
        /// GUID literal unique among the classes in this document. Two settings that returned the
        /// same Id could not be told apart by it.
        /// </summary>
        public override string Id       { get { return "{1F615E27-AC52-43F2-AFFD-E197A024A78C}"; } }
        public override string[] Category { get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_RESTRICTIONS }; } }
        public override string Title    { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_TITLE; } }
        public override string PropertiesTitle { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return RestrictionsSettings_16x16; } }
        public override string LargeIcon { get { return RestrictionsSettings_32x32; } }
        protected override string ValueLabel { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_SAFE_RESTRICTION; } }
        protected override string ValueName { get { return "AllowBackup"; } }
        protected override string ExplainText { get { return Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_BACKUP_EXPLAIN; } }
        public override string HelpPage { get { return Util.HelpPage.GP_SAFE_ALLOW_BACKUP; } }
    }
}
