/*
 * Declares an on/off policy for the iOS kiosk group on the computer side. Its setting is the value
 * UserEnabledOptionVoiceOver under the kiosk root key, and the policy supplies false as its
 * default. The class provides only identifiers, resource texts and the key and value names; the
 * rest of the behaviour comes from BooleanPolicyBase.
 */
using System.ComponentModel;
using System.Text;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.KioskMode
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowVoiceOverSettings : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string, returned unchanged on every call.
        /// </summary>
        public override string Id { get { return "{AEF01FEA-FDEB-4AB1-A3C2-FB1770920586}"; } }

        public override string[] Category
        {
            get
            {
                return new string[] { Resources.POLICY_CATEGORY_IOS, Resources.POLICY_CATEGORY_IOS_KIOSK };
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                // Both icon getters return null, unlike the restriction policies beside it, which
                // return the restrictions icon names.
                return null;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return null;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Resources.POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_LABEL;
            }
        }

        public override string KeyName
        {
            get
            {
                // Uses the kiosk root key instead of KEY_NAME_RESTRICTION, so this value sits
                // apart from the restriction settings.
                return KEY_NAME_ROOT_KIOSK;
            }
        }

        protected override string ValueName { get { return @"UserEnabledOptionVoiceOver"; } }

        protected override bool DefaultValue
        {
            get
            {
                // Of the on/off policies here, only this one overrides the default, and it hands
                // false to the base class.
                return false;
            }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_IOS_KIOSK_MODE_ALLOW_VOICE_OVER_SETTINGS_EXPLAIN);
            }
        }
    }
}
