/*
 * Registers a computer-side macOS media restriction for external disks, kept as three boolean
 * values under the shared OSX restriction key. The property page calls GetContext to bind the
 * allow, ReqAuth and ReadOnly values into a BooleanPolicyContext. GetEnabledValue reads just the
 * allow value for the summary, and WritePolicyTemplate lists all three in the order GetContext
 * uses.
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
    internal class AllowExternalDisk : PolicyBase
    {
        private const string ID = "{C08A76E3-5674-4EA5-8D21-A1C8A35FB79A}";

        #region ValueName

        /// <summary>
        /// Main value: it is index 0 in the context and the first boolean part in the template, and
        /// it alone drives the summary text.
        /// </summary>
        private const string VALUE_NAME = "mediaAllowExternalDisk";

        private const string VALUE_REQ_AUTH = "mediaExternalDiskReqAuth";

        /// <summary>
        /// Stored next to the two names above. Because GetContext and the template both place it
        /// last, reordering one list and not the other would break that match.
        /// </summary>
        private const string VALUE_READONLY = "mediaExternalDiskReadOnly";

        #endregion

        #region Properties


        public override string Id => ID;


        public override string[] Category => new[] { Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };


        public override string Title => Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_TITLE);


        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_PROPERTIES_TITLE;


        public override string SmallIcon => RestrictionsSettings_16x16;


        public override string LargeIcon => RestrictionsSettings_32x32;


        #endregion

        #region IPolicy


        /// <summary>
        /// Shared by all the restriction plugins here, so the value names above must not repeat
        /// those of any sibling plugin.
        /// </summary>
        public override string KeyName => KEY_NAME_OSX_RESTRICTION;


        /// <summary>
        /// The panel receives only the main value's label, while the template gives each of the
        /// three values its own label.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowHardDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_VALUE_LABEL), this),
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_EXPLAIN))
            };
        }


        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, VALUE_REQ_AUTH, VALUE_READONLY);
        }


        /// <summary>
        /// Example: a context whose index 0 holds true gives "True" no matter what the UI culture
        /// is, because bool.ToString ignores the provider. A null there gives the not-configured
        /// text.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast works on a boxed bool or null only; any other object at index 0 throws
            // InvalidCastException.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }


        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_EXTERNAL_DISK;


        /// <summary>
        /// AddPolicy returns a builder, and each AddBooleanPart call adds one value to it; here the
        /// calls follow the VALUE_NAME, VALUE_REQ_AUTH, VALUE_READONLY order of GetContext.
        /// </summary>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_EXTERNAL_DISK_VALUE_LABEL, VALUE_NAME, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_REQ_AUTH, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_READ_ONLY, VALUE_READONLY, null);
        }


        #endregion

    }
}
