/*
 * Defines the kiosk-mode policy, stored as KioskModeEnabled under the kiosk root key, with two
 * companion values for the kiosk type and the package name. Its property pages pair a policy page
 * with an explain page; the policy page builds its context through GetContext and edits through a
 * kiosk panel. GetEnabledValue turns the stored type and package into display text.
 * WritePolicyTemplate emits the same value names and type choices into a policy template.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Collections;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.KioskMode
{
    [PolicyPlugin(PolicyClass.Mac)]
    class EnableKioskMode : PolicyBase
    {
        private const string VALUE_NAME = "KioskModeEnabled";
        private const string VALUE_KIOSK_TYPE = "KioskType";
        private const string VALUE_KIOSK_PACKAGE = "KioskPackageName";

        public override string Id => "{16EE4666-3607-46A8-AA34-08DB195A26C7}";

        public override string[] Category => new string[] {
            Properties.Resources.POLICY_CATEGORY_IOS,
            Properties.Resources.POLICY_CATEGORY_IOS_KIOSK
        }  ;

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_IOS_KIOSK_MODE_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_IOS_KIOSK_MODE_PROPERTIES;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        public override string KeyName => KEY_NAME_ROOT_KIOSK;

        public override IList GetPropertyPages()
        {
            return new List<API.PropertyPage> {
            new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginiOSKioskModePanel(), this),
            new PluginExplainPage(Properties.Resources.POLICY_IOS_KIOSK_MODE_EXPLAIN)
        };
        }

        /// <summary>
        /// The companion names are passed in the order type, package, and GetEnabledValue reads the
        /// type at index 1 and the package at index 2 to match that order, so reordering this array
        /// breaks that lookup.
        /// </summary>
        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, new string[] { VALUE_KIOSK_TYPE, VALUE_KIOSK_PACKAGE });
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            string text = "";
            // A missing type counts as Custom. For example, no stored type with package app.x
            // stored gives app.x, no type and no package gives the TYPE2 label, and type MDM gives
            // the TYPE1 label.
            string kioskType = context.GetValueAsString(1) ?? "Custom";
            switch(kioskType)
            {
                case "MDM":
                    text = Properties.Resources.POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE1;
                    break;
                case "Custom":
                    text = context.GetValueAsString(2) ?? Properties.Resources.POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE2;
                    break;
            }
            // Any stored type other than MDM or Custom leaves text empty, so an unknown value
            // displays as blank.
            return text;
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The selection keys MDM and Custom must match the switch cases in GetEnabledValue, or
            // stored choices fall through to the empty result.
            writer.AddPolicy(Category, Title, KeyName, Properties.Resources.POLICY_IOS_KIOSK_MODE_TITLE, VALUE_NAME)
               .AddSelectionPart(Properties.Resources.POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE, VALUE_KIOSK_TYPE, new Dictionary<string, string>() { { "MDM", Properties.Resources.POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE1 }, { "Custom", Properties.Resources.POLICY_IOS_KIOSK_MODE_TEMPLATE_TYPE2 } })
               .AddStringPart(Properties.Resources.POLICY_IOS_KIOSK_MODE_TEMPLATE_PACKAGE, VALUE_KIOSK_PACKAGE);
        }
    }
}
