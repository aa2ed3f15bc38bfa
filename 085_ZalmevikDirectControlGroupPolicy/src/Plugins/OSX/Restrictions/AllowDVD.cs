/*
 * Registers a computer-side macOS media restriction for DVDs, kept as two boolean values under the
 * shared OSX restriction key. The property page builds its BooleanPolicyContext through
 * GetContext, and GetEnabledValue turns the first of those values into the summary text.
 * WritePolicyTemplate writes the same two names in the same order.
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
    internal class AllowDVD : PolicyBase
    {
        private const string ID = "{C005DC5F-6FCD-4A23-A93A-51241FFE4620}";

        #region ValueName

        private const string VALUE_NAME = "mediaAllowDVD";

        /// <summary>
        /// Companion value stored beside VALUE_NAME; it is the second name both in GetContext and
        /// in the template.
        /// </summary>
        private const string VALUE_REQ_AUTH = "mediaDVDReqAuth";

        #endregion

        #region Properties


        public override string Id => ID;


        /// <summary>
        /// A new three-level path array is built on every read, going from the OSX category down to
        /// media restrictions.
        /// </summary>
        public override string[] Category => new[] { Resources.POLICY_CATEGORY_OSX, Resources.POLICY_CATEGORY_RESTRICTIONS, Resources.POLICY_CATEGORY_RESTRICTIONS_MEDIA };


        /// <summary>
        /// Title is passed through Resx.GetString, while PropertiesTitle reads its resource
        /// directly.
        /// </summary>
        public override string Title => Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_DVD_TITLE);


        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_DVD_PROPERTIES_TITLE;


        public override string SmallIcon => RestrictionsSettings_16x16;


        public override string LargeIcon => RestrictionsSettings_32x32;


        #endregion

        #region IPolicy


        public override string KeyName => KEY_NAME_OSX_RESTRICTION;


        /// <summary>
        /// The policy page receives GetContext as a delegate rather than a finished context, so the
        /// page builds the context itself from a RegistryKey; the explain page comes second.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<Zalmevik.DirectControl.GroupPolicy.API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginAllowDiskMediaAccessPanel(Resources.POLICY_RESTRICTIONS_ALLOW_DVD_VALUE_LABEL), this),
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_DVD_EXPLAIN))
            };
        }


        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            return new BooleanPolicyContext(regKey, VALUE_NAME, VALUE_REQ_AUTH);
        }


        protected override string GetEnabledValue(PolicyContext context)
        {
            // Index 0 is the first name given in GetContext, VALUE_NAME. The cast accepts only a
            // boxed bool or null; any other type throws InvalidCastException.
            bool? value = (bool?)context.GetValue(0);
            if (value == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }

            // bool.ToString ignores the culture argument, so a stored true shows as "True" and
            // false as "False" in every UI language.
            return value.Value.ToString(CultureInfo.CurrentUICulture);
        }


        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_DVD;


        /// <summary>
        /// The boolean parts follow the order of the names in GetContext, so position 0 means the
        /// main allow value in both places.
        /// </summary>
        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_DVD_EXPLAIN, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_DVD_VALUE_LABEL, VALUE_NAME, null)
                .AddBooleanPart(Resources.POLICY_RESTRICTIONS_ALLOW_ACCESS_REQ_AUTH, VALUE_REQ_AUTH, null);
        }


        #endregion

    }
}
