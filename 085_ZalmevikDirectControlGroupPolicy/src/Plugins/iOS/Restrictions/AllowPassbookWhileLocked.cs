/*
 * Supplies a computer-class iOS restriction to BooleanPolicyBase through overrides. These give a
 * fixed Id, the iOS and Restrictions category path, localized strings, the restriction icons, the
 * restriction key and the value name allowPassbookWhileLocked. Unlike most plugins in this folder,
 * it declares no HelpPage override.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowPassbookWhileLocked : BooleanPolicyBase
    {
        public override string Id
        {
            // The GUID is written in lowercase and is returned exactly as it stands.
            get { return "{7af64fc1-9a0c-4084-890f-97770ac25184}"; }
        }

        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Resources.POLICY_CATEGORY_IOS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_VALUE_LABEL; }
        }
        
        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // Value name literal, which stays fixed even if the class or its resources are
            // renamed.
            get { return "allowPassbookWhileLocked"; }
        }

        protected override string ExplainText
        {
            // No HelpPage override follows, so this plugin exposes whatever HelpPage it inherits
            // from BooleanPolicyBase.
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_PASSBOOK_WHILE_LOCKED_EXPLAIN); }
        }
    }
}
