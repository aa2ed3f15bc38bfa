/*
 * Supplies a computer-class iOS restriction to BooleanPolicyBase. The overrides give a lowercase
 * GUID Id, the iOS and Restrictions category path, localized titles, label and explain text, the
 * restriction icons, the restriction key and the value name allowSharedStream. It has no HelpPage
 * override and no logic of its own.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowSharedStream : BooleanPolicyBase
    {
        public override string Id
        {
            // The GUID is written in lowercase and returned as is.
            get { return "{f679c8f4-4aa4-438f-a64e-43260b1d69ce}"; }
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
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // Value name literal, which is not derived from the class name.
            get { return "allowSharedStream"; }
        }

        protected override string ExplainText
        {
            // No HelpPage override follows, so the HelpPage inherited from BooleanPolicyBase
            // applies.
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SHARED_STREAM_EXPLAIN); }
        }
    }
}
