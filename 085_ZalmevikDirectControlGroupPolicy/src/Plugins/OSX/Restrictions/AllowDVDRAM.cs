/*
 * Registers a computer-side macOS media restriction for DVD-RAM, kept as three boolean values
 * under the shared OSX restriction key. The property page binds those values by calling
 * GetContext, and GetEnabledValue reports only the first of them as the summary.
 * WritePolicyTemplate writes the same three names in the same order, each under its own label.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class AllowDVDRAM : PolicyBase
    {
        /// <summary>
        /// Fixed identifier string returned by Id. Unlike the titles it comes from no resource, so
        /// it stays the same in every UI language.
        /// </summary>
        private const string ID = "{B63A6E13-1764-4831-9EE7-6FE8DE402EA8}";

        #region ValueName

        private const string VALUE_NAME = "mediaAllowDVDRAM";

        private const string VALUE_REQ_AUTH = "mediaDVDRAMReqAuth";

        /// <summary>
        /// Third value. It follows VALUE_REQ_AUTH both in GetContext and in the template, so these
        /// two lists have to stay in step.
        /// </summary>
        private const string VALUE_READONLY = "mediaDVDRAMReadOnly";

        #endregion

        #region Properties


        public override string Id => ID;


        public override string[] Category => new[] { Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };


        public override string Title => Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_DVDRAM_TITLE);


        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_DVDRAM_PROPERTIES_TITLE;


        public override string SmallIcon => RestrictionsSettings_16x16;


        public override string LargeIcon => RestrictionsSettings_32x32;


        #endregion

        #region IPolicy


        /// <summary>
        /// Every restriction plugin here returns this same key, so value names under it must stay
        /// distinct across the plugins.
        /// </summary>
        public override string KeyName => KEY_NAME_OSX_RESTRICTION;


        /// <summary>
        /// Uses PluginAllowHardDiskMediaAccessPanel, as the other three-value plugins do, whereas
        /// the DVD and recordable-disc plugins use PluginAllowDiskMediaAccessPanel.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowHardDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_DVDRAM_VALUE_LABEL), this),
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_DVDRAM_EXPLAIN))
            };
        }


        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, VALUE_REQ_AUTH, VALUE_READONLY);
        }


        /// <summary>
        /// Only the first value decides the summary. For example, VALUE_NAME false with
        /// VALUE_READONLY true still reads "False", and a missing VALUE_NAME reads as not
        /// configured whatever the other two hold.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast needs a boxed bool or null at index 0; any other type throws
            // InvalidCastException.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }


        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_DVDRAM;


        /// <summary>
        /// The template takes the explain text straight from the resource, while the explain page
        /// passes it through Resx.GetString.
        /// </summary>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_DVDRAM_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_DVDRAM_VALUE_LABEL, VALUE_NAME, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_REQ_AUTH, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_READ_ONLY, VALUE_READONLY, null);
        }


        #endregion

    }
}
