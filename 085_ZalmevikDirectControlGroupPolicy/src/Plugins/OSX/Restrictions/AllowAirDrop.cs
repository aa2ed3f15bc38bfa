/*
 * Describes a boolean computer policy whose setting is stored as the mediaAllowAirDrop value under
 * the OS X restriction key. Every member is an override that returns a constant or a resource
 * string to BooleanPolicyBase: an ID, a three-level category path, display strings, icons, a help
 * page and the registry location. Nothing here reads or writes the registry itself.
 */
using System.Windows.Forms;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowAirDrop : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{9871D132-A4DB-47B1-A8BB-1EBF681FE0F2}"; }
        }

        /// <summary>
        /// A new array is built on each read, so a caller that changes the returned array cannot
        /// affect later reads.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA
                };
            }
        }

        public override string Title
        {
            // Title and explain text go through Resx.GetString with a lambda naming the resource,
            // while PropertiesTitle and ValueLabel return the resource property directly.
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_AIRDROP_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_AIRDROP_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_AIRDROP_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        protected override string ValueName
        {
            // Registry value name under KeyName that holds the boolean; renaming it leaves values
            // already written under the old name unseen by this policy.
            get { return "mediaAllowAirDrop"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_AIRDROP_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_AIRDROP; }
        }
    }
}
