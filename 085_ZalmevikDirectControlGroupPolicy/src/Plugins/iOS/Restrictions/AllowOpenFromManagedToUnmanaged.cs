/*
 * Declares a computer-class iOS restriction policy as a set of BooleanPolicyBase overrides. It
 * supplies a fixed Id, a two-level category of iOS and Restrictions, localized strings, the
 * restriction icons and help page, and the value name allowOpenFromManagedToUnmanaged under the
 * shared restriction key. Nothing here computes anything; every member returns a constant or a
 * resource lookup.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowOpenFromManagedToUnmanaged : BooleanPolicyBase
    {
        public override string Id
        {
            // GUID literal returned unchanged. It differs from the Id of every other plugin in
            // this folder.
            get { return "{2240D1FB-C9AF-444E-80EC-0E7381A012E4}"; }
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
                // The lambda passed to Resx.GetString names the Title resource. ExplainText uses
                // the same pattern, while PropertiesTitle and ValueLabel read Resources directly.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_VALUE_LABEL; }
        }
        
        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // ValueName is a literal, so renaming the class or its resource keys leaves the value
            // name unchanged.
            get { return "allowOpenFromManagedToUnmanaged"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_OPEN_FROM_MANAGED_TO_UNMANAGED;
    }
}
