/*
 * Describes one computer-scope on/off policy stored as the value "mediaEjectAtLogout" under the
 * shared OSX restriction key. The class supplies only identity, category path, display strings,
 * icons, help page and registry location, and BooleanPolicyBase reads these overrides to handle
 * the flag.
 */
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowEjectAtLogout : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID for this policy; each plugin in these files returns a different one.
            get { return "{DBBC193E-C01B-44C9-8EEB-7B1AAEE03062}"; }
        }

        public override string[] Category
        {
            get
            {
                // Three category names: OSX, then Restrictions, then media. The other restriction
                // plugins here stop after the second.
                return new string[] { Properties.Resources.POLICY_CATEGORY_OSX, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };
            }
        }

        public override string Title
        {
            // Title goes through Resx.GetString with a resource lambda, while PropertiesTitle
            // below reads the resource string directly.
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_PROPERTIES_TITLE; }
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
            get { return Properties.Resources.POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_VALUE_LABEL; }
        }

        public override string KeyName
        {
            // Same key constant as the other OSX restriction policies, so ValueName alone tells
            // this flag apart from theirs.
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        protected override string ValueName
        {
            get { return "mediaEjectAtLogout"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_EJECT_AT_LOGOUT_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_EJECT_AT_LOGOUT; }
        }

    }
}
