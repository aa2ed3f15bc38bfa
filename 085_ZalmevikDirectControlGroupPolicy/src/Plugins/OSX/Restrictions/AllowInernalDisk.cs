/*
 * Registers a computer-side macOS media restriction for internal disks, kept as three boolean
 * values under the shared OSX restriction key. GetContext gives the property page a
 * BooleanPolicyContext over those three names. GetEnabledValue builds the summary from the first
 * of them, and WritePolicyTemplate writes them again, in the same order, for the policy template.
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
    internal class AllowInernalDisk : PolicyBase
    {
        /// <summary>
        /// Fixed identifier string exposed through Id; it is not localised, unlike the title
        /// strings.
        /// </summary>
        private const string ID = "{130BB57D-93D8-41B3-87CC-2263D4616859}";

        #region ValueName

        private const string VALUE_NAME = "mediaAllowInternalDisk";

        private const string VALUE_REQ_AUTH = "mediaInternalDiskReqAuth";

        /// <summary>
        /// Last value name. GetContext and the template both use the order allow, ReqAuth,
        /// ReadOnly, so any new name has to go into both lists at the same position.
        /// </summary>
        private const string VALUE_READONLY = "mediaInternalDiskReadOnly";

        #endregion

        #region Properties


        public override string Id => ID;


        /// <summary>
        /// Each read returns a new array holding the OSX, restrictions and media category names, in
        /// that order from top to bottom.
        /// </summary>
        public override string[] Category => new[] { Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };


        public override string Title => Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_TITLE);


        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_PROPERTIES_TITLE;


        public override string SmallIcon => RestrictionsSettings_16x16;


        public override string LargeIcon => RestrictionsSettings_32x32;


        #endregion

        #region IPolicy


        public override string KeyName => KEY_NAME_OSX_RESTRICTION;


        /// <summary>
        /// Builds two pages on each call. The policy page gets GetContext as a delegate and this
        /// plugin as its owner, and the explain page gets the localised explain text.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowHardDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_VALUE_LABEL), this),
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_EXPLAIN))
            };
        }


        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, VALUE_REQ_AUTH, VALUE_READONLY);
        }


        /// <summary>
        /// Only index 0 counts. For example, internal-disk allow true with ReqAuth true still gives
        /// just "True", because the other two values never reach this text.
        /// </summary>
        protected override string GetEnabledValue(PolicyContext context)
        {
            // Index 0 is VALUE_NAME, the first name passed in GetContext. The value must be a
            // boxed bool or null, or the cast throws.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }


        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_INTERNAL_DISK;


        /// <summary>
        /// Declares the policy and then chains one boolean part per value name, matching the order
        /// of GetContext so the two views agree on which value is which.
        /// </summary>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_INTERNAL_DISK_VALUE_LABEL, VALUE_NAME, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_REQ_AUTH, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_READ_ONLY, VALUE_READONLY, null);
        }


        #endregion

    }
}
