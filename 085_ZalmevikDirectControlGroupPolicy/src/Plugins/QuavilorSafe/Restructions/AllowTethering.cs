/*
 * Defines a computer-class tethering restriction that manages four on/off values under the shared
 * restriction key: a main switch plus USB, Wi-Fi and Bluetooth switches. The policy page gets
 * GetContext as a callback together with a dedicated panel. GetContext builds a
 * BooleanPolicyContext from the main name and the three others, GetEnabledValue formats value 0
 * for display, and WritePolicyTemplate emits all four names as boolean parts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowTethering : PolicyBase
    {
        /// <summary>
        /// These four constants are the only source of value names for GetContext and
        /// WritePolicyTemplate; a new name reaches the context or the template only if it is added
        /// to that list.
        /// </summary>
        private const string VALUE_NAME = "AllowTethering";
        private const string USB_VALUE_NAME = "AllowUsbTethering";
        private const string WIFI_VALUE_NAME = "AllowWifiTethering";
        private const string BT_VALUE_NAME = "AllowBluetoothTethering";

        public override string Id
        {
            get { return @"{01CFCFBE-8CBC-4BDE-8F97-F21B330A49E3}"; }
        }

        public override string[] Category
        {
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_PROPERTIES_TITLE; }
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
            get { return KEY_NAME_SAFE_RESTRICTION; }
        }

        public override IList GetPropertyPages()
        {
            // Two pages in order: the tethering policy page with its own panel and this instance,
            // then the explain page.
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowTetheringPanel(), this), 
                new PluginExplainPage(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_EXPLAIN)
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // The main name is passed apart from the array, whose order of USB, Wi-Fi and
            // Bluetooth matches the order of the parts in WritePolicyTemplate.
            return new BooleanPolicyContext(regKey, VALUE_NAME, new string[] { USB_VALUE_NAME, WIFI_VALUE_NAME, BT_VALUE_NAME });
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // Throws InvalidCastException if GetValue returns a non-null object that is not a
            // bool; a null result stays null.
            bool? value = (bool?)context.GetValue(0);
            // Example: a stored true shows as True under any culture, while no value shows the
            // not-configured resource string.
            return value != null ? value.Value.ToString(CultureInfo.CurrentCulture) : CDG.Resources.POLICY_SETTING_NOT_CONFIGURED;
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_TETHERING; }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_EXPLAIN, null)
                .AddBooleanPart(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW, VALUE_NAME, null)
                .AddBooleanPart(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_USB, USB_VALUE_NAME, null)
                .AddBooleanPart(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_WIFI, WIFI_VALUE_NAME, null)
                .AddBooleanPart(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_TETHERING_ALLOW_BLUETOOTH, BT_VALUE_NAME, null);
        }
    }
}
