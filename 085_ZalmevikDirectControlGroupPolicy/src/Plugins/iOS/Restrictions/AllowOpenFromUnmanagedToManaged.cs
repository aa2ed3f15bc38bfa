/*
 * Describes the computer-class iOS restriction that pairs the value name
 * allowOpenFromUnmanagedToManaged with the shared restriction key, through overrides of
 * BooleanPolicyBase. Each override returns a constant: the GUID Id, the iOS and Restrictions
 * category path, resource-backed titles, label and explain text, the restriction icons and a help
 * page constant. There is no state and no computation in the class.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowOpenFromUnmanagedToManaged : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID. No other plugin in this folder returns the same string.
            get { return "{94B75241-E891-41A1-8400-094D4D9A8FFA}"; }
        }

        public override string[] Category
        {
            get
            {
                // A fresh two-element array is allocated on every read, with the iOS category
                // first and Restrictions second.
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
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;
        
        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // The literal is used exactly as written. It is independent of the class name and the
            // resource key names.
            get { return "allowOpenFromUnmanagedToManaged"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_OPEN_FROM_UNMANAGED_TO_MANAGED;
    }
}
