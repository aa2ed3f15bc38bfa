/*
 * Declares a computer-scope on/off policy in the QuavilorSafe security category. It is the only
 * class in these files whose category path starts at POLICY_CATEGORY_QUAVILOR_SAFE instead of the
 * root. Its value "RebootBannerEnabled" sits under KEY_NAME_SAFE_SECURITY, and it has no icons.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Security
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class RebootBannerEnabled : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{CF05F1B9-A2D9-4093-AFA3-3D9B7F723832}"; }
        }
        public override string[] Category
        {
            // A two-level path, QuavilorSafe category first and security second, built anew on
            // each read.
            get { return new[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_SECURITY }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_SECURITY_SAFE_RebootBannerEnabled_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_SECURITY_SAFE_RebootBannerEnabled_PROPERTIES_TITLE; }
        }
        public override string SmallIcon
        {
            get { return null; }
        }
        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_SECURITY_SAFE_RebootBannerEnabled_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // No other class in these files uses KEY_NAME_SAFE_SECURITY.
            get { return KEY_NAME_SAFE_SECURITY; }
        }
        protected override string ValueName
        {
            get { return "RebootBannerEnabled"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_SECURITY_SAFE_RebootBannerEnabled_EXPLAIN; } 
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_SAFE_RebootBannerEnabled; }
        }
    }
}
