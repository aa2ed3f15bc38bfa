/*
 * Declares a computer-side on/off iOS restriction whose setting is the value
 * forceAssistantProfanityFilter under the restriction key. It appears in the iOS restrictions
 * category with the restriction icons. It adds no behaviour of its own, and unlike most of its
 * neighbours it does not override the help page.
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
    class ForceAssistantProfanityFilter : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string, returned unchanged on every call.
        /// </summary>
        public override string Id { get { return "{B2AD39EA-AC74-446E-81C1-2C26C9C2B150}"; } }

        public override string[] Category
        {
            get
            {
                // A new two-item array is built on each call, so a caller that changes the array
                // does not affect later calls.
                return new string[] { Resources.POLICY_CATEGORY_IOS, Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_PROPERTIES_TITLE;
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
                return Resources.POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_VALUE_LABEL;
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
        /// The exact value name under KEY_NAME_RESTRICTION, with the letter case as given.
        /// </summary>
        protected override string ValueName { get { return @"forceAssistantProfanityFilter"; } }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_ASSISTANT_PROFANITY_FILTER_EXPLAIN);
            }
        }
    }
}
