/*
 * Declares a computer-side on/off iOS restriction whose setting is the value forceLimitAdTracking
 * under the restriction key. It appears in the iOS restrictions category with the restriction
 * icons and links to its help page. Every member returns a constant or a resource text; reading,
 * writing and page building come from BooleanPolicyBase.
 */
using System.ComponentModel;
using System.Text;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class ForceLimitAdTracking : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string, returned unchanged on every call.
        /// </summary>
        public override string Id { get { return "{3DB3B607-F261-4474-99A2-544F5BA24E66}"; } }

        public override string[] Category
        {
            get
            {
                return new string[] { Resources.POLICY_CATEGORY_IOS, Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get
            {
                // The title and explain text go through Resx.GetString with a lambda, while the
                // properties title and value label read the resource properties directly.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return RestrictionsSettings_16x16;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return RestrictionsSettings_32x32;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_VALUE_LABEL;
            }
        }

        public override string KeyName
        {
            get
            {
                return KEY_NAME_RESTRICTION;
            }
        }

        /// <summary>
        /// The exact value name under KEY_NAME_RESTRICTION.
        /// </summary>
        protected override string ValueName { get { return @"forceLimitAdTracking"; } }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_LIMIT_AD_TRACKING_EXPLAIN);
            }
        }

        public override string HelpPage
        {
            get
            {
                // Help link taken from the shared HelpPage constants.
                return DirectControl.Util.HelpPage.GP_FORCE_LIMIT_AD_TRACKING;
            }
        }
    }
}
