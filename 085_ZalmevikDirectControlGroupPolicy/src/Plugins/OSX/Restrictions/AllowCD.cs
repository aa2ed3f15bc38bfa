/*
 * Defines a computer policy that stores two booleans under the OS X restriction key: mediaAllowCD
 * and mediaCDReqAuth. GetContext binds both names into a BooleanPolicyContext. The property pages
 * pass that factory to a PluginPolicyPage with a disk-media panel. GetEnabledValue summarises only
 * the first value for display, and WritePolicyTemplate emits the same two names as boolean parts.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowCD : PolicyBase
    {
        private const string ID = "{9CB9BB55-4BCF-4CE4-90D5-3A7BA6ED120D}";
        /// <summary>
        /// VALUE_NAME and VALUE_REQ_AUTH are shared by GetContext and WritePolicyTemplate, so the
        /// editing page and the emitted template address the same registry values.
        /// </summary>
        private const string VALUE_NAME = "mediaAllowCD";
        private const string VALUE_REQ_AUTH = "mediaCDReqAuth";

        public override string Id
        {
            get { return ID; }
        }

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
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_CD_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_CD_PROPERTIES_TITLE; }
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
            get { return KEY_NAME_OSX_RESTRICTION; }
        }

        public override System.Collections.IList GetPropertyPages()
        {
            // Builds two pages: the editing page, which gets GetContext as a factory together with
            // this policy, and an explain page.
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginPolicyPage(
                    Title,
                    SmallIcon,
                    GetContext,
                    new PluginAllowDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_CD_VALUE_LABEL),
                    this),
                new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginExplainPage(
                    Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_CD_EXPLAIN))
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // The allow value is passed first, so it is index 0 in the context; the
            // require-authentication value follows as the one extra name.
            return new BooleanPolicyContext(regKey, VALUE_NAME,new string[]{VALUE_REQ_AUTH});
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // Only the allow value at index 0 feeds the summary, and the authentication flag is
            // not shown. A missing value yields the not-configured text; otherwise the bool prints
            // as True or False, because the culture argument does not change a bool's text.
            var value = (bool?)context.GetValue(0);
            return value == null ? Resources.POLICY_SETTING_NOT_CONFIGURED : value.Value.ToString(System.Globalization.CultureInfo.CurrentUICulture);
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_CD; }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // The template gets one policy with two boolean parts in the same order as the
            // context. The explain text here is the raw resource, not the Resx.GetString result
            // used on the explain page.
            writer.AddPolicy(this.Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_CD_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_CD_VALUE_LABEL, VALUE_NAME, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_REQ_AUTH, null);
        }
    }
}
