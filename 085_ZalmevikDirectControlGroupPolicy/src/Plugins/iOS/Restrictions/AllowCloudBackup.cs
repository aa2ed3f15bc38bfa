/*
 * Defines an on/off iOS restriction by overriding BooleanPolicyBase members with fixed values: an
 * Id, a two-level category, display texts, icons, and the key and value names. Nothing is stored,
 * so every getter can be read at any time and in any order.
 */
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.User)]
    internal class AllowCloudBackup : BooleanPolicyBase
    {
        public override string Id
        { 
            get { return "{5FA64CDB-A1CC-4B19-9A1C-51477C1FD773}"; }
        }

        #region Properties

        /// <summary>
        /// A new array is built on each read, iOS first and Restrictions second, so changing the
        /// returned array cannot leak into later reads.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_IOS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_VALUE_LABEL; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }
        /// <summary>
        /// The value name is a literal rather than a resource string, so it is the same in every UI
        /// language. It is paired with the KEY_NAME_RESTRICTION key that all classes in this set
        /// share.
        /// </summary>
        protected override string ValueName
        {
            get { return "allowCloudBackup";  }
        }
        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_ALLOW_CLOUD_BACKUP_EXPLAIN); }
        }
        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_CLOUD_BACKUP; }
        }

        #endregion
    }
}
