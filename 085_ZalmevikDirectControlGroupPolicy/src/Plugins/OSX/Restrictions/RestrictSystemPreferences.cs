/*
 * Declares a computer-scope boolean policy that toggles the value "EnabledPreferencePanes" in the
 * shared OSX restriction key. Unlike its sibling restriction plugins, it keeps its GUID and value
 * name in private constants, which Id and ValueName return. Everything else is display metadata
 * for BooleanPolicyBase.
 */
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class RestrictSystemPreferences : BooleanPolicyBase
    {
        /// <summary>
        /// Identifier returned by Id; each plugin shown uses its own GUID.
        /// </summary>
        private const string ID = "{A3E293F7-239A-43BC-BFA7-116E43BDAED5}";
        /// <summary>
        /// Registry value name returned by ValueName. It sits beside "appRestriction" and
        /// "mediaEjectAtLogout" under KEY_NAME_OSX_RESTRICTION.
        /// </summary>
        private const string VALUE_NAME = "EnabledPreferencePanes";

        public override string Id
        {
            get { return ID; }
        }

        public override string[] Category
        {
            get
            {
                return new string[] { Properties.Resources.POLICY_CATEGORY_OSX, Properties.Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16; }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }

        public override string KeyName
        {
            // Same key constant as the other OSX restriction policies, so only VALUE_NAME
            // separates this flag from theirs.
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_VALUE_LABEL; }
        }

        protected override string ValueName
        {
            get { return VALUE_NAME; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Properties.Resources.POLICY_RESTRICTIONS_RESTRICT_SYSTEM_PREFERENCES_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Util.HelpPage.GP_RESTRICT_SYSTEM_PREFERENCES; }
        }
    }
}
