/*
 * Registers a computer-side macOS media restriction for disk images, kept as three boolean values
 * under the shared OSX restriction key. GetContext wraps the allow, ReqAuth and ReadOnly names in
 * a BooleanPolicyContext that the property page creates on demand. GetEnabledValue turns the first
 * of those values into the summary, and WritePolicyTemplate repeats the same names, in the same
 * order, for the template.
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
    internal class AllowDiskImage : PolicyBase
    {
        private const string ID = "{EA7977BB-50CF-4F35-B932-DC1A8DF46658}";

        #region ValueName

        private const string VALUE_NAME = "mediaAllowDiskImage";

        private const string VALUE_REQ_AUTH = "mediaDiskImageReqAuth";

        /// <summary>
        /// Last of the three names. GetContext and WritePolicyTemplate both list VALUE_NAME,
        /// VALUE_REQ_AUTH, VALUE_READONLY in this order.
        /// </summary>
        private const string VALUE_READONLY = "mediaDiskImageReadOnly";

        #endregion

        #region Properties


        public override string Id => ID;


        /// <summary>
        /// Builds a fresh category path on each read; the media sub-category puts this policy
        /// alongside the other disk and disc restrictions.
        /// </summary>
        public override string[] Category => new[] { Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };


        /// <summary>
        /// The title is looked up through Resx.GetString with a lambda that points at the resource,
        /// rather than by reading the string directly.
        /// </summary>
        public override string Title => Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_TITLE);


        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_PROPERTIES_TITLE;


        public override string SmallIcon => RestrictionsSettings_16x16;


        public override string LargeIcon => RestrictionsSettings_32x32;


        #endregion

        #region IPolicy


        public override string KeyName => KEY_NAME_OSX_RESTRICTION;


        /// <summary>
        /// The first page gets GetContext itself, not a context, together with the policy instance;
        /// the second page shows the explain text.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowHardDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_VALUE_LABEL), this),
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_EXPLAIN))
            };
        }


        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, VALUE_REQ_AUTH, VALUE_READONLY);
        }


        /// <summary>
        /// Summary text from one value only: null gives the not-configured resource, true gives
        /// "True" and false gives "False". The ReqAuth and ReadOnly values never appear here.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            // Position 0 matches VALUE_NAME, the first name in GetContext. Anything other than a
            // boxed bool or null at that position makes the cast throw.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }


        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_DISK_IMAGE;


        /// <summary>
        /// Three boolean parts in the same order as the context names; the second and third reuse
        /// the shared ReqAuth and ReadOnly labels.
        /// </summary>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_DISK_IMAGE_VALUE_LABEL, VALUE_NAME, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_REQ_AUTH, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_READ_ONLY, VALUE_READONLY, null);
        }


        #endregion
    }
}
