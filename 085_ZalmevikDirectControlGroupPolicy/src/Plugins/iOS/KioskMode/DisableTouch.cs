/*
 * Defines a boolean kiosk policy, listed under the iOS and iOS kiosk categories, that fills in the
 * abstract members of BooleanPolicyBase with fixed values. The setting is stored as the value
 * OptionDisableTouch under the shared kiosk root key, and its default is false. Title and explain
 * text pass through Resx.GetString, while the properties title and value label read their
 * resources directly.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.KioskMode
{
    [PolicyPlugin(PolicyClass.Mac)]
    class DisableTouch : BooleanPolicyBase
    {
        public override string Id => "{714EDC43-44C4-4177-8674-E77D6BD7A326}";

        public override string[] Category => new string[] {
            Properties.Resources.POLICY_CATEGORY_IOS,
            Properties.Resources.POLICY_CATEGORY_IOS_KIOSK
        };

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        protected override string ValueLabel => Properties.Resources.POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_LABEL;

        public override string KeyName => KEY_NAME_ROOT_KIOSK;

        /// <summary>
        /// Renaming this value makes the policy read and write a different registry value from the
        /// one already stored, so existing settings would no longer be found.
        /// </summary>
        protected override string ValueName => "OptionDisableTouch";

        protected override bool DefaultValue => false;

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_IOS_KIOSK_MODE_DISABLE_TOUCH_EXPLAIN);
    }
}
