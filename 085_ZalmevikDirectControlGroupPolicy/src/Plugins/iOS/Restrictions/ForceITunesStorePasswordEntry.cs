/*
 * Declares a computer-side on/off iOS restriction whose setting is the value
 * forceITunesStorePasswordEntry under the restriction key. It appears in the iOS restrictions
 * category with the restriction icons and links to a help page. Each member returns a constant or
 * a resource text, and all other behaviour is inherited from BooleanPolicyBase.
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
    class ForceITunesStorePasswordEntry : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string, returned unchanged on every call.
        /// </summary>
        public override string Id { get { return "{86362645-7EF9-4EF4-8584-A75EB5EAC687}"; } }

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
                // The title and explain text are fetched through Resx.GetString with a lambda,
                // while the properties title and value label read the resource property directly.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_PROPERTIES_TITLE;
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
                return Resources.POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_VALUE_LABEL;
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
        /// The exact value name under KEY_NAME_RESTRICTION, including its mixed letter case.
        /// </summary>
        protected override string ValueName { get { return @"forceITunesStorePasswordEntry"; } }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_ITUNES_STORE_PASSWORD_ENTRY_EXPLAIN);
            }
        }

        public override string HelpPage
        {
            get
            {
                // Help link taken from the shared HelpPage constants under the name written here.
                return DirectControl.Util.HelpPage.GP_FORCE_ITUMES_STORE_PASSWORD_ENTRY;
            }
        }
    }
}
