/*
 * Defines a computer-class restriction that manages two on/off values, AllowSdCard and
 * AllowSDCardWrite, under the shared restriction key. GetPropertyPages passes GetContext as a
 * callback to the policy page along with a dedicated panel. GetContext wraps a given registry key
 * in a BooleanPolicyContext over both names, GetEnabledValue turns value 0 into summary text, and
 * WritePolicyTemplate emits both names as boolean parts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using CDG = Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Restructions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowSdCard : PolicyBase
    {
        /// <summary>
        /// Both names feed GetContext and WritePolicyTemplate, so one edit here changes the context
        /// and the template together.
        /// </summary>
        private const string VALUE_NAME = "AllowSdCard";
        private const string WRITE_VALUE_NAME = "AllowSDCardWrite";

        public override string Id
        {
            get { return @"{60366E6A-B2BE-4989-A72B-EF4AAAA24D78}"; }
        }

        public override string[] Category
        {
            get { return new string[] { CDG.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, CDG.Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
    
        public override string Title
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_PROPERTIES_TITLE; }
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
            // Policy page first, explain page second; GetContext goes in as a method group, so the
            // page gets the method rather than a context that is already built.
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowSdCardPanel(), this), 
                new PluginExplainPage(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_EXPLAIN)
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, new string[] { WRITE_VALUE_NAME });
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast gives null when GetValue returns null and throws InvalidCastException for
            // anything other than a boxed bool.
            bool? value = (bool?)context.GetValue(0);
            // Boolean formatting ignores the culture, so a set value reads True or False and an
            // unset one shows the not-configured text.
            return value != null ? value.Value.ToString(CultureInfo.CurrentCulture) : CDG.Resources.POLICY_SETTING_NOT_CONFIGURED;
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_SDCARD; }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_EXPLAIN, null)
                .AddBooleanPart(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_USE, VALUE_NAME, null)
                .AddBooleanPart(CDG.Resources.POLICY_RESTRICTIONS_SAFE_ALLOW_SDCARD_WRITE, WRITE_VALUE_NAME, null);
        }
    }
}
