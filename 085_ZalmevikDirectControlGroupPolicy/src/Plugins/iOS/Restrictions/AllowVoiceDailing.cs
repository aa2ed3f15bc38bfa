/*
 * Declares a computer-side on/off iOS restriction. It stores its setting as allowVoiceDialing
 * under the restriction key and appears in the iOS restrictions category with the restriction
 * icons. Beyond these names, texts and the help link, all behaviour is inherited from
 * BooleanPolicyBase.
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
    class AllowVoiceDailing : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string, returned unchanged on every call.
        /// </summary>
        public override string Id { get { return "{FE00A987-3EDE-4CA0-8301-2DB622909ADA}"; } }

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
                // The title is fetched through Resx.GetString with a lambda, while the properties
                // title and value label read the resource property directly.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_PROPERTIES_TITLE;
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
                return Resources.POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_VALUE_LABEL;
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
        /// The value name is spelled allowVoiceDialing, although the class and resource names use
        /// Dailing; this literal, not those names, is the value name.
        /// </summary>
        protected override string ValueName { get { return @"allowVoiceDialing"; } }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_VOICE_DAILING_EXPLAIN);
            }
        }

        public override string HelpPage
        {
            get
            {
                // Help link taken from the shared HelpPage constants;
                // ForceAssistantProfanityFilter has no such override.
                return DirectControl.Util.HelpPage.GP_ALLOW_VOICE_DAILING;
            }
        }

    }
}
